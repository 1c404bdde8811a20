/*
 * Permanently redirects (HTTP 301) each load to the forgot-password page under wwwSiteAddress.
 */
using System;

namespace MyAccount
{
    public class ForgotPassword : AccountPageBase
    {
        private void Page_Load(object sender, EventArgs e)
        {
            Response.RedirectPermanent(wwwSiteAddress + "/forgot-password/");
        }
    }
}
