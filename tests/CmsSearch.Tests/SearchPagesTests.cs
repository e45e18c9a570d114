/*
 * Drives Search.aspx and Results.aspx over HTTP on the server that SiteFixture starts once for the
 * class. Each post resends the page's hidden fields, such as view state, with __EVENTTARGET naming
 * the control that raised the event, as a browser would. The tests check the advanced panel, the
 * redirect that carries the criteria, the paging of results and the remembered page size.
 */
namespace CmsSearch.Tests
{
	using System.Collections.Specialized;
	using System.Linq;
	using System.Net;
	using System.Net.Http;
	using System.Text.RegularExpressions;
	using System.Web;
	using Xunit;

	[Collection("Workspace")]
	public class SearchPagesTests : IClassFixture<SiteFixture>
	{
		/// <summary>
		/// Posting this name as __EVENTTARGET acts as a click on the link that shows or hides the
		/// advanced panel.
		/// </summary>
		private const string Toggle = "SearchInputControl$AdvancedSearchButton";

		/// <summary>
		///		Search for "search" with the clause Author &lt;&gt; Nobody: every document matches.
		/// </summary>
		private const string ResultsUrl = "Results.aspx?sharepointServer=localhost&sharepointWorkspace=Docs&resultsPageUrl=Results.aspx&searchText=search"
			+ "&propName1=urn%3aschemas-microsoft-com%3aoffice%3aoffice%23Author&propOperator1=%3c%3e&propValue1=Nobody";

		private SiteFixture m_site;

		public SearchPagesTests(SiteFixture site)
		{
			this.m_site = site;
		}

		/// <summary>
		///		Returns the documents that a results page lists, in its order.
		/// </summary>
		private static string[] Hrefs(string page)
		{
			// Captures the path after the workspace URL from each result cell, for example
			// page12.htm.
			return Regex.Matches(page, "<td>http://localhost/Docs/([^<]*)</td>").Cast<Match>().Select(match => match.Groups[1].Value).ToArray();
		}

		/// <summary>
		///		Opens the search page and posts the link that shows the advanced panel.
		/// </summary>
		private string ShowAdvanced()
		{
			// The inner Read gets the page so that its hidden fields go with the post.
			return this.m_site.Read("Search.aspx", this.m_site.Read("Search.aspx"), "__EVENTTARGET", Toggle);
		}

		[Fact]
		public void SearchPageListsPropertyNames()
		{
			Assert.Contains(">Advanced Search...</a>", this.m_site.Read("Search.aspx"));

			string page = this.ShowAdvanced();

			// The drop-down lists show names without the urn:schemas-microsoft-com: prefix, in
			// both value and text, and the last check requires that the prefix appears nowhere.
			Assert.Equal(3, Regex.Matches(page, "<option value=\"office:office#Author\">office:office#Author</option>").Count);
			Assert.Equal(3, Regex.Matches(page, "<option value=\"office:office#Title\">office:office#Title</option>").Count);
			Assert.DoesNotContain("urn:schemas-microsoft-com:", page);
		}

		[Fact]
		public void AdvancedLinkTogglesPanelAndClearsIt()
		{
			string page = this.ShowAdvanced();
			Assert.Contains(">Simple Search...</a>", page);
			Assert.Contains("id=\"SearchInputControl_AdvancedSearchPanel\"", page);

			page = this.m_site.Read("Search.aspx", page, "__EVENTTARGET", Toggle, "SearchInputControl$MetaValueTextBox1", "ann");
			Assert.Contains(">Advanced Search...</a>", page);
			Assert.DoesNotContain("SearchInputControl_AdvancedSearchPanel", page);

			// Hiding the panel while a value is typed and then showing it again must give an empty
			// value box: in the check below, name follows type directly, with no value attribute.
			page = this.m_site.Read("Search.aspx", page, "__EVENTTARGET", Toggle);
			Assert.Contains("<input type=\"text\" name=\"SearchInputControl$MetaValueTextBox1\"", page);
		}

