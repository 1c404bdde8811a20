/*
 * Shows an error message passed in the msg request value and picks the page's logo from the
 * request URL. Page_Load writes the message as InnerText, so it is HTML-encoded rather than
 * rendered as markup. When msg is missing or empty, the element keeps its default text.
 */
using LandaLin.Core.DataAccessServices;
using LandaLin.Core.Enums;
using LandaLin.Core.Helpers;
using LandaLin.Core.Logger;
using LandaLin.Core.Objects;
using LandaLin.Core.Utility;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


namespace MyAccount
{
    public class ErrorPage : Page
    {
        protected System.Web.UI.HtmlControls.HtmlAnchor aLogo;
        protected System.Web.UI.HtmlControls.HtmlImage imgLogo;
        protected System.Web.UI.HtmlControls.HtmlGenericControl ErrorMessage;

        protected void Page_Load(object sender, EventArgs e)
        {
            string errorMessage = Request["msg"];
            if (errorMessage != null && errorMessage != string.Empty)
                ErrorMessage.InnerText = errorMessage;

            imgLogo.Src = getLogoURL();
        }

        private string getLogoURL()
        {
            string imagesFolder = "~/Images/";

            string url = Request.Url.ToString();
            // The checks run in order and use case-sensitive Contains on the whole URL, query
            // string included, so the first matching substring wins. With no match, the logo comes
            // from the brand info with ID "1", or from a fixed image when that lookup returns
            // null.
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
                BrandEmailInfo info = new BrandEmailInfo();
                BrandEmailInfo emailInfo = info.GetBrandEmailInfoByID("1");

                if (emailInfo != null)
                    return emailInfo.LogoPath;
                else
                    return imagesFolder + "CreatorStudioPro.png";
            }
        }
    }
}
