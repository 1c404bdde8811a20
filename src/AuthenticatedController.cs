/*
 * Base Web API controller that decrypts the caller's token once per instance. AccountID answers
 * 401 when no token value arrived or it failed to decrypt.
 */
using VellevanX.Core.Objects;
using System.Net;
using System.Web;
using System.Web.Http;

namespace MyAccount
{
		public class AuthenticatedController : ApiController
		{
				private AccountToken mAccountToken;

				public AuthenticatedController() : base()
				{
						mAccountToken = GetToken();
				}

				private AccountToken GetToken()
				{
						// The tokenData value is preferred; token is used only when tokenData is
						// absent.
						string token = HttpContext.Current.Request["tokenData"] ?? HttpContext.Current.Request["token"];
						if (token != null)
						{
								return VellevanX.Core.Objects.Account.GetDecryptedToken(token);
						}
						return null;
				}

				public string AccountID { get { if (mAccountToken == null) throw new HttpResponseException(HttpStatusCode.Unauthorized); return mAccountToken.token.accountID; } }
		}
}
