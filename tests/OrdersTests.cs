/*
 * Drives the running site's order history and change-shipping pages over HTTP and checks the exact
 * markup they return. Each test signs in a new account through Accounts, seeds orders for it
 * through Orders, then fetches a page with the sign-in token in the query string. Most checks look
 * at one grid row, which Row cuts out by order number. Because the assertions compare literal
 * HTML, any change in link encoding, status wording or cell layout breaks them.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace MyAccount.Tests
{
    public class OrdersTests
    {
        /// <summary>The grid row (cells as text and links) that starts with the order number.</summary>
        private static string Row(string html, string orderNumber)
        {
            // The match is lazy, so it stops at the first closing tr, and Singleline lets the dot
            // cross line breaks. The number cell must follow the opening tr with only whitespace
            // in between. A continuation line of the same order starts with an &nbsp; cell, so Row
            // never returns it.
            Match row = Regex.Match(html, "<tr>\\s*<td>" + orderNumber + "</td>(.*?)</tr>", RegexOptions.Singleline);
            Assert.True(row.Success, "no row for " + orderNumber);
            // Group 1 leaves out the number cell, so callers see only the cells after it.
            return row.Groups[1].Value;
        }

        [Fact]
        public async Task TheOrdersGridShowsStatusShippingCancelAndShareLinks()
        {
            var (client, email, token) = await Accounts.NewSignedInAsync();
            using (client)
            {
                string account = Orders.AccountID(email);
                string fresh = Orders.NewNumber("A"), old = Orders.NewNumber("B"), shipped = Orders.NewNumber("C"), cancelled = Orders.NewNumber("D");
                // Passing two item codes gives a two-line order. The second line is checked below:
                // it has an empty first cell and an empty link.
                Orders.Add(account, fresh, 0, 5, null, "PB-8x8", "PB-8x8");
                Orders.Add(account, old, 0, 45, null, "PB-8x8");
                Orders.Add(account, shipped, 3, 3000, 1440, "CA-12");
                Orders.Add(account, cancelled, 4, 3000, null, "CA-12");

                string html = await client.GetStringAsync("ViewOrderHistory.aspx?token=" + WebUtility.UrlEncode(token));
                // The grid links are expected to carry the token escaped as Uri.EscapeDataString
                // does it, which can differ from the UrlEncode form sent in the request. For
                // example, a space becomes %20 rather than +.
                string escapedToken = Uri.EscapeDataString(token);
                string row = Row(html, fresh);
                Assert.Contains("<td>In Production</td>", row);
                // Grid links keep a bare & between parameters, while the share link below is
                // expected with &amp; separators. The two assertions therefore fix two different
                // encodings.
                Assert.Contains($"href=\"http://127.0.0.1:8080/ChangeShipping.aspx?orderNumber={fresh}&token={escapedToken}\">Change Shipping</a>", row);
                Assert.Contains($"href=\"http://127.0.0.1:8080/CancelOrder.aspx?orderNumber={fresh}&token={escapedToken}\">Click to Cancel</a>", row);
                Assert.Contains("http://127.0.0.1:8080/share?sku=PB-8x8&amp;title=My+project&amp;client=client-1", row);
                // The second line of the same order has no cancel link.
                Assert.Matches($"<td>&nbsp;</td><td>In Production</td>.*?{fresh}.*?<a href=\"\">&nbsp;</a>", html.Replace("\r\n", "\n"));

                // This order is added with 45 where the fresh one has 5, and it is expected to
                // show N/A in place of the links.
                Assert.Contains("<a href=\"\">N/A</a>", Row(html, old));
                Assert.Contains("<td>Shipped</td><td><a href=\"https://tools.usps.example/track?number=1Z999AA10123456784\">Track Shipment</a>", Row(html, shipped));
                // Code 3 with a ship-time value reads Shipped and links to tracking. Code 4 reads
                // Cancelled, with N/A in both link cells.
                Assert.Contains("<td>Cancelled</td><td><a href=\"\">N/A</a></td><td><a href=\"\">N/A</a>", Row(html, cancelled));
            }
        }

        [Fact]
        public async Task StatusFollowsTheCodeAndTheShipTime()
        {
            var (client, email, token) = await Accounts.NewSignedInAsync();
            using (client)
            {
                string account = Orders.AccountID(email);
                string shipsLater = Orders.NewNumber("E"), unknown = Orders.NewNumber("F"), printing = Orders.NewNumber("G");
                // Code 8 with a negative ship-time argument and code 110 are both expected to read
                // In Production. Code 999 falls through to Unknown with an N/A link.
                Orders.Add(account, shipsLater, 8, 60, -60, "PC-4x6");
                Orders.Add(account, unknown, 999, 60, null, "PC-4x6");
                Orders.Add(account, printing, 110, 60, null, "PC-4x6");
                string html = await client.GetStringAsync("ViewOrderHistory.aspx?token=" + WebUtility.UrlEncode(token));
                Assert.Contains("<td>In Production</td>", Row(html, shipsLater));
                Assert.Contains("<td>Unknown</td><td><a href=\"\">N/A</a>", Row(html, unknown));
                Assert.Contains("<td>In Production</td>", Row(html, printing));
            }
        }

        [Fact]
        public async Task PreOrdersAndPrePaidCodeOrdersAreListedWithTheirRules()
        {
            var (client, email, token) = await Accounts.NewSignedInAsync();
            using (client)
            {
                string account = Orders.AccountID(email);
                string preOrder = Orders.NewNumber("P"), recent = Orders.NewNumber("R"), cancelled = Orders.NewNumber("X"), aged = Orders.NewNumber("Y");
                Orders.AddPreOrder(account, preOrder, 2);
                // The codes are stored in lower case and are expected in upper case, each followed
                // by a br tag. A null date is expected to show as n/a.
                Orders.AddIDD(account, recent, 0, 1, 2, null, "abc1", "abc2");
                Orders.AddIDD(account, recent, 1, 1, 2, "2027-06-30", "xyz9");
                Orders.AddIDD(account, cancelled, 0, 210, 40, null, "old1");
                Orders.AddIDD(account, aged, 0, 1, 30, null, "aged1");

                string html = await client.GetStringAsync("ViewOrderHistory.aspx?token=" + WebUtility.UrlEncode(token));
                Assert.Contains($"<td>{preOrder}</td><td>Item 0</td><td>1</td><td><a href=\"http://127.0.0.1:8080/CancelPreOrder.aspx?preOrderNumber={preOrder}", html);
                Assert.Contains("<td>&nbsp;</td><td>Item 1</td><td>1</td><td><a href=\"\">&nbsp;</a></td>", html);

                string recentRow = Row(html, recent);
                Assert.Matches("(?s)qtyLabel_\\d+\">2</span>.*ABC1<br/>ABC2<br/>.*n/a<br/>.*confirmCancel\\(&#39;" + recent + "&#39;\\)", recentRow);
                // Two AddIDD calls share one number but produce only one numbered row. The second
                // call's line appears as a Gift codes row, and its ISO date is shown in
                // month/day/year form.
                Assert.Single(Regex.Matches(html, "<td>" + recent + "</td>"));
                Assert.Matches("<td>&nbsp;</td><td>Gift codes</td><td><span[^>]*>1</span></td><td><span[^>]*>XYZ9<br/></span></td><td><span[^>]*>06/30/2027<br/>", html);
                Assert.Contains("Order canceled on 11/20/2026", Row(html, cancelled));
                // These orders differ from the recent one only in their fourth and fifth
                // arguments. One shows a cancellation notice, and the other loses its
                // confirmCancel button.
                Assert.DoesNotContain("confirmCancel", Row(html, aged));
            }
        }

        [Fact]
        public async Task ViewOrderHistoryWithoutATokenRedirectsToTheLogin()
        {
            using var client = Site.NewClient();
            var response = await client.GetAsync("ViewOrderHistory.aspx");
            Assert.Equal("http://127.0.0.1:8080/UserLogin.aspx?LoginType=ViewOrderHistory&tab=", response.Headers.Location.ToString());
        }

        [Fact]
        public async Task ChangeShippingShowsTheAddressAndTheCancelLinkInTimeOnly()
        {
            var (client, email, token) = await Accounts.NewSignedInAsync();
            using (client)
            {
                string account = Orders.AccountID(email);
                string fresh = Orders.NewNumber("S"), old = Orders.NewNumber("T");
                Orders.Add(account, fresh, 0, 20, null, "PB-8x8");
                Orders.Add(account, old, 0, 35, null, "PB-8x8");
                string query = "&token=" + WebUtility.UrlEncode(token);

                string html = await client.GetStringAsync("ChangeShipping.aspx?orderNumber=" + fresh + query);
                Assert.Contains("<span id=\"line0\">Ann Lee</span>", html);
                Assert.Contains("<span id=\"line2\">Eugene, OR 97401</span>", html);
                // On this page the cancel link's separator is HTML-encoded as &amp;, unlike the
                // grid's bare &.
                Assert.Contains($"href=\"http://127.0.0.1:8080/CancelOrder.aspx?orderNumber={fresh}&amp;token=", html);

                html = await client.GetStringAsync("ChangeShipping.aspx?orderNumber=" + old + query);
                Assert.Contains("can no longer be changed", html);
                Assert.DoesNotContain("CancelOrder.aspx", html);

                // A second signed-in client that sends the first account's token in the query is
                // still told the order is not found.
                var (other, _, _) = await Accounts.NewSignedInAsync();
                using (other)
                    Assert.Contains("we could not find that order in your account", await other.GetStringAsync("ChangeShipping.aspx?orderNumber=" + fresh + query));
            }
        }
    }
}
