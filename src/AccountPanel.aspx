<%@ Page Language="C#" AutoEventWireup="true" Inherits="MyAccount.AccountPanel" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Account</title></head>
<body>
    <form id="form" runat="server">
        <asp:Panel ID="pnlError" runat="server" Visible="false"><asp:Label ID="lblError" runat="server" /></asp:Panel>
        <asp:Panel ID="pnlSuccess" runat="server" Visible="false">Your account has been updated.</asp:Panel>
        <asp:Panel ID="pnlAuthenticated" runat="server">
            <label>First name <asp:TextBox ID="txtFirstName" runat="server" /></label>
            <asp:RequiredFieldValidator ID="valFirstName" runat="server" ControlToValidate="txtFirstName" Display="Dynamic" ErrorMessage="Please enter your first name." />
            <label>Last name <asp:TextBox ID="txtLastName" runat="server" /></label>
            <asp:RequiredFieldValidator ID="valLastName" runat="server" ControlToValidate="txtLastName" Display="Dynamic" ErrorMessage="Please enter your last name." />
            <label>E-mail address <asp:TextBox ID="txtEmail" runat="server" /></label>
            <asp:RequiredFieldValidator ID="valEmail" runat="server" ControlToValidate="txtEmail" Display="Dynamic" ErrorMessage="Please enter your e-mail address." />
            <asp:CheckBox ID="chkEmailSignup" runat="server" Text="Send me news and offers" />
            <asp:Button ID="btnSubmit" runat="server" Text="Save" OnClick="btnSubmit_Click" />
        </asp:Panel>
    </form>
</body>
</html>
