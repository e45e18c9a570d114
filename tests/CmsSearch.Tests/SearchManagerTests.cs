namespace CmsSearch.Tests
{
	using System;
	using System.Data;
	using System.Linq;
	using Xunit;

	/// <summary>
	/// xUnit runs the tests of one collection one after another, so these never run at the same
	/// time as SearchPagesTests, which names the same collection.
	/// </summary>
	[Collection("Workspace")]
	public class SearchManagerTests
	{
		/// <summary>
		///		Returns criteria with the given server, workspace and search text.
		/// </summary>
		private static SearchContext Criteria(string server, string workspace, string searchText)
		{
			SearchContext context = new SearchContext();
			context.SharepointServer = server;
			context.SharepointWorkspace = workspace;
			context.SearchText = searchText;
			return context;
		}

		[Fact]
		public void GetPropertyDefinitionsReturnsTheWorkspacePropertyNames()
		{
			Assert.Equal(new[] { "urn:schemas-microsoft-com:office:office#Author", "urn:schemas-microsoft-com:office:office#Title" },
				SearchManager.GetPropertyDefinitions(Criteria("localhost", "Docs", "")).Cast<string>());
		}

		[Fact]
		public void GetPropertyDefinitionsRejectsMissingCriteria()
		{
			Assert.Throws<ArgumentNullException>(() => SearchManager.GetPropertyDefinitions(null));
			Assert.Throws<ArgumentException>(() => SearchManager.GetPropertyDefinitions(Criteria("", "Docs", "")));
			Assert.Throws<ArgumentException>(() => SearchManager.GetPropertyDefinitions(Criteria("localhost", "", "")));
		}

		[Fact]
		public void GetPropertyDefinitionsNamesWorkspaceAndServerThatCouldNotBeOpened()
		{
			Exception error = Assert.ThrowsAny<Exception>(() => SearchManager.GetPropertyDefinitions(Criteria("localhost", "Missing", "")));

			Assert.Equal("Workspace 'Missing' could not be opened on server 'localhost'.", error.Message);
		}

		[Fact]
		public void ExecuteReturnsMatchingDocumentsBestRankFirst()
		{
			DataTable results = SearchManager.Execute(Criteria("localhost", "Docs", "Search"));

			Assert.Equal(new[] { "DAV:href", "urn:schemas.microsoft.com:fulltextqueryinfo:rank", "urn:schemas-microsoft-com:office:office#Title",
				"DAV:getcontentlength", "DAV:getlastmodified", "urn:schemas.microsoft.com:fulltextqueryinfo:description" },
				results.Columns.Cast<DataColumn>().Select(column => column.ColumnName));
			Assert.Equal(13, results.Rows.Count);
			Assert.Equal("http://localhost/Docs/page12.htm", results.Rows[0]["DAV:href"]);
			Assert.Equal(12, results.Rows[0]["urn:schemas.microsoft.com:fulltextqueryinfo:rank"]);
			Assert.Equal("Page 12", results.Rows[0]["urn:schemas-microsoft-com:office:office#Title"]);
			Assert.Equal("http://localhost/Docs/page11.htm", results.Rows[1]["DAV:href"]);
		}

		[Fact]
		public void ExecuteNarrowsByPropertyClause()
		{
			SearchContext criteria = Criteria("localhost", "Docs", "search");
			criteria.AddMetaPropertyClause("urn:schemas-microsoft-com:office:office#Author", "contains", "ann");

			DataTable results = SearchManager.Execute(criteria);

			Assert.Equal(new[] { "page11", "page09", "page07", "page05", "page03", "page01" },
				results.Rows.Cast<DataRow>().Select(row => row["DAV:href"].ToString().Substring(22, 6)));
		}

		[Fact]
		public void ExecuteWithoutTextOrClauseReturnsAnEmptyTable()
		{
			Assert.Equal(0, SearchManager.Execute(Criteria("localhost", "Docs", "")).Rows.Count);
		}
	}
}
