namespace MyAccount
{
    public partial class CancelPreOrder
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm Form1;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl PreOrderTitle;
        protected global::System.Web.UI.WebControls.Panel ConfirmCancel;
        protected global::System.Web.UI.WebControls.RadioButtonList rblReason;
        protected global::System.Web.UI.WebControls.TextBox txtReason;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected global::System.Web.UI.WebControls.Label ReasonMsg;
        protected global::System.Web.UI.WebControls.Label ProductDescription;
        protected global::System.Web.UI.WebControls.Label OrderQuantity;
        protected global::System.Web.UI.WebControls.Button Button1;
        protected global::System.Web.UI.WebControls.Label lblCancel0;
        protected global::System.Web.UI.WebControls.Label lblBasePreorder;
        protected global::System.Web.UI.WebControls.Label lblRefund;
        protected global::System.Web.UI.WebControls.Label lblPromo;
        protected global::System.Web.UI.WebControls.Label lblCancel1;
        protected global::System.Web.UI.WebControls.Label TooLate;
        protected global::System.Web.UI.WebControls.Label HasChilds;
        protected global::System.Web.UI.WebControls.Label NotFound;
        protected global::System.Web.UI.WebControls.Label CancelFailed;
        protected global::System.Web.UI.WebControls.Label RefundFailed;
    }
}
