<%@ Page Language="C#" AutoEventWireup="true" Inherits="MyAccount.ViewOrderHistory" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Your orders</title>
    <script type="text/javascript">
        // Cancels a pre-paid code order through ViewOrderHistoryService.asmx and shows its answer.
        function confirmCancel(orderNumber) {
            if (!confirm("Cancel order " + orderNumber + "?")) return;
            var token = new URLSearchParams(location.search).get("token");
            fetch("ViewOrderHistoryService.asmx?action=cancel&orderNumber=" + encodeURIComponent(orderNumber)
                    + "&token=" + encodeURIComponent(token) + "&installationID=<%= accountToken?.token?.installationID %>")
                .then(function (response) { return response.json(); })
                .then(function (answer) { alert(answer.message); location.reload(); });
        }
    </script>
</head>
<body>
    <form id="form" runat="server">
        <h1>Your orders</h1>
        <asp:SqlDataSource ID="GridView1Source" runat="server" SelectCommand="AcctMgmt_GetOrderHistory" SelectCommandType="StoredProcedure" OnSelecting="Selecting">
            <SelectParameters><asp:Parameter Name="accountID" Type="String" /></SelectParameters>
        </asp:SqlDataSource>
        <asp:GridView ID="GridView1" runat="server" DataSourceID="GridView1Source" AutoGenerateColumns="false" EmptyDataText="You have no orders yet.">
            <Columns>
                <asp:TemplateField HeaderText="Order"><ItemTemplate><%# OrderDescription(Eval("orderNumber").ToString(), Eval("orderLine").ToString()) %></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="Status"><ItemTemplate><%# SetStatus((short)Eval("status"), (DateTime)Eval("shipTimestamp")) %></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="Shipping"><ItemTemplate><a href="<%# ShippingURL(Eval("orderNumber").ToString(), Eval("partnerOrderNumber").ToString(), Eval("orderItemResultXML").ToString(), Eval("vellevanSku").ToString()) %>"><%# ShippingDescription() %></a></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="Cancel"><ItemTemplate><a href="<%# CancelURL(Eval("orderNumber").ToString(), Eval("creationTimestamp").ToString(), Eval("orderLine").ToString()) %>"><%# CancelDescription(Eval("creationTimestamp").ToString(), Eval("orderLine").ToString()) %></a></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="Share"><ItemTemplate><%# ShareLink(Eval("orderLine").ToString(), Eval("vellevanSku").ToString(), Eval("projectTitle").ToString(), Eval("clientID").ToString()) %></ItemTemplate></asp:TemplateField>
                <asp:BoundField HeaderText="Product" DataField="productDescription" />
                <asp:BoundField HeaderText="Quantity" DataField="orderQuantity" />
            </Columns>
        </asp:GridView>
        <div id="preOrdersSpan" runat="server">
            <h2>Pre-orders</h2>
            <asp:SqlDataSource ID="GridView2Source" runat="server" SelectCommand="AcctMgmt_GetPreOrderHistory" SelectCommandType="StoredProcedure" OnSelecting="Selecting">
                <SelectParameters><asp:Parameter Name="accountID" Type="String" /></SelectParameters>
            </asp:SqlDataSource>
            <asp:GridView ID="GridView2" runat="server" DataSourceID="GridView2Source" AutoGenerateColumns="false" EmptyDataText="You have no pre-orders.">
                <Columns>
                    <asp:TemplateField HeaderText="Pre-order"><ItemTemplate><%# OrderDescription(Eval("orderNumber").ToString(), Eval("orderLine").ToString()) %></ItemTemplate></asp:TemplateField>
                    <asp:BoundField HeaderText="Product" DataField="productDescription" />
                    <asp:BoundField HeaderText="Quantity" DataField="itemQuantity" />
                    <asp:TemplateField HeaderText="Cancel"><ItemTemplate><a href="<%# CancelURL(Eval("orderNumber").ToString(), Eval("creationTimestamp").ToString(), Eval("orderLine").ToString(), true) %>"><%# CancelDescription(Eval("creationTimestamp").ToString(), Eval("orderLine").ToString(), true) %></a></ItemTemplate></asp:TemplateField>
                </Columns>
            </asp:GridView>
        </div>
        <div id="IDDOrdersSpan" runat="server">
            <h2>Pre-paid codes</h2>
            <asp:SqlDataSource ID="GridView3Source" runat="server" SelectCommand="AcctMgmt_GetIDDOrders" SelectCommandType="StoredProcedure" OnSelecting="Selecting">
                <SelectParameters><asp:Parameter Name="accountID" Type="String" /></SelectParameters>
            </asp:SqlDataSource>
            <asp:GridView ID="GridView3" runat="server" DataSourceID="GridView3Source" AutoGenerateColumns="false" DataKeyNames="orderNumber,orderLine"
                OnRowDataBound="GridView3_RowDataBound" OnRowCreated="GridView3_RowCreated" EmptyDataText="You have no pre-paid codes.">
                <Columns>
                    <asp:TemplateField HeaderText="Order"><ItemTemplate><asp:Literal ID="orderNumberLiteral" runat="server" /></ItemTemplate></asp:TemplateField>
                    <asp:BoundField HeaderText="Product" DataField="productDescription" />
                    <asp:TemplateField HeaderText="Quantity"><ItemTemplate><asp:Label ID="qtyLabel" runat="server" /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Codes"><ItemTemplate><asp:Label ID="codeLabel" runat="server" /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Expires"><ItemTemplate><asp:Label ID="expirationLabel" runat="server" /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Cancel">
                        <ItemTemplate>
                            <asp:HyperLink ID="cancelLink" runat="server" Visible="false" Text="Cancel" />
                            <asp:Label ID="canceledLabel" runat="server" Visible="false" />
                        </ItemTemplate>
                    </asp:TemplateField>
                </Columns>
            </asp:GridView>
        </div>
    </form>
</body>
</html>
