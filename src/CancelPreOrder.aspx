<%@ Page Language="C#" AutoEventWireup="true" Inherits="MyAccount.CancelPreOrder" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Cancel your pre-order</title></head>
<body>
    <form id="Form1" runat="server">
        <h1 id="PreOrderTitle" runat="server">Cancel Pre-Order</h1>
        <asp:Panel ID="ConfirmCancel" runat="server">
            <table><tr><td><asp:Label ID="ProductDescription" runat="server" /></td><td><asp:Label ID="OrderQuantity" runat="server" /></td></tr></table>
            <p>Why do you want to cancel it?</p>
            <asp:SqlDataSource ID="ReasonSource" runat="server" ConnectionString="<%$ ConnectionStrings:VellevanX %>"
                SelectCommand="AcctMgmt_GetCancellationReasons" SelectCommandType="StoredProcedure" />
            <asp:RadioButtonList ID="rblReason" runat="server" DataSourceID="ReasonSource" DataTextField="description" DataValueField="id" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="rblReason" Display="Dynamic" ErrorMessage="Please choose a reason." />
            <asp:TextBox ID="txtReason" runat="server" TextMode="MultiLine" />
            <asp:Label ID="ReasonMsg" runat="server" Visible="false" Text="Please tell us your reason." />
            <asp:Button ID="Button1" runat="server" Text="Cancel my pre-order" OnClick="SubmitCancel" />
        </asp:Panel>
        <asp:Label ID="lblCancel0" runat="server" Visible="false" Text="Your %preOrderType% has been cancelled." />
        <asp:Label ID="lblBasePreorder" runat="server" Visible="false" />
        <asp:Label ID="lblRefund" runat="server" Visible="false" Text="Your payment will be refunded." />
        <asp:Label ID="lblPromo" runat="server" Visible="false" Text="The promotion you used is available for your next order." />
        <asp:Label ID="lblCancel1" runat="server" Visible="false" Text="A confirmation e-mail is on its way." />
        <asp:Label ID="TooLate" runat="server" Visible="false" Text="Sorry, this pre-order was cancelled by the yearbook's adviser." />
        <asp:Label ID="HasChilds" runat="server" Visible="false" Text="Please cancel these pre-orders first:<br/>%childPreOrders%" />
        <asp:Label ID="NotFound" runat="server" Visible="false" Text="Sorry, this pre-order can no longer be found." />
        <asp:Label ID="CancelFailed" runat="server" Visible="false">Sorry, we could not cancel your pre-order. Please contact <%= supportEmail %>.</asp:Label>
        <asp:Label ID="RefundFailed" runat="server" Visible="false">Your pre-order was cancelled, but we could not refund it. Please contact <%= supportEmail %>.</asp:Label>
    </form>
</body>
</html>
