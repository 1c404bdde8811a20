<%@ Control Language="C#" AutoEventWireup="true" Inherits="MyAccount.DateList" %>
<%@ Register TagPrefix="uc" TagName="DateListItem" Src="~/DateListItem.ascx" %>
<asp:LinkButton ID="lnkDates" runat="server" CausesValidation="false" OnClick="lnkDates_Click"><%= NewLabel %></asp:LinkButton>
<asp:Panel ID="pnlDates" runat="server">
    <asp:Repeater ID="rptDates" runat="server">
        <ItemTemplate>
            <uc:DateListItem ID="dateListItem" runat="server" Model="<%# (MyAccount.DateListItemModel)Container.DataItem %>" />
        </ItemTemplate>
    </asp:Repeater>
</asp:Panel>
<asp:LinkButton ID="lnkAddDate" runat="server" CausesValidation="false" Visible="false" OnClick="lnkAddDate_Click"><%= AdditionalLabel %></asp:LinkButton>
