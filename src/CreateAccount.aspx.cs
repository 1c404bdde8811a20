/*
 * Handles a sign-up form. Page_Init copies the LoginType, path and installationID query values
 * onto the link back to the login page. btnSubmit_Click registers the account through DALAccount,
 * then logs the new account in with the same trimmed email and password. It then redirects
 * according to LoginType, with the session token appended. Registration and login run in two
 * separate try blocks joined by the registered flag, so a failure in either is logged under its
 * own message and sent to ErrorPage.aspx with its own text.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using LandaLin.Core.Helpers;
using LandaLin.Core.DataAccessServices;
using LandaLin.Core.Enums;
using LandaLin.Core.Objects;
using LandaLin.Core.Logger;

namespace MyAccount
{
    public class CreateAccount : Page
    {
        protected System.Web.UI.WebControls.HyperLink loginAccountLink;
        protected System.Web.UI.WebControls.Panel pnlError;
        protected System.Web.UI.WebControls.TextBox txtFirstname;
        protected System.Web.UI.WebControls.TextBox txtLastName;
        protected System.Web.UI.WebControls.TextBox txtEmailAddress;
        protected System.Web.UI.WebControls.TextBox txtPassword;
        protected System.Web.UI.WebControls.Button btnSubmit;

        private void Page_Init(object sender, EventArgs e)
        {
            // LoginType is appended even when absent, which gives "?LoginType=" with an empty
            // value. path and installationID are added only when non-empty. path is URL-encoded
            // because it is itself a URL carrying its own '?' and '&'.
            loginAccountLink.NavigateUrl += "?LoginType=" + Request.QueryString["LoginType"];
            if (Request.QueryString["path"] != null && Request.QueryString["path"] != string.Empty)
            {
                loginAccountLink.NavigateUrl += "&path=" + System.Web.HttpUtility.UrlEncode(Request.QueryString["path"]);
            }

            if (Request.QueryString["installationID"] != null && Request.QueryString["installationID"] != string.Empty)
            {
                loginAccountLink.NavigateUrl += "&installationID=" + Request.QueryString["installationID"];
            }

            SetFocus(txtFirstname);
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            // IsValid reflects the page's validators. When any validator fails, the form is shown
            // again with its messages and nothing is registered.
            if (!IsValid)
                return;            

            /* Execution will get here only if all controls are valid */
            pnlError.Visible = false;
            // Set only after RegisterNewAccount succeeds. The login step below runs only when it
            // is true, so a rejected or failed registration never reaches it.
            bool registered = false;

            try
            {
                DALAccount dataAccess = new DALAccount();
                string accountID = string.Empty;
                // Defaults to 4 and is replaced by the request's initialProduct value only when
                // that value parses as a byte. A missing value, text such as "abc", or a number
                // outside 0-255 such as "300" throws inside the inner try and falls back to 4.
                byte initialProduct = 4;
                try
                {
                    initialProduct = byte.Parse(Request["initialProduct"]);
                }
                catch (Exception)
                {
                    initialProduct = 4;
                }
                // Email, password and both names are trimmed. The login below uses the same
                // trimmed email and password, so the credentials stored match the credentials
                // checked. The new account starts in the AccountEmailUnconfirmed status, and
                // accountID is filled by reference.
                if (!dataAccess.RegisterNewAccount(txtEmailAddress.Text.Trim(), txtPassword.Text.Trim(), Guid.Empty,
                       SiteID.GetSiteID(Request), (byte)AccountStatus.AccountEmailUnconfirmed,
                       null, txtFirstname.Text.Trim(), txtLastName.Text.Trim(), null, initialProduct,
                       null, null, null, ref accountID))
                {
                    pnlError.Visible = true;
                    return;
                }
                else
                {
                    registered = true; //redirect and login
                }
            }
            catch (Exception ex)
            {                
                LandaLin.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", 
                    "Account creation error in CreateAccount.\n" + ex.ToString(), ex,
                    System.Diagnostics.EventLogEntryType.Error, 0, (short)ErrorCategory.AccountError);
                

                // ErrorPage reads this text back from the msg request value and shows it as the
                // page's message.
                string msg = "There was a problem registering your account. Please contact support.";
                this.Context.Server.Transfer("ErrorPage.aspx?msg=" + msg);                
            }

            if (registered)
            {
                try
                {
                    DALAccount dataAccess = new DALAccount();
                    Account customer = new Account();
                    string token = string.Empty;
                    // The caller's installationID is reused when present. Otherwise a fresh GUID
                    // in "N" format (32 hex digits, no hyphens) is generated for this login.
                    string installationID = (Request.Params["installationID"] != null) ?
                        Request.Params["installationID"] : Guid.NewGuid().ToString("N");

                    // A failed login straight after a successful registration is turned into an
                    // exception, so the catch below reports it with the login-specific message.
                    if (!dataAccess.AccountWebLogin(txtEmailAddress.Text.Trim(), txtPassword.Text.Trim(), installationID, ref customer, ref token))
                    {
                        throw new Exception();
                    }

                    // The token is escaped once with Uri.EscapeDataString, so characters such as
                    // '+', '/' or '=' survive as a query-string value in every redirect below.
                    string escapedToken = Uri.EscapeDataString(token);

                    // Each case redirects with endResponse false and then calls CompleteRequest.
                    // The request therefore finishes without the ThreadAbortException that
                    // Response.Redirect would otherwise raise.
                    switch (Request.QueryString["LoginType"])
                    {
                        case "Order":
                            // The path value is decoded once more before both the same-site check
                            // and the redirect, so the URL that is checked is the same URL that is
                            // redirected to.
                            if (!AccountPageBase.IsOwnSiteUrl(Request, HttpUtility.UrlDecode(Request.QueryString["path"])))
                                goto default; // which refuses a path off this site
                            // The token is joined with '&', so the target path already carries a
                            // query string. For example, path "Checkout.aspx?o=5" becomes
                            // "Checkout.aspx?o=5&token=...".
                            Response.Redirect(HttpUtility.UrlDecode(Request.QueryString["path"]) +
                                "&token=" + escapedToken, false);
                            System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                            break;
                        case "CancelOrder":
                            // orderNumber is copied as received. An absent value gives
                            // "orderNumber=&token=...".
                            Response.Redirect("CancelOrder.aspx?" +
                                "orderNumber=" + Request.QueryString["orderNumber"] + "&token=" + escapedToken, false);
                            System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                            break;
                        case "CancelPreOrder":
                            Response.Redirect("CancelPreOrder.aspx?" +
                                "preOrderNumber=" + Request.QueryString["preOrderNumber"] + "&token=" + escapedToken, false);
                            System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                            break;
                        case "ViewOrderHistory":
                            Response.Redirect("ViewOrderHistory.aspx?token=" + escapedToken, false);
                            System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                            break;
                        case "ChangeShipping":
                            Response.Redirect("ChangeShipping.aspx?orderNumber=" + Request.QueryString["orderNumber"] +
                                "&token=" + escapedToken, false);
                            System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                            break;
                        case "ChangeEmail":
                            Response.Redirect("ChangeEmail.aspx?token=" + escapedToken, false);
                            System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                            break;
                        case "ChangePassword":
                            Response.Redirect("ChangePassword.aspx?token=" + escapedToken, false);
                            System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                            break;
                        default:
                            // Any LoginType not matched above, including none, lands here. The
                            // redirect happens only for a non-empty path that IsOwnSiteUrl
                            // accepts. Everything else goes to the error page with "Not
                            // supported".
                            string path = Request.QueryString["path"];
                            if (path != null && path != string.Empty && AccountPageBase.IsOwnSiteUrl(Request, HttpUtility.UrlDecode(path)))
                            {
                                Response.Redirect(HttpUtility.UrlDecode(path) + "&token=" + escapedToken, false);
                                System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                            }
                            else
                            {
                                // Server.Transfer hands the request to ErrorPage.aspx on the
                                // server without a new browser request, and ends this request with
                                // a ThreadAbortException.
                                this.Context.Server.Transfer("ErrorPage.aspx?msg=" +
                                    System.Web.HttpUtility.HtmlAttributeEncode("Not supported"), false);
                            }
                            break;
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    // The empty ThreadAbortException handler above lets the abort raised by
                    // Server.Transfer pass without being logged. Any other exception from the
                    // login or redirect step is logged here with the login message.
                    LandaLin.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", 
                        "Login error in CreateAccount.\n" + ex.ToString(), ex,
                        System.Diagnostics.EventLogEntryType.Error, 0, (short)ErrorCategory.AccountError);

                    string msg = "There was a problem logging in to your new account.<br />" +
                        "Please try logging in normally using the information that you just entered.";
                    this.Context.Server.Transfer("ErrorPage.aspx?msg=" + msg);                                       
                }
            }            
        }                        
    }
}
