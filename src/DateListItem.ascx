<%@ Control Language="C#" AutoEventWireup="true" Inherits="MyAccount.DateListItem" %>
<%@ Register TagPrefix="uc" TagName="DatePanel" Src="~/DatePanel.ascx" %>
<div>
    <uc:DatePanel ID="datePanel" runat="server" />
    <asp:ImageButton ID="btnDelete" runat="server" AlternateText="Remove" ImageUrl="~/Images/remove.png" CausesValidation="false" OnClick="btnDelete_Click" />
</div>
