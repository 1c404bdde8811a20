<%@ Control Language="C#" AutoEventWireup="true" Inherits="MyAccount.DatePanel" %>
<asp:Label ID="lblLabel" runat="server" />
<asp:DropDownList ID="ddlMonth" runat="server" />
<asp:DropDownList ID="ddlDay" runat="server" />
<asp:DropDownList ID="ddlYear" runat="server" />
