<%@ Page Language="C#" AutoEventWireup="true" Inherits="MyAccount.ResetPassword" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Reset your password</title>
    <script type="text/javascript">
        // Sends the request id and the new password to MyAccountHelper.aspx and shows its answer.
        function resetPassword() {
            var password = document.getElementById("txtPassword").value;
            var error = document.getElementById("lblError");
            if (password === "" || password !== document.getElementById("txtConfirmPassword").value) {
                error.textContent = "Please enter the new password twice.";
                return false;
            }
            var id = new URLSearchParams(window.location.search).get("id");
            var brandID = document.getElementById("hidBrandID").value;
            fetch("MyAccountHelper.aspx?ID=2&token=" + encodeURIComponent(id) + "&password=" + encodeURIComponent(password)
                    + "&brandID=" + encodeURIComponent(brandID))
                .then(function (response) { return response.text(); })
                .then(function (xml) {
                    error.textContent = /status="Success"/.test(xml)
                        ? "Your password has been changed. You can sign in with it now."
                        : "Sorry, your password could not be changed. Please ask for a new reset e-mail.";
                });
            return false;
        }
    </script>
</head>
<body>
    <div id="divLogo" runat="server"><a id="aLogo" runat="server" href="~/"><img id="imgLogo" runat="server" alt="Logo" /></a></div>
    <form id="form1" runat="server">
        <h1>Reset your password</h1>
        <asp:Label ID="lblError" runat="server" />
        <label>E-mail address <asp:TextBox ID="txtEmailAddress" runat="server" ReadOnly="true" /></label>
        <label>New password <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></label>
        <label>Confirm new password <asp:TextBox ID="txtConfirmPassword" runat="server" TextMode="Password" /></label>
        <asp:HiddenField ID="hidBrandID" runat="server" />
        <asp:Button ID="btnSubmit" runat="server" Text="Change password" OnClientClick="return resetPassword();" />
    </form>
    <div id="divFooter" runat="server">&copy; Vellevan</div>
</body>
</html>
