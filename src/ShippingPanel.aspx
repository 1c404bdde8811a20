<%@ Page Language="C#" AutoEventWireup="true" Inherits="MyAccount.ShippingPanel" %>
<%@ Register TagPrefix="uc" TagName="ShippingAddressView" Src="~/ShippingAddressView.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Shipping addresses</title></head>
<body>
    <form id="form" runat="server">
        <asp:Panel ID="pnlError" runat="server" Visible="false"><asp:Literal ID="litError" runat="server" /></asp:Panel>
        <asp:Panel ID="pnlSuccess" runat="server" Visible="false"><asp:Literal ID="litSuccess" runat="server" /></asp:Panel>
        <asp:Panel ID="pnlAuthenticated" runat="server">
            <asp:Image ID="imgPrimary" runat="server" AlternateText="Primary address" ImageUrl="~/Images/primary.png" />
            <asp:Repeater ID="rptShippingAddress" runat="server">
                <ItemTemplate>
                    <uc:ShippingAddressView ID="shippingAddress" runat="server" AccountAddress="<%# (VellevanX.Core.DBContext.AccountAddress)Container.DataItem %>" />
                </ItemTemplate>
            </asp:Repeater>
            <asp:Button ID="btnAdd" runat="server" Text="Add an address" UseSubmitBehavior="false"
                OnClientClick="location.href = 'ShoppingCart/Address.aspx?mode=0&installationID=' + installationID; return false;" />
            <script type="text/javascript">var installationID = "<%= accountToken?.token?.installationID %>";</script>
        </asp:Panel>
    </form>
</body>
</html>
