using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace MyAccount.Tests
{
    /// <summary>New accounts and signed-in clients, made through the site's own pages.</summary>
    public static class Accounts
    {
        public const string Password = "secret12";

        public static string NewEmail() => $"{Guid.NewGuid():N}@example.com";

        /// <summary>Creates an account on CreateAccount.aspx; answers the redirect it gives.</summary>
        public static async Task<HttpResponseMessage> CreateAsync(HttpClient client, string query, string email,
            string first = "Ann", string last = "Lee")
        {
            string url = "CreateAccount.aspx" + query;
            string html = await client.GetStringAsync(url);
            return await Site.PostBackAsync(client, url, html, "btnSubmit", new Dictionary<string, string>
            {
                ["txtFirstname"] = first, ["txtLastName"] = last, ["txtEmailAddress"] = email, ["txtPassword"] = Password
            });
        }

        /// <summary>Signs in on UserLogin.aspx; answers its reply.</summary>
        public static async Task<HttpResponseMessage> SignInAsync(HttpClient client, string query, string email, string password = Password)
        {
            string url = "UserLogin.aspx" + query;
            string html = await client.GetStringAsync(url);
            return await Site.PostBackAsync(client, url, html, "btnLogin", new Dictionary<string, string>
            {
                ["txtEmailAddress"] = email, ["txtPassword"] = password
            });
        }

        /// <summary>A client signed in (tokenData cookie) to a new account, with its e-mail address and token.</summary>
        public static async Task<(HttpClient Client, string Email, string Token)> NewSignedInAsync()
        {
            var client = Site.NewClient();
            string email = NewEmail();
            await CreateAsync(client, "?LoginType=ViewOrderHistory", email);
            var response = await SignInAsync(client, "?LoginType=ViewOrderHistory", email);
            string location = response.Headers.Location.ToString();
            string token = Uri.UnescapeDataString(location.Substring(location.IndexOf("token=") + 6).Split('&')[0]);
            return (client, email, token);
        }
    }
}
