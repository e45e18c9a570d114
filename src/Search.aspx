<%@ Page Language="C#" %>
<%@ Register TagPrefix="cms" TagName="SearchInput" Src="SearchInput.ascx" %>
<html>
<head><title>Search</title></head>
<body>
	<form runat="server">
		<cms:SearchInput id="SearchInputControl" runat="server" SharepointServer="localhost" SharepointWorkspace="Docs" ResultsPageUrl="Results.aspx" AdvancedSearchSupported="true" />
	</form>
</body>
</html>
