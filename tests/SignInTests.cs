/*
 * Exercises account creation and sign-in against the running site and checks where each one
 * redirects, what it stores and what error markup it shows. Clients do not follow redirects, so
 * each test reads the Location header directly and can tell a redirect from a page that answers
 * with an error. Account rows and coupons are read back from the database through Site.Sql.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace MyAccount.Tests
{
    public class SignInTests
    {
        [Fact]
        public async Task CreateAccountRegistersSignsInAndRedirectsToTheOrderHistory()
        {
            using var client = Site.NewClient();
            string email = Accounts.NewEmail();
            // The LoginType picks the target page, and siteID ends up stored on the account row.
            var response = await Accounts.CreateAsync(client, "?LoginType=ViewOrderHistory&siteID=3", email);
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.StartsWith("/ViewOrderHistory.aspx?token=", response.Headers.Location.ToString());
            // CONCAT_WS joins the columns with spaces, so a status of 1 and a site of 3 read as "1
            // 3" followed by the names that CreateAsync submits.
            Assert.Equal("1 3 Ann Lee", Site.Sql(
                "SELECT CONCAT_WS(' ', statusID, siteID, firstName, lastName) FROM Account WHERE emailAddress = @e", ("@e", email)));
            // The stored hash must not equal the plain password that was sent.
            Assert.NotEqual(Accounts.Password, Site.Sql("SELECT passwordHash FROM Account WHERE emailAddress = @e", ("@e", email)));
        }

        [Fact]
        public async Task CreateAccountRefusesATakenAddressAndWantsALoginTypeOrPath()
        {
            using var client = Site.NewClient();
            string email = Accounts.NewEmail();
            await Accounts.CreateAsync(client, "?LoginType=ViewOrderHistory", email);
            // The first call creates and signs in. Repeating it with the same address on the same
            // client gives the already-taken message.
            string html = await (await Accounts.CreateAsync(client, "?LoginType=ViewOrderHistory", email)).Content.ReadAsStringAsync();
            Assert.Contains("already has an account", html);

            // With neither a LoginType nor a path, the page answers with Not supported instead of
            // redirecting.
            html = await (await Accounts.CreateAsync(client, "", Accounts.NewEmail())).Content.ReadAsStringAsync();
            Assert.Contains("<p id=\"ErrorMessage\">Not supported</p>", html);
        }

        [Fact]
        public async Task UserLoginSetsTheTokenCookieAndRedirectsAsTheLoginTypeSays()
        {
            var (client, email, _) = await Accounts.NewSignedInAsync();
            using (client)
            {
                var response = await Accounts.SignInAsync(client, "?LoginType=ChangePassword", email);
                Assert.StartsWith("/ChangePassword.aspx?token=", response.Headers.Location.ToString());
                Assert.Contains(response.Headers.GetValues("Set-Cookie"), c => c.StartsWith("tokenData="));

                response = await Accounts.SignInAsync(client, "?LoginType=CancelOrder&orderNumber=A100", email);
                Assert.StartsWith("/CancelOrder.aspx?orderNumber=A100&token=", response.Headers.Location.ToString());

                // The path is URL-decoded and already has a query, so the token is appended with &
                // rather than ?.
                response = await Accounts.SignInAsync(client, "?path=" + WebUtility.UrlEncode("Somewhere.aspx?x=1"), email);
                Assert.StartsWith("/Somewhere.aspx?x=1&token=", response.Headers.Location.ToString());
            }
        }

        [Fact]
        public async Task SignInAndNewAccountsGoOnlyToAPathOnThisSite()
        {
            var (client, email, _) = await Accounts.NewSignedInAsync();
            using (client)
            {
                string outside = WebUtility.UrlEncode("https://example.com/cart?x=1");
                foreach (string query in new[] { "?LoginType=Order&path=", "?path=", "?LoginType=CaseOrderHelper&data=1&path=" })
                {
                    // An absolute URL on another host is refused for each query form: there is no
                    // Location, and the Not supported error is shown.
                    var response = await Accounts.SignInAsync(client, query + outside, email);
                    Assert.Null(response.Headers.Location);
                    Assert.Contains("<p id=\"ErrorMessage\">Not supported</p>", await response.Content.ReadAsStringAsync());
                }
                string own = "http://127.0.0.1:8080/InvitationStatus.aspx?x=1";
                // An absolute URL on this site is accepted and kept absolute, with the token
                // appended.
                Assert.StartsWith(own + "&token=", (await Accounts.SignInAsync(client, "?path=" + WebUtility.UrlEncode(own), email)).Headers.Location.ToString());
            }
            foreach (string query in new[] { "?LoginType=Order&path=", "?path=" })
            {
                using var anonymous = Site.NewClient();
                var response = await Accounts.CreateAsync(anonymous, query + WebUtility.UrlEncode("https://example.com/cart?x=1"), Accounts.NewEmail());
                Assert.Null(response.Headers.Location);
                Assert.Contains("<p id=\"ErrorMessage\">Not supported</p>", await response.Content.ReadAsStringAsync());
            }
        }

        [Fact]
        public async Task UserLoginWithAWrongPasswordShowsTheErrorAndSetsNoCookie()
        {
            var (client, email, _) = await Accounts.NewSignedInAsync();
            using (client)
            {
                var response = await Accounts.SignInAsync(client, "?LoginType=ChangePassword", email, "wrong-password");
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Contains("The e-mail address or password is incorrect.", await response.Content.ReadAsStringAsync());
                // The check passes when there is no Set-Cookie header at all, or when none of the
                // cookies is tokenData.
                Assert.False(response.Headers.TryGetValues("Set-Cookie", out var cookies) && cookies.Any(c => c.StartsWith("tokenData=")));
            }
        }

        [Fact]
        public async Task TheCreateAccountLinkCarriesLoginTypeAndPathOn()
        {
            using var client = Site.NewClient();
            string html = await client.GetStringAsync("UserLogin.aspx?LoginType=Order&path=Cart.aspx%3Fa%3D1");
            // The page decodes path and encodes it again, so the link is expected with lowercase
            // hex escapes and an &amp; separator.
            Assert.Contains("href=\"CreateAccount.aspx?LoginType=Order&amp;path=Cart.aspx%3fa%3d1\"", html);
        }

        private static async Task<string> CreateMiniAsync(HttpClient client, string email)
        {
            const string url = "CreateAccountMini.aspx?couponCode=ABC";
            string html = await client.GetStringAsync(url);
            // The GET supplies the page's hidden fields for PostBackAsync to send back, together
            // with btnSubmit, to the same URL. That way couponCode stays in the query.
            var response = await Site.PostBackAsync(client, url, html, "btnSubmit", new Dictionary<string, string>
            {
                ["txtEmailAddress"] = email, ["txtConfirmEmailAddress"] = email,
                ["txtPassword"] = Accounts.Password, ["txtConfirmPassword"] = Accounts.Password
            });
            return await response.Content.ReadAsStringAsync();
        }

        [Fact]
        public async Task CreateAccountMiniRegistersRecordsTheCouponAndCallsAccountCreated()
        {
            using var client = Site.NewClient();
            string email = Accounts.NewEmail();
            Assert.Contains("accountCreated();", await CreateMiniAsync(client, email));
            Assert.Equal("ABC", Site.Sql("SELECT code FROM UserCoupon WHERE emailAddress = @e", ("@e", email)));
            // COUNT(*) comes back as a long, so the expected value is 1L.
            Assert.Equal(1L, Site.Sql("SELECT COUNT(*) FROM Account WHERE emailAddress = @e", ("@e", email)));

            string html = await CreateMiniAsync(client, email);
            Assert.Contains("Sorry, that email address is already taken. Please try again.", html);
            Assert.DoesNotContain("accountCreated();", html);
        }
    }
}
