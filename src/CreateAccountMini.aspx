<%@ Page Language="C#" AutoEventWireup="true" Inherits="MyAccount.CreateAccountMini" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Create an account</title>
    <script type="text/javascript">
        // Called by the page once the account exists: tells a hosting page and shows the confirmation.
        function accountCreated() {
            if (window.parent !== window) window.parent.postMessage("accountCreated", "*");
            window.addEventListener("load", function () {
                document.getElementById("pnlEntry").style.display = "none";
                document.getElementById("created").style.display = "block";
            });
        }
    </script>
</head>
<body>
    <form id="Form1" runat="server">
        <p id="lblCustomMsg" runat="server"></p>
        <asp:Panel ID="pnlEntry" runat="server">
            <asp:Label ID="lblError" runat="server" />
            <label>E-mail address <asp:TextBox ID="txtEmailAddress" runat="server" /></label>
            <asp:RequiredFieldValidator ID="valEmailAddress" runat="server" ControlToValidate="txtEmailAddress" Display="Dynamic" ErrorMessage="Please enter your e-mail address." />
            <label>Confirm e-mail address <asp:TextBox ID="txtConfirmEmailAddress" runat="server" /></label>
            <asp:CompareValidator ID="valConfirmEmailAddress" runat="server" ControlToValidate="txtConfirmEmailAddress" ControlToCompare="txtEmailAddress" Display="Dynamic" ErrorMessage="The e-mail addresses do not match." />
            <label>Password <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></label>
            <asp:RequiredFieldValidator ID="valPassword" runat="server" ControlToValidate="txtPassword" Display="Dynamic" ErrorMessage="Please enter a password." />
            <label>Confirm password <asp:TextBox ID="txtConfirmPassword" runat="server" TextMode="Password" /></label>
            <asp:CompareValidator ID="valConfirmPassword" runat="server" ControlToValidate="txtConfirmPassword" ControlToCompare="txtPassword" Display="Dynamic" ErrorMessage="The passwords do not match." />
            <asp:CheckBox ID="chkSubscribe" runat="server" Text="Send me news and offers" />
            <asp:Button ID="btnSubmit" runat="server" Text="Create account" OnClick="btnSubmit_Click" />
        </asp:Panel>
        <p id="created" style="display: none">Your account has been created.</p>
    </form>
</body>
</html>
