/*
 * Tests cancelling orders and pre-orders through the CancelOrder and CancelPreOrder pages, a JSON
 * cancel service and a JSON orders API. Each test seeds orders, payments and extra rows under a
 * new account using the Orders helper and Site.Sql. Results are then read back from the order
 * status columns, the Refund table, the e-mail queue and a tax cancellation log under
 * Site.RunFolder. Refund checks go through the Refund helper, which reduces all refund rows of an
 * order to status and result text in id order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace MyAccount.Tests
{
    public class CancellationTests
    {
        /// <summary>
        /// Loads the form, then posts the reason choice and the free text with the given button;
        /// the text is empty unless given.
        /// </summary>
        private static async Task<string> SubmitAsync(HttpClient client, string url, string button, string reason, string text = "")
        {
            string html = await client.GetStringAsync(url);
            var response = await Site.PostBackAsync(client, url, html, button, new Dictionary<string, string> { ["rblReason"] = reason, ["txtReason"] = text });
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Joins each refund row as its status and result, in id order and split by " | ", or
        /// answers null when the order has no refund rows, since GROUP_CONCAT over no rows gives
        /// NULL.
        /// </summary>
        private static string Refund(string number) => (string)Site.Sql("SELECT GROUP_CONCAT(CONCAT(status, ' ', refundResult) ORDER BY id SEPARATOR ' | ') FROM Refund WHERE orderNumber = @n", ("@n", number));

        /// <summary>A finalized personalized section of the pre-order, paid apart at its price.</summary>
        private static void AddFinalizedSection(string preOrder, double price, string paymentResult) =>
            Site.Sql("INSERT INTO PreOrderItem (preOrderNumber, itemLine, productDescription, itemQuantity, isPersonalizedSection, personalizedPrice, personalizedPaymentResult, finalizedDate) " +
                "VALUES (@p, 9, 'Personalized section', 1, 1, @price, @r, NOW())", ("@p", preOrder), ("@price", price), ("@r", paymentResult));

        [Fact]
        public async Task CancelOrderCancelsAnOrderInTimeRefundsItAndQueuesTheEmail()
        {
            var (client, email, token) = await Accounts.NewSignedInAsync();
            using (client)
            {
                string account = Orders.AccountID(email), order = Orders.NewNumber("K");
                Orders.Add(account, order, 0, 5, null, "YB-1");
                Orders.Pay("VellevanOrder", order, "WF", "Approved: TXN123456", 39.98, email);
                string url = $"CancelOrder.aspx?orderNumber={order}&token={WebUtility.UrlEncode(token)}";

                // Reason 7 with no text is refused with a request for the reason, while reason 3
                // is accepted on its own below.
                Assert.Contains("Please tell us your reason.", await SubmitAsync(client, url, "btnCancel", "7"));
                using var anonymous = Site.NewClient();
                // The form comes from the signed-in client but is posted by a client without the
                // cookie; the status must still be 0 afterwards, even though the URL carries the
                // token.
                await Site.PostBackAsync(anonymous, url, await client.GetStringAsync(url), "btnCancel", new Dictionary<string, string> { ["rblReason"] = "3" });
                Assert.Equal((short)0, Site.Sql("SELECT status FROM VellevanOrder WHERE orderNumber = @o", ("@o", order)));
                string html = await SubmitAsync(client, url, "btnCancel", "3");
                Assert.Contains("Your order has been cancelled.", html);
                Assert.Contains("Your payment will be refunded.", html);
                // Cancelling moves the status from 0 to 4, and the refund row starts with status A
                // and the approved result.
                Assert.Equal((short)4, Site.Sql("SELECT status FROM VellevanOrder WHERE orderNumber = @o", ("@o", order)));
                Assert.StartsWith("A Approved: ", Refund(order));
                // The queued mail is found by its subject, which holds the order number.
                Assert.Contains($"order {order}", (string)Site.Sql("SELECT bodyText FROM EmailQueue WHERE subject = @s", ("@s", $"Vellevan Order {order} Cancellation")));
            }
        }

        [Fact]
        public async Task CancelOrderRefusesAnOrderPastItsTimeOrWithoutLines()
        {
            var (client, email, token) = await Accounts.NewSignedInAsync();
            using (client)
            {
                string account = Orders.AccountID(email), old = Orders.NewNumber("L"), empty = Orders.NewNumber("M");
                Orders.Add(account, old, 0, 45, null, "PB-8x8");
                Orders.Add(account, empty, 0, 5, null);
                // token=x is no real token; these refusals come from the orders themselves, one
                // seeded too old and the other seeded without item lines.
                Assert.Contains("can no longer be cancelled", await SubmitAsync(client, $"CancelOrder.aspx?orderNumber={old}&token=x", "btnCancel", "3"));
                Assert.Contains("we could not find that order", await SubmitAsync(client, $"CancelOrder.aspx?orderNumber={empty}&token=x", "btnCancel", "3"));
                // The refused old order keeps its status of 0.
                Assert.Equal((short)0, Site.Sql("SELECT status FROM VellevanOrder WHERE orderNumber = @o", ("@o", old)));
            }
        }

        [Fact]
        public async Task CancelPreOrderRefundsCardBraintreeAndPayPalPaymentsAndCancelsTheTax()
        {
            var (client, email, token) = await Accounts.NewSignedInAsync();
            using (client)
            {
                string account = Orders.AccountID(email);
                // Runs the same cancellation once per gateway code, each with that gateway's
                // result text and the merchant name expected in its refund.
                foreach (var (gateway, result, merchant) in new[] { ("WF", "Approved: TXNAAA111", "AuthorizeNet"), ("BT", "Braintree: BTX12345", "Braintree-Yearbook"), ("PP", "PayPal: PPX12345", "PayPal-Yearbook") })
                {
                    string preOrder = Orders.NewNumber("Q");
                    Orders.AddPreOrder(account, preOrder, 1);
                    Orders.Pay("PreOrder", preOrder, gateway, result, 49.5, email);
                    // usesTaxService makes the cancel record a tax cancellation for the pre-order,
                    // checked in the log below.
                    Site.Sql("UPDATE PreOrder SET usesTaxService = 1 WHERE preOrderNumber = @p", ("@p", preOrder));
                    if (gateway == "WF")
                    {
                        // The finalized section and the cover stamp are refunded at their own prices.
                        AddFinalizedSection(preOrder, 12, "Approved: TXNSEC111");
                        Site.Sql("UPDATE PreOrder SET coverStampPrice = 5, coverStampPaymentResult = 'Approved: TXNCOV111' WHERE preOrderNumber = @p", ("@p", preOrder));
                    }
                    // Button1 is the pre-order page's cancel button; reason 2 needs no text.
                    string html = await SubmitAsync(client, $"CancelPreOrder.aspx?preOrderNumber={preOrder}&token={WebUtility.UrlEncode(token)}", "Button1", "2");
                    Assert.Contains("Your Pre-Order has been cancelled.", html);
                    // The pre-order status goes from 1, as seeded, to 2.
                    Assert.Equal((short)2, Site.Sql("SELECT status FROM PreOrder WHERE preOrderNumber = @p", ("@p", preOrder)));
                    Assert.Contains($"A Approved: ", Refund(preOrder));
                    Assert.Contains(merchant, Refund(preOrder));
                    // For the card gateway, three refunds in id order: the pre-order's 49.50, the
                    // section's 12.00 and the cover stamp's 5.00, each naming its own transaction
                    // and shown with two decimals.
                    if (gateway == "WF")
                        Assert.Matches(@"^A Approved: \w+ \(AuthorizeNet, TXNAAA111, 49\.50\) \| A Approved: \w+ \(AuthorizeNet, TXNSEC111, 12\.00\) \| A Approved: \w+ \(AuthorizeNet, TXNCOV111, 5\.00\)$", Refund(preOrder));
                    // The tax cancellation carries only the pre-order's 49.50; Contains is used
                    // because the file also holds lines from the other loop passes.
                    Assert.Contains($"CANCEL {preOrder} 49.50", File.ReadAllText(Path.Combine(Site.RunFolder, "tax-cancellations.log")));
                    // The mail is matched by address and by the number in its body, because the
                    // account gets one mail for each of the three pre-orders.
                    Assert.Contains(preOrder, (string)Site.Sql("SELECT bodyText FROM EmailQueue WHERE toAddresses = @e AND bodyText LIKE CONCAT('%', @p, '%')", ("@e", email), ("@p", preOrder)));
                }
            }
        }

        [Fact]
        public async Task CancelPreOrderShowsADeclinedRefundAndListsChildPreOrders()
        {
            var (client, email, token) = await Accounts.NewSignedInAsync();
            using (client)
            {
                string account = Orders.AccountID(email), declined = Orders.NewNumber("Q"), parent = Orders.NewNumber("Q"), child = Orders.NewNumber("Q");
                Orders.AddPreOrder(account, declined, 1);
                // This payment's result text leads to a declined refund, status F, as the checks
                // below show.
                Orders.Pay("PreOrder", declined, "WF", "Approved: bad-id!", 49.5, email);
                // The section's refund goes through; the pre-order's own was declined all the same.
                AddFinalizedSection(declined, 12, "Approved: TXNSEC222");
                // The page reports the failed refund, while the section's own refund row is still
                // approved.
                string html = await SubmitAsync(client, $"CancelPreOrder.aspx?preOrderNumber={declined}&token=x", "Button1", "2");
                Assert.Contains("we could not refund it", html);
                Assert.StartsWith("F Declined: ", Refund(declined));
                Assert.Contains("A Approved: ", Refund(declined));

                Orders.AddPreOrder(account, parent, 1);
                Orders.AddPreOrder(account, child, 1);
                // Linking the child to the parent through basePreOrderNumber makes the parent's
                // page ask for the child to be cancelled first.
                Site.Sql("UPDATE PreOrder SET basePreOrderNumber = @p WHERE preOrderNumber = @c", ("@p", parent), ("@c", child));
                html = await client.GetStringAsync($"CancelPreOrder.aspx?preOrderNumber={parent}&token=x");
                // The child is listed as a link to its own cancel page, carrying the same token
                // parameter.
                Assert.Contains($"Please cancel these pre-orders first:<br/><a href=\"http://127.0.0.1:8080/CancelPreOrder.aspx?preOrderNumber={child}&token=x\">{child}</a>", html);
                // No cancel button is rendered while a child pre-order remains.
                Assert.DoesNotContain("Button1", html);
            }
        }

        [Fact]
        public async Task CancelPreOrderCancelsNothingWithoutASignInOrWhenTheCancelFails()
        {
            var (client, email, token) = await Accounts.NewSignedInAsync();
            using (client)
            {
                string account = Orders.AccountID(email), preOrder = Orders.NewNumber("Q");
                Orders.AddPreOrder(account, preOrder, 1);
                Orders.Pay("PreOrder", preOrder, "WF", "Approved: TXNAAA333", 49.5, email);
                string url = $"CancelPreOrder.aspx?preOrderNumber={preOrder}&token=x";
                string form = await client.GetStringAsync(url);

                using var anonymous = Site.NewClient();
                // A client without the cookie is redirected to sign in, and the status stays at 1.
                var response = await Site.PostBackAsync(anonymous, url, form, "Button1", new Dictionary<string, string> { ["rblReason"] = "2" });
                Assert.StartsWith("http://127.0.0.1:8080/UserLogin.aspx?LoginType=CancelPreOrder", response.Headers.Location.ToString());
                Assert.Equal((short)1, Site.Sql("SELECT status FROM PreOrder WHERE preOrderNumber = @p", ("@p", preOrder)));

                // A MySQL trigger that raises an error on every PreOrder update makes the cancel's
                // status change fail; the page must report it and no refund result may be stored.
                Site.Sql("CREATE TRIGGER PreOrderCancelFails BEFORE UPDATE ON PreOrder FOR EACH ROW SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'no cancel'");
                try
                {
                    string html = await (await Site.PostBackAsync(client, url, form, "Button1", new Dictionary<string, string> { ["rblReason"] = "2" })).Content.ReadAsStringAsync();
                    Assert.Contains("we could not cancel your pre-order", html);
                    Assert.Null(Site.Sql("SELECT refundResult FROM Refund WHERE orderNumber = @p", ("@p", preOrder)));
                }
                finally
                {
                    // The trigger is dropped in finally so later tests can update PreOrder even
                    // when an assertion above fails.
                    Site.Sql("DROP TRIGGER PreOrderCancelFails");
                }
            }
        }

        [Fact]
        public async Task TheServiceCancelsAPrePaidCodeOrderOnceAndInTime()
        {
            const string installation = "0123456789abcdef0123456789abcdef";
            using var client = Site.NewClient();
            string email = Accounts.NewEmail();
            await Accounts.CreateAsync(client, "?LoginType=ViewOrderHistory", email);
            // This sign-in passes the installation id along; the token is cut from the redirect's
            // query and decoded.
            var login = await Accounts.SignInAsync(client, "?LoginType=ViewOrderHistory&installationID=" + installation, email);
            string token = WebUtility.UrlDecode(login.Headers.Location.ToString().Split("token=")[1].Split('&')[0]);
            string account = Orders.AccountID(email);
            // Local helper that calls the service's cancel action for an order with the given
            // token and parses the JSON reply to its root element.
            async Task<JsonElement> CancelAsync(string order, string withToken) => JsonDocument.Parse(await client.GetStringAsync(
                $"ViewOrderHistoryService.asmx?orderNumber={order}&action=cancel&token={WebUtility.UrlEncode(withToken)}&installationID={installation}")).RootElement;

            // Each later case differs from the successful first one in a single respect: an age
            // past 30 days, a balance below the amount, or an expiry date in the past.
            var cases = new Dictionary<string, (int DaysAgo, double Balance, string Expiration, string Message)>
            {
                [Orders.NewNumber("I")] = (2, 25, null, "Order number is successfully cancelled."),
                [Orders.NewNumber("I")] = (40, 25, null, "Orders must be cancelled within 30 days."),
                [Orders.NewNumber("I")] = (2, 10, null, "You have used this voucher."),
                [Orders.NewNumber("I")] = (2, 25, "2020-01-01", "The voucher is expired."),
            };
            foreach (var (order, c) in cases)
            {
                // DaysAgo * 1440 turns days into minutes for Orders.Add, so 40 days becomes 57600,
                // while AddIDD takes the days unchanged.
                Orders.Add(account, order, 0, c.DaysAgo * 1440, null, "GC-25");
                Orders.Pay("VellevanOrder", order, "VS", "Approved: TXNIDD001", 25, email);
                Orders.AddIDD(account, order, 0, 1, c.DaysAgo, c.Expiration, "code1");
                // The amount is 25 in every case, so a balance of 10 means part of the voucher was
                // used.
                Site.Sql("UPDATE IDDOrder SET amount = 25, balance = @b WHERE orderNumber = @o", ("@b", c.Balance), ("@o", order));
                JsonElement answer = await CancelAsync(order, token);
                Assert.Contains(c.Message, answer.GetProperty("message").GetString());
                // success must be true only for the case whose message starts with "Order number",
                // the successful one.
                Assert.Equal(c.Message.StartsWith("Order number"), answer.GetProperty("success").GetBoolean());
            }
            // Another account's order stays as it is.
            string others = Orders.NewNumber("I"), otherAccount = Guid.NewGuid().ToString();
            // A random GUID gives an account owning nothing else, so the signed-in client asks to
            // cancel an order it does not own, and the service redirects to the error page.
            Orders.Add(otherAccount, others, 0, 2880, null, "GC-25");
            Orders.Pay("VellevanOrder", others, "VS", "Approved: TXNIDD002", 25, email);
            Orders.AddIDD(otherAccount, others, 0, 1, 2, null, "code2");
            Site.Sql("UPDATE IDDOrder SET amount = 25, balance = 25 WHERE orderNumber = @o", ("@o", others));
            var refused = await client.GetAsync($"ViewOrderHistoryService.asmx?orderNumber={others}&action=cancel&token={WebUtility.UrlEncode(token)}&installationID={installation}");
            Assert.StartsWith("/ErrorPage.aspx?msg=", refused.Headers.Location.ToString());
            Assert.Equal((short)1, Site.Sql("SELECT orderStatus FROM IDDOrder WHERE orderNumber = @o", ("@o", others)));
            Assert.Null(Site.Sql("SELECT refundResult FROM Refund WHERE orderNumber = @o", ("@o", others)));
            // A mistyped number comes back in the message, in JSON that parses.
            Assert.Equal("Order number 12&quot;3\\4 is not eligible for cancellation.", (await CancelAsync("12\"3\\4", token)).GetProperty("message").GetString());

            // Keys[0] is the first case, the one expected to succeed.
            string cancelled = new List<string>(cases.Keys)[0];
            // The cancelled voucher order now has status 210 and an approved refund.
            Assert.Equal((short)210, Site.Sql("SELECT orderStatus FROM IDDOrder WHERE orderNumber = @o", ("@o", cancelled)));
            Assert.StartsWith("A Approved: ", Refund(cancelled));
            // A second cancel of the same order is refused, and a token that is not real gets the
            // expired-session message.
            Assert.Contains("already been cancelled", (await CancelAsync(cancelled, token)).GetProperty("message").GetString());
            Assert.Equal("Your session has expired. Please login again.", (await CancelAsync(cancelled, "not-a-token")).GetProperty("message").GetString());
        }

        [Fact]
        public async Task TheOrdersApiListsYearbookOrdersNewestFirstAndCancelsTheAccountsOrdersOnly()
        {
            var (client, email, token) = await Accounts.NewSignedInAsync();
            using (client)
            {
                string account = Orders.AccountID(email), older = Orders.NewNumber("Y"), newer = Orders.NewNumber("Y"), photo = Orders.NewNumber("P"), preOrder = Orders.NewNumber("Q");
                Orders.Add(account, older, 0, 20, null, "YB-1");
                Orders.Add(account, newer, 0, 2, null, "YB-2");
                Orders.Add(account, photo, 0, 1, null, "PB-8x8");
                Orders.Pay("VellevanOrder", newer, "WF", "Approved: TXNYB0001", 30, email);
                Orders.AddPreOrder(account, preOrder, 1);
                Orders.Pay("PreOrder", preOrder, "BT", "Braintree: BTYB00002", 20, email);
                // Moves the pre-order's creation time so it falls between the two yearbook orders
                // in the list.
                Site.Sql("UPDATE PreOrder SET creationTimestamp = NOW() - INTERVAL 10 MINUTE WHERE preOrderNumber = @p", ("@p", preOrder));

                string api = "api/order?token=" + WebUtility.UrlEncode(token);
                var orders = JsonDocument.Parse(await client.GetStringAsync(api)).RootElement;
                var numbers = new List<string>();
                foreach (var order in orders.EnumerateArray())
                    numbers.Add(order.GetProperty("OrderNumber").GetString());
                // The list holds only the yearbook orders and the pre-order, newest first; the
                // photo order is left out.
                Assert.Equal(new[] { newer, preOrder, older }, numbers);

                // A post to the same URL with IsPreOrder false cancels a regular order, whose
                // status becomes 4 as it does on the cancel page.
                var result = await (await client.PostAsJsonAsync(api, new { OrderNumber = newer, IsPreOrder = false, CancellationReasonID = 3, CancellationReason = "" }))
                    .Content.ReadFromJsonAsync<JsonElement>();
                Assert.True(result.GetProperty("Success").GetBoolean());
                Assert.Equal((short)4, Site.Sql("SELECT status FROM VellevanOrder WHERE orderNumber = @o", ("@o", newer)));

                // Reason 7 comes with free text, which is stored in cancellationReason.
                result = await (await client.PostAsJsonAsync(api, new { OrderNumber = preOrder, IsPreOrder = true, CancellationReasonID = 7, CancellationReason = "Changed my mind" }))
                    .Content.ReadFromJsonAsync<JsonElement>();
                Assert.True(result.GetProperty("Success").GetBoolean());
                Assert.Equal("Changed my mind", Site.Sql("SELECT cancellationReason FROM PreOrder WHERE preOrderNumber = @p", ("@p", preOrder)));

                // An order number the account does not own answers 404 Not Found.
                var notMine = await client.PostAsJsonAsync(api, new { OrderNumber = "NOT-MINE", IsPreOrder = false, CancellationReasonID = 3 });
                Assert.Equal(HttpStatusCode.NotFound, notMine.StatusCode);
            }
        }
    }
}
