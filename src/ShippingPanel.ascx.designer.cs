namespace MyAccount
{
    public partial class ShippingPanel
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form;
        protected global::System.Web.UI.WebControls.Panel pnlError;
        protected global::System.Web.UI.WebControls.Literal litError;
        protected global::System.Web.UI.WebControls.Panel pnlSuccess;
        protected global::System.Web.UI.WebControls.Literal litSuccess;
        protected global::System.Web.UI.WebControls.Image imgPrimary;
        protected global::System.Web.UI.WebControls.Panel pnlAuthenticated;
        protected global::System.Web.UI.WebControls.Repeater rptShippingAddress;
        protected global::System.Web.UI.WebControls.Button btnAdd;
    }
}
