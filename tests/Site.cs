using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MySqlConnector;
using Xunit;

// The tests share one site and one database; some change data that others read.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MyAccount.Tests
{
    /// <summary>The running site (test.sh starts it), its run folder and its database.</summary>
    public static class Site
    {
        public const string BaseUrl = "http://127.0.0.1:8080/";

        public static readonly string Root = FindRoot();
        public static readonly string RunFolder = Path.Combine(Root, ".run");

        /// <summary>A client that keeps its own cookies and does not follow redirects.</summary>
        public static HttpClient NewClient()
        {
            var handler = new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() };
            return new HttpClient(handler) { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromSeconds(120) };
        }

        /// <summary>
        /// Posts a page's form back as its button would (none: the fields name the __EVENTTARGET), with the page's
        /// hidden fields and the given ones.
        /// </summary>
        public static async Task<HttpResponseMessage> PostBackAsync(HttpClient client, string url, string pageHtml,
            string button, Dictionary<string, string> fields)
        {
            var form = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(pageHtml, "<input type=\"hidden\" name=\"([^\"]+)\"[^>]*?value=\"([^\"]*)\""))
                form[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            foreach (var field in fields)
                form[field.Key] = field.Value;
            if (button != null)
                form[button] = "submit";
            return await client.PostAsync(url, new FormUrlEncodedContent(form));
        }

        /// <summary>Runs a statement on the site's MariaDB database and answers the first column of its first row.</summary>
        public static object Sql(string sql, params (string Name, object Value)[] parameters)
        {
            using var connection = new MySqlConnection(
                $"Server={Path.Combine(RunFolder, "mariadb.sock")};Protocol=Unix;User ID=root;Database=VellevanX;GuidFormat=None");
            connection.Open();
            using var command = new MySqlCommand(sql, connection);
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, value);
            return command.ExecuteScalar();
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "src", "MyAccount.csproj")))
                dir = dir.Parent;
            return dir?.FullName ?? throw new InvalidOperationException("No src/MyAccount.csproj above the tests");
        }
    }
}
