/*
 * Exercises the address and payment operations. Most tests post forms straight to
 * ShoppingCart/OrderHelper.aspx, where the ID field picks the operation, and read the XML it
 * answers. They then check the same data through the panel pages and the database. A label id
 * taken from one reply is fed into later requests to edit, list or remove the same record. One
 * test drives a real Chromium browser with Playwright, handing it the sign-in token as the
 * tokenData cookie so the browser acts as the same account.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Playwright;
using Xunit;

namespace MyAccount.Tests
{
    public class AddressTests
    {
        /// <summary>
        /// Posts the fields URL-encoded, as a browser form would, without loading any page first;
        /// the operation is chosen only by the ID field.
        /// </summary>
        private static async Task<string> OrderHelperAsync(HttpClient client, Dictionary<string, string> fields)
        {
            var response = await client.PostAsync("ShoppingCart/OrderHelper.aspx", new FormUrlEncodedContent(fields));
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Form for operation 4. A labelID of 0 with newAddress true adds a record, while an
        /// existing labelID with newAddress false edits that record. It is always sent as shipping,
        /// not billing.
        /// </summary>
        private static Dictionary<string, string> Address(string labelID, string first, string street, bool isDefault, bool newAddress) => new()
        {
            ["ID"] = "4", ["labelID"] = labelID, ["title"] = "Ms.", ["firstname"] = first, ["lastname"] = "Lee", ["address"] = street,
            ["address2"] = "", ["city"] = "Eugene", ["state"] = "Oregon", ["zipcode"] = "97401", ["countryisocode"] = "US",
            ["phone"] = "5415550100", ["shipping"] = "true", ["billing"] = "false", ["defaultAddress"] = isDefault ? "true" : "false",
            ["newAddress"] = newAddress ? "true" : "false", ["editingMode"] = "0"
        };

        /// <summary>
        /// Form for operation 2, a billing address with a card; it is always sent as new and as
        /// default, with editingMode 1 where the shipping form uses 0.
        /// </summary>
        private static Dictionary<string, string> Billing(string first, string card) => new()
        {
            ["ID"] = "2", ["labelID"] = "0", ["title"] = "", ["firstname"] = first, ["lastname"] = "Payer", ["address"] = "2 Oak",
            ["address2"] = "", ["city"] = "Salem", ["state"] = "Oregon", ["zipcode"] = "97301", ["countryisocode"] = "US",
            ["phone"] = "5035550100", ["defaultAddress"] = "true", ["card"] = card, ["expiresMonth"] = "4", ["expiresYear"] = "2030",
            ["newAddress"] = "true", ["editingMode"] = "1"
        };

        /// <summary>
        /// Answers the digits of the first labelID attribute, or an empty string when the XML has
        /// none, so a failed save shows up later as an empty id.
        /// </summary>
        private static string LabelID(string xml) => Regex.Match(xml, "labelID=\"(\\d+)\"").Groups[1].Value;

        [Fact]
        public async Task OrderHelperSavesANewAddressAndUpdatesItByLabelID()
        {
            var (client, email, _) = await Accounts.NewSignedInAsync();
            using (client)
            {
                string xml = await OrderHelperAsync(client, Address("0", "Ann", "1 Main St", true, true));
                Assert.Contains("status=\"SUCCESS\"><Recipient labelID=", xml);
                string id = LabelID(xml);
                // Reuses the id with newAddress false, so the server edits instead of adding; the
                // reply flags the new street, a PO box, with isPOBox 1.
                xml = await OrderHelperAsync(client, Address(id, "Anne", "PO Box 5", true, false));
                Assert.Contains($"<Recipient labelID=\"{id}\" label=\"\" name=\"Anne Lee\" address=\"PO Box 5\"", xml);
                Assert.Contains("isPOBox=\"1\"", xml);
                // A single row for the account shows the edit replaced the first record rather
                // than adding a second.
                Assert.Equal(1L, Site.Sql("SELECT COUNT(*) FROM AccountAddress a JOIN Account c ON c.id = a.accountID WHERE c.emailAddress = @e", ("@e", email)));
            }
        }

        [Fact]
        public async Task OrderHelperWithoutTheTokenCookieAnswersTheInvalidTokenXml()
        {
            using var client = Site.NewClient();
            // Four operations, the two saves, the shipping list and the delete, all answer the
            // same invalid-token XML with code 4 when the client has no cookie.
            foreach (string id in new[] { "2", "4", "9", "14" })
                Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\"?><result code=\"4\" status=\"WS_FAILURE_INVALID_TOKEN\"></result>",
                    await OrderHelperAsync(client, new Dictionary<string, string> { ["ID"] = id }));
        }

        [Fact]
        public async Task ABillingAddressKeepsTheCardEncryptedWithOnlyItsLastDigitsAsLabel()
        {
            var (client, _, _) = await Accounts.NewSignedInAsync();
            using (client)
            {
                // The reply masks the card as three groups of x followed by its last four digits.
                string xml = await OrderHelperAsync(client, Billing("Bill", "4111111111111111"));
                Assert.Contains("creditCard=\"xxxx-xxxx-xxxx-1111\"", xml);
                // The stored number must be non-empty and must not contain the card's leading
                // digits, which shows it is not stored as it was typed.
                string stored = (string)Site.Sql("SELECT creditCardNumber FROM BillingAddress WHERE id = @id", ("@id", LabelID(xml)));
                Assert.False(string.IsNullOrEmpty(stored));
                Assert.DoesNotContain("4111", stored);
                Assert.Equal("xxxx-xxxx-xxxx-1111", Site.Sql("SELECT creditCardLabel FROM BillingAddress WHERE id = @id", ("@id", LabelID(xml))));

                // Operation 3 lists the states of a country; for a country without a list of
                // states, the reply holds one entry named "*".
                Assert.Contains("<State name=\"Oregon\" />", await client.GetStringAsync("ShoppingCart/OrderHelper.aspx?ID=3&country=US"));
                Assert.Contains("<State name=\"*\" />", await client.GetStringAsync("ShoppingCart/OrderHelper.aspx?ID=3&country=GB"));
            }
        }

        [Fact]
        public async Task PaymentOptionsAreSavedListedAndRemoved()
        {
            var (client, _, _) = await Accounts.NewSignedInAsync();
            using (client)
            {
                string xml = await OrderHelperAsync(client, new Dictionary<string, string>
                {
                    ["ID"] = "8", ["paymentID"] = "0", ["card"] = "5500000000000004", ["expiresMonth"] = "1", ["expiresYear"] = "2031",
                    ["defaultPayment"] = "true", ["newPaymentOption"] = "true"
                });
                // The new payment option's id is read from the id element that precedes the masked
                // card, and an empty match means the save failed.
                string id = Regex.Match(xml, "<id>(\\d+)</id><creditCard>xxxx-xxxx-xxxx-0004</creditCard>").Groups[1].Value;
                Assert.NotEqual("", id);
                // Operation 7 lists payment options; the one just saved shows its expiry and
                // isDefault 1 because defaultPayment was true.
                Assert.Contains($"<PaymentOption id=\"{id}\" creditCard=\"xxxx-xxxx-xxxx-0004\" expiresMonth=\"1\" expiresYear=\"2031\" isDefault=\"1\" />",
                    await client.GetStringAsync("ShoppingCart/OrderHelper.aspx?ID=7"));
                // Operation 10 removes by paymentID; the account had only this option, so the list
                // afterwards has none.
                Assert.Contains("status=\"SUCCESS\"", await client.GetStringAsync("ShoppingCart/OrderHelper.aspx?ID=10&paymentID=" + id));
                Assert.DoesNotContain("PaymentOption", await client.GetStringAsync("ShoppingCart/OrderHelper.aspx?ID=7"));
            }
        }

        [Fact]
        public async Task AddressesAreListedAndRemovedByMode()
        {
            var (client, _, _) = await Accounts.NewSignedInAsync();
            using (client)
            {
                // One shipping and one billing record are saved so that each delete mode can be
                // checked.
                string shippingID = LabelID(await OrderHelperAsync(client, Address("0", "Ann", "1 Main St", false, true)));
                string billingID = LabelID(await OrderHelperAsync(client, Billing("Bill", "4111111111111111")));
                Assert.Contains($"<Recipient labelID=\"{shippingID}\"", await client.GetStringAsync("ShoppingCart/OrderHelper.aspx?ID=9"));

                // Operation 14 deletes by labelID, with mode 0 for shipping and mode 1 for
                // billing; operation 9 lists the shipping addresses.
                Assert.Contains("status=\"SUCCESS\"", await client.GetStringAsync($"ShoppingCart/OrderHelper.aspx?ID=14&mode=0&labelID={shippingID}"));
                Assert.DoesNotContain("Recipient", await client.GetStringAsync("ShoppingCart/OrderHelper.aspx?ID=9"));
                Assert.Contains("status=\"SUCCESS\"", await client.GetStringAsync($"ShoppingCart/OrderHelper.aspx?ID=14&mode=1&labelID={billingID}"));
                Assert.Equal(0L, Site.Sql("SELECT COUNT(*) FROM BillingAddress WHERE id = @id", ("@id", billingID)));
                // Deleting the same billing id a second time finds no row and answers an error
                // text instead of success.
                Assert.Contains("Error Deleting Record", await client.GetStringAsync($"ShoppingCart/OrderHelper.aspx?ID=14&mode=1&labelID={billingID}"));
            }
        }

        /// <summary>
        /// Turns HTML into plain text for matching: each tag becomes a space, then each run of
        /// whitespace becomes one space, so a first and last name split across tags read as two
        /// words with one space between.
        /// </summary>
        private static string Text(string html) => Regex.Replace(Regex.Replace(html, "<[^>]+>", " "), "\\s+", " ");

        [Fact]
        public async Task ShippingPanelListsTheDefaultFirstAndRemovesAnAddress()
        {
            var (client, _, _) = await Accounts.NewSignedInAsync();
            using (client)
            {
                // Saves a default address and then a newer non-default one, so the listing can
                // show that the default comes first although it is older.
                string defaultID = LabelID(await OrderHelperAsync(client, Address("0", "Dee", "1 First St", true, true)));
                await OrderHelperAsync(client, Address("0", "Newer", "2 Second St", false, true));
                string html = await client.GetStringAsync("ShippingPanel.aspx");
                Assert.Matches("Dee Lee .*Newer Lee", Text(html));

                // Control name prefix of the first repeated address row (ctl00); its remove button
                // and hidden address id are posted under it.
                const string remove = "rptShippingAddress$ctl00$shippingAddress$address$";
                // Overriding the hidden id with one that matches no address makes the remove fail
                // with a locating message.
                html = await (await Site.PostBackAsync(client, "ShippingPanel.aspx", html, null, new Dictionary<string, string>
                {
                    ["__EVENTTARGET"] = remove + "btnRemove", [remove + "hidAddressID"] = "999999"
                })).Content.ReadAsStringAsync();
                Assert.Contains("There was a problem locating your address.", html);

                // The page is reloaded so the next post-back starts from a fresh render; with no
                // id overridden, the first row is removed, and the checks show it is the default
                // address.
                html = await client.GetStringAsync("ShippingPanel.aspx");
                html = await (await Site.PostBackAsync(client, "ShippingPanel.aspx", html, null,
                    new Dictionary<string, string> { ["__EVENTTARGET"] = remove + "btnRemove" })).Content.ReadAsStringAsync();
                Assert.DoesNotContain("Dee Lee", Text(html));
                Assert.Contains("Newer Lee", Text(html));
                // Removing the default address also removes its row from the default-shipping link
                // table.
                Assert.Equal(0L, Site.Sql("SELECT COUNT(*) FROM AccountDefaultShippingAddress WHERE accountAddressID = @id", ("@id", defaultID)));
            }
        }

        [Fact]
        public async Task BillingPanelListsTheCardLabelAndRemovesAnAddress()
        {
            var (client, _, _) = await Accounts.NewSignedInAsync();
            using (client)
            {
                await OrderHelperAsync(client, Billing("Bill", "4111111111111111"));
                string html = await client.GetStringAsync("BillingPanel.aspx");
                // The billing row shows the name and the masked card label once tags are stripped.
                Assert.Contains("Bill Payer Card: xxxx-xxxx-xxxx-1111", Text(html));
                // The first billing row's remove link is fired as the event target.
                html = await (await Site.PostBackAsync(client, "BillingPanel.aspx", html, null, new Dictionary<string, string>
                {
                    ["__EVENTTARGET"] = "rptBillingAddress$ctl00$billingAddress$address$btnRemove"
                })).Content.ReadAsStringAsync();
                Assert.DoesNotContain("Bill Payer", Text(html));
            }
        }

        [Fact]
        public async Task TheAddressPageShowsANewFormAnAddressToEditOrTheFirstAddressTexts()
        {
            var (client, _, _) = await Accounts.NewSignedInAsync();
            using (client)
            {
                // mode=0 means shipping; the installation id is needed as well, and without it the
                // page answers with Invalid parameters, as the last check shows.
                const string page = "ShoppingCart/Address.aspx?installationID=0123456789abcdef0123456789abcdef&mode=0";
                string html = await client.GetStringAsync(page);
                Assert.Contains("Add Shipping Address", html);
                // A new form preselects the United States and lists its states with none of them
                // selected.
                Assert.Contains("<option selected=\"selected\" value=\"US\">United States</option>", html);
                Assert.Contains("<option value=\"Oregon\">Oregon</option>", html);

                string id = LabelID(await OrderHelperAsync(client, Address("0", "Ann", "1 Main St", false, true)));
                // Adding id opens the saved record for editing, with its street and state filled
                // in.
                html = await client.GetStringAsync(page + "&id=" + id);
                Assert.Contains("Edit Shipping Address", html);
                Assert.Contains("value=\"1 Main St\"", html);
                Assert.Contains("<option selected=\"selected\" value=\"Oregon\">Oregon</option>", html);

                // isFirst=1 swaps in the welcome text shown for an account's first address.
                Assert.Contains("Welcome! Get started by entering a shipping address.", await client.GetStringAsync(page + "&isFirst=1"));
                Assert.Contains("<p id=\"ErrorMessage\">Invalid parameters.</p>", await client.GetStringAsync("ShoppingCart/Address.aspx?mode=0"));
            }
        }

        /// <summary>Fills Address.aspx (the query after installationID) in the browser, ticks the default box and saves with OK.</summary>
        private static async Task SaveOnAddressPageAsync(IPage page, string query, string city, string card = null)
        {
            // The relative path resolves against the BaseURL set on the browser context.
            await page.GotoAsync("ShoppingCart/Address.aspx?installationID=0123456789abcdef0123456789abcdef&" + query);
            await page.FillAsync("#Ecom_ShipTo_Postal_Name_First", "Bea");
            await page.FillAsync("#Ecom_ShipTo_Postal_Name_Last", "Payer");
            await page.FillAsync("#Ecom_ShipTo_Postal_Street_Line1", "3 Elm");
            await page.FillAsync("#Ecom_ShipTo_Postal_City", city);
            await page.FillAsync("#Ecom_ShipTo_Postal_PostalCode", "97301");
            await page.SelectOptionAsync("#Ecom_ShipTo_Postal_StateProv", "Oregon");
            // Card fields are filled only for billing saves that pass a card, always with the same
            // expiry month and year.
            if (card != null)
            {
                await page.FillAsync("#cardNumber", card);
                await page.SelectOptionAsync("#expiresMonth", "5");
                await page.SelectOptionAsync("#expiresYear", "2031");
            }
            // The default box is ticked on every save, so each saved address claims the account's
            // default of its kind.
            await page.CheckAsync("#chkboxDefaultAddress");
            // The URL is captured before the click so the wait below can notice the navigation
            // that follows a save; a save that stays on the page makes the wait time out.
            string url = page.Url;
            await page.ClickAsync("#btnOK");
            await page.WaitForURLAsync(u => u != url); // the page goes back once the address is saved
        }

        [Fact]
        public async Task TheAddressPageSavesBillingAddressesWithTheCardAndTheDefaultMarkInTheBrowser()
        {
            // The HTTP client served only to create the account and get its token; it is disposed
            // and the browser signs in with the token alone.
            var (client, email, token) = await Accounts.NewSignedInAsync();
            client.Dispose();
            using var playwright = await Playwright.CreateAsync();
            // Chromium is launched from a fixed system path instead of a browser downloaded by
            // Playwright.
            await using var browser = await playwright.Chromium.LaunchAsync(new() { ExecutablePath = "/usr/lib/chromium/chromium" });
            var context = await browser.NewContextAsync(new() { BaseURL = Site.BaseUrl });
            // Setting the tokenData cookie for the site URL gives the browser the same signed-in
            // account the token belongs to.
            await context.AddCookiesAsync(new[] { new Cookie { Name = "tokenData", Value = token, Url = Site.BaseUrl } });
            var page = await context.NewPageAsync();
            // Reads one column of a billing row as text; the ?. yields null when Site.Sql answers
            // null.
            string Stored(string column, string id) => Site.Sql($"SELECT {column} FROM BillingAddress WHERE id = @id", ("@id", id))?.ToString();

            // The first billing save passes a card; the record is then found by joining to the
            // account, which works because it is the account's only billing row.
            await SaveOnAddressPageAsync(page, "mode=1&isFirst=1", "Salem", "4111111111111111");
            string first = Site.Sql("SELECT b.id FROM BillingAddress b JOIN Account a ON a.id = b.accountID WHERE a.emailAddress = @e", ("@e", email)).ToString();
            Assert.Equal("xxxx-xxxx-xxxx-1111", Stored("creditCardLabel", first));
            Assert.DoesNotContain("4111", Stored("creditCardNumber", first));

            // A second billing address without a card; the panel lists it above the first, since
            // it was saved last with the default box ticked.
            await SaveOnAddressPageAsync(page, "mode=1", "Bend");
            await page.GotoAsync("BillingPanel.aspx");
            Assert.Matches("Bea Payer Card: .*Bend.*Bea Payer Card: xxxx-xxxx-xxxx-1111 .*Salem", Text(await page.ContentAsync()));

            // The stored card text is kept before the first record is edited without a card, so
            // the check below can show the edit left the card and expiry unchanged.
            string number = Stored("creditCardNumber", first);
            await SaveOnAddressPageAsync(page, "mode=1&id=" + first, "Portland");
            Assert.Equal(("Portland", number, "xxxx-xxxx-xxxx-1111", "5", "2031"), (Stored("city", first), Stored("creditCardNumber", first),
                Stored("creditCardLabel", first), Stored("expiresMonth", first), Stored("expiresYear", first)));
            // Saving the first record again with the default box ticked makes it the account's
            // default billing address once more.
            Assert.Equal(first, Site.Sql("SELECT d.accountAddressID FROM AccountDefaultBillingAddress d JOIN Account a ON a.id = d.accountID WHERE a.emailAddress = @e", ("@e", email)).ToString());

            // mode=0 saves a shipping address, stored as shipping and not billing and linked as
            // default, hence 1 0 1.
            await SaveOnAddressPageAsync(page, "mode=0", "Eugene");
            Assert.Equal("1 0 1", Site.Sql("SELECT CONCAT_WS(' ', a.isShipping, a.isBilling, d.accountID IS NOT NULL) FROM AccountAddress a " +
                "JOIN Account c ON c.id = a.accountID LEFT JOIN AccountDefaultShippingAddress d ON d.accountAddressID = a.id WHERE c.emailAddress = @e", ("@e", email)));
        }

        [Fact]
        public async Task TheBillingAddressPageCopiesTheOnlyShippingAddressOrShowsTheCard()
        {
            var (client, _, _) = await Accounts.NewSignedInAsync();
            using (client)
            {
                // With exactly one shipping address saved, a new billing form is pre-filled from
                // it.
                const string page = "ShoppingCart/BillingAddress.aspx?installationID=0123456789abcdef0123456789abcdef";
                await OrderHelperAsync(client, Address("0", "Ann", "1 Main St", false, true));
                string html = await client.GetStringAsync(page);
                Assert.Contains("Add Billing Address", html);
                Assert.Contains("value=\"1 Main St\"", html);

                string id = LabelID(await OrderHelperAsync(client, Billing("Bill", "4111111111111111")));
                html = await client.GetStringAsync(page + "&id=" + id);
                Assert.Contains("Edit Billing Address", html);
                Assert.Contains("value=\"xxxx-xxxx-xxxx-1111\"", html);
                // The saved expiry month and year come back preselected in their drop-downs.
                Assert.Contains("<option selected=\"selected\" value=\"4\">4</option>", html);
                Assert.Contains("<option selected=\"selected\" value=\"2030\">2030</option>", html);
            }
        }
    }
}
