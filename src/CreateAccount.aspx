<%@ Page Language="C#" AutoEventWireup="true" Inherits="MyAccount.CreateAccount" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Create an account</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Create an account</h1>
        <asp:Panel ID="pnlError" runat="server" Visible="false">Sorry, that e-mail address already has an account. Please sign in or use another address.</asp:Panel>
        <label>First name <asp:TextBox ID="txtFirstname" runat="server" /></label>
        <asp:RequiredFieldValidator ID="valFirstname" runat="server" ControlToValidate="txtFirstname" Display="Dynamic" ErrorMessage="Please enter your first name." />
        <label>Last name <asp:TextBox ID="txtLastName" runat="server" /></label>
        <asp:RequiredFieldValidator ID="valLastName" runat="server" ControlToValidate="txtLastName" Display="Dynamic" ErrorMessage="Please enter your last name." />
        <label>E-mail address <asp:TextBox ID="txtEmailAddress" runat="server" /></label>
        <asp:RequiredFieldValidator ID="valEmailAddress" runat="server" ControlToValidate="txtEmailAddress" Display="Dynamic" ErrorMessage="Please enter your e-mail address." />
        <label>Password <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></label>
        <asp:RequiredFieldValidator ID="valPassword" runat="server" ControlToValidate="txtPassword" Display="Dynamic" ErrorMessage="Please enter a password." />
        <asp:Button ID="btnSubmit" runat="server" Text="Create account" OnClick="btnSubmit_Click" />
        <p>Have an account? <asp:HyperLink ID="loginAccountLink" runat="server" NavigateUrl="UserLogin.aspx">Sign in</asp:HyperLink></p>
    </form>
</body>
</html>
