<%@ Page Language="C#" AutoEventWireup="true" Inherits="MyAccount.PasswordPanel" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Password</title></head>
<body>
    <form id="form" runat="server">
        <asp:Panel ID="pnlError" runat="server" Visible="false"><asp:Literal ID="litError" runat="server" /></asp:Panel>
        <asp:Panel ID="pnlSuccess" runat="server" Visible="false">Your password has been updated.</asp:Panel>
        <asp:Panel ID="pnlAuthenticated" runat="server">
            <label>Current password <asp:TextBox ID="txtOldPassword" runat="server" TextMode="Password" /></label>
            <asp:RequiredFieldValidator ID="valOldPassword" runat="server" ControlToValidate="txtOldPassword" Display="Dynamic" ErrorMessage="Please enter your current password." />
            <label>New password <asp:TextBox ID="txtNewPassword" runat="server" TextMode="Password" /></label>
            <asp:RequiredFieldValidator ID="valNewPassword" runat="server" ControlToValidate="txtNewPassword" Display="Dynamic" ErrorMessage="Please enter a new password." />
            <label>Confirm new password <asp:TextBox ID="txtConfirmPassword" runat="server" TextMode="Password" /></label>
            <asp:CompareValidator ID="valConfirmPassword" runat="server" ControlToValidate="txtConfirmPassword" ControlToCompare="txtNewPassword" Display="Dynamic" ErrorMessage="The passwords do not match." />
            <asp:Button ID="btnSubmit" runat="server" Text="Update password" OnClick="btnSubmit_Click" />
        </asp:Panel>
    </form>
</body>
</html>
