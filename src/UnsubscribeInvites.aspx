<%@ Page Language="C#" AutoEventWireup="true" Inherits="MyAccount.UnsubscribeInvites" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>Unsubscribe</title>
    <style type="text/css">
        .unsubscribeTitleBold { font-weight: bold; }
        .unsubscribeMessageGray { color: #888; }
    </style>
</head>
<body>
    <asp:PlaceHolder ID="PlaceHolder1" runat="server" />
</body>
</html>
