// The address forms of Address.aspx and BillingAddress.aspx: states for the chosen country, and OK, which
// sends the form to OrderHelper.aspx (ID=4 for an account address, ID=2 for a billing address) and shows its answer.
function field(id) { return document.getElementById(id); }

function cardFields() {
    return { card: field("cardNumber").value, expiresMonth: field("expiresMonth").value, expiresYear: field("expiresYear").value };
}

// Address.aspx's OK: with the card fields shown (a first billing address), a billing address with its card (ID=2);
// else an account address of the page's mode (0 shipping, else billing), and of the other use too where the box says so.
function saveAccountAddress() {
    if (field("cardNumber")) return saveAddress(2, cardFields());
    var billing = Number(new URLSearchParams(location.search).get("mode")) !== 0;
    var both = !!field("checkBillingShipping") && field("checkBillingShipping").checked;
    saveAddress(4, { shipping: !billing || both, billing: billing || both });
}

function loadStates() {
    fetch("OrderHelper.aspx?ID=3&country=" + encodeURIComponent(field("ddlCountry").value))
        .then(function (response) { return response.text(); })
        .then(function (xml) {
            var names = Array.from(new DOMParser().parseFromString(xml, "text/xml").getElementsByTagName("State"))
                .map(function (s) { return s.getAttribute("name"); });
            var freeText = names.length === 1 && names[0] === "*";
            field("Ecom_ShipTo_Postal_StateProvDiv").style.display = freeText ? "none" : "";
            field("Ecom_ShipTo_Postal_StateProvTextDiv").style.display = freeText ? "" : "none";
            var select = field("Ecom_ShipTo_Postal_StateProv");
            select.innerHTML = "";
            if (!freeText) [""].concat(names).forEach(function (n) { select.add(new Option(n, n)); });
        });
}

function saveAddress(id, extra) {
    var stateSelect = field("Ecom_ShipTo_Postal_StateProvDiv").style.display === "none";
    var values = {
        ID: id, labelID: field("labelID").value, title: field("Ecom_ShipTo_Postal_Name_Prefix").value,
        firstname: field("Ecom_ShipTo_Postal_Name_First").value, lastname: field("Ecom_ShipTo_Postal_Name_Last").value,
        address: field("Ecom_ShipTo_Postal_Street_Line1").value, address2: field("Ecom_ShipTo_Postal_Street_Line2").value,
        city: field("Ecom_ShipTo_Postal_City").value, zipcode: field("Ecom_ShipTo_Postal_PostalCode").value,
        state: stateSelect ? field("Ecom_ShipTo_Postal_StateProvText").value : field("Ecom_ShipTo_Postal_StateProv").value,
        countryisocode: field("ddlCountry").value, phone: field("Ecom_ShipTo_Telecom_Phone_Number").value,
        defaultAddress: field("chkboxDefaultAddress").checked, newAddress: Number(field("labelID").value) <= 0,
        editingMode: new URLSearchParams(location.search).get("mode") || "1"
    };
    Object.assign(values, extra);
    fetch("OrderHelper.aspx", { method: "POST", body: new URLSearchParams(values) })
        .then(function (response) { return response.text(); })
        .then(function (xml) {
            var saved = /status="SUCCESS"/.test(xml);
            field("message").textContent = saved ? "Your address has been saved." : "Sorry, your address could not be saved.";
            if (saved) history.back();
        });
}
