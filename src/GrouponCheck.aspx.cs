/*
 * Checks a voucher code behind a captcha from a public image service, then looks up the code's
 * first three characters through the GiftCardValidProducts query and shows the matching products.
 * On each request Page_Load decides whether the captcha is shown by calling CheckCaptchaService.
 * That method keeps a static timestamp, so one successful probe stands for five minutes across all
 * requests. On the GO click the typed answer is sent to the service: a reply other than pass stops
 * the lookup, while no reply lets it go on. After a match, btnReset_Click restores the form with a
 * new captcha.
 */
using System;
using System.Net;
using System.IO;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using VellevanX.Core.Helpers;
using VellevanX.Core.Logger;
using VellevanX.Core.Utility;

namespace MyAccount
{
	/**
	 * Place this page at the same level as web.config to function properly
	 **/
	public class GrouponCheck : System.Web.UI.Page
	{
        /// <summary>
        /// Database access used by btnGO_Click for the prefix lookup.
        /// </summary>
        protected DBHelper dbHelper = new DBHelper("default", "default");
        /// <summary>
        /// Static, so every request in the application domain shares it. DateTime.MinValue makes
        /// the first CheckCaptchaService call probe the service.
        /// </summary>
        protected static DateTime lastCaptchaUpTime = DateTime.MinValue;
        protected bool isCaptchaUp = false;

        protected System.Web.UI.WebControls.TextBox txtCode;
        protected System.Web.UI.WebControls.Panel panCaptcha;
        protected System.Web.UI.WebControls.HiddenField hidCaptcha;
        protected System.Web.UI.WebControls.Image imgCaptcha;
        protected System.Web.UI.WebControls.Label lblCaptchaFailed;
        protected System.Web.UI.WebControls.TextBox txtCaptcha;
        protected System.Web.UI.WebControls.Button btnGO;
        protected System.Web.UI.WebControls.Panel panValidPrefix;
        protected System.Web.UI.WebControls.Label lblValidProducts;
        protected System.Web.UI.WebControls.Label lblInvalidPrefix;
        protected System.Web.UI.WebControls.Button btnReset;

        protected void Page_Init(object sender, EventArgs e)
        {
            // Focus is set on every request, first load and postback alike, so the code box is
            // ready for typing.
            SetFocus(txtCode);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // On a postback the panel is hidden here, but btnGO_Click runs after Page_Load and
            // still reads the posted image name and answer. It shows a fresh captcha only when the
            // answer is rejected. If the service is down on a first visit, no captcha is shown at
            // all.
            if (IsPostBack || !CheckCaptchaService())
            {
                DisableCaptcha();
            }
            else
            {
                InitializeCaptcha();
            }
        }


        /// <summary>
        /// Checks that we have the Captcha image.
        /// </summary>
        protected bool CheckCaptchaService()
        {
            // Check every 5 minutes
            if (DateTime.Now - lastCaptchaUpTime < TimeSpan.FromMinutes(5))
            {
                // A probe that succeeded less than five minutes ago counts as up. For example, a
                // success 3 minutes ago returns true with no request, while one 6 minutes ago
                // probes again.
                return true;
            }

            // Any timeout, HTTP error or content type other than image/jpeg ends in the catch and
            // returns false. The timestamp is then left unchanged, so the next call probes again.
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://www.opencaptcha.com/img/test.jpgx");
                request.Timeout = 10000; // 10sec
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.ContentType != "image/jpeg")
                    {
                        throw new Exception("Failed to retrieve Captcha image. ContentType = " + response.ContentType);
                    }
                }

                // Update the timestamp
                lastCaptchaUpTime = DateTime.Now;

