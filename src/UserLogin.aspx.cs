/*
 * Handles the login form. Page_Init copies LoginType, path and installationID onto the
 * create-account link and sets the logo's visibility. btnLogin_Click checks the credentials with
 * DALAccount.AccountWebLogin, sets app cookies for the token and account, and then redirects to
 * the page chosen by LoginType with the URL-escaped token appended. The redirect rules follow
 * CreateAccount's after-registration login, except that ViewOrderHistory also passes tab and a
 * CaseOrderHelper case forwards a data value. Unmatched LoginTypes and paths that IsOwnSiteUrl
 * rejects end on ErrorPage.aspx.
 */
using System;
using System.Web;
using System.Web.UI;
using LandaLin.Core.DataAccessServices;
using LandaLin.Core.Enums;
using LandaLin.Core.Utility;

namespace MyAccount
{
    public class UserLogin : AccountPageBase
    {
        // controls
        protected System.Web.UI.HtmlControls.HtmlGenericControl divLogo;
        protected System.Web.UI.WebControls.HyperLink createAccountLink;
        protected System.Web.UI.WebControls.Panel pnlError;
        protected System.Web.UI.WebControls.TextBox txtEmailAddress;
        protected System.Web.UI.WebControls.TextBox txtPassword;
        protected System.Web.UI.WebControls.Button btnLogin;

        private void Page_Init(object sender, EventArgs e)
        {
            // The link's URL from the markup gets the query appended. path is URL-encoded so that
            // its own '?' and '&' stay inside one value.
            createAccountLink.NavigateUrl += "?LoginType=" + Request.QueryString["LoginType"];
            if (Request.QueryString["path"] != null && Request.QueryString["path"] != string.Empty)
            {
                createAccountLink.NavigateUrl += "&path=" + System.Web.HttpUtility.UrlEncode(Request.QueryString["path"]);
            }

            if (Request.QueryString["installationID"] != null && Request.QueryString["installationID"] != string.Empty)
            {
                createAccountLink.NavigateUrl += "&installationID=" + Request.QueryString["installationID"];
            }

            SetFocus(txtEmailAddress);

            // Visibility is set only on the first load. On postbacks the control keeps the value
            // restored from view state.
            if (!Page.IsPostBack)
            {
                divLogo.Visible = Pilot.IsTrue(Pilot.Access["ShowVellevanBranding"]);
            }

        }

        protected void btnLogin_Click(object sender, EventArgs e)
        {
            if (!IsValid)
                return;
            try
            {
                DALAccount dataAccess = new DALAccount();
                LandaLin.Core.Objects.Account customer = new LandaLin.Core.Objects.Account();
                string token = string.Empty;
                string installationID = (Request.Params["installationID"] != null) ?
                    Request.Params["installationID"] : Guid.NewGuid().ToString("N");

                // Unlike CreateAccount, the email and password are passed untrimmed, so
                // surrounding spaces are part of what is checked.
                if (!dataAccess.AccountWebLogin(txtEmailAddress.Text, txtPassword.Text, installationID, ref customer, ref token))
                {
                    // A rejected login shows pnlError and leaves the user on the form without
                    // logging anything.
                    pnlError.Visible = true;
                    return;
                }

                string escapedToken = Uri.EscapeDataString(token);
                // The cookies are set on this response before any redirect, so they are sent with
                // the redirect response.
                LandaLin.Core.Helpers.AppCookieManager.SetAppCookies(System.Web.HttpContext.Current.Response, token, customer);

                switch (Request.QueryString["LoginType"])
                {
                    case "Order":
                        // path is decoded before both the same-site check and the redirect, so the
                        // URL that is checked is the one redirected to.
                        if (!IsOwnSiteUrl(Request, HttpUtility.UrlDecode(Request.QueryString["path"])))
                            goto default; // which refuses a path off this site
                        Response.Redirect(HttpUtility.UrlDecode(Request.QueryString["path"]) +
                            "&token=" + escapedToken, false);
                        System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                        break;
                    case "CancelOrder":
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
                        // tab is passed through unchanged. An absent tab gives "&tab=".
                        Response.Redirect("ViewOrderHistory.aspx?token=" + escapedToken + 
                            "&tab=" + Request.QueryString["tab"], false);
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
                    case "CaseOrderHelper":
                        string pathCO = Request.QueryString["path"];
                        if (pathCO != null && pathCO != string.Empty && IsOwnSiteUrl(Request, HttpUtility.UrlDecode(pathCO)))
                        {
                            // data is appended before decoding, so the whole string goes through
                            // UrlDecode. For example, path "P.aspx?x=1" and data "d" give
                            // "P.aspx?x=1&data=d&token=...".
                            pathCO = pathCO + "&data=" + Request.QueryString["data"];
                            Response.Redirect(HttpUtility.UrlDecode(pathCO) + "&token=" + escapedToken, false);
                            System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                            break;
                        }
                        else
                        {
                            this.Context.Server.Transfer("ErrorPage.aspx?msg=" +
                               System.Web.HttpUtility.HtmlAttributeEncode("Not supported"), false);
                        }
                        break;
                    default:
                        string path = Request.QueryString["path"];
                        // Any other or missing LoginType redirects only to a non-empty path that
                        // IsOwnSiteUrl accepts; anything else gets "Not supported".
                        if (path != null && path != string.Empty && IsOwnSiteUrl(Request, HttpUtility.UrlDecode(path)))
                        {
                            Response.Redirect(HttpUtility.UrlDecode(path) + "&token=" + escapedToken, false);
                            System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                        }
                        else
                        {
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
                // Reached for exceptions other than the ThreadAbortException from Server.Transfer,
                // which the empty handler above lets pass unlogged.
                LandaLin.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0",
                    "Error in UserLogin.\n" + ex.ToString(), ex,
                    System.Diagnostics.EventLogEntryType.Error, 0, (short)ErrorCategory.AccountError);
                string msg = "There was a problem logging in. Please contact support.";
                this.Context.Server.Transfer("ErrorPage.aspx?msg=" + msg);
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // InitializeComponent runs before base.OnInit, which raises the Init event that
            // Page_Init handles.
            InitializeComponent();
            base.OnInit(e);
        }

        #region Web Form Designer generated code
        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }
        #endregion
    }
}
