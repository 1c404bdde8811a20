/*
 * Drives the site's error, code-check and voucher pages over HTTP and compares what they render
 * with rows read straight from the database. Each test opens its own client from Site.
 * CheckCodeAsync first loads a page and then posts that page back with the code in txtCode and
 * btnGO as the pressed button, so the postback is built from the markup of the first response. The
 * last test renames a table so that a stored procedure fails, and renames it back in a finally
 * block so that later tests still find the table.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace MyAccount.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public async Task ErrorPageShowsTheMessageAndTheStoredLogoOfBrandOne()
        {
            using var client = Site.NewClient();
            string html = await client.GetStringAsync("ErrorPage.aspx?msg=Some+text");
            Assert.Contains("<p id=\"ErrorMessage\">Some text</p>", html);
            // The expected logo path is read from Brand row 1 at run time, so the assertion
            // follows whatever that row holds.
            Assert.Contains($"src=\"{Site.Sql("SELECT logoPath FROM Brand WHERE id = 1")}\"", html);
        }

        /// <summary>
        /// Returns the HTML of the page that answers the postback; PostBackAsync is handed the
        /// page's first HTML so it can build the form it submits.
        /// </summary>
        private static async Task<string> CheckCodeAsync(string page, string code)
        {
            using var client = Site.NewClient();
            string html = await client.GetStringAsync(page);
            var response = await Site.PostBackAsync(client, page, html, "btnGO", new Dictionary<string, string> { ["txtCode"] = code });
            return await response.Content.ReadAsStringAsync();
        }

        [Fact]
        public async Task GrouponCheckShowsTheValidProductsOfAKnownPrefix()
        {
            // The test expects a code with a leading space and in lower case to be accepted and
            // its products shown.
            string html = await CheckCodeAsync("GrouponCheck.aspx", " grp-1234-5678");
            Assert.Contains("Photo books, calendars and greeting cards", html);
            Assert.Contains("name=\"btnReset\"", html);
            // A successful check replaces the GO button with Reset, so btnGO must no longer be
            // rendered.
            Assert.DoesNotContain("name=\"btnGO\"", html);
        }

        [Fact]
        public async Task GrouponCheckRejectsAnUnknownPrefixAndAnEmptyCode()
        {
            string html = await CheckCodeAsync("GrouponCheck.aspx", "XYZ-1234");
            Assert.Contains("not a valid code prefix", html);

            html = await CheckCodeAsync("GrouponCheck.aspx", "");
            Assert.Contains("Please enter your code.", html);
            Assert.DoesNotContain("not a valid code prefix", html);

            // A code too short to hold a whole prefix ("GR" after the space) gets a third,
            // separate message.
            Assert.Contains("Please enter your whole code.", await CheckCodeAsync("GrouponCheck.aspx", " GR"));
        }

        [Fact]
        public async Task GrouponCheckLogsThatTheCaptchaSiteIsOutOfReachAndRunsWithoutIt()
        {
            using var client = Site.NewClient();
            string html = await client.GetStringAsync("GrouponCheck.aspx");
            // The absence of the captcha image shows the page kept running after the image fetch
            // failed.
            Assert.DoesNotContain("imgCaptcha", html);
            string log = Path.Combine(Site.RunFolder, "eventlog", "Application");
            // The failure must appear in one of the .log files under the run folder's
            // eventlog/Application folder, carrying both the expected source line and the captcha
            // message.
            Assert.Contains(Directory.GetFiles(log, "*.log").Select(File.ReadAllText),
                entry => entry.Contains("Source: Vellevan Server, Version 0.1.0") && entry.Contains("Failed to retrieve Captcha image."));
        }

        [Fact]
        public async Task VoucherCheckShowsTheSourcesLabelAndFallsBackToGroupon()
        {
            using var client = Site.NewClient();
            string html = await client.GetStringAsync("VoucherCheck.aspx?source=livingsocial");
            Assert.Contains("Check your LivingSocial code", html);
            Assert.Contains("vellevan_ls_voucher.jpg", html);

            // An unknown source value falls back to the default labels and help text.
            html = await client.GetStringAsync("VoucherCheck.aspx?source=nosuchsite");
            Assert.Contains("Check your Groupon code", html);
            Assert.Contains("Groupon code is located in the lower right corner", html);
        }

        [Fact]
        public async Task VoucherCheckChecksTheCode()
        {
            string html = await CheckCodeAsync("VoucherCheck.aspx?source=wagjag", "wag-77");
            Assert.Contains("Canvas prints and posters", html);
            Assert.Contains("Please enter your whole code.", await CheckCodeAsync("VoucherCheck.aspx", "wa"));
        }

        [Fact]
        public async Task AProcedureFailingInMariaDbReachesThePageAsASqlException()
        {
            // With the table gone the procedure's query fails; the page must answer 500 with a
            // SqlException that names the table.
            Site.Sql("RENAME TABLE GiftCardPrefix TO GiftCardPrefixAway");
            try
            {
                using var client = Site.NewClient();
                string html = await client.GetStringAsync("GrouponCheck.aspx");
                var response = await Site.PostBackAsync(client, "GrouponCheck.aspx", html, "btnGO",
                    new Dictionary<string, string> { ["txtCode"] = "GRP-1" });
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                string error = await response.Content.ReadAsStringAsync();
                Assert.Contains("System.Data.SqlClient.SqlException", error);
                Assert.Contains("GiftCardPrefix", error);
            }
            finally
            {
                // Restores the table even when an assertion above fails, because the other
                // code-check tests read prefixes from it.
                Site.Sql("RENAME TABLE GiftCardPrefixAway TO GiftCardPrefix");
            }
        }
    }
}
