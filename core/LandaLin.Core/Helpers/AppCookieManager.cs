using System.Web;
using LandaLin.Core.Objects;

namespace LandaLin.Core.Helpers
{
    public static class AppCookieManager
    {
        /// <summary>Sets the tokenData cookie that the account pages sign in with.</summary>
        public static void SetAppCookies(HttpResponse response, string token, Account customer)
        {
            response.Cookies.Add(new HttpCookie("tokenData", token) { Path = "/" });
        }
    }
}
