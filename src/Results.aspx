<%@ Page Language="C#" %>
<%@ Register TagPrefix="cms" TagName="SearchInput" Src="SearchInput.ascx" %>
<%@ Register TagPrefix="cms" TagName="SearchResults" Src="SearchResults.ascx" %>
<script runat="server">
	/// <summary>
	///		Hands the criteria of the query string to the search box on the first load, and to the results on every load.
	/// </summary>
	private void Page_Load(object sender, EventArgs e)
	{
		CmsSearch.SearchContext searchData = new CmsSearch.SearchContext(this.Request.QueryString);
		if (!this.IsPostBack)
		{
			this.SearchInputControl.SearchData = searchData;
		}
		this.SearchResultsControl.SearchData = searchData;
	}
</script>
<html>
<head><title>Search Results</title></head>
<body>
	<form runat="server">
		<cms:SearchInput id="SearchInputControl" runat="server" />
		<cms:SearchResults id="SearchResultsControl" runat="server" />
	</form>
</body>
</html>
