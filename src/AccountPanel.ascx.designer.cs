namespace MyAccount
{
    public partial class AccountPanel
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form;
        protected global::System.Web.UI.WebControls.Panel pnlError;
        protected global::System.Web.UI.WebControls.Label lblError;
        protected global::System.Web.UI.WebControls.Panel pnlSuccess;
        protected global::System.Web.UI.WebControls.Panel pnlAuthenticated;
        protected global::System.Web.UI.WebControls.TextBox txtFirstName;
        protected global::System.Web.UI.WebControls.TextBox txtLastName;
        protected global::System.Web.UI.WebControls.TextBox txtEmail;
        protected global::System.Web.UI.WebControls.CheckBox chkEmailSignup;
        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}
