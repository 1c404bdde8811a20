/*
 * Password-reset page holding an error panel, an email box and a reset button. It inherits the
 * account page base and, at Page_Init, asks the page to give the email box focus when it renders.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using VellevanX.Core.DBContext;
using VellevanX.Core;
using VellevanX.Core.DataAccessServices;
using VellevanX.Core.Objects;

namespace MyAccount
{
    public class ForgotPasswordPanel : AccountPageBase
    {
        protected System.Web.UI.HtmlControls.HtmlGenericControl pnlError;
        protected System.Web.UI.WebControls.TextBox txtEmailAddress;
        protected System.Web.UI.WebControls.Button btnReset;

        protected void Page_Init(object sender, EventArgs e)
        {
            SetFocus(txtEmailAddress);
        }
    }
}
