<%@ Page Language="C#" AutoEventWireup="true" ValidateRequest="false" Inherits="MyAccount.MyAccountHelper" %>
<form id="form1" runat="server" visible="false"></form>
