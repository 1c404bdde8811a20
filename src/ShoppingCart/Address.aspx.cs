/*
 * Renders an add or edit form for one postal address of a signed-in account, in shipping or
 * billing mode, and defines AddressValidators, a class of static address and card helpers. On each
 * request Page_Load calls IsValidPostFormat first. That method checks the session cookie token
 * against a configurable timeout and parses the id, installationID, mode and isFirst request
 * values into fields. Only then does setFields use those fields and the stored account token to
 * load an existing address or prepare a blank one, fill the country and state lists, and pick
 * between a state dropdown and a free-text state box. Exceptions are logged and rethrown, so
 * AddressForm_Error can log them and transfer to the error page with the message.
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
    public class Address : System.Web.UI.Page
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
        protected System.Web.UI.HtmlControls.HtmlSelect Ecom_ShipTo_Postal_Name_Prefix;
        protected System.Web.UI.HtmlControls.HtmlInputHidden labelID;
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
        protected System.Web.UI.WebControls.CheckBox checkBillingShipping;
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
        /// Stays false unless IsValidPostFormat decrypts a cookie token whose creation time is
        /// still within SessionTimeoutMin minutes.
        /// </summary>
        protected bool isAuthenticated = false; // Web session auth flag
        /// <summary>
        /// Compared against AddressMethods.Shipping; any other value is handled as billing
        /// throughout setFields.
        /// </summary>
        int _mode = 0; // 0-shipping 1-billing
        /// <summary>
        /// Parsed from the optional isFirst request value, and 0 when that value is absent or
        /// empty.
        /// </summary>
        int _first = 0; // 1- first shipping/billing
        /// <summary>
        /// Set by IsValidPostFormat and read by setFields for the account ID, so the validation
        /// must run before the fields are filled.
        /// </summary>
        private AccountToken accountToken = null;
        /// <summary>
        /// Session lifetime in minutes, read from the AccountSessionTimeoutInMin setting; a value
        /// of "45" gives 45, while a missing or non-numeric value falls back to 30.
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
        /// Holds the parsed id request value, or -1 when it is missing or not an integer; setFields
        /// treats only values above zero as an existing address to edit.
        /// </summary>
        private int _labelID;
        private Guid _installationID;


        /// <summary>
        /// Runs validation, wires error handling, fills the form and focuses the first-name box, in
        /// that order.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Cleared on every load, so an error message shows only when this request's validation
            // sets one.
            litError.Text = "";
            pnlError.Visible = false;


            try
            {
                //check post format
                if (!IsValidPostFormat())
                {
                    Logger.SystemEventLog.WriteMessage("Vellevan Server, Version 0.1.0", "Address: invalid post format", System.Diagnostics.EventLogEntryType.Warning, 4097);                
                    // Server.Transfer ends processing of this request, so setFields is never
                    // reached with unparsed or unauthenticated state.
                    Server.Transfer("ErrorPage.aspx?msg=Invalid parameters.");
                }
                // Registered before setFields so that exceptions rethrown from setFields and from
                // this method reach AddressForm_Error.
                this.Error += new EventHandler(
                    AddressForm_Error);
                // The page's ASP.NET error-page URL, taken from the cached application values.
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
        /// Page-level error handler: it logs the pending exception and transfers to ErrorPage.aspx
        /// with the exception message URL-encoded into the msg query value.
        /// </summary>
        private void AddressForm_Error(object sender, EventArgs e)
        {
            Exception exc = Server.GetLastError();
            // Clear the error from the server
            Context.ClearError();

            // Captured after ClearError, which only removes the error from the context and leaves
            // the local reference usable.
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
                // Server.Transfer ends the request by raising ThreadAbortException, so it is
                // rethrown to let the transfer complete, while any other failure here is
                // swallowed.
                throw;
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Fills the form controls from an existing address when _labelID is positive, or sets up
        /// an empty form with headings that depend on _mode and _first.
        /// </summary>
        private void setFields()
        {

            try
            {
                // Stays empty for a new address, so later reads such as CountryISOCode and State
                // come from an unfilled object.
                AccountAddress label = new AccountAddress();

                bool isNew = true;

                if (_labelID > 0)
                {
                    // The address type passed follows _mode, so the same ID is looked up as a
                    // shipping or a billing address.
                    label.GetAddressByID(accountToken.token.accountID, _labelID, _mode == (int)AddressMethods.Shipping ? AccountAddress.AddressType.Shipping : AccountAddress.AddressType.Billing);
                    // Set the fields
                    lblSubHeading.InnerHtml = _mode == (int)AddressMethods.Shipping ? "Edit Shipping Address" : "Edit Billing Address";

                    paymentInfoDiv.Visible = false;
                    paymentInfoDiv.InnerHtml = "";

                    isNew = false;


                }
                else
                {
                    if (_mode == (int)AddressMethods.Shipping)
                    {
                        lblSubHeading.InnerHtml = "Add Shipping Address";

                        paymentInfoDiv.Visible = false;
                        paymentInfoDiv.InnerHtml = "";
                    }
                    else
                    {
                        lblSubHeading.InnerHtml = "Add Billing Address";


                        // Offers ten expiry years starting with the current year Y, that is Y
                        // through Y+9.
                        for (int y = DateTime.Today.Year; y < DateTime.Today.Year + 10; y++)
                        {
                            expiresYear.Items.Add(new ListItem(y.ToString(), y.ToString()));
                        }
                        // Month numbers are 1 to 12 and indexes start at 0, so in March index 2 is
                        // selected.
                        expiresMonth.SelectedIndex = DateTime.Today.Month - 1;
                        
                        // Show/Hide cc#
                        if (_first != 1)
                        {
                            paymentInfoDiv.Visible = false;
                            paymentInfoDiv.InnerHtml = "";
                        }
                    }

                    checkBillingShipping.Checked = true;


                    // A first-time visit swaps in the continue button image and hides the back
                    // button, since there is no earlier page to return to.
                    if(_first == 1)
                    {
                        btnOK.Src = "images/continue.jpg";

                        btnBackDiv.Visible = false;

                        if (_mode == (int)AddressMethods.Shipping)
                        {
                            lblSubHeading.InnerHtml = "Welcome! Get started by entering a shipping address.";
                            lblSubHeadingMessage.InnerHtml = "<br />Once you've entered a shipping address below, you will proceed to the checkout page where you can customize the shipping options for your order.";
                        }
                    }
                }

                labelID.Value = _labelID.ToString();

                // CHECKBOX
                if (_mode == (int)AddressMethods.Shipping)
                {
                    checkBillingShipping.Text = "Also make this my billing address";
                    checkBillingShipping.Visible = false;
                }
                else //billing
                {
                    checkBillingShipping.Text = "Also make this my shipping address";
                    checkBillingShipping.Visible = false;
                }

                DALCountry countries = new DALCountry();
                ArrayList availableCountries = countries.GetAvailableCountries();
                string isoCode = null;
                string countryName = null;
                int country_idx = 0;
                // Each record has the form "ISO:Name", split on the colon into the item value and
                // the display text.
                foreach (string availableCountry_OneRecord in availableCountries)
                {
                    string[] availableCountry_Split = Regex.Split(availableCountry_OneRecord, ":");
                    isoCode = availableCountry_Split[0];

                    // Taken before Add, so the count equals the index the new item is about to
                    // get; with no match the first country stays selected, and with duplicate
                    // codes the last one wins.
                    if (isoCode == label.CountryISOCode) country_idx = ddlCountry.Items.Count;

                    countryName = availableCountry_Split[1];
                    ddlCountry.Items.Add(new ListItem(countryName, isoCode));

                }

                ddlCountry.SelectedIndex = country_idx;

        
                if (!isNew)
                {

                    // Falls back to the first prefix when the stored title matches no item; if
                    // several match, the last one is kept.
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
                    // The default flag is read for the address type of the current mode.
                    chkboxDefaultAddress.Checked = _mode == (int)AddressMethods.Shipping ? label.IsDefaultShipping : label.IsDefaultBilling;
                    checkBillingShipping.Checked = label.Billing && label.Shipping;

                }
                else
                {
                    // A first-time new address starts as the default and with the
                    // billing-and-shipping box checked.
                    chkboxDefaultAddress.Checked = _first == 1;
                    checkBillingShipping.Checked = _first == 1;

                }


                Ecom_ShipTo_Postal_StateProv.Items.Clear();
                // States are fetched for whichever country ended up selected, so an edited address
                // gets its own country's states.
                ArrayList availableStates = countries.GetAvailableStates(ddlCountry.SelectedItem.Value,false);

                // A first entry of "*" marks a country whose states are not validated; otherwise a
                // blank item goes first so no state is preselected.
                if (availableStates.Count > 0 && availableStates[0].ToString() != "*")
                {
                    Ecom_ShipTo_Postal_StateProv.Items.Add("");
                }

                for (int i = 0; i < availableStates.Count; i++)
                {
                    Ecom_ShipTo_Postal_StateProv.Items.Add(availableStates[i].ToString());
                }


                // Checks item 0, which is either the blank entry or the "*" marker; an empty state
                // list leaves no item 0, and the resulting exception is logged and rethrown by the
                // catch below.
                if(AddressValidators.StatesNotValidated(Ecom_ShipTo_Postal_StateProv.Items[0].Value))
                {
                    // For unvalidated countries the stored state goes into the free-text box and
                    // the dropdown container is hidden with an inline style.
                    Ecom_ShipTo_Postal_StateProvText.Text = label.State;
                    Ecom_ShipTo_Postal_StateProvDiv.Attributes["style"] = "display:none";
                }
                else
                {
                    Ecom_ShipTo_Postal_StateProvTextDiv.Attributes["style"] = "display:none";
                    // For countries with a state list the text container is hidden, and the stored
                    // state is selected in the dropdown.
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
        /// Returns false, after setting the error panel where relevant, when the session token is
        /// missing, expired or unreadable, or when installationID or mode cannot be parsed;
        /// otherwise it stores the parsed values in fields and returns true.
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
                        // For example, a token created at 10:00 with a 30-minute timeout passes at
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
                    // Int32.Parse throws on a missing or non-numeric value, and the catch turns
                    // both cases into -1, meaning a new address.
                    _labelID = Int32.Parse(Request["id"]);
                }
                catch (Exception)
                {
                    _labelID = -1;
                }


                // Required: a missing or malformed GUID throws here, and the outer catch makes the
                // method return false.
                _installationID = new Guid(Request.Params["installationID"]);
                
                // Also required; a missing or non-numeric mode throws and fails validation the
                // same way.
                _mode = int.Parse(Request.Params["mode"]);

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


    /// <summary>
    /// Static helpers for form input; setFields uses StatesNotValidated to choose the state input.
    /// </summary>
    public class AddressValidators
    {


        public AddressValidators()
        {

        }

        public static string PhoneFaxValidator(string countryCode, string fieldValue)
        {
            return "";
         
        }


        public static string ZipCodeValidator(string countryCode, string fieldValue)
        {
            return "";
        }

        public static string FirstNameValidator(string fieldValue)
        {

            return "";
        }

        public static string LastNameValidator(string fieldValue)
        {

            return "";
        }

        public static string AddressValidator(string fieldValue)
        {

            return "";
        }

        public static string CityValidator(string fieldValue)
        {

            return "";
        }

        public static string CIDValidator(string fieldValue)
        {

            return "";
        }

        public static string ShippingLabelValidator(string fieldValue)
        {

            return "";
        }


        /// <summary>
        /// Maps a card number to a code by length and prefix: 16 characters starting with "4", or
        /// any 13 characters, give "0"; 16 starting with 51 through 55 give "1"; 16 starting with
        /// 6011 give "2"; 15 starting with 34 or 37 give "3"; anything else gives "0". The length
        /// tests short-circuit before the two- and four-character substrings, so only an empty
        /// string throws, from the first Substring call.
        /// </summary>
        public static string GetCreditCardIssuer(string cc)
        {
                if((cc.Substring(0,1)=="4" && cc.Length == 16) || cc.Length == 13)
                {
                    return "0";
                }
                else if(cc.Length == 16 && (cc.Substring(0,2) == "51"
                    || cc.Substring(0,2) == "52"
                    || cc.Substring(0,2) == "53"
                    || cc.Substring(0,2) == "54"
                    || cc.Substring(0,2) == "55"))
                {
                    return "1";
                }
                else if(cc.Length == 15 && (cc.Substring(0,2) == "34"
                    || cc.Substring(0,2) == "37"))
                {
                    return "3";
                }
                else if(cc.Length == 16 && cc.Substring(0,4) == "6011")
                {
                    return "2";
                }
                return "0";

        }

        /// <summary>
        /// Returns null for exactly the four codes GetCreditCardIssuer can return, "0" through "3",
        /// and "Invalid Card Type" for any other code; only the type is examined.
        /// </summary>
        public static string CreditCardValidator(string fieldValue, string type)
        {

            string tmpError = null;

            switch (type)
            {
                case "0":
                case "1":
                case "2":
                case "3":
                    break;

                default:
                    tmpError = "Invalid Card Type";
                    break;
            }

            return tmpError;
        }

        /// <summary>
        /// Strips the characters &lt; &gt; " ' % ; ( ) &amp; and +, so "O'Brien &amp; Co" becomes
        /// "OBrien  Co"; null is returned as is.
        /// </summary>
        public static string RemoveBad(string strTemp)
        {
            string sPattern = "\\<|\\>|\\\"|\\'|\\%|\\;|\\)|\\(|\\&|\\+";
            Regex myRegex = new Regex(sPattern);
            if (strTemp != null)
                strTemp = myRegex.Replace(strTemp, "");
            return strTemp;
        }

        /// <summary>
        /// Strips &lt; &gt; " ' % ; and &amp;, but keeps parentheses and plus signs, so "+1 (555)
        /// 123;4" becomes "+1 (555) 1234"; a null input throws from Regex.Replace.
        /// </summary>
        public static string RemoveBadPhone(string strTemp)
        {
            string sPattern = "\\<|\\>|\\\"|\\'|\\%|\\;|\\&|";
            Regex myRegex = new Regex(sPattern);
            strTemp = myRegex.Replace(strTemp, "");
            return strTemp;
        }

        /// <summary>
        /// True when the first state item is the "*" marker that the state list uses for countries
        /// whose states are not validated.
        /// </summary>
        public static bool StatesNotValidated(string firstState)
        {
            return firstState == "*";
        }
    }

}
