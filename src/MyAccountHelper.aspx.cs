/*
 * Answers XML for account operations chosen by the ID request value, on the first (non-postback)
 * load only. "1" starts a password reset and queues the reset email, "2" completes a reset from a
 * request token and a new password, and "3" sends invite emails from the token's account to a
 * comma-separated list. Each branch presets resultXML to the Error result, replaces it on success,
 * and ends by clearing the response and writing the XML as text/xml. A missing or unknown ID
 * matches no case, so nothing is written here.
 */
using LandaLin.Core;
using LandaLin.Core.DataAccessServices;
using LandaLin.Core.Enums;
using LandaLin.Core.Helpers;
using LandaLin.Core.Logger;
using LandaLin.Core.Objects;
using LandaLin.Core.Utility;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;

namespace MyAccount
{
    public class MyAccountHelper : Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (IsPostBack)
                return;

            try
            {
                string opCodeString = Request["ID"];
                // The connecting client's address, passed to the reset procedures with each
                // request.
                string ip = Request.UserHostAddress;
                string resultXML = string.Empty;

                AccountToken token = null;
                switch (opCodeString)
                {
                    case "1":   //AccountResetPasswordRequest - db_account.dbo.AccountResetPasswordRequest
                        #region AccountResetPasswordRequest
                        // Error is the preset answer and stays when emailAddress is missing.
                        // AccountResetPasswordRequest receives resultXML by reference and may
                        // replace it.
                        resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Error);
                        try
                        {
                            string emailAddress = Request["emailAddress"];
                            if (emailAddress != null && emailAddress != string.Empty)
                            {
                                string passwordResetUrl = string.Empty;
                                Nullable<int> brandID = null;
                                bool syb = false;
                                if (!string.IsNullOrEmpty(Request["brandID"]))
                                {
                                    // int.Parse throws on a non-numeric brandID. The catch below
                                    // then logs the exception and answers Error.
                                    brandID = int.Parse(Request["brandID"]);
                                }
                                if (!string.IsNullOrEmpty(Request["syb"]))
                                {
                                    // Only the exact lowercase string "true" sets syb; "True" or
                                    // "1" leave it false.
                                    syb = Request["syb"] == "true";
                                }
                                DALAccount dataAccess = new DALAccount();                                
                                // brandID is passed by reference and may be set by the data layer,
                                // so the email uses the brand the call reports. No email is queued
                                // when the call returns false.
                                if (dataAccess.AccountResetPasswordRequest(emailAddress, ip, syb, ref passwordResetUrl, ref resultXML, ref brandID))
                                    QueueResetPasswordEmail(emailAddress, passwordResetUrl, brandID, syb);
                            }
                        }
                        catch (Exception ex)
                        {
                            LandaLin.Core.Logger.Logger.SystemEventLog.WriteException(ex);
                            resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Error);
                        }

