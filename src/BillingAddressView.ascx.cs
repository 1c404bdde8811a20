/*
 * Shows a billing address: the credit card label and the names go into literals, and the
 * BillingAddress itself is handed to the nested AddressView, so it must convert to IAddressModel.
 */
using System.Web.UI.WebControls;

namespace MyAccount
{
	public class BillingAddressView : System.Web.UI.UserControl
	{
        protected Literal litCC;
        protected Literal litFirstName;
        protected Literal litLastName;
        protected AddressView address;

        #region Properties *****************************************************
        public VellevanX.Core.DBContext.BillingAddress BillingAddress
        {
            set
            {
                this.litCC.Text = value.creditCardLabel;
                this.litFirstName.Text = value.firstName;
                this.litLastName.Text = value.lastName;
                this.address.AddressModel = value;
            }
        }
        #endregion
	}
}
