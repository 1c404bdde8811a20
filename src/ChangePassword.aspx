<%@ Page Language="C#" AutoEventWireup="true" Inherits="MyAccount.ChangePassword" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Change your password</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Change your password</h1>
        <asp:Panel ID="pnlError" runat="server" Visible="false"><asp:Label ID="lblError" runat="server" /></asp:Panel>
        <asp:Panel ID="pnlEntry" runat="server">
            <label>E-mail address <asp:TextBox ID="txtEmailAddress" runat="server" ReadOnly="true" /></label>
            <label>New password <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></label>
            <asp:RequiredFieldValidator ID="valPassword" runat="server" ControlToValidate="txtPassword" Display="Dynamic" ErrorMessage="Please enter a new password." />
            <label>Confirm new password <asp:TextBox ID="txtConfirmPassword" runat="server" TextMode="Password" /></label>
            <asp:CompareValidator ID="valConfirmPassword" runat="server" ControlToValidate="txtConfirmPassword" ControlToCompare="txtPassword" Display="Dynamic" ErrorMessage="The passwords do not match." />
            <asp:Button ID="btnSubmit" runat="server" Text="Change password" OnClick="btnSubmit_Click" />
        </asp:Panel>
        <asp:Panel ID="pnlResult" runat="server" Visible="false">Your password has been changed.</asp:Panel>
    </form>
</body>
</html>
