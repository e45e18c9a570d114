<%@ Control Language="C#" AutoEventWireup="false" Inherits="CmsSearch.SearchResults" %>
<asp:Label id="SearchStatusLabel" runat="server" />
<asp:Panel id="SearchResultsPanel" runat="server">
	<asp:Label id="ResultsShownLabel" runat="server" />
	<asp:Label id="PageStatusLabel" runat="server" />
	<asp:DropDownList id="ResultsPerPageDropDown" runat="server" AutoPostBack="true">
		<asp:ListItem Text="5" /><asp:ListItem Text="10" /><asp:ListItem Text="20" /><asp:ListItem Text="50" />
	</asp:DropDownList>
	<%-- Mono's BoundColumn reads a DataField with dots as a path, so the two such columns are templates. --%>
	<asp:DataGrid id="SearchResultsGrid" runat="server" AllowPaging="true" AutoGenerateColumns="false">
		<Columns>
			<asp:BoundColumn DataField="DAV:href" HeaderText="DAV:href" />
			<asp:TemplateColumn HeaderText="urn:schemas.microsoft.com:fulltextqueryinfo:rank">
				<ItemTemplate><%# DataBinder.GetPropertyValue(Container.DataItem, "urn:schemas.microsoft.com:fulltextqueryinfo:rank") %></ItemTemplate>
			</asp:TemplateColumn>
			<asp:BoundColumn DataField="urn:schemas-microsoft-com:office:office#Title" HeaderText="urn:schemas-microsoft-com:office:office#Title" />
			<asp:BoundColumn DataField="DAV:getcontentlength" HeaderText="DAV:getcontentlength" />
			<asp:BoundColumn DataField="DAV:getlastmodified" HeaderText="DAV:getlastmodified" />
			<asp:TemplateColumn HeaderText="urn:schemas.microsoft.com:fulltextqueryinfo:description">
				<ItemTemplate><%# DataBinder.GetPropertyValue(Container.DataItem, "urn:schemas.microsoft.com:fulltextqueryinfo:description") %></ItemTemplate>
			</asp:TemplateColumn>
		</Columns>
	</asp:DataGrid>
</asp:Panel>
