<%@ Page Language="C#" AutoEventWireup="true" Inherits="MyAccount.ChangeShipping" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Change shipping</title></head>
<body>
    <div id="divLogo" runat="server"><img src="Images/vellevan_logo.png" alt="Vellevan" /></div>
    <form id="Form1" runat="server">
        <h1>Change shipping</h1>
        <asp:Label ID="ErrorLabel" runat="server" Visible="false" Text="Sorry, we could not find that order in your account." />
        <asp:Label ID="ShippingLabel" runat="server">Your order will be shipped to:
            <div><asp:Label ID="line0" runat="server" /></div>
            <div><asp:Label ID="line1" runat="server" /></div>
            <div><asp:Label ID="line2" runat="server" /></div>
            <div><asp:Label ID="line3" runat="server" /></div>
            <div><asp:Label ID="line4" runat="server" /></div>
        </asp:Label>
        <asp:Label ID="Cancel" runat="server" Visible="false">To ship it somewhere else, cancel the order and place it again:
            <asp:HyperLink ID="CancelLink" runat="server" Text="Cancel this order" /></asp:Label>
        <asp:Label ID="TooLate" runat="server" Visible="false" Text="Your order is already in production, so its shipping address can no longer be changed." />
    </form>
</body>
</html>
