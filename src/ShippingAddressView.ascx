<%@ Control Language="C#" AutoEventWireup="true" Inherits="MyAccount.ShippingAddressView" %>
<%@ Register TagPrefix="uc" TagName="AddressView" Src="~/AddressView.ascx" %>
<div class="address">
    <strong><asp:Literal ID="litFirstName" runat="server" /> <asp:Literal ID="litLastName" runat="server" /></strong>
    <uc:AddressView ID="address" runat="server" AllowEdit="true" />
</div>