		[Fact]
		public void SearchButtonRedirectsToResultsWithTheCriteria()
		{
			HttpResponseMessage response = this.m_site.Send(HttpMethod.Post, "Search.aspx", this.ShowAdvanced(), null, "SearchInputControl$SearchButton", "Search",
				"SearchInputControl$SearchTextBox", "search words", "SearchInputControl$MetaNameDropDown1", "office:office#Author",
				"SearchInputControl$MetaOperatorDropDown1", "contains", "SearchInputControl$MetaValueTextBox1", "ann");

			// SiteFixture's client does not follow redirects, so the 302 itself is seen.
			Assert.Equal(HttpStatusCode.Found, response.StatusCode);
			string location = response.Headers.Location.OriginalString;
			Assert.StartsWith("/Results.aspx?", location);
			NameValueCollection query = HttpUtility.ParseQueryString(location.Substring(location.IndexOf('?')));
			// The short name office:office#Author posted from the list comes back with its full
			// urn prefix in propName1.
			Assert.Equal(new[] { "localhost", "Docs", "Results.aspx", "search words", "urn:schemas-microsoft-com:office:office#Author", "contains", "ann" },
				new[] { "sharepointServer", "sharepointWorkspace", "resultsPageUrl", "searchText", "propName1", "propOperator1", "propValue1" }.Select(name => query[name]));
		}

		[Fact]
		public void ResultsPageShowsVisibleMatchesBestFirstAndTheQuery()
		{
			string page = this.m_site.Read(ResultsUrl);

			Assert.Contains("Search Complete. Results displayed below.", page);
			Assert.Equal(new[] { "page12.htm", "page11.htm", "page10.htm", "page09.htm", "page08.htm", "page07.htm", "page06.htm", "page05.htm", "page04.htm", "page03.htm" }, Hrefs(page));
			// Twelve matches at ten per page make two pages.
			Assert.Contains(">1 - 10 of 12<", page);
			Assert.Contains(">1 of 2<", page);
			Assert.Contains("value=\"search\" name=\"SearchInputControl$SearchTextBox\"", page);
			Assert.Contains("<option selected=\"selected\" value=\"office:office#Author\">", page);
			Assert.Contains("<option selected=\"selected\" value=\"&lt;>\">", page);
			Assert.Contains("value=\"Nobody\" name=\"SearchInputControl$MetaValueTextBox1\"", page);
		}

		[Theory]
		[InlineData("&searchText=zebra")]
		[InlineData("")]
		public void ResultsPageSaysWhenNothingIsFound(string searchText)
		{
			// A word found in no page and a missing searchText both end in the no-results message.
			Assert.Contains("Search Complete. No results found.",
				this.m_site.Read("Results.aspx?sharepointServer=localhost&sharepointWorkspace=Docs&resultsPageUrl=Results.aspx" + searchText));
		}

		[Fact]
		public void ResultsPerPageIsShownAndRemembered()
		{
			// SiteFixture's client keeps no cookies, so the last check sends SearchResultsPerPage
			// by hand to show that a plain GET honours it.
			HttpResponseMessage response = this.m_site.Send(HttpMethod.Post, ResultsUrl, this.m_site.Read(ResultsUrl), null,
				"__EVENTTARGET", "SearchResultsControl$ResultsPerPageDropDown", "SearchResultsControl$ResultsPerPageDropDown", "5");

			Assert.Contains(">1 - 5 of 12<", SiteFixture.Text(response));
			Assert.Contains(response.Headers.GetValues("Set-Cookie"), cookie => cookie.StartsWith("SearchResultsPerPage=5"));
			Assert.Contains(">1 - 5 of 12<", SiteFixture.Text(this.m_site.Send(HttpMethod.Get, ResultsUrl, null, "SearchResultsPerPage=5")));
		}

		[Fact]
		public void NextPageLinkShowsTheNextDocuments()
		{
			string page = this.m_site.Read(ResultsUrl);
			// Finds the pager link whose text is > and takes the control name from its
			// __doPostBack call, where the page writes quotes as &#39;.
			string next = Regex.Match(page, "__doPostBack\\(&#39;([^&]+)&#39;,&#39;&#39;\\)\">&gt;</a>").Groups[1].Value;

			page = this.m_site.Read(ResultsUrl, page, "__EVENTTARGET", next);

			Assert.Contains(">11 - 12 of 12<", page);
			Assert.Contains(">2 of 2<", page);
			// The second page holds the two lowest ranks.
			Assert.Equal(new[] { "page02.htm", "page01.htm" }, Hrefs(page));
		}
	}
}
