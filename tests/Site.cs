using System;
using System.IO;
using System.Net;
using System.Net.Http;

namespace MyAccount.Tests
{
    /// <summary>The running site (test.sh starts it) and its run folder.</summary>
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

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "src", "MyAccount.csproj")))
                dir = dir.Parent;
            return dir?.FullName ?? throw new InvalidOperationException("No src/MyAccount.csproj above the tests");
        }
    }
}
