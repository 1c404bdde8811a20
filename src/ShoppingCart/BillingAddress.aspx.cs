/*
 * Renders an add or edit form for a billing address, including card number and expiry fields, for
 * a signed-in account. Page_Load first calls IsValidPostFormat, which checks the session cookie
 * token against a configurable timeout and parses the id, installationID and isFirst request
 * values. It then calls setFields, which depends on the account token stored during validation.
 * For a new address, when the account has exactly one shipping address, that address's fields
 * prefill the form and it is checked as the default. The expiry year list is rebuilt with fifteen
 * years whatever branch ran, and the state input is chosen with
 * AddressValidators.StatesNotValidated. Exceptions are logged and rethrown, and AddressForm_Error
 * transfers to the error page with the message.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text.RegularExpressions;
using Vellevan = VellevanX.Core;
using VellevanX.Core.Logger;
using VellevanX.Core.Utility;
using VellevanX.Core.Objects;
using VellevanX.Core.DataAccessServices;

namespace ShoppingCart
{
    public class BillingAddress : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Label lblPreferredShipping;
        protected System.Web.UI.WebControls.DropDownList ddlShipMethod;
        protected System.Web.UI.WebControls.Image Image5;
        protected System.Web.UI.WebControls.Image Image4;
        protected System.Web.UI.WebControls.Image Image3;
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm AddressForm;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblSubHeading;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblSubHeadingMessage;
        protected System.Web.UI.WebControls.Panel pnlError;
        protected System.Web.UI.WebControls.Literal litError;
        protected System.Web.UI.HtmlControls.HtmlInputHidden labelID;
        protected System.Web.UI.HtmlControls.HtmlSelect Ecom_ShipTo_Postal_Name_Prefix;
        protected System.Web.UI.WebControls.TextBox Ecom_ShipTo_Postal_Name_First;
        protected System.Web.UI.WebControls.TextBox Ecom_ShipTo_Postal_Name_Last;
        protected System.Web.UI.WebControls.TextBox Ecom_ShipTo_Postal_Street_Line1;
        protected System.Web.UI.WebControls.TextBox Ecom_ShipTo_Postal_Street_Line2;
        protected System.Web.UI.WebControls.TextBox Ecom_ShipTo_Postal_City;
        protected System.Web.UI.WebControls.DropDownList ddlCountry;
        protected System.Web.UI.HtmlControls.HtmlGenericControl Ecom_ShipTo_Postal_StateProvDiv;
        protected System.Web.UI.WebControls.DropDownList Ecom_ShipTo_Postal_StateProv;
        protected System.Web.UI.HtmlControls.HtmlGenericControl Ecom_ShipTo_Postal_StateProvTextDiv;
        protected System.Web.UI.WebControls.TextBox Ecom_ShipTo_Postal_StateProvText;
        protected System.Web.UI.WebControls.TextBox Ecom_ShipTo_Postal_PostalCode;
        protected System.Web.UI.WebControls.TextBox Ecom_ShipTo_Telecom_Phone_Number;
        protected System.Web.UI.WebControls.CheckBox chkboxDefaultAddress;
        protected System.Web.UI.HtmlControls.HtmlGenericControl paymentInfoDiv;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblCCHeading;
        protected System.Web.UI.HtmlControls.HtmlInputText cardNumber;
        protected System.Web.UI.HtmlControls.HtmlInputText cardSecurityCode;
        protected System.Web.UI.HtmlControls.HtmlSelect expiresMonth;
        protected System.Web.UI.HtmlControls.HtmlSelect expiresYear;
        protected System.Web.UI.HtmlControls.HtmlGenericControl btnOKDiv;
        protected System.Web.UI.HtmlControls.HtmlImage btnOK;
        protected System.Web.UI.HtmlControls.HtmlGenericControl btnBackDiv;
        protected System.Web.UI.HtmlControls.HtmlImage btnBack;

        /// <summary>
        /// Stays false unless IsValidPostFormat decrypts a cookie token created within the last
        /// SessionTimeoutMin minutes.
        /// </summary>
        protected bool isAuthenticated = false; // Web session auth flag
        /// <summary>
        /// Parsed from the optional isFirst request value, and 0 when that value is absent or
        /// empty.
        /// </summary>
        int _first = 0; // 1- first billing
        /// <summary>
        /// Stored by IsValidPostFormat and used by setFields for the account ID, which requires
        /// validation to run first.
        /// </summary>
        private AccountToken accountToken = null;
        /// <summary>
        /// Session lifetime in minutes from the AccountSessionTimeoutInMin setting, or 30 when the
        /// value is missing or not an integer.
        /// </summary>
        protected int SessionTimeoutMin
        {
            get
            {
                int timeout;
                if (Int32.TryParse(Vellevan.Utility.Pilot.Access["AccountSessionTimeoutInMin"], out timeout))
                {
                    return timeout;
                }
                return 30;
            }
        }

        /// <summary>
        /// The parsed id request value, or -1 when it is absent or not an integer; only a positive
        /// value loads an existing billing address.
        /// </summary>
        private int _labelID;
        private Guid _installationID;


        /// <summary>
        /// Validates the request, wires error handling, fills the form and focuses the first-name
        /// box, in that order.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                //check post format
                if (!IsValidPostFormat())
                {
                    Logger.SystemEventLog.WriteMessage("Vellevan Server, Version 0.1.0", "Address: invalid post format", System.Diagnostics.EventLogEntryType.Warning, 4097);                
                    // The transfer ends this request, so setFields never runs without a valid
                    // token and parsed fields.
                    Server.Transfer("ErrorPage.aspx?msg=Invalid parameters.");
                }
                // Registered before setFields so that exceptions rethrown from it reach
                // AddressForm_Error.
                this.Error += new EventHandler(
                    AddressForm_Error);
                ErrorPage = ShoppingCart.Core.Helpers.ServerDataCache.Instance.AppValues["ErrorPageURL"];

                setFields();

                Ecom_ShipTo_Postal_Name_First.Focus();

            }
            catch (Exception ex)
            {
                VellevanX.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", new System.Diagnostics.StackFrame().GetMethod().Name, ex, 4097);
                throw; // on to the page's error handler, which shows the error page
            }
        }

        /// <summary>
        /// Logs the pending exception, clears it and transfers to ErrorPage.aspx with the
        /// URL-encoded message.
        /// </summary>
        private void AddressForm_Error(object sender, EventArgs e)
        {
            Exception exc = Server.GetLastError();
            // Clear the error from the server
            Context.ClearError();

            string msg = exc.Message;
    
            try
            {
                VellevanX.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", new System.Diagnostics.StackFrame().GetMethod().Name, exc, 4097);
                // Transfer to the error page
                Server.Transfer("ErrorPage.aspx?msg=" +
                                Server.UrlEncode(msg));
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Server.Transfer signals the end of the request with ThreadAbortException, so
                // that exception is rethrown while other failures are swallowed.
                throw;
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Prepares the billing form either from a stored billing address, from the account's only
        /// shipping address, or empty, and then fills the country, expiry and state controls.
        /// </summary>
        private void setFields()
        {

            try
            {
                VellevanX.Core.Objects.BillingAddress label = new VellevanX.Core.Objects.BillingAddress();

                bool isNew = true;
                // Set when a new billing form is prefilled from a shipping address, so the
                // field-copy block below runs even though isNew is true.
                bool setFromShipping = false;

                if (_labelID > 0)
                {
                    // Set the fields
                    label.GetAddressByID(accountToken.token.accountID, _labelID);

                    lblSubHeading.InnerHtml = "Edit Billing Address";

                    isNew = false;

                }
                else
                {
                    AccountAddress shippingOnly = new AccountAddress();
                    AccountAddress[] shippingAddresses = shippingOnly.GetAllShippingAddresses(accountToken.token.accountID);

                    // Prefilling happens only with exactly one shipping address; with none,
                    // several, or a null result the form stays empty.
                    if (shippingAddresses != null && shippingAddresses.Length == 1)
                    {
                        label.accountID = shippingAddresses[0].accountID;
                        label.Address = shippingAddresses[0].Address;
                        label.Address2 = shippingAddresses[0].Address2;
                        label.City = shippingAddresses[0].City;
                        label.CountryISOCode = shippingAddresses[0].CountryISOCode;
                        label.FirstName = shippingAddresses[0].FirstName;
                        label.LastName = shippingAddresses[0].LastName;
                        label.Phone = shippingAddresses[0].Phone;
                        label.State = shippingAddresses[0].State;
                        label.Title = shippingAddresses[0].Title;
                        label.ZipCode = shippingAddresses[0].ZipCode;
                        
                        setFromShipping = true;
                    }

                    lblSubHeading.InnerHtml = "Add Billing Address";

                    // CC# EXPIRES
                    for (int y = DateTime.Today.Year; y < DateTime.Today.Year + 10; y++)
                    {
                        expiresYear.Items.Add(new ListItem(y.ToString(), y.ToString()));
                    }
                    expiresMonth.SelectedIndex = DateTime.Today.Month - 1;


                    // A first-time visit shows the continue image and hides the back button.
                    if (_first == 1)
                    {
                        btnOK.Src = "images/continue.jpg";

                        btnBackDiv.Visible = false;
                    }


                }

               
                labelID.Value = _labelID.ToString();
               

                DALCountry countries = new DALCountry();
                ArrayList availableCountries = countries.GetAvailableCountries();
                string isoCode = null;
                string countryName = null;
                int country_idx = 0;
                // Each record has the form "ISO:Name"; the item count before Add is the index the
                // matching country will take, and the first country is selected when nothing
                // matches.
                foreach (string availableCountry_OneRecord in availableCountries)
                {
                    string[] availableCountry_Split = Regex.Split(availableCountry_OneRecord, ":");
                    isoCode = availableCountry_Split[0];

                    if (isoCode == label.CountryISOCode) country_idx = ddlCountry.Items.Count;

                    countryName = availableCountry_Split[1];
                    ddlCountry.Items.Add(new ListItem(countryName, isoCode));

                }

                ddlCountry.SelectedIndex = country_idx;

                // CC# EXPIRES
                expiresYear.Items.Clear();
                // Clearing first means the list ends with exactly fifteen years, Y through Y+14
                // for the current year Y, whichever branch ran above.
                for (int y = DateTime.Today.Year; y < DateTime.Today.Year + 15; y++)
                {
                    expiresYear.Items.Add(new ListItem(y.ToString(), y.ToString()));
                }
                // Index Month-1 selects the current month, for example index 2 in March; stored
                // values below may replace it.
                expiresMonth.SelectedIndex = DateTime.Today.Month - 1;

                if (!isNew || setFromShipping)
                {

                    // Keeps the first prefix when the stored title matches no item; if several
                    // match, the last one wins.
                    Ecom_ShipTo_Postal_Name_Prefix.SelectedIndex = 0;
                    for (int i=0; i < Ecom_ShipTo_Postal_Name_Prefix.Items.Count; i++){
                        if (Ecom_ShipTo_Postal_Name_Prefix.Items[i].Value == label.Title)
                            Ecom_ShipTo_Postal_Name_Prefix.SelectedIndex = i;
                    }

                    Ecom_ShipTo_Postal_Name_First.Text = label.FirstName;
                    Ecom_ShipTo_Postal_Name_Last.Text = label.LastName;
                    Ecom_ShipTo_Postal_Street_Line1.Text = label.Address;
                    Ecom_ShipTo_Postal_Street_Line2.Text = label.Address2;
                    Ecom_ShipTo_Postal_City.Text = label.City;
                    Ecom_ShipTo_Postal_PostalCode.Text = label.ZipCode;
                    Ecom_ShipTo_Telecom_Phone_Number.Text = label.Phone;


                    // An address copied from the only shipping address is always offered as the
                    // default billing address.
                    if (setFromShipping)
                        chkboxDefaultAddress.Checked = true;
                    else
                        chkboxDefaultAddress.Checked = label.IsDefaultBilling;

                    // SET CC# & EXPIRES
                    cardNumber.Value = label.CreditCardLabel;
                    try
                    {
                        // A stored month whose index the control rejects raises
                        // ArgumentOutOfRangeException, which falls back to the first month.
                        expiresMonth.SelectedIndex = label.ExpiresMonth - 1;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        expiresMonth.SelectedIndex = 0;
                    }

                    // Looks the stored year up by its text; a year outside the fifteen-year window
                    // falls back to index 0, which is the current year.
                    ListItem currentExpiresYear = expiresYear.Items.FindByText(label.ExpiresYear.ToString());
                    if (currentExpiresYear != null)
                        expiresYear.SelectedIndex = expiresYear.Items.IndexOf(currentExpiresYear);
                    else
                        expiresYear.SelectedIndex = 0;

                }


                Ecom_ShipTo_Postal_StateProv.Items.Clear();
                // States come from the country now selected, which for a prefilled or edited
                // address is that address's country.
                ArrayList availableStates = countries.GetAvailableStates(ddlCountry.SelectedItem.Value, false);

                // A blank first entry is added only when the list is not headed by the "*" marker
                // for unvalidated states.
                if (availableStates.Count > 0 && availableStates[0].ToString() != "*")
                {
                    Ecom_ShipTo_Postal_StateProv.Items.Add("");
                }

                for (int i = 0; i < availableStates.Count; i++)
                {
                    Ecom_ShipTo_Postal_StateProv.Items.Add(availableStates[i].ToString());
                }


                // Item 0 is the blank entry or the "*" marker; with an empty state list there is
                // no item 0, and the exception is logged and rethrown below.
                if(AddressValidators.StatesNotValidated(Ecom_ShipTo_Postal_StateProv.Items[0].Value))
                {
                    // For unvalidated countries the state goes into the text box and the dropdown
                    // container is hidden.
                    Ecom_ShipTo_Postal_StateProvText.Text = label.State;
                    Ecom_ShipTo_Postal_StateProvDiv.Attributes["style"] = "display:none";
                }
                else
                {
                    Ecom_ShipTo_Postal_StateProvTextDiv.Attributes["style"] = "display:none";
                    // Otherwise the text container is hidden and the stored state is selected in
                    // the dropdown.
                    Ecom_ShipTo_Postal_StateProv.SelectedValue = label.State;
                } 





            }
            catch (Exception ex)
            {
                VellevanX.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", new System.Diagnostics.StackFrame().GetMethod().Name, ex, 4097);
                throw;
            }

        }

        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

        }
        #endregion


        /// <summary>
        /// Returns false when the token is missing, expired or unreadable, or when installationID
        /// cannot be parsed; otherwise it stores the token, id and isFirst values and returns true.
        /// </summary>
        private bool IsValidPostFormat()
        {
            try
            {
                //login check
                try
                {
                    HttpCookie tokenCookie = Request.Cookies["tokenData"];
                    if (tokenCookie != null)
                    {//try to get login
                        accountToken = Account.GetDecryptedToken(tokenCookie.Value);
                        // For example, with a 30-minute timeout a token created at 10:00 passes at
                        // 10:25 and fails at 10:31.
                        isAuthenticated = accountToken != null && accountToken.token.creationTimestamp.AddMinutes(SessionTimeoutMin) > System.DateTime.Now;
                    }

                    //didn't pass token verification
                    if (!isAuthenticated)
                    {
                        litError.Text = "Your session has expired. Please sign in again.";
                        pnlError.Visible = true;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    VellevanX.Core.Logger.Logger.SystemEventLog.WriteException(ex);

                    litError.Text = "There was a problem with your session. Please sign in again.";
                    pnlError.Visible = true;

                    return false;
                }


                try
                {
                    // A missing or non-numeric id throws and is turned into -1, meaning a new
                    // billing address.
                    _labelID = Int32.Parse(Request["id"]);
                }
                catch (Exception)
                {
                    _labelID = -1;
                }


                // Required: a missing or malformed GUID throws, and the outer catch returns false.
                _installationID = new Guid(Request.Params["installationID"]);
                

                if (!string.IsNullOrEmpty(Request.Params["isFirst"]))
                    _first = int.Parse(Request.Params["isFirst"]);
                else
                    _first = 0;
                
                return true;

            }
            catch (Exception ex)
            {
                try
                {
                    VellevanX.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", new System.Diagnostics.StackFrame().GetMethod().Name, ex, 4097);
                }
                catch { }
                return false;

            }
        }

    }


 

}
