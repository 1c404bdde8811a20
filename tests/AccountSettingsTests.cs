/*
 * Drives the account settings pages end to end over HTTP. Each test gets a newly created,
 * signed-in client from Accounts.NewSignedInAsync, loads a page, and posts its form back through
 * Site.PostBackAsync with chosen field values. It then checks both the returned HTML and the rows
 * read back with Site.Sql. Every test makes its own account with a fresh address from
 * Accounts.NewEmail, so tests share no account rows. Password changes are confirmed by signing in
 * again on a separate new client and expecting the redirect status.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace MyAccount.Tests
{
    public class AccountSettingsTests
    {
        /// <summary>
        /// Loads the page first so the post-back is built from the HTML the server just rendered,
        /// then posts with the named button and fields and answers the body of the reply. Because
        /// of this GET, each post starts from a fresh render rather than from the HTML of an
        /// earlier reply.
        /// </summary>
        private static async Task<string> PostAsync(HttpClient client, string url, string button, Dictionary<string, string> fields)
        {
            string html = await client.GetStringAsync(url);
            return await (await Site.PostBackAsync(client, url, html, button, fields)).Content.ReadAsStringAsync();
        }

        [Fact]
        public async Task ChangePasswordShowsTheAddressAndSavesTheNewPassword()
        {
            // The third tuple item, the sign-in token, is not needed here; the client's tokenData
            // cookie is what signs it in.
            var (client, email, _) = await Accounts.NewSignedInAsync();
            using (client)
            {
                // The page pre-fills the signed-in account's address into an input value, found
                // from the cookie alone since no query is sent.
                Assert.Contains($"value=\"{email}\"", await client.GetStringAsync("ChangePassword.aspx"));
                string html = await PostAsync(client, "ChangePassword.aspx", "btnSubmit",
                    new Dictionary<string, string> { ["txtPassword"] = "brand-new", ["txtConfirmPassword"] = "brand-new" });
                Assert.Contains("Your password has been changed.", html);
                // A new client carries nothing from this one, so the Found reply here comes from
                // the sign-in form accepting the new password, not from an existing session.
                var response = await Accounts.SignInAsync(Site.NewClient(), "?LoginType=ChangePassword", email, "brand-new");
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            }
        }

        [Fact]
        public async Task ChangePasswordWithoutATokenCookieRedirectsToTheLogin()
        {
            // A fresh client has no tokenData cookie. Reading Headers.Location below relies on
            // this client handing back the redirect reply instead of following it.
            using var client = Site.NewClient();
            var response = await client.GetAsync("ChangePassword.aspx");
            // The login page is told through LoginType which page sent the user there, the same
            // query style the sign-in helpers pass.
            Assert.Equal("http://127.0.0.1:8080/UserLogin.aspx?LoginType=ChangePassword", response.Headers.Location.ToString());
        }

        /// <summary>
        /// Builds the three password-panel fields; the new password fills both the new and confirm
        /// boxes, so tests vary only the current password and the new one's length.
        /// </summary>
        private static Dictionary<string, string> Passwords(string old, string next) =>
            new Dictionary<string, string> { ["txtOldPassword"] = old, ["txtNewPassword"] = next, ["txtConfirmPassword"] = next };

        [Fact]
        public async Task PasswordPanelChangesThePasswordWithTheRightCurrentOne()
        {
            var (client, email, _) = await Accounts.NewSignedInAsync();
            using (client)
            {
                // Accounts.Password is the password every helper-made account is created with, so
                // it is the right current one here.
                Assert.Contains("Your password has been updated.", await PostAsync(client, "PasswordPanel.aspx", "btnSubmit", Passwords(Accounts.Password, "changed-1")));
                var response = await Accounts.SignInAsync(Site.NewClient(), "?LoginType=ChangePassword", email, "changed-1");
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            }
        }

        [Fact]
        public async Task PasswordPanelRefusesAWrongOrShortPasswordAndAnExpiredSession()
        {
            var (client, _, _) = await Accounts.NewSignedInAsync();
            using (client)
            {
                // Both refusals share one client and each post reloads the page first; the short
                // case sends three characters, one under the minimum of four the message names.
                Assert.Contains("The current password is incorrect.", await PostAsync(client, "PasswordPanel.aspx", "btnSubmit", Passwords("not-it", "changed-1")));
                Assert.Contains("Password must be at least 4 characters in length.", await PostAsync(client, "PasswordPanel.aspx", "btnSubmit", Passwords(Accounts.Password, "abc")));
            }
            // Without any cookie the panel still answers a success status, since GetStringAsync
            // would throw otherwise, and shows its expired-session text in the page.
            using var anonymous = Site.NewClient();
            Assert.Contains("Your session has expired. Please sign in again.", await anonymous.GetStringAsync("PasswordPanel.aspx"));
        }

        [Fact]
        public async Task ChangeEmailSavesAFreeAddressAndRefusesATakenOne()
        {
            // A first account exists only to own an address that is then taken; its client is
            // disposed at once because only its e-mail is needed.
            var (other, takenEmail, _) = await Accounts.NewSignedInAsync();
            other.Dispose();
            var (client, email, _) = await Accounts.NewSignedInAsync();
            using (client)
            {
                string page = await client.GetStringAsync("ChangeEmail.aspx");
                Assert.Contains($"value=\"{email}\"", page);
                // The first-name box holds the default first name Accounts.CreateAsync gives every
                // new account.
                Assert.Contains("value=\"Ann\"", page);

                string html = await PostAsync(client, "ChangeEmail.aspx", "btnSubmit",
                    new Dictionary<string, string> { ["txtEmail"] = takenEmail, ["txtFirstName"] = "Bea", ["txtLastName"] = "Cole" });
                // The refusal message repeats the taken address back to the user.
                Assert.Contains($"Sorry, the email Address {takenEmail} is already associated with a Vellevan account.", html);

                string newEmail = Accounts.NewEmail();
                html = await PostAsync(client, "ChangeEmail.aspx", "btnSubmit",
                    new Dictionary<string, string> { ["txtEmail"] = newEmail, ["txtFirstName"] = "Bea", ["txtLastName"] = "Cole" });
                Assert.Contains("Your e-mail address has been changed.", html);
                // Looking up by the new address shows both that the e-mail moved and that the
                // names posted with it were stored; CONCAT puts one space between them.
                Assert.Equal("Bea Cole", Site.Sql("SELECT CONCAT(firstName, ' ', lastName) FROM Account WHERE emailAddress = @e", ("@e", newEmail)));
            }
        }

        [Fact]
        public async Task AccountPanelSavesTheNamesAndCopiesThemToCollaborationRequests()
        {
            var (client, email, _) = await Accounts.NewSignedInAsync();
            using (client)
            {
                // The single value Site.Sql answers is cast to string, and the same id is reused
                // as teamUserID below.
                string id = (string)Site.Sql("SELECT id FROM Account WHERE emailAddress = @e", ("@e", email));
                // Seeds two collaboration requests with stale names, one for this account and one
                // for another team user id, so the later checks can show that saving copies names
                // only to this account's rows.
                Site.Sql("INSERT INTO UserProjectCollaborationRequest (teamUserID, firstName, lastName) VALUES (@id, 'Old', 'Name'), ('someone-else', 'Old', 'Name')", ("@id", id));

                string page = await client.GetStringAsync("AccountPanel.aspx");
                Assert.Contains($"value=\"{email}\"", page);
                // The sign-up checkbox is rendered; posting its name with "on" below is how a
                // browser sends a ticked box, while an unticked box is left out of a post
                // entirely.
                Assert.Contains("name=\"chkEmailSignup\"", page);

                string newEmail = Accounts.NewEmail();
                string html = await PostAsync(client, "AccountPanel.aspx", "btnSubmit", new Dictionary<string, string>
                {
                    ["txtFirstName"] = "Cy", ["txtLastName"] = "Dunn", ["txtEmail"] = newEmail, ["chkEmailSignup"] = "on"
                });
                Assert.Contains("Your account has been updated.", html);
                // CONCAT_WS joins with spaces, so the trailing 1 is the emailSignup value stored
                // for the ticked box.
                Assert.Equal("Cy Dunn 1", Site.Sql("SELECT CONCAT_WS(' ', firstName, lastName, emailSignup) FROM Account WHERE emailAddress = @e", ("@e", newEmail)));
                Assert.Equal("Cy Dunn", Site.Sql("SELECT CONCAT(firstName, ' ', lastName) FROM UserProjectCollaborationRequest WHERE teamUserID = @id", ("@id", id)));
                // The other user's row keeps its old first name; COUNT(*) comes back as a 64-bit
                // integer, hence the 1L.
                Assert.Equal(1L, Site.Sql("SELECT COUNT(*) FROM UserProjectCollaborationRequest WHERE teamUserID = 'someone-else' AND firstName = 'Old'"));
            }
        }

        /// <summary>
        /// Name prefix of the controls in one child's date row; {0} is the row index, so index 1
        /// gives ctl01, and these tests use at most two rows.
        /// </summary>
        private const string Child = "dtlChildren$rptDates$ctl0{0}$dateListItem$";

        /// <summary>
        /// Builds a full Step 2 form: gender 1, birth month and day from the arguments with a fixed
        /// year, products 0 and 6 ticked, and one date row per child given as month/day/year text.
        /// </summary>
        private static Dictionary<string, string> Details(string birthMonth, string birthDay, params string[] children)
        {
            var fields = new Dictionary<string, string>
            {
                ["ddlGender"] = "1", ["dtpBirthday$ddlMonth"] = birthMonth, ["dtpBirthday$ddlDay"] = birthDay, ["dtpBirthday$ddlYear"] = "1985",
                ["cblProducts$0"] = "0", ["cblProducts$6"] = "6"
            };
            for (int i = 0; i < children.Length; i++)
            {
                // Each child string needs three slash-separated parts in month, day, year order;
                // fewer parts would throw IndexOutOfRangeException at parts[2].
                string[] parts = children[i].Split('/');
                fields[string.Format(Child, i) + "datePanel$ddlMonth"] = parts[0];
                fields[string.Format(Child, i) + "datePanel$ddlDay"] = parts[1];
                fields[string.Format(Child, i) + "datePanel$ddlYear"] = parts[2];
            }
            return fields;
        }

        [Fact]
        public async Task AccountStep2SavesGenderBirthdayChildrenAndLikesAndShowsThemAgain()
        {
            var (client, email, _) = await Accounts.NewSignedInAsync();
            using (client)
            {
                string html = await client.GetStringAsync("AccountStep2.aspx");
                // Posting with no button but __EVENTTARGET set imitates a link's post-back; this
                // one, on lnkDates, opens the children list with its first date row.
                html = await (await Site.PostBackAsync(client, "AccountStep2.aspx", html, null,
                    new Dictionary<string, string> { ["__EVENTTARGET"] = "dtlChildren$lnkDates" })).Content.ReadAsStringAsync();
                Assert.Contains("1st child's birthday", html);
                // lnkAddDate adds a second row; the first child's values are posted with it so
                // that row keeps them across the post-back.
                html = await (await Site.PostBackAsync(client, "AccountStep2.aspx", html, null,
                    new Dictionary<string, string>(Details("7", "15", "3/4/2010")) { ["__EVENTTARGET"] = "dtlChildren$lnkAddDate" })).Content.ReadAsStringAsync();
                Assert.Contains("2nd child's birthday", html);
                // The save sends both children; success comes back as a script call to onSuccess
                // with the site root rather than as a redirect.
                html = await (await Site.PostBackAsync(client, "AccountStep2.aspx", html, "btnSubmit", Details("7", "15", "3/4/2010", "5/6/2020"))).Content.ReadAsStringAsync();
                Assert.Contains("onSuccess(\"http://127.0.0.1:8080\");", html);

                string id = (string)Site.Sql("SELECT id FROM Account WHERE emailAddress = @e", ("@e", email));
                // Ticking products 0 and 6 gives 1 0 1 for the book, card and canvas flags, after
                // gender 1 and the birthday's date part.
                Assert.Equal("1 1985-07-15 1 0 1", Site.Sql(
                    "SELECT CONCAT_WS(' ', genderID, DATE(birthday), doesLikeBook, doesLikeCard, doesLikeCanvas) FROM Account WHERE id = @id", ("@id", id)));
                // GROUP_CONCAT joins with commas by default, and ORDER BY childIndex keeps the
                // rows in the order they were entered on the form.
                Assert.Equal("2010-03-04,2020-05-06", Site.Sql("SELECT GROUP_CONCAT(DATE(birthday) ORDER BY childIndex) FROM Child WHERE parentAccountID = @id", ("@id", id)));

                html = await client.GetStringAsync("AccountStep2.aspx");
                // After a reload, every saved value must appear as a selected option: the gender,
                // the birthday parts and both children's parts.
                foreach (string selected in new[] { "1", "7", "15", "1985", "3", "4", "2010", "5", "6", "2020" })
                    Assert.Contains($"<option selected=\"selected\" value=\"{selected}\">", html);
                // Collects the values of the ticked product boxes in page order, which must be
                // exactly 0 then 6.
                Assert.Equal(new[] { "0", "6" }, Regex.Matches(html, "name=\"cblProducts\\$\\d\" checked=\"checked\" value=\"(\\d)\"").Select(m => m.Groups[1].Value));

                // Removing the last child, then saving, deletes its row.
                html = await (await Site.PostBackAsync(client, "AccountStep2.aspx", html, null, new Dictionary<string, string>(Details("7", "15", "3/4/2010", "5/6/2020"))
                {
                    [string.Format(Child, 1) + "btnDelete.x"] = "1", [string.Format(Child, 1) + "btnDelete.y"] = "1"
                })).Content.ReadAsStringAsync();
                // The final save posts only the first child, matching the form as it stands after
                // the delete.
                await Site.PostBackAsync(client, "AccountStep2.aspx", html, "btnSubmit", Details("7", "15", "3/4/2010"));
                // No ORDER BY is needed because only one child row should remain.
                Assert.Equal("2010-03-04", Site.Sql("SELECT GROUP_CONCAT(DATE(birthday)) FROM Child WHERE parentAccountID = @id", ("@id", id)));
            }
        }

        [Fact]
        public async Task AccountStep2RefusesABirthdayThatIsNoDate()
        {
            var (client, email, _) = await Accounts.NewSignedInAsync();
            using (client)
            {
                string html = await client.GetStringAsync("AccountStep2.aspx");
                // The month and day chosen form no real date, so the save is refused with a
                // validation message.
                html = await (await Site.PostBackAsync(client, "AccountStep2.aspx", html, "btnSubmit", Details("2", "31"))).Content.ReadAsStringAsync();
                Assert.Contains("Invalid date selected for Birthday.", html);
                // CONCAT_WS skips NULLs, so an empty string means neither the gender nor the
                // birthday was stored, although both were in the same post.
                Assert.Equal("", Site.Sql("SELECT CONCAT_WS(' ', genderID, birthday) FROM Account WHERE emailAddress = @e", ("@e", email)));
            }
        }
    }
}
