/*
 * Shows one address model in read-only literals and passes a remove request to the nearest
 * enclosing IAddressPanel. The AddressModel setter fills every field at once and picks one of two
 * phone layouts. The hidden field keeps the address id across the postback, so btnRemove_Click can
 * hand it to the panel's Remove.
 */
using System;

using System.Web.UI;
using System.Web.UI.WebControls;

using VellevanX.Core.DBContext;

namespace MyAccount
{
	public class AddressView : System.Web.UI.UserControl
	{
        protected HiddenField hidAddressID;
        protected Literal litAddress1;
        protected Panel pnlAddress2;
        protected Literal litAddress2;
        protected Literal litCity;
        protected Literal litState;
        protected Literal litZip;
        protected Panel pnlPhonePretty;
        protected Literal litPhone1;
        protected Literal litPhone2;
        protected Literal litPhone3;
        protected Panel pnlPhonePlain;
        protected Literal litPhone;
        protected LinkButton btnEdit;
        protected LinkButton btnRemove;

        #region Public properties ***********************************************
        public bool AllowEdit
        {
            get; set;
        }

        public IAddressModel AddressModel
        {
            set
            {
                this.hidAddressID.Value = value.id.ToString();
                this.litAddress1.Text = value.address;
                this.litAddress2.Text = value.address2 ?? "";
                // address2 is mapped from null to "" first, so the second line's panel is hidden
                // for both null and empty values.
                this.pnlAddress2.Visible = (this.litAddress2.Text != "");
                this.litCity.Text = value.city;
                this.litState.Text = value.state;
                this.litZip.Text = value.zipCode;

                // A ten-character phone such as "5551234567" is split 3-3-4 into "555", "123" and
                // "4567" for the formatted panel. Any other length is shown as it stands in the
                // plain panel. Only the panel not in use is hidden here.
                if (value.phone.Length == 10)
                {
                    this.pnlPhonePlain.Visible = false;
                    this.litPhone1.Text = value.phone.Substring(0, 3);
                    this.litPhone2.Text = value.phone.Substring(3, 3);
                    this.litPhone3.Text = value.phone.Substring(6, 4);
                }
                else
                {
                    this.pnlPhonePretty.Visible = false;
                    this.litPhone.Text = value.phone;
                }
            }
        }
        #endregion

        #region Protected methods ***********************************************
        /// <summary>
        /// Walks up the Parent chain from the given control and returns the first control that
        /// implements IAddressPanel, or null once the chain runs out without a match.
        /// </summary>
        protected IAddressPanel GetAncestorAddressPanel(Control control)
        {
            IAddressPanel panel = control as IAddressPanel;
            if ((panel == null) && (control != null)) return GetAncestorAddressPanel(control.Parent);
            return panel;
        }

        protected void btnRemove_Click(object sender, EventArgs e)
        {
            // The id parsed here is the one the AddressModel setter wrote into hidAddressID and
            // the hidden field posted back.
            GetAncestorAddressPanel(sender as Control).Remove(Int64.Parse(hidAddressID.Value));
        }
        #endregion
    }
}
