<%@ Page Language="C#" AutoEventWireup="true" Inherits="MyAccount.AccountStep2" %>
<%@ Register TagPrefix="uc" TagName="DatePanel" Src="~/DatePanel.ascx" %>
<%@ Register TagPrefix="uc" TagName="DateList" Src="~/DateList.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>About you</title>
    <script type="text/javascript">
        // Called once the details are saved: back to the site after the success message has been seen.
        function onSuccess(url) {
            setTimeout(function () { window.top.location.href = url; }, 3000);
        }
    </script>
</head>
<body>
    <form id="form" runat="server">
        <asp:Panel ID="pnlError" runat="server" Visible="false"><asp:Label ID="lblError" runat="server" /></asp:Panel>
        <asp:Panel ID="pnlSuccess" runat="server" Visible="false">Thank you, your details have been saved.</asp:Panel>
        <asp:Panel ID="pnlAuthenticated" runat="server">
            <label>Gender
                <asp:DropDownList ID="ddlGender" runat="server">
                    <asp:ListItem Value="">Select</asp:ListItem>
                    <asp:ListItem Value="1">Female</asp:ListItem>
                    <asp:ListItem Value="2">Male</asp:ListItem>
                </asp:DropDownList>
            </label>
            <uc:DatePanel ID="dtpBirthday" runat="server" Label="Birthday" />
            <uc:DateList ID="dtlChildren" runat="server" ItemLabel="child's birthday"
                NewLabel="Add your children's birthdays" AdditionalLabel="Add another child" />
            <p>What do you like to make?</p>
            <asp:CheckBoxList ID="cblProducts" runat="server">
                <asp:ListItem Value="0">Photo books</asp:ListItem>
                <asp:ListItem Value="1">Cards</asp:ListItem>
                <asp:ListItem Value="2">Calendars</asp:ListItem>
                <asp:ListItem Value="3">Panels</asp:ListItem>
                <asp:ListItem Value="4">Prints</asp:ListItem>
                <asp:ListItem Value="5">Posters</asp:ListItem>
                <asp:ListItem Value="6">Canvas</asp:ListItem>
            </asp:CheckBoxList>
            <asp:Button ID="btnSubmit" runat="server" Text="Save" OnClick="btnSubmit_Click" />
        </asp:Panel>
    </form>
</body>
</html>
