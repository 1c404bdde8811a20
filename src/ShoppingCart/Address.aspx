<%@ Page Language="C#" AutoEventWireup="true" Inherits="ShoppingCart.Address" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>Address</title>
    <script type="text/javascript" src="address.js"></script>
</head>
<body>
    <form id="AddressForm" runat="server">
        <h1 id="lblSubHeading" runat="server"></h1>
        <p id="lblSubHeadingMessage" runat="server"></p>
        <asp:Panel ID="pnlError" runat="server" Visible="false"><asp:Literal ID="litError" runat="server" /></asp:Panel>
        <p id="message"></p>
        <input id="labelID" runat="server" type="hidden" />
        <label>Title
            <select id="Ecom_ShipTo_Postal_Name_Prefix" runat="server">
                <option value=""></option><option>Mr.</option><option>Mrs.</option><option>Ms.</option><option>Dr.</option>
            </select>
        </label>
        <label>First name <asp:TextBox ID="Ecom_ShipTo_Postal_Name_First" runat="server" /></label>
        <label>Last name <asp:TextBox ID="Ecom_ShipTo_Postal_Name_Last" runat="server" /></label>
        <label>Address <asp:TextBox ID="Ecom_ShipTo_Postal_Street_Line1" runat="server" /></label>
        <label>Address line 2 <asp:TextBox ID="Ecom_ShipTo_Postal_Street_Line2" runat="server" /></label>
        <label>City <asp:TextBox ID="Ecom_ShipTo_Postal_City" runat="server" /></label>
        <label>Country <asp:DropDownList ID="ddlCountry" runat="server" onchange="loadStates()" /></label>
        <div id="Ecom_ShipTo_Postal_StateProvDiv" runat="server">State <asp:DropDownList ID="Ecom_ShipTo_Postal_StateProv" runat="server" /></div>
        <div id="Ecom_ShipTo_Postal_StateProvTextDiv" runat="server">State or region <asp:TextBox ID="Ecom_ShipTo_Postal_StateProvText" runat="server" /></div>
        <label>ZIP or postal code <asp:TextBox ID="Ecom_ShipTo_Postal_PostalCode" runat="server" /></label>
        <label>Phone <asp:TextBox ID="Ecom_ShipTo_Telecom_Phone_Number" runat="server" /></label>
        <asp:CheckBox ID="chkboxDefaultAddress" runat="server" Text="Make this my default address" />
        <asp:CheckBox ID="checkBillingShipping" runat="server" />
        <div>
            <asp:Label ID="lblPreferredShipping" runat="server" Text="Preferred shipping" />
            <asp:DropDownList ID="ddlShipMethod" runat="server"><asp:ListItem Value="0">Standard</asp:ListItem></asp:DropDownList>
            <asp:Image ID="Image3" runat="server" AlternateText="" /><asp:Image ID="Image4" runat="server" AlternateText="" /><asp:Image ID="Image5" runat="server" AlternateText="" />
        </div>
        <div id="paymentInfoDiv" runat="server">
            <h2 id="lblCCHeading" runat="server">Card</h2>
            <label>Card number <input id="cardNumber" runat="server" type="text" /></label>
            <label>Security code <input id="cardSecurityCode" runat="server" type="text" /></label>
            <label>Expires
                <select id="expiresMonth" runat="server">
                    <option>1</option><option>2</option><option>3</option><option>4</option><option>5</option><option>6</option>
                    <option>7</option><option>8</option><option>9</option><option>10</option><option>11</option><option>12</option>
                </select>
                <select id="expiresYear" runat="server"></select>
            </label>
        </div>
        <div id="btnOKDiv" runat="server">
            <img id="btnOK" runat="server" src="images/ok.jpg" alt="OK" onclick="saveAccountAddress()" />
        </div>
        <div id="btnBackDiv" runat="server"><img id="btnBack" runat="server" src="images/back.jpg" alt="Back" onclick="history.back()" /></div>
    </form>
</body>
</html>
