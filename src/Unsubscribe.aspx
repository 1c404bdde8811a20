<%@ Page Language="C#" AutoEventWireup="true" Inherits="MyAccount.Unsubscribe" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Unsubscribe</title>
    <link id="Link1" runat="server" rel="icon" href="data:," />
</head>
<body>
    <form id="form1" runat="server">
        <h1>Unsubscribe</h1>
        <asp:Label ID="lblMessage" runat="server" />
    </form>
</body>
</html>
