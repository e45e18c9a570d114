/*
 * Checks SearchContext without a server. Criteria written with ToQueryStringFragment and parsed
 * back through the constructor that takes a NameValueCollection must come out unchanged.
 * AppendQueryParameters must pick the right separator, and one property clause must print as a
 * where clause.
 */
namespace CmsSearch.Tests
{
	using System.Web;
	using Xunit;

	public class SearchContextTests
	{
		[Fact]
		public void QueryStringFragmentGivesBackTheSameCriteria()
		{
			SearchContext context = new SearchContext();
			context.SearchText = "cms & search";
			context.SharepointServer = "localhost";
			context.SharepointWorkspace = "Docs";
			context.ResultsPageUrl = "Results.aspx?site=1";
			// The values 'Ann & Lee' and '100=1' contain '&' and '=', so the round trip only
			// succeeds if the fragment escapes them.
			context.AddMetaPropertyClause("urn:schemas-microsoft-com:office:office#Author", "contains", "Ann & Lee");
			context.AddMetaPropertyClause("DAV:getcontentlength", ">=", "100=1");

			SearchContext parsed = new SearchContext(HttpUtility.ParseQueryString(context.ToQueryStringFragment()));

			Assert.Equal("cms & search", parsed.SearchText);
			Assert.Equal("localhost", parsed.SharepointServer);
			Assert.Equal("Docs", parsed.SharepointWorkspace);
			Assert.Equal("Results.aspx?site=1", parsed.ResultsPageUrl);
			Assert.Equal(2, parsed.MetaPropertyClauses.Length);
			Assert.Equal("urn:schemas-microsoft-com:office:office#Author", parsed.MetaPropertyClauses[0].PropertyName);
			Assert.Equal("contains", parsed.MetaPropertyClauses[0].ClauseOperator);
			Assert.Equal("Ann & Lee", parsed.MetaPropertyClauses[0].PropertyValue);
			Assert.Equal("DAV:getcontentlength", parsed.MetaPropertyClauses[1].PropertyName);
			Assert.Equal(">=", parsed.MetaPropertyClauses[1].ClauseOperator);
			Assert.Equal("100=1", parsed.MetaPropertyClauses[1].PropertyValue);
		}

		[Fact]
		public void AppendQueryParametersJoinsWithQuestionMarkOrAmpersand()
		{
			Assert.Equal("Results.aspx?a=1", SearchContext.AppendQueryParameters("Results.aspx", "a=1"));
			Assert.Equal("Results.aspx?site=1&a=1", SearchContext.AppendQueryParameters("Results.aspx?site=1", "a=1"));
		}

		[Theory]
		[InlineData("Contains", "O'Neil", " CONTAINS (\"my\"\"name\", 'O''Neil') ")]
		[InlineData("<='", "5", " (\"my\"\"name\" <= '5' )")]
		public void ClauseWritesContainsOrComparison(string clauseOperator, string value, string sql)
		{
			SearchContext context = new SearchContext();
			context.AddMetaPropertyClause("my\"name", clauseOperator, value);

			Assert.Equal(sql, context.MetaPropertyClauses[0].ToString());
		}
	}
}
