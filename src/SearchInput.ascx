<%@ Control Language="C#" AutoEventWireup="false" Inherits="CmsSearch.SearchInput" %>
<asp:TextBox id="SearchTextBox" runat="server" />
<asp:Button id="SearchButton" runat="server" Text="Search" />
<span id="CollapsibleArea" runat="server"><asp:LinkButton id="AdvancedSearchButton" runat="server" /></span>
<asp:Panel id="AdvancedSearchPanel" runat="server" Visible="false">
	<div>
		<asp:DropDownList id="MetaNameDropDown1" runat="server" />
		<asp:DropDownList id="MetaOperatorDropDown1" runat="server">
			<asp:ListItem Text="contains" /><asp:ListItem Text="=" /><asp:ListItem Text="<>" /><asp:ListItem Text="<" /><asp:ListItem Text=">" /><asp:ListItem Text="like" />
		</asp:DropDownList>
		<asp:TextBox id="MetaValueTextBox1" runat="server" />
	</div>
	<div>
		<asp:DropDownList id="MetaNameDropDown2" runat="server" />
		<asp:DropDownList id="MetaOperatorDropDown2" runat="server">
			<asp:ListItem Text="contains" /><asp:ListItem Text="=" /><asp:ListItem Text="<>" /><asp:ListItem Text="<" /><asp:ListItem Text=">" /><asp:ListItem Text="like" />
		</asp:DropDownList>
		<asp:TextBox id="MetaValueTextBox2" runat="server" />
	</div>
	<div>
		<asp:DropDownList id="MetaNameDropDown3" runat="server" />
		<asp:DropDownList id="MetaOperatorDropDown3" runat="server">
			<asp:ListItem Text="contains" /><asp:ListItem Text="=" /><asp:ListItem Text="<>" /><asp:ListItem Text="<" /><asp:ListItem Text=">" /><asp:ListItem Text="like" />
		</asp:DropDownList>
		<asp:TextBox id="MetaValueTextBox3" runat="server" />
	</div>
</asp:Panel>
<asp:Literal id="SharepointServerHidden" runat="server" Visible="false" />
<asp:Literal id="SharepointWorkspaceHidden" runat="server" Visible="false" />
<asp:Literal id="ResultsPageUrlHidden" runat="server" Visible="false" />
