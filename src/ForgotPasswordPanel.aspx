<%@ Page Language="C#" AutoEventWireup="true" Inherits="MyAccount.ForgotPasswordPanel" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Forgot your password?</title>
    <script type="text/javascript">
        // Asks MyAccountHelper.aspx for a reset e-mail and shows its answer.
        function requestReset() {
            var address = document.getElementById("txtEmailAddress").value;
            var answer = document.getElementById("answer");
            var error = document.getElementById("pnlError");
            fetch("MyAccountHelper.aspx?ID=1&emailAddress=" + encodeURIComponent(address))
                .then(function (response) { return response.text(); })
                .then(function (xml) {
                    var ok = /status="Success"/.test(xml);
                    answer.style.display = ok ? "block" : "none";
                    error.style.display = ok ? "none" : "block";
                });
            return false;
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Forgot your password?</h1>
        <div id="pnlError" runat="server" style="display: none">We could not find an account with that e-mail address.</div>
        <p id="answer" style="display: none">We have sent you an e-mail with a link to reset your password.</p>
        <label>E-mail address <asp:TextBox ID="txtEmailAddress" runat="server" /></label>
        <asp:Button ID="btnReset" runat="server" Text="Send" OnClientClick="return requestReset();" />
    </form>
</body>
</html>
