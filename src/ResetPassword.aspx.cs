/*
 * Loads the reset-password form for the reset request named by the id request value. Page_Load
 * counts the call, checks that id is present, and then lets setFields look the request up and fill
 * the email box, hidden brand ID and branding. Either failure transfers to ErrorPage.aspx with a
 * reason. On success the page counts a successful call and reports the elapsed
 * QueryPerformanceCounter ticks. _id is written by IsValidPostFormat and read by setFields, so the
 * two must run in that order.
 */
using LandaLin.Core;
using LandaLin.Core.DataAccessServices;
using LandaLin.Core.Logger;
using LandaLin.Core.Utility;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Web.UI;

namespace MyAccount
{
    public class ResetPassword : AccountPageBase
    {
        /// <summary>
        /// The reset request token taken from the id request value. It is used by setFields and by
        /// the invalid-token log entry.
        /// </summary>
        private string _id;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divLogo;
        protected System.Web.UI.HtmlControls.HtmlAnchor aLogo;
        protected System.Web.UI.HtmlControls.HtmlImage imgLogo;
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.WebControls.TextBox txtEmailAddress;
        protected System.Web.UI.WebControls.TextBox txtPassword;
        protected System.Web.UI.WebControls.TextBox txtConfirmPassword;
        protected System.Web.UI.WebControls.HiddenField hidBrandID;
        protected System.Web.UI.WebControls.Button btnSubmit;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divFooter;

        /// <summary>
        /// Reads the Windows high-resolution counter. The difference between two readings is in
        /// counter ticks, not milliseconds.
        /// </summary>
        [DllImport("Kernel32.dll")]
        public static extern void QueryPerformanceCounter(ref long ticks);

        protected void Page_Load(object sender, EventArgs e)
        {
            long startTicks = 0;
            long endTicks = 0;            

            try
            {
                QueryPerformanceCounter(ref startTicks);

                MonitoringClass mc = new MonitoringClass();
                mc.AccountResetPasswordCall();

                if (!IsValidPostFormat())
                {
                    LandaLin.Core.Logger.Logger.SystemEventLog.WriteMessage("Vellevan Server, Version 0.1.0",
                        "ResetPassword: invalid post format", EventLogEntryType.Warning,
                        LandaLin.Core.ErrorCategory.ServiceIO, 0);
                    // Server.Transfer ends the request with a ThreadAbortException, so setFields
                    // and the success counters below are not reached after it.
                    Server.Transfer("ErrorPage.aspx?msg=Invalid parameters.");
                }

                if (!setFields())
                {
                    LandaLin.Core.Logger.Logger.SystemEventLog.WriteMessage("Vellevan Server, Version 0.1.0",
                     "ResetPassword: invalid token: " + _id, EventLogEntryType.Warning,
                     LandaLin.Core.ErrorCategory.ServiceIO, 0);
                    Server.Transfer("ErrorPage.aspx?msg=Reset password request couldn't be found or is expired.");
                }

                mc.AccountResetPasswordSuccessCall();

                QueryPerformanceCounter(ref endTicks);
                // Raw tick difference; for example, 1500000 - 1200000 = 300000. It is reported
                // only on the success path, so failed loads record no response time.
                mc.AccountResetPasswordResponseTime(endTicks - startTicks);
            }
            catch (System.Threading.ThreadAbortException) { /* Raised by a Server.Transfer(). No exception to log. */ }
            catch (Exception ex)
            {
                LandaLin.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0",
                    new StackFrame().GetMethod().Name, ex, LandaLin.Core.ErrorCategory.ServiceIO, 0);
                // A setFields exception, already logged there and rethrown, is logged again here
                // before the transfer.
                Server.Transfer("ErrorPage.aspx?msg=There was a problem finding your reset password request. Please contact support.");
            }
        }

        private bool IsValidPostFormat()
        {
            try
            {
                // The HttpRequest indexer looks in the query string, form, cookies and server
                // variables, in that order.
                _id = Request["id"];
                if (_id == null || _id == string.Empty)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                try
                {
                    LandaLin.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0",
                        new StackFrame().GetMethod().Name, ex, LandaLin.Core.ErrorCategory.ServiceIO, 0);
                }
                catch
                {
                    // do nothing
                }
                return false;
            }
        }

        private string getLogoURL()
        {
            string imagesFolder = "~/Images/";

            string url = Request.Url.ToString();
            // The first matching substring of the full URL wins. With no match, the logo falls
            // back to the brand info with ID "1", and then to a fixed image.
            if (url.Contains("sellero"))
            {
                return imagesFolder + "SelleRo_Logo.png";
            }
            if (url.Contains("vellevanyearbooks"))
            {
                return imagesFolder + "PYB_white_web.svg";
            }
            else if (url.Contains("pelvarex"))
            {
                return imagesFolder + "MYB_white_web.svg";
            }
            else
            {
                LandaLin.Core.Objects.BrandEmailInfo info = new LandaLin.Core.Objects.BrandEmailInfo();
                LandaLin.Core.Objects.BrandEmailInfo emailInfo = info.GetBrandEmailInfoByID("1");

                if (emailInfo != null)
                    return emailInfo.LogoPath;
                else
                    return imagesFolder + "CreatorStudioPro.png";
            }
        }


        private bool setFields()
        {
            try
            {
                DALAccount dataAccess = new DALAccount();
                string emailAddress = string.Empty;                

                bool syb = false;
                Nullable<int> brandID = null;
                // Fills emailAddress, syb and brandID by reference. False makes Page_Load show the
                // not-found-or-expired message.
                if (!dataAccess.GetAccountResetPasswordRequest(_id, ref emailAddress,
                    ref syb, ref brandID))
                    return false;

                // A null brandID becomes an empty string in the hidden field.
                hidBrandID.Value = brandID.ToString();
                txtEmailAddress.Text = emailAddress;
                // The logo and footer show only for non-syb requests, and only when the branding
                // setting is true.
                divLogo.Visible = divFooter.Visible = !syb && Pilot.IsTrue(Pilot.Access["ShowVellevanBranding"]);
                imgLogo.Src = getLogoURL();
                return true;
            }
            catch (Exception ex)
            {
                LandaLin.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0",
                new StackFrame().GetMethod().Name, ex, LandaLin.Core.ErrorCategory.ServiceIO, 0);
                // Rethrown after logging so that Page_Load's catch sends the user to the error
                // page.
                throw;
            }
        }
    }
}
