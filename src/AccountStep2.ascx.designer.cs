namespace MyAccount
{
    public partial class AccountStep2
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form;
        protected global::System.Web.UI.WebControls.Panel pnlError;
        protected global::System.Web.UI.WebControls.Label lblError;
        protected global::System.Web.UI.WebControls.Panel pnlSuccess;
        protected global::System.Web.UI.WebControls.Panel pnlAuthenticated;
        protected global::System.Web.UI.WebControls.DropDownList ddlGender;
        protected DatePanel dtpBirthday;
        protected DateList dtlChildren;
        protected global::System.Web.UI.WebControls.CheckBoxList cblProducts;
        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}
