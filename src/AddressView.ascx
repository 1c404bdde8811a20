<%@ Control Language="C#" AutoEventWireup="true" Inherits="MyAccount.AddressView" %>
<asp:HiddenField ID="hidAddressID" runat="server" />
<div><asp:Literal ID="litAddress1" runat="server" /></div>
<asp:Panel ID="pnlAddress2" runat="server"><asp:Literal ID="litAddress2" runat="server" /></asp:Panel>
<div><asp:Literal ID="litCity" runat="server" />, <asp:Literal ID="litState" runat="server" /> <asp:Literal ID="litZip" runat="server" /></div>
<asp:Panel ID="pnlPhonePretty" runat="server">(<asp:Literal ID="litPhone1" runat="server" />) <asp:Literal ID="litPhone2" runat="server" />-<asp:Literal ID="litPhone3" runat="server" /></asp:Panel>
<asp:Panel ID="pnlPhonePlain" runat="server"><asp:Literal ID="litPhone" runat="server" /></asp:Panel>
<asp:LinkButton ID="btnEdit" runat="server" Visible="<%# AllowEdit %>" CausesValidation="false">Edit</asp:LinkButton>
<asp:LinkButton ID="btnRemove" runat="server" CausesValidation="false" OnClick="btnRemove_Click">Remove</asp:LinkButton>