                        // Response.End stops the page by throwing ThreadAbortException. Keeping
                        // this write outside the inner try keeps that abort out of the
                        // catch(Exception) above, which would log it as an error.
                        Response.Clear(); Response.ContentType = "text/xml"; Response.Write(resultXML); Response.End();
                        #endregion
                        break;
                    case "2":   //AccountResetPassword - db_account.dbo.AccountResetPassword
                        #region AccountResetPassword
                        // Error stays the answer when the token or password is missing, or when no
                        // reset request matches the token. Only AccountResetPassword writes
                        // another result.
                        resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Error);
                        try
                        {
                            string guidString = Request["token"];
                            string newPassword = Request["password"];
                            if (guidString != null && guidString != string.Empty &&
                                newPassword != null && newPassword != string.Empty)
                            {
                                string emailAddress = string.Empty;
                                DALAccount dataAccess = new DALAccount();
                                bool syb = false;
                                Nullable<int> brandID = null;
                                if (!string.IsNullOrEmpty(Request["brandID"]))
                                {
                                    // A brandID given in the request is only a starting value.
                                    // GetAccountResetPasswordRequest receives it by reference,
                                    // together with syb and the email address, and may replace it
                                    // from the stored request.
                                    brandID = int.Parse(Request["brandID"]);
                                }

                                if (!dataAccess.GetAccountResetPasswordRequest(guidString, ref emailAddress,
                                    ref syb, ref brandID))
                                {
                                    resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Error);
                                }
                                else
                                {
                                    // The email address comes from the stored reset request rather
                                    // than from the client, so the token alone decides which
                                    // account's password changes.
                                    dataAccess.AccountResetPassword(emailAddress, brandID, newPassword, ip, ref resultXML);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Unlike branch "1", resultXML is not reassigned here, so it keeps
                            // whatever was last assigned before the exception.
                            LandaLin.Core.Logger.Logger.SystemEventLog.WriteException(ex);
                        }
                                                
                        Response.Clear(); Response.ContentType = "text/xml"; Response.Write(resultXML); Response.End();
                        #endregion
                        break;
                    case "3":   //AccountInviteFriend - db_account.dbo.AccountInviteFriend
                        #region AccountInviteFriend
                        resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Error);
                        try
                        {                            
                            string token_t = Request["token"];
                            string tos = Request["tos"];
                            string fromF = Request["fromF"];
                            string fromL = Request["fromL"];
                            string msg = Request["message"];
                            // token, tos and fromF must be non-empty. fromL may be empty but not
                            // null, and message is optional.
                            if (token_t != null && token_t != string.Empty &&  
                                tos != null && tos != string.Empty && 
                                fromF != null && fromF != string.Empty &&
                                fromL != null)
                            {
                                // The token is read again through Request.Params and decrypted. A
                                // null result answers TokenError.
                                token = Account.GetDecryptedToken(Request.Params["token"]);
                                if (token == null)
                                {
                                    resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.TokenError);
                                }
                                else
                                {
                                    // Split keeps empty entries. For example, tos "a,,b" yields
                                    // three entries, and each, even the blank one, gets an email
                                    // queued and an invite recorded.
                                    string[] toList = tos.Split(new char[] { ',' });
                                    Account customer = new Account();
                                    // When the account or its invite info cannot be loaded,
                                    // nothing is sent and the preset Error result stands.
                                    if (customer.GetAccountByID(token.token.accountID))
                                    {
                                        DALAccount dataAccess = new DALAccount();

                                        #region accountinfo
                                        string url = string.Empty;
                                        string senderEmail = string.Empty;
                                        string first = string.Empty;
                                        string last = string.Empty;

                                        if (dataAccess.GetAccountInviteInfo(token.token.accountID, ref url, 
                                            ref senderEmail, ref first, ref last))
                                        {
                                            // The sender's stored name is changed to the names
                                            // sent with the invite when either part differs,
                                            // before those names go into the email.
                                            if (last != fromL || first != fromF)
                                            {
                                                dataAccess.AccountChangeName(token.token.accountID, fromF, fromL);
                                            }

                                            // The template is read once from the file named by the
                                            // ReferAFriendEmailTemplate setting and filled with
                                            // the placeholders shared by all recipients.
                                            // %unsubscribe_url% is left for each recipient's copy
                                            // below.
                                            StringBuilder referEmailText = new StringBuilder(StringHelper.ReadAllText(Pilot.Access["ReferAFriendEmailTemplate"]));
                                            referEmailText.Replace("%invite_url%", url);
                                            referEmailText.Replace("%custom_text%", SanitizeString.RemoveDangerousCharaters(fromF + " " + fromL));

                                            if (msg != null && msg != string.Empty)
                                            {
                                                // The personal-message block is built only for a
                                                // non-empty message; otherwise the placeholder is
                                                // removed.
                                                referEmailText.Replace("%personal_message%", String.Format("<p>Here's what {0} wants you to know: <br/> {1}</p>",
                                                    SanitizeString.RemoveDangerousCharaters(fromF), SanitizeString.RemoveDangerousCharaters(msg)));
                                            }
                                            else
                                            {
                                                referEmailText.Replace("%personal_message%", "");
                                            }

                                            // The value returned for the account's brand is used
                                            // as a key into Pilot.Access, and that lookup gives
                                            // the from address.
                                            string rawFromEmail = customer.GetPilotKey("supportEmail", customer.brandID);

                                            UserEmail email = new UserEmail();
                                            email.accountID = new Guid(token.token.accountID);
                                            email.senderAddress = senderEmail;                                        
                                            email.fromAddress = Pilot.Access[rawFromEmail];                                        
                                            email.emailType = "invite";
                                            email.subject = SanitizeString.RemoveDangerousCharaters(fromF + " " + fromL + " invited you to Vellevan");

                                            // One UserEmail object is reused for every recipient.
                                            // Only toAddresses and bodyText change on each pass.
                                            foreach (string toAddress in toList)
                                            {
                                                // Carriage returns and line feeds are stripped from
                                                // each address before it is used as the recipient
                                                // and in the unsubscribe link.
                                                string toAddr = toAddress.Replace("\r", "").Replace("\n", "").Trim();
                                                email.toAddresses = toAddr;
                                                email.htmlBody = true;

                                                string unsubscribeUrl = Pilot.Access["UnsubscribeFriendsURL"] + 
                                                    "?tk=" + customer.IdHash +
                                                    "&email=" + HttpUtility.UrlEncode(toAddr);

                                                // Each recipient gets a fresh string from the shared
                                                // template, with its own unsubscribe link carrying
                                                // the account's IdHash and the URL-encoded recipient
                                                // address.
                                                email.bodyText = referEmailText.ToString()
                                                                               .Replace("%unsubscribe_url%", unsubscribeUrl);

                                                email.QueueEmail();
                                                customer.InviteFriend(toAddr);
                                            }                                        
                                            // Success is set only after every recipient has been
                                            // handled. An exception midway leaves the earlier
                                            // recipients already handled, and the answer becomes
                                            // Error.
                                            resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Success);
                                        }
                                        #endregion                                    
                                    }
                                }
                            }
                            else
                                resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Error);
                        }
                        catch (Exception ex)
                        {
                            LandaLin.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", 
                                new StackFrame().GetMethod().Name, ex, LandaLin.Core.ErrorCategory.ServiceIO, 0);
                            resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Error);
                        }

                        Response.Clear(); Response.ContentType = "text/xml"; Response.Write(resultXML); Response.End();
                        #endregion
                        break;
                }
            }
            catch (System.Threading.ThreadAbortException)
            {

            }
            catch (Exception ex)
            {
                // Only failures outside the branches' own handlers reach here, and nothing is
                // written to the response for them.
                LandaLin.Core.Logger.Logger.SystemEventLog.WriteException(ex);
            }
        }

        private void QueueResetPasswordEmail(string emailAddress, string passwordResetUrl, Nullable<int> brandID, bool syb)
        {
            // brandID may be null. EmailHelper.GetBrandEmailInfo turns it into the brand info that
            // supplies every brand-specific value below.
            StringBuilder emailText = new StringBuilder(StringHelper.ReadAllText(Pilot.Access["ForgotPasswordEmailTemplate"]));
            BrandEmailInfo info = EmailHelper.GetBrandEmailInfo(brandID);

            emailText.Replace("[PasswordResetURL]", passwordResetUrl);
            // When syb is true, the company name, logo, logo link and support link come from the
            // SelleRo-prefixed fields of the brand info, and the support-link block is hidden
            // through its CSS placeholder.
            emailText.Replace("[company]", syb ? info.SelleRoCompanyName : info.CompanyName);
            // The logo is hidden only when brandID equals Brand.PelvaRex; a null brandID never
            // matches.
            emailText.Replace("[logoVisibility]", brandID == (int)Brand.PelvaRex ? "display: none;" : "");
            emailText.Replace("[logoPath]", syb ? info.SelleRoLogoPath :info.LogoPath);
            emailText.Replace("[logoURL]", syb ? info.SelleRoWebURL : info.WebURL);
            emailText.Replace("[supportURL]", syb ? info.SelleRoSupportURL : info.SupportURL);
            emailText.Replace("[supportUrlCSS]", syb ? "display:none;" : "");

            UserEmail email = new UserEmail();
            email.bodyText = emailText.ToString();
            email.creationTimestamp = DateTime.Now;
            email.fromAddress = info.FromEmail;
            email.htmlBody = true;
            email.subject = Pilot.Access["ForgotPasswordEmailSubject"];
            email.toAddresses = emailAddress;                       

            // The fixed BCC address is always included. A brand BCC address, when set, is joined
            // after it with ';', giving "fixed;brand".
            string bccEmails = "confirmations@mail.example";
            if (!string.IsNullOrEmpty(info.BCCEmail))
                bccEmails = string.Join(";", new string[] { bccEmails, info.BCCEmail });

            email.bccAddresses = bccEmails;
            email.QueueEmail();
        }
    }
}
