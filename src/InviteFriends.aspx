<%@ Page Language="C#" AutoEventWireup="true" Inherits="MyAccount.InviteFriends" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>Invite your friends</title>
    <script type="text/javascript">
        // Sends the invitations through MyAccountHelper.aspx and shows its answer.
        function sendInvitations() {
            var query = "ID=3&token=" + encodeURIComponent(new URLSearchParams(window.location.search).get("token"))
                + "&tos=" + encodeURIComponent(document.getElementById("toAddresses").value)
                + "&fromF=" + encodeURIComponent(document.getElementById("firstName").value)
                + "&fromL=" + encodeURIComponent(document.getElementById("lastName").value)
                + "&message=" + encodeURIComponent(document.getElementById("personalMessage").value);
            fetch("MyAccountHelper.aspx?" + query)
                .then(function (response) { return response.text(); })
                .then(function (xml) {
                    document.getElementById("answer").textContent = /status="Success"/.test(xml)
                        ? "Your invitations are on their way." : "Sorry, the invitations could not be sent.";
                });
            return false;
        }
    </script>
</head>
<body>
    <form id="inviteFriendsEmailForm" runat="server">
        <h1>Invite your friends</h1>
        <label>Your first name <input id="firstName" runat="server" type="text" /></label>
        <label>Your last name <input id="lastName" runat="server" type="text" /></label>
        <label>Their e-mail addresses, separated by commas <textarea id="toAddresses"></textarea></label>
        <label>A personal message <textarea id="personalMessage" runat="server"></textarea></label>
        <button type="button" onclick="sendInvitations()">Send invitations</button>
        <p id="answer"></p>
        <h2>Or share your link</h2>
        <input id="shareLink" runat="server" type="text" readonly="readonly" />
        <textarea id="shareMessage" runat="server"></textarea>
        <input id="shareLink2" runat="server" type="text" readonly="readonly" />
        <input id="app_id" runat="server" type="hidden" />
    </form>
</body>
</html>
