/*
 * Shows a shipping address: first and last names go into literals, and the AccountAddress itself
 * is handed to the nested AddressView, so it must convert to IAddressModel.
 */
using System.Web.UI.WebControls;

namespace MyAccount
{
	public class ShippingAddressView : System.Web.UI.UserControl
	{
        protected Literal litFirstName;
        protected Literal litLastName;
        protected AddressView address;

        #region Properties ******************************************************
        public VellevanX.Core.DBContext.AccountAddress AccountAddress
        {
            set
            {
                this.litFirstName.Text = value.firstName;
                this.litLastName.Text = value.lastName;
                this.address.AddressModel = value;
            }
        }
        #endregion
	}
}
