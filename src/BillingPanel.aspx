<%@ Page Language="C#" AutoEventWireup="true" Inherits="MyAccount.BillingPanel" %>
<%@ Register TagPrefix="uc" TagName="BillingAddressView" Src="~/BillingAddressView.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Billing addresses</title></head>
<body>
    <form id="form" runat="server">
        <asp:Panel ID="pnlError" runat="server" Visible="false"><asp:Literal ID="litError" runat="server" /></asp:Panel>
        <asp:Panel ID="pnlSuccess" runat="server" Visible="false"><asp:Literal ID="litSuccess" runat="server" /></asp:Panel>
        <asp:Panel ID="pnlAuthenticated" runat="server">
            <asp:Image ID="imgPrimary" runat="server" AlternateText="Primary address" ImageUrl="~/Images/primary.png" />
            <asp:Repeater ID="rptBillingAddress" runat="server">
                <ItemTemplate>
                    <uc:BillingAddressView ID="billingAddress" runat="server" BillingAddress="<%# (VellevanX.Core.DBContext.BillingAddress)Container.DataItem %>" />
                </ItemTemplate>
            </asp:Repeater>
        </asp:Panel>
    </form>
</body>
</html>