                return true;
            }
            catch (Exception ex)
            {
                Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", "Failed to retrieve Captcha image.", ex);
            }

            return false;
        }

        protected void InitializeCaptcha()
        {
            // Ticks give a new name on each call. The name is kept in the hidden field so the
            // postback can tell the service which image the answer belongs to.
            string imgName = String.Format("Vellevan{0}.jpgx", DateTime.Now.Ticks);
            hidCaptcha.Value = imgName;
            imgCaptcha.ImageUrl = "http://www.opencaptcha.com/img/" + imgName;

            // Clears any earlier failure message, match panel and typed answer, so each new
            // captcha starts from a blank form.
            lblCaptchaFailed.Visible = panValidPrefix.Visible = false;
            panCaptcha.Visible = true;
            txtCaptcha.Text = lblValidProducts.Text = "";
        }

        protected void DisableCaptcha()
        {
            panCaptcha.Visible = lblCaptchaFailed.Visible = false;
            imgCaptcha.ImageUrl = "";
        }

        protected void btnGO_Click(object sender, EventArgs e)
        {
            // Results are cleared first so that an early return leaves no stale match or
            // invalid-prefix message on screen.
            panValidPrefix.Visible = lblInvalidPrefix.Visible = false;
            lblValidProducts.Text = "";

            // Check if the page is VALID first before we do anything.
            if (!Page.IsValid)
            {
                return;
            }

            // Check the Captcha
            if (CheckCaptchaService())
            {
                // Both values are URL-encoded, so characters such as & or spaces in the answer
                // stay inside the ans parameter.
                string validateUrl = String.Format("http://www.opencaptcha.com/validate.php?img={0}&ans={1}",
                    System.Web.HttpUtility.UrlEncode(hidCaptcha.Value), System.Web.HttpUtility.UrlEncode(txtCaptcha.Text));
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(validateUrl);
                request.Timeout = 10000; // 10sec
                string captchaResult = null;

                // No answer from the Captcha site leaves captchaResult null, as when the site is down.
                try
                {
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        captchaResult = sr.ReadToEnd();
                    }
                }
                catch (Exception ex)
                {
                    Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", "Failed to validate Captcha.", ex);
                }

                // Check the result from the validation img.
                if (captchaResult != null && captchaResult != "pass")
                {
                    // New captcha image
                    InitializeCaptcha();

                    // Captcha failed.
                    lblCaptchaFailed.Visible = true;

                    // Stops before the code lookup; the user sees a new image and must answer
                    // again.
                    return;
                }
            }

            // Check the code now.
            List<SqlParameter> paramList = new List<SqlParameter>();
            // Only the first three characters after leading whitespace are sent, upper-cased. For
            // example, "  abc12345" becomes "ABC".
            paramList.Add(DBHelper.NewParameter<string>("@codePrefix",
                txtCode.Text.TrimStart().Substring(0, 3).ToUpper(), false));
            // A known prefix returns its product list; a null or empty result is treated as an
            // unknown prefix.
            string validProducts = dbHelper.GetQueryScalar<string>("GiftCardValidProducts", paramList);

            // Check the result
            if (String.IsNullOrEmpty(validProducts))
            {
                lblInvalidPrefix.Visible = true;
            }
            else
            {
                // Valid prefix.
                lblValidProducts.Text = validProducts;
                // On a match GO is swapped for Reset, so another check goes through btnReset_Click
                // first.
                panValidPrefix.Visible = btnReset.Visible = true;
                btnGO.Visible = false;
            }
        }

        /// <summary>
        /// Returns the form to its first state. InitializeCaptcha already hides the match panel and
        /// clears the product text, and this handler also restores the buttons and empties the
        /// code.
        /// </summary>
        protected void btnReset_Click(object sender, EventArgs e)
        {
            // New captcha image
            InitializeCaptcha();

            panValidPrefix.Visible = btnReset.Visible = false;
            txtCode.Text = "";
            btnGO.Visible = true;
        }

        protected override void OnInit(System.EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // base.OnInit raises the Init event, so InitializeComponent runs before any Init
            // handler such as Page_Init.
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }
	}
}
