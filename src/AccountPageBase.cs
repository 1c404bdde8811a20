using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using VellevanX.Core.DBContext;
using VellevanX.Core.Logger;
using VellevanX.Core.Objects;
using VellevanX.Core;
using VellevanX.Core.Utility;

namespace MyAccount
{
    /// <summary>
    /// Base for account pages: derived pages call Authenticate, then read tokenValue, accountToken
    /// and isAuthenticated.
    /// </summary>
    public class AccountPageBase : System.Web.UI.Page
    {
        protected string tokenValue;
        protected AccountToken accountToken;
        protected bool isAuthenticated;

        public string wwwSiteAddress { get { return Pilot.Access["WwwSiteAddress"]; } }
        public string Company { get { return Pilot.Access["CompanyName"]; } }

        /// <summary>
        /// Whether a sign-in's redirect target stays on this site: a path on it, or an absolute URL on the request's
        /// own host. A backslash or a control character is refused, as a browser may read it as another host.
        /// </summary>
        public static bool IsOwnSiteUrl(HttpRequest request, string url)
        {
            Uri target;
            return url != null && !Regex.IsMatch(url, @"[\\\x00-\x1f]")
                && Uri.TryCreate(request.Url, url, out target) && target.Host == request.Url.Host;
        }

        /// <summary>
        /// Reads the tokenData cookie; no cookie means not authenticated. With timeoutMinutes the
        /// token must be newer than that many minutes, otherwise any non-null token counts.
        /// </summary>
        protected bool Authenticate(int? timeoutMinutes = null)
        {
            try
            {
                isAuthenticated = false;
                HttpCookie tokenDataCookie = Request.Cookies["tokenData"];
                if (tokenDataCookie != null)
                {
                    tokenValue = tokenDataCookie.Value;
                    accountToken = VellevanX.Core.Objects.Account.GetDecryptedToken(tokenValue);

                    // Example: a token created at 10:00 with 30 minutes passes until 10:30 by the
                    // server's local clock.
                    if (timeoutMinutes.HasValue)
                    {
                        // Add timeout minutes to the creation timestamp of the token to create an expired time
                        isAuthenticated = accountToken != null && accountToken.token.creationTimestamp.AddMinutes(timeoutMinutes.Value) > DateTime.Now;
                    }
                    else
                    {
                        isAuthenticated = accountToken?.token != null;
                    }
                }

                return isAuthenticated;
            }
            catch (Exception ex)
            {
                // Any error, such as a null token field when a timeout is given, is logged and
                // reported as not authenticated.
                Logger.SystemEventLog.WriteException(ex);
                return false;
            }
        }
    }
}
