<%@ Page Language="C#" AutoEventWireup="true" Inherits="MyAccount.ChangeEmail" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Change your e-mail address</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Change your e-mail address</h1>
        <asp:Panel ID="pnlError" runat="server" Visible="false"><asp:Label ID="lblError" runat="server" /></asp:Panel>
        <asp:Panel ID="pnlEntry" runat="server">
            <label>Current e-mail address <asp:TextBox ID="txtOldEmail" runat="server" ReadOnly="true" /></label>
            <label>New e-mail address <asp:TextBox ID="txtEmail" runat="server" /></label>
            <asp:RequiredFieldValidator ID="valEmail" runat="server" ControlToValidate="txtEmail" Display="Dynamic" ErrorMessage="Please enter the new e-mail address." />
            <label>First name <asp:TextBox ID="txtFirstName" runat="server" /></label>
            <label>Last name <asp:TextBox ID="txtLastName" runat="server" /></label>
            <asp:Button ID="btnSubmit" runat="server" Text="Change e-mail address" OnClick="btnSubmit_Click" />
        </asp:Panel>
        <asp:Panel ID="pnlResult" runat="server" Visible="false">Your e-mail address has been changed.</asp:Panel>
    </form>
</body>
</html>
