<%@ Page Language="C#" AutoEventWireup="true" Inherits="MyAccount.VoucherCheck" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Check your voucher code</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Check your <%# voucherLabel %> code</h1>
        <a href="<%# voucherImageUrl %>"><asp:Image ID="imgExample" runat="server" AlternateText="Example voucher" /></a>
        <asp:Label ID="lblInstructions" runat="server" />
        <asp:TextBox ID="txtCode" runat="server" />
        <asp:RequiredFieldValidator ID="valCode" runat="server" ControlToValidate="txtCode" Display="Dynamic"
            ErrorMessage="Please enter your code." />
        <asp:RegularExpressionValidator ID="valCodeLength" runat="server" ControlToValidate="txtCode" Display="Dynamic"
            ValidationExpression="\s*\S.{2,}" ErrorMessage="Please enter your whole code." />
        <asp:Panel ID="panCaptcha" runat="server">
            <asp:HiddenField ID="hidCaptcha" runat="server" />
            <asp:Image ID="imgCaptcha" runat="server" AlternateText="Captcha" />
            <asp:TextBox ID="txtCaptcha" runat="server" />
            <asp:Label ID="lblCaptchaFailed" runat="server" Visible="false" Text="The text did not match the picture. Please try again." />
        </asp:Panel>
        <asp:Button ID="btnGO" runat="server" Text="Check" OnClick="btnGO_Click" />
        <asp:Panel ID="panValidPrefix" runat="server" Visible="false">
            This code can be used for: <asp:Label ID="lblValidProducts" runat="server" />
        </asp:Panel>
        <asp:Label ID="lblInvalidPrefix" runat="server" Visible="false" Text="Sorry, that is not a valid code prefix." />
        <asp:Button ID="btnReset" runat="server" Text="Check another code" Visible="false" CausesValidation="false" OnClick="btnReset_Click" />
    </form>
</body>
</html>
