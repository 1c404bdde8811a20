<%@ Page Language="C#" AutoEventWireup="true" Inherits="MyAccount.UserLogin" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Sign in</title></head>
<body>
    <div id="divLogo" runat="server"><img src="Images/vellevan_logo.png" alt="Vellevan" /></div>
    <form id="form1" runat="server">
        <h1>Sign in</h1>
        <asp:Panel ID="pnlError" runat="server" Visible="false">The e-mail address or password is incorrect. Please try again.</asp:Panel>
        <label>E-mail address <asp:TextBox ID="txtEmailAddress" runat="server" /></label>
        <asp:RequiredFieldValidator ID="valEmailAddress" runat="server" ControlToValidate="txtEmailAddress" Display="Dynamic" ErrorMessage="Please enter your e-mail address." />
        <label>Password <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></label>
        <asp:RequiredFieldValidator ID="valPassword" runat="server" ControlToValidate="txtPassword" Display="Dynamic" ErrorMessage="Please enter your password." />
        <asp:Button ID="btnLogin" runat="server" Text="Sign in" OnClick="btnLogin_Click" />
        <p>New here? <asp:HyperLink ID="createAccountLink" runat="server" NavigateUrl="CreateAccount.aspx">Create an account</asp:HyperLink></p>
    </form>
</body>
</html>
