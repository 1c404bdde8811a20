/*
 * Checks what the running site does at startup, a permanent redirect, and the fixed answers of the
 * account API.
 */
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace MyAccount.Tests
{
    public class StartTests
    {
        [Fact]
        public void ApplicationStartCreatesTheEventSource()
        {
            // The event source shows up as a folder named after it under the run folder's eventlog
            // Application folder.
            Assert.True(Directory.Exists(Path.Combine(Site.RunFolder, "eventlog", "Application", "Vellevan Server, Version 0.1.0")));
        }

        [Fact]
        public async Task ForgotPasswordRedirectsPermanentlyToTheWwwSite()
        {
            using var client = Site.NewClient();
            var response = await client.GetAsync("ForgotPassword.aspx");
            Assert.Equal(HttpStatusCode.MovedPermanently, response.StatusCode);
            Assert.Equal("http://127.0.0.1:8080/forgot-password/", response.Headers.Location.ToString());
        }

        [Fact]
        public async Task AccountApiAnswersAsTheControllerIsWritten()
        {
            using var client = Site.NewClient();
            // The API answers with a JSON array for the list and a JSON string for a single id.
            Assert.Equal("[\"value1\",\"value2\"]", await client.GetStringAsync("api/account"));
            Assert.Equal("\"value\"", await client.GetStringAsync("api/account/5"));
        }
    }
}
