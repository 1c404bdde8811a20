<%@ Page Language="C#" AutoEventWireup="true" Inherits="MyAccount.InvitationStatus" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>Your invitations</title>
    <style type="text/css">
        .orderLabelRowBold { font-weight: bold; }
        .orderLabelRowGray { color: #888; }
        .inviteLink11Blue { color: #1a6fb5; }
    </style>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Your invitations</h1>
        <asp:PlaceHolder ID="PlaceHolder1" runat="server" />
        <div id="invitationsStatusMessage" runat="server"></div>
    </form>
</body>
</html>
