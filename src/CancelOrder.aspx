<%@ Page Language="C#" AutoEventWireup="true" Inherits="MyAccount.CancelOrder" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Cancel your order</title></head>
<body>
    <div id="header" runat="server"><img src="Images/vellevan_logo.png" alt="Vellevan" /></div>
    <form id="Form1" runat="server">
        <h1>Cancel your order</h1>
        <div id="cancelForm" runat="server">
            <asp:Panel ID="ConfirmCancel" runat="server">
                <p>Your order: <asp:Label ID="ProductDescription" runat="server" /></p>
                <p>Why do you want to cancel it?</p>
                <asp:SqlDataSource ID="ReasonSource" runat="server" ConnectionString="<%$ ConnectionStrings:VellevanX %>"
                    SelectCommand="AcctMgmt_GetCancellationReasons" SelectCommandType="StoredProcedure" />
                <asp:RadioButtonList ID="rblReason" runat="server" DataSourceID="ReasonSource" DataTextField="description" DataValueField="id" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="rblReason" Display="Dynamic" ErrorMessage="Please choose a reason." />
                <asp:TextBox ID="txtReason" runat="server" TextMode="MultiLine" />
                <asp:Label ID="ReasonMsg" runat="server" Visible="false" Text="Please tell us your reason." />
                <asp:Button ID="btnCancel" runat="server" Text="Cancel my order" OnClick="SubmitCancel" />
            </asp:Panel>
        </div>
        <div id="cancelMessages" runat="server" visible="false">
            <asp:Label ID="lblCancel0" runat="server" Visible="false" Text="Your order has been cancelled." />
            <asp:Label ID="lblRefund" runat="server" Visible="false" Text="Your payment will be refunded." />
            <asp:Label ID="lblPromo" runat="server" Visible="false" Text="The promotion you used is available for your next order." />
            <asp:Label ID="lblCancel1" runat="server" Visible="false" Text="A confirmation e-mail is on its way." />
            <asp:Label ID="TooLate" runat="server" Visible="false" Text="Sorry, your order is already in production and can no longer be cancelled." />
            <asp:Label ID="NotFound" runat="server" Visible="false" Text="Sorry, we could not find that order." />
            <asp:Label ID="CancelFailed" runat="server" Visible="false">Sorry, we could not cancel your order. Please contact <%= supportEmail %>.</asp:Label>
            <asp:Label ID="RefundFailed" runat="server" Visible="false">Your order was cancelled, but we could not refund it. Please contact <%= supportEmail %>.</asp:Label>
        </div>
    </form>
</body>
</html>
