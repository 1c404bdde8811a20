/*
 * Exercises the account helper endpoint and the pages that its e-mails and invitations lead to.
 * The helper takes an operation number in ID and answers with a small XML result document: 1
 * requests a reset, 2 sets a new password, and 3 sends invitations. Each test starts from a new
 * signed-in account from Accounts and checks side effects by querying the tables directly through
 * Site.Sql. Later steps read a request id, or a hash of the account id, from the database and
 * follow the link a page or e-mail would carry, so each step relies on the row that the step
 * before it wrote.
 */
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace MyAccount.Tests
{
    public class InvitationAndResetTests
    {
        /// <summary>
        /// Casts the single value Site.Sql returns, so the id column is read back as text.
        /// </summary>
        private static string AccountID(string email) => (string)Site.Sql("SELECT id FROM Account WHERE emailAddress = @e", ("@e", email));

        /// <summary>
        /// COUNT(*) comes back as a 64-bit integer, hence the cast to long; the int literals in the
        /// assertions widen to match.
        /// </summary>
        private static long Queued(string toAddress) =>
            (long)Site.Sql("SELECT COUNT(*) FROM EmailQueue WHERE toAddresses = @t", ("@t", toAddress));

        [Fact]
        public async Task AResetRequestIsStoredAndItsEmailQueuedForAKnownAddressOnly()
        {
            var (client, email, _) = await Accounts.NewSignedInAsync();
            using (client)
            {
                string xml = await client.GetStringAsync("MyAccountHelper.aspx?ID=1&emailAddress=" + WebUtility.UrlEncode(email));
                // A known address gets the exact success document, with code 0 and no body.
                Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\"?><result code=\"0\" status=\"Success\"></result>", xml);
                string id = (string)Site.Sql("SELECT id FROM ResetPasswordRequest WHERE emailAddress = @e", ("@e", email));
                // The queued body must carry the reset link with the stored request id, and
                // exactly one e-mail is queued for the address.
                Assert.Contains("http://127.0.0.1:8080/ResetPassword.aspx?id=" + id,
                    (string)Site.Sql("SELECT bodyText FROM EmailQueue WHERE toAddresses = @e", ("@e", email)));
                Assert.Equal(1, Queued(email));

                string unknown = Accounts.NewEmail();
                // An address that belongs to no account gets an Error status, and nothing is
                // queued for it.
                xml = await client.GetStringAsync("MyAccountHelper.aspx?ID=1&emailAddress=" + WebUtility.UrlEncode(unknown));
                Assert.Contains("status=\"Error\"", xml);
                Assert.Equal(0, Queued(unknown));
            }
        }

        [Fact]
        public async Task ResetPasswordShowsTheRequestAndItsNewPasswordSignsIn()
        {
            var (client, email, _) = await Accounts.NewSignedInAsync();
            using (client)
            {
                await client.GetStringAsync("MyAccountHelper.aspx?ID=1&emailAddress=" + WebUtility.UrlEncode(email));
                string id = (string)Site.Sql("SELECT id FROM ResetPasswordRequest WHERE emailAddress = @e", ("@e", email));
                // The reset page looks the request up by its id and fills in the address it
                // belongs to.
                Assert.Contains($"value=\"{email}\"", await client.GetStringAsync("ResetPassword.aspx?id=" + id));

                // ID=2 takes the request id as its token; the change is proven by signing a fresh
                // client in with the new password, which must answer with a 302 redirect.
                string xml = await client.GetStringAsync($"MyAccountHelper.aspx?ID=2&token={id}&password=reset-pw-1");
                Assert.Contains("status=\"Success\"", xml);
                // After one successful reset, the same id must show the not-found-or-expired
                // message.
                Assert.Equal(HttpStatusCode.Found, (await Accounts.SignInAsync(Site.NewClient(), "?LoginType=ChangePassword", email, "reset-pw-1")).StatusCode);

                // The request is used up.
                Assert.Contains("Reset password request couldn&#39;t be found or is expired.", await client.GetStringAsync("ResetPassword.aspx?id=" + id));
            }
        }

        [Fact]
        public async Task InvitationsAreQueuedAndRecordedAndRenameTheSender()
        {
            var (client, email, token) = await Accounts.NewSignedInAsync();
            using (client)
            {
                // The second address contains a plus sign, so it is URL-encoded, and the two
                // recipients are joined by a comma and an encoded space, so the list must be split
                // and trimmed.
                string friend1 = Accounts.NewEmail(), friend2 = "ann+" + Accounts.NewEmail();
                string xml = await client.GetStringAsync("MyAccountHelper.aspx?ID=3&token=" + WebUtility.UrlEncode(token) +
                    $"&tos={friend1},%20{WebUtility.UrlEncode(friend2)}&fromF=Rita&fromL=Ray&message=See%20you%20there");
                Assert.Contains("status=\"Success\"", xml);

                // The invite's unsubscribe link embeds the first 32 hex characters of the SHA-256
                // of the sender's account id; following it records an opt-out tied to that
                // account.
                string body = (string)Site.Sql("SELECT bodyText FROM EmailQueue WHERE toAddresses = @t AND emailType = 'invite'", ("@t", friend2));
                string idHash = (string)Site.Sql("SELECT LEFT(SHA2(id, 256), 32) FROM Account WHERE emailAddress = @e", ("@e", email));
                string unsubscribe = Regex.Match(body, "href=\"(http://127.0.0.1:8080/UnsubscribeInvites.aspx\\?tk=" + idHash + "&email=[^\"]+)\"").Groups[1].Value;
                Assert.Contains("Unsubscribe successful", await client.GetStringAsync(unsubscribe));
                Assert.Equal(AccountID(email), Site.Sql("SELECT accountID FROM EmailOptOut WHERE emailAddress = @f AND emailType = 'invite'", ("@f", friend2)));
                Assert.Contains("Here's what Rita wants you to know: <br/> See you there", body);
                Assert.Equal(1, Queued(friend1));
                Assert.Equal(2L, Site.Sql("SELECT COUNT(*) FROM Invitation WHERE accountID = @a AND status = 'I'", ("@a", AccountID(email))));
                Assert.Equal("Rita Ray", Site.Sql("SELECT CONCAT(firstName, ' ', lastName) FROM Account WHERE emailAddress = @e", ("@e", email)));

                // An unknown token is refused with TokenError.
                xml = await client.GetStringAsync($"MyAccountHelper.aspx?ID=3&token=not-a-token&tos={friend1}&fromF=Rita&fromL=Ray");
                Assert.Contains("status=\"TokenError\"", xml);

                // Markup typed in the first name does not reach the e-mail's message.
                string friend3 = Accounts.NewEmail();
                // The angle brackets of the tags are stripped from the first name, leaving the
                // tags' letters in the text, e.g. <i>X</i> becomes iX/i.
                await client.GetStringAsync("MyAccountHelper.aspx?ID=3&token=" + WebUtility.UrlEncode(token) +
                    $"&tos={friend3}&fromF={WebUtility.UrlEncode("<i>Rita</i>")}&fromL=Ray&message=Hi");
                Assert.Contains("Here's what iRita/i wants you to know: <br/> Hi", (string)Site.Sql("SELECT bodyText FROM EmailQueue WHERE toAddresses = @t", ("@t", friend3)));
            }
        }

        [Fact]
        public async Task InviteFriendsShowsTheNamesAndLinkOrSendsToTheLogin()
        {
            var (client, email, token) = await Accounts.NewSignedInAsync();
            using (client)
            {
                // The form is prefilled with the account's first name and a join link whose ref is
                // the same 32-character hash that the unsubscribe links use.
                string html = await client.GetStringAsync("InviteFriends.aspx?token=" + WebUtility.UrlEncode(token));
                Assert.Contains("value=\"Ann\"", html);
                string idHash = (string)Site.Sql("SELECT LEFT(SHA2(id, 256), 32) FROM Account WHERE emailAddress = @e", ("@e", email));
                Assert.Contains($"value=\"http://127.0.0.1:8080/join?ref={idHash}\"", html);

                // Without a token the page redirects to the login page, passing a path parameter.
                var response = await client.GetAsync("InviteFriends.aspx");
                Assert.StartsWith("http://127.0.0.1:8080/UserLogin.aspx?path=", response.Headers.Location.ToString());
            }
        }

        [Fact]
        public async Task InvitationStatusListsTheInvitationsWithTheirStatusAndTheCredit()
        {
            var (client, email, token) = await Accounts.NewSignedInAsync();
            using (client)
            {
                string id = AccountID(email);
                Site.Sql("INSERT INTO Invitation (accountID, emailAddress, invited, status, creationTimestamp) VALUES " +
                    "(@a, 'new@example.com', 1, 'I', NOW()), (@a, 'old@example.com', 1, 'I', NOW() - INTERVAL 40 DAY), " +
                    "(@a, 'done@example.com', 1, 'C', NOW()), (@a, 'had@example.com', 1, 'X', NOW()), (@a, NULL, 0, 'C', NOW())", ("@a", id));
                // A total of 25 with 10 used must show as $25.00 earned and a $15.00 balance (25 −
                // 10).
                Site.Sql("INSERT INTO PriberoCredit (accountID, total, used) VALUES (@a, 25, 10)", ("@a", id));

                string html = await client.GetStringAsync("InvitationStatus.aspx?token=" + WebUtility.UrlEncode(token));
                foreach (var (address, status) in new[] { ("new", "Invited"), ("old", "Expired"), ("done", "Completed"), ("had", "Existing User") })
                    Assert.Matches($"{address}@example.com</span>.*?{status}</span>", html.Replace("\n", " "));
                Assert.Contains("1 Completions", html);
                Assert.Contains("earned <strong>$25.00</strong>", html);
                Assert.Contains("balance is <strong>$15.00</strong>", html);
                // The Invite more people link carries the token on, so following it shows the same
                // prefilled name.
                string invite = Regex.Match(html, "href='(/MyAccount/InviteFriends.aspx[^']+)'>Invite more people").Groups[1].Value;
                Assert.Contains("value=\"Ann\"", await client.GetStringAsync(invite));
            }
        }

        [Fact]
        public async Task UnsubscribeInvitesRecordsTheOptOutForTheRightAccountHashOnly()
        {
            var (client, email, _) = await Accounts.NewSignedInAsync();
            using (client)
            {
                // tk must equal the hash of an existing account id, and the opt-out is stored
                // against that account; an arbitrary tk such as 0000 gets the problem message
                // instead.
                string idHash = (string)Site.Sql("SELECT LEFT(SHA2(id, 256), 32) FROM Account WHERE emailAddress = @e", ("@e", email));
                string friend = Accounts.NewEmail();
                string html = await client.GetStringAsync($"UnsubscribeInvites.aspx?tk={idHash}&email={WebUtility.UrlEncode(friend)}");
                Assert.Contains("Unsubscribe successful", html);
                Assert.Equal(AccountID(email), Site.Sql("SELECT accountID FROM EmailOptOut WHERE emailAddress = @f AND emailType = 'invite'", ("@f", friend)));

                html = await client.GetStringAsync($"UnsubscribeInvites.aspx?tk=0000&email={WebUtility.UrlEncode(friend)}");
                Assert.Contains("There was a problem processing your request.", html);
            }
        }

        [Fact]
        public async Task UnsubscribeUnsubscribesTheAddressFromThatKindOfEmail()
        {
            using var client = Site.NewClient();
            string address = Accounts.NewEmail();
            // No sign-in is needed: t names the e-mail type that is stored in the opt-out row for
            // the address.
            string html = await client.GetStringAsync($"Unsubscribe.aspx?e={WebUtility.UrlEncode(address)}&t=newsletter");
            Assert.Contains($"{address} will no longer receive newsletter e-mails from us.", html);
            Assert.Equal("newsletter", Site.Sql("SELECT emailType FROM EmailOptOut WHERE emailAddress = @e", ("@e", address)));
        }

        [Fact]
        public async Task AddToLibraryClearsTheAutoGenerateFlagOrGoesToTheErrorPage()
        {
            var (client, email, _) = await Accounts.NewSignedInAsync();
            using (client)
            {
                string id = AccountID(email);
                // A project owned by this account with autoGenerate set; the page clears the flag
                // and redirects to the site root.
                Site.Sql("INSERT INTO UserProject (clientID, accountID, autoGenerate) VALUES (@c, @a, 1)", ("@c", "project-" + id), ("@a", id));
                var response = await client.GetAsync($"AddToLibrary.aspx?userID={id}&clientID=project-{id}");
                Assert.Equal("http://127.0.0.1:8080/", response.Headers.Location.ToString());
                Assert.Equal(false, Site.Sql("SELECT autoGenerate FROM UserProject WHERE clientID = @c", ("@c", "project-" + id)));

                // Without clientID the page redirects to the error page with a message.
                response = await client.GetAsync($"AddToLibrary.aspx?userID={id}");
                Assert.StartsWith("/ErrorPage.aspx?msg=", response.Headers.Location.ToString());

                // Another account's project is left alone, and a visitor who is not signed in is sent to the login.
                string other = System.Guid.NewGuid().ToString();
                // The owner id is a fresh GUID that matches no account, so neither the signed-in
                // user nor an anonymous visitor may change this project, and its flag must still
                // be set at the end.
                Site.Sql("INSERT INTO UserProject (clientID, accountID, autoGenerate) VALUES (@c, @a, 1)", ("@c", "project-" + other), ("@a", other));
                response = await client.GetAsync($"AddToLibrary.aspx?userID={other}&clientID=project-{other}");
                Assert.StartsWith("/ErrorPage.aspx?msg=", response.Headers.Location.ToString());
                response = await Site.NewClient().GetAsync($"AddToLibrary.aspx?userID={other}&clientID=project-{other}");
                Assert.StartsWith("http://127.0.0.1:8080/UserLogin.aspx?path=", response.Headers.Location.ToString());
                Assert.Equal(true, Site.Sql("SELECT autoGenerate FROM UserProject WHERE clientID = @c", ("@c", "project-" + other)));
            }
        }
    }
}
