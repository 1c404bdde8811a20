/*
 * Page that serves XML: it checks the tokenData cookie, runs one account operation chosen by the
 * ID request value, and writes the result as text/xml. Page_Load first sets isAuthenticated, or
 * stores an error result when the check fails. On an authenticated first load, the switch reads
 * request values, builds address or payment objects, and passes them to the AddUpdate helpers or
 * to data-access calls. The helpers fill the shared resultXML through their ref parameter and
 * rethrow exceptions, which each case's catch turns into an unspecified-failure result. Every path
 * ends at the same Response write.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Xsl;
using MyAccount;
using VellevanX.Core;
using VellevanX.Core.DataAccessServices;
using VellevanX.Core.Logger;
using VellevanX.Core.Objects;
using VellevanX.Core.Utility;


    namespace ShoppingCart
{
	public class OrderHelper : System.Web.UI.Page
	{
		/// <summary>
		/// Minutes a token stays valid after creation. A missing or non-integer
		/// AccountSessionTimeoutInMin setting gives 30.
		/// </summary>
		protected int SessionTimeoutMin
		{
			get
			{
				int timeout;
				if (int.TryParse(Pilot.Access["AccountSessionTimeoutInMin"], out timeout))
				{
					return timeout;
				}
				return 30;
			}
		}
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		/// <summary>
		/// Becomes true only when a decrypted token is within the timeout. Both the finally block
		/// and the operation switch depend on it.
		/// </summary>
		protected bool isAuthenticated = false;
		private AccountToken accountToken = null;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Starts empty so the finally block can tell whether a specific token error was
			// already recorded.
			string resultXML = string.Empty;
			try
			{
				// With no cookie, isAuthenticated stays false and resultXML stays empty, and the
				// finally block then supplies the invalid-token result.
				System.Web.HttpCookie tokenDataCookie = Request.Cookies["tokenData"];
				if (tokenDataCookie != null)
				{
					accountToken = VellevanX.Core.Objects.Account.GetDecryptedToken(tokenDataCookie.Value);

					if (accountToken == null)
					{
						// could not decrypt or deserialize token
						resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.WS_FAILURE_INVALID_TOKEN);
					}
					else if (accountToken.token.creationTimestamp.AddMinutes(SessionTimeoutMin) < DateTime.Now)
					{
						// token expired
						resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.WS_FAILURE_TOKEN_EXPIRED);
					}
					else
						isAuthenticated = true;
				}
			}
			catch (Exception ex)
			{
				// An exception from decryption or from reading the timestamp is only logged here.
				// The finally block then reports it as an invalid token, because no result was set
				// yet.
				Logger.SystemEventLog.WriteException(ex);
			}
			finally
			{
				// Runs after success, failure and exceptions alike, so an unauthenticated request
				// that has no specific error still gets the invalid-token result.
				if (!isAuthenticated && resultXML == "")
				{
					resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.WS_FAILURE_INVALID_TOKEN);
				}
			}

			// Operations run only on a first request, never on a postback. An authenticated
			// postback, or an ID that matches no case, writes an empty body.
			if (isAuthenticated && !IsPostBack)
			{
				// Request's indexer looks in the query string, form, cookies and server variables,
				// so ID may arrive by any of these.
				string process = Request["ID"];
				string token = (string)Session["token"];
				string installationID = null;

				switch (process)
				{
					case "2": // Add billing address
						try
						{
							VellevanX.Core.Objects.BillingAddress billingAddress = new VellevanX.Core.Objects.BillingAddress();
							// The long, bool and short parses below throw on a missing or
							// malformed value, and the catch of this case turns that into an
							// unspecified failure.
							billingAddress.ID = long.Parse(Request.Params["labelID"]);
							billingAddress.Title = Request.Params["title"];
							billingAddress.FirstName = Request.Params["firstname"];
							billingAddress.LastName = Request.Params["lastname"];
							billingAddress.Address = Request.Params["address"];
							billingAddress.Address2 = Request.Params["address2"];
							billingAddress.City = Request.Params["city"];
							billingAddress.State = Request.Params["state"];
							billingAddress.ZipCode = Request.Params["zipcode"];
							billingAddress.CountryISOCode = Request.Params["countryisocode"];
							billingAddress.Phone = Request.Params["phone"];
							billingAddress.IsDefaultBilling = bool.Parse(Request.Params["defaultAddress"]);
							// Trim throws when card is absent, which ends in the same failure
							// result.
							string panToken = Request.Params["card"].Trim();
							// A value longer than ten characters that does not start with xxxx is
							// treated as a full number: it is encrypted and labelled by its last
							// four characters, e.g. 1234567812345678 gives xxxx-xxxx-xxxx-5678.
							// Anything else, such as an already masked label, is kept as the label
							// with an empty number.
							if (panToken.Length > 10 && panToken.Substring(0,4).ToLower() != "xxxx")
							{
								billingAddress.CreditCardNumber = VellevanEncryptionModule.processField("VellevanX.Payment", "CreditCard", panToken, VellevanEncryptionModule.Operations.Encrypt);
								billingAddress.CreditCardLabel = "xxxx-xxxx-xxxx-" + panToken.Substring(panToken.Length-4);
							}
							else
							{
									billingAddress.CreditCardLabel = panToken;
									billingAddress.CreditCardNumber = string.Empty;
							}
							billingAddress.ExpiresMonth = short.Parse(Request.Params["expiresMonth"]);
							billingAddress.ExpiresYear = short.Parse(Request.Params["expiresYear"]);
							bool newAddress = bool.Parse(Request.Params["newAddress"]);
                            int editingMode = int.Parse(Request.Params["editingMode"]);
                            // newAddress becomes bCreate for SaveBillingAddress. The helper's
                            // return value is ignored here because it has already written
                            // resultXML.
                            AddUpdateBillingAddress(accountToken, billingAddress, newAddress, ref resultXML);
						}
						catch (Exception ex)
						{
							// The StackFrame created here reports the enclosing method's name,
							// Page_Load, with the logged exception.
							Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", new System.Diagnostics.StackFrame().GetMethod().Name, ex, 4097, (short)Global.EventCategoryType.Mylife);
							resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.UNSPECIFIED_FAILURE);
						}
						break;
					case "3":
						// Only a non-empty country produces the states XML; otherwise the body is
						// empty. This case has no catch, so an exception from the data call leaves
						// Page_Load.
						string countryISOCode = Request["country"];
						if (countryISOCode != null && countryISOCode != String.Empty)
						{
							VellevanX.Core.DataAccessServices.DALCountry countryDAL = new VellevanX.Core.DataAccessServices.DALCountry();
							resultXML = countryDAL.GetAvailableStatesXML(countryISOCode, false);
						}
						break;
					case "4": // Add Account Address
						try
						{
							VellevanX.Core.Objects.AccountAddress address = new VellevanX.Core.Objects.AccountAddress();
							address.ID = long.Parse(Request.Params["labelID"]);
							address.Title = Request.Params["title"];
							address.FirstName = Request.Params["firstname"];
							address.LastName = Request.Params["lastname"];
							address.Address = Request.Params["address"];
							address.Address2 = Request.Params["address2"];
							address.City = Request.Params["city"];
							address.State = Request.Params["state"];
							address.ZipCode = Request.Params["zipcode"];
							address.CountryISOCode = Request.Params["countryisocode"];
							address.Phone = Request.Params["phone"];
							// A missing billing or shipping flag counts as false, while a present
							// value that is not a boolean throws.
							if (Request.Params["billing"] != null)
                                address.Billing = bool.Parse(Request.Params["billing"]);
							else
                                address.Billing = false;
							if (Request.Params["shipping"] != null)
                                address.Shipping = bool.Parse(Request.Params["shipping"]);
                            else
                                address.Shipping = false;
                            // defaultAddress is parsed only for the roles the address has, so it
                            // is required only when billing or shipping is true. Both defaults
                            // share the value: billing true, shipping false and defaultAddress
                            // true give IsDefaultBilling true and IsDefaultShipping false.
                            if(address.Shipping)
                                address.IsDefaultShipping = bool.Parse(Request.Params["defaultAddress"]);
                            else
                                address.IsDefaultShipping = false;
                            if(address.Billing)
                                address.IsDefaultBilling = bool.Parse(Request.Params["defaultAddress"]);
                            else
                                address.IsDefaultBilling = false;
                            bool newAddress = bool.Parse(Request.Params["newAddress"]);
                            int editingMode = int.Parse(Request.Params["editingMode"]);
                            // editingMode is passed through unchanged to SaveAccountAddress.
                            AddUpdateAccountAddress(accountToken, address, newAddress, editingMode, ref resultXML);
						}
						catch (Exception ex)
						{
							Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", new System.Diagnostics.StackFrame().GetMethod().Name, ex, 4097, (short)Global.EventCategoryType.Mylife);
							resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.UNSPECIFIED_FAILURE);
						}
						break;
					case "7": //Get Payment Options
						try
						{
							DALAccount acctDAL = new DALAccount();
							// The data layer writes the account's payment options directly into
							// resultXML through the ref parameter.
							acctDAL.AccountGetPaymentOptions(accountToken.token.accountID, ref resultXML);
						}
						catch (Exception ex)
						{
							Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", new System.Diagnostics.StackFrame().GetMethod().Name, ex, 4097, (short)Global.EventCategoryType.Mylife);
							resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.UNSPECIFIED_FAILURE);
						}
						break;
					case "8": //Add Payment Option
						try
						{
							VellevanX.Core.Objects.AccountPayment paymentOption = new VellevanX.Core.Objects.AccountPayment();
							string plainPAN = Request.Params["card"];
							paymentOption.ID = int.Parse(Request.Params["paymentID"]);
							// accountID must be GUID text, or the Guid constructor throws into
							// this case's catch.
							paymentOption.AccountID = new System.Guid(accountToken.token.accountID);
							// Here any non-empty card is encrypted, with no length or xxxx check.
							// Its label needs at least four characters: a card of "12" makes
							// Substring throw, giving the failure result.
							if (plainPAN != null && plainPAN != string.Empty)
							{
								paymentOption.CreditCardNumber = VellevanEncryptionModule.processField("VellevanX.Payment", "CreditCard", plainPAN, VellevanEncryptionModule.Operations.Encrypt);
								paymentOption.CreditCardLabel = "xxxx-xxxx-xxxx-" + Request.Params["card"].Substring(Request.Params["card"].Length - 4);
							}
							else
							{
								// A blank or missing card leaves both the number and the label
								// null.
								paymentOption.CreditCardNumber = null;
								paymentOption.CreditCardLabel = null;
							}
							paymentOption.ExpiresMonth = short.Parse(Request.Params["expiresMonth"]);
							paymentOption.ExpiresYear = short.Parse(Request.Params["expiresYear"]);
							paymentOption.IsDefault = bool.Parse(Request.Params["defaultPayment"]);
							bool newPaymentOption = bool.Parse(Request.Params["newPaymentOption"]);
                            AddUpdatePaymentOption(accountToken, paymentOption, newPaymentOption, ref resultXML);
						}
						catch (Exception ex)
						{
							Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", new System.Diagnostics.StackFrame().GetMethod().Name, ex, 4097, (short)Global.EventCategoryType.Mylife);
							resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.UNSPECIFIED_FAILURE);
						}
						break;
					case "9":
						try
						{
							AccountAddress address = new AccountAddress();
							// The shipping-address XML replaces resultXML as a whole, without the
							// success wrapper the other cases use.
							resultXML = address.GetAllShippingAddressesXML(accountToken.token.accountID);
						}
						catch (Exception ex)
						{
							Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", new System.Diagnostics.StackFrame().GetMethod().Name, ex, 4097, (short)Global.EventCategoryType.Mylife);
							resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.UNSPECIFIED_FAILURE);
						}
						break;
					case "10": // Remove payment
						try
						{
							installationID = Request.Params["installationID"];
							int paymentID = int.Parse(Request.Params["paymentID"]);
							VellevanX.Core.Objects.AccountPayment payment = new VellevanX.Core.Objects.AccountPayment();
							// Removal is scoped by the token's account ID together with paymentID.
							// The boolean outcome maps straight to a success or failure result.
							if (payment.RemoveAccountPayment(accountToken.token.accountID, paymentID))
								resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.SUCCESS);
							else
								resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.UNSPECIFIED_FAILURE);
						}
						catch (Exception ex)
						{
							Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", new System.Diagnostics.StackFrame().GetMethod().Name, ex, 4097, (short)Global.EventCategoryType.Mylife);
							resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.UNSPECIFIED_FAILURE);
						}
						break;
					case "14": // Remove address
						try
						{
							int mode = int.Parse(Request.Params["mode"]);
							// Only the Shipping mode value removes an account address. Every other
							// mode value removes a billing address.
							if (mode == (int)AddressMethods.Shipping)
							{
								AccountAddress accountAddress = new AccountAddress();
								if (!accountAddress.RemoveAccountAddressByID(accountToken.token.accountID, long.Parse(Request.Params["labelID"]), (int)AddressMethods.Shipping))
								{
									resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.UNSPECIFIED_FAILURE, "<ErrorDescription>Error Deleting Record</ErrorDescription>");
									// This break exits the switch with the failure result and
									// skips the success line below.
									break;
								}
							}
							else
							{
								VellevanX.Core.Objects.BillingAddress billingAddress = new VellevanX.Core.Objects.BillingAddress();
								if (!billingAddress.RemoveBillingAddressByID(accountToken.token.accountID, long.Parse(Request.Params["labelID"])))
								{
									resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.UNSPECIFIED_FAILURE, "<ErrorDescription>Error Deleting Record</ErrorDescription>");
									break;
								}
							}
							resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.SUCCESS);
						}
						catch (Exception ex)
						{
							Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", new System.Diagnostics.StackFrame().GetMethod().Name, ex, 4097, (short)Global.EventCategoryType.Mylife);
							resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.UNSPECIFIED_FAILURE);
						}
						break;
				}
			}
			// Clear drops anything rendered so far, and Response.End stops the page after the
			// write, so the XML is the whole response.
			Response.Clear();
			Response.ContentType = "text/xml";
			Response.Write(resultXML);
			Response.End();
		}

		/// <summary>
		/// Validates zip and phone for the country, cleans the text fields, saves, and wraps the
		/// account's billing options for this address in a success result. Validation or save
		/// failure writes a failure result and returns false. Exceptions are rethrown to the
		/// caller.
		/// </summary>
		private bool AddUpdateBillingAddress(AccountToken accountToken, VellevanX.Core.Objects.BillingAddress address, bool bCreate, ref string resultXML)
		{
			try
			{
				string message = string.Empty;
				string errCollection = string.Empty;
				message = AddressValidators.ZipCodeValidator(address.CountryISOCode, address.ZipCode);
				// A null message means the field passed. Messages are concatenated, so a bad zip
				// and a bad phone both appear in one ErrorDescription.
				if (message != null)
				{
					errCollection += message;
				}
				message = AddressValidators.PhoneFaxValidator(address.CountryISOCode, address.Phone);
				if (message != null)
				{
					errCollection += message;
				}
				if (errCollection != string.Empty)
				{
					resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.UNSPECIFIED_FAILURE, "<ErrorDescription>" + errCollection + "</ErrorDescription>");
					return false;
				}

				// Cleaning runs after validation, so the validators see the raw values. The
				// account ID comes from the token, not from any request value.
				address.accountID = accountToken.token.accountID;
				address.Title = AddressValidators.RemoveBad(address.Title);
				address.FirstName = AddressValidators.RemoveBad(address.FirstName);
				address.LastName = AddressValidators.RemoveBad(address.LastName);
				address.Address = AddressValidators.RemoveBad(address.Address);
				address.Address2 = AddressValidators.RemoveBad(address.Address2);
				address.City = AddressValidators.RemoveBad(address.City);
				address.State = AddressValidators.RemoveBad(address.State);
				// ZipCode and Phone both go through RemoveBadPhone, while the other text fields
				// use RemoveBad.
				address.ZipCode = AddressValidators.RemoveBadPhone(address.ZipCode);
				address.Phone = AddressValidators.RemoveBadPhone(address.Phone);

				if (!address.SaveBillingAddress(bCreate))
				{
					resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.UNSPECIFIED_FAILURE, "<ErrorDescription>Error Adding Record</ErrorDescription>");
					return false;
				}
				DALAccount acctDAL = new DALAccount();
				string resultXMLParams = string.Empty;
				// The account's billing options for this address ID are read back into
				// resultXMLParams, which becomes the body of the success result.
				acctDAL.AccountGetBillingAddressOptions(accountToken.token.accountID, address.ID, ref resultXMLParams);
				resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.SUCCESS, resultXMLParams);
				return true;
			}
			catch (Exception ex)
			{
				// Only an exception of exactly the ThreadAbortException type is rethrown without
				// logging. Every other exception is logged and then rethrown for the case's catch.
				if (ex.GetType() != typeof(System.Threading.ThreadAbortException))
				{
					Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", new System.Diagnostics.StackFrame().GetMethod().Name, ex, 4097, (short)Global.EventCategoryType.Mylife);
				}
				throw;
			}
		}

		/// <summary>
		/// Same validate, clean and save sequence as the billing helper, with editingMode passed to
		/// SaveAccountAddress. On success it builds the returned Recipient element itself instead
		/// of querying the data layer.
		/// </summary>
		private bool AddUpdateAccountAddress(AccountToken accountToken, VellevanX.Core.Objects.AccountAddress address, bool bCreate, int editingMode, ref string resultXML)
		{
			try
			{
				string message = string.Empty;
				string errCollection = string.Empty;
				message = AddressValidators.ZipCodeValidator(address.CountryISOCode, address.ZipCode);
				if (message != null)
				{
					errCollection += message;
				}
				message = AddressValidators.PhoneFaxValidator(address.CountryISOCode, address.Phone);
				if (message != null)
				{
					errCollection += message;
				}
				if (errCollection != string.Empty)
				{
					resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.UNSPECIFIED_FAILURE, "<ErrorDescription>" + errCollection + "</ErrorDescription>");
					return false;
				}

				address.accountID = accountToken.token.accountID;
				address.Title = AddressValidators.RemoveBad(address.Title);
				address.FirstName = AddressValidators.RemoveBad(address.FirstName);
				address.LastName = AddressValidators.RemoveBad(address.LastName);
				address.Address = AddressValidators.RemoveBad(address.Address);
				address.Address2 = AddressValidators.RemoveBad(address.Address2);
				address.City = AddressValidators.RemoveBad(address.City);
				address.State = AddressValidators.RemoveBad(address.State);
				address.ZipCode = AddressValidators.RemoveBadPhone(address.ZipCode);
				address.Phone = AddressValidators.RemoveBadPhone(address.Phone);

				if (!address.SaveAccountAddress(bCreate, editingMode))
				{
					resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.UNSPECIFIED_FAILURE, "<ErrorDescription>Error Adding Record</ErrorDescription>");
					return false;
				}

				// One self-closing Recipient element built from the cleaned, saved values. label
				// is always empty and isPOBox is 1 or 0; first name A and last name B give name="A
				// B".
				System.Text.StringBuilder resultXMLParams = new System.Text.StringBuilder();
				resultXMLParams.Append("<Recipient ");
				resultXMLParams.Append("labelID=\"");
				resultXMLParams.Append(address.ID);
				resultXMLParams.Append("\" ");
				resultXMLParams.Append("label=\"\" ");
				resultXMLParams.Append("name=\"");
				resultXMLParams.Append(address.FirstName + " " + address.LastName);
				resultXMLParams.Append("\" ");
				resultXMLParams.Append("address=\"");
				resultXMLParams.Append(address.Address);
				resultXMLParams.Append("\" ");
				resultXMLParams.Append("address2=\"");
				resultXMLParams.Append(address.Address2);
				resultXMLParams.Append("\" ");
				resultXMLParams.Append("city=\"");
				resultXMLParams.Append(address.City);
				resultXMLParams.Append("\" ");
				resultXMLParams.Append("zipcode=\"");
				resultXMLParams.Append(address.ZipCode);
				resultXMLParams.Append("\" ");
				resultXMLParams.Append("state=\"");
				resultXMLParams.Append(address.State);
				resultXMLParams.Append("\" ");
				resultXMLParams.Append("country=\"");
				resultXMLParams.Append(address.CountryISOCode);
				resultXMLParams.Append("\" ");
				resultXMLParams.Append("phone=\"");
				resultXMLParams.Append(address.Phone);
				resultXMLParams.Append("\" ");
				resultXMLParams.Append("isPOBox=\"");
				resultXMLParams.Append(address.IsPOBox ? "1" : "0");
				resultXMLParams.Append("\" ");
				resultXMLParams.Append("/>");
				// The Recipient element becomes the body of the success result, replacing whatever
				// resultXML held.
				resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.SUCCESS, resultXMLParams.ToString());
				return true;
			}
			catch (Exception ex)
			{
				if (ex.GetType() != typeof(System.Threading.ThreadAbortException))
				{
					Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", new System.Diagnostics.StackFrame().GetMethod().Name, ex, 4097, (short)Global.EventCategoryType.Mylife);
				}
				throw;
			}
		}

		/// <summary>
		/// Saves the payment option. On success the result carries its ID and masked label but not
		/// the encrypted number; a save failure writes a failure result. Exceptions are rethrown
		/// after logging, as in the address helpers.
		/// </summary>
		private void AddUpdatePaymentOption(AccountToken accountToken, VellevanX.Core.Objects.AccountPayment paymentOption, bool bCreate, ref string resultXML)
		{
			try
			{
				string message = string.Empty;
				string errCollection = string.Empty;
				if (errCollection != string.Empty)
				{
					resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.UNSPECIFIED_FAILURE, "<ErrorDescription>" + errCollection + "</ErrorDescription>");
					return;
				}

				if (!paymentOption.SavePaymentMethod(bCreate))
				{
					resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.UNSPECIFIED_FAILURE, "<ErrorDescription>Error Adding Record</ErrorDescription>");
					return;
				}

				// ID 7 with label xxxx-xxxx-xxxx-5678 gives
				// <id>7</id><creditCard>xxxx-xxxx-xxxx-5678</creditCard>. A null label from a
				// blank card concatenates as empty, giving <creditCard></creditCard>.
				resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.SUCCESS, "<id>" + paymentOption.ID.ToString() + "</id><creditCard>" + paymentOption.CreditCardLabel + "</creditCard>");
			}
			catch (Exception ex)
			{
				if (ex.GetType() != typeof(System.Threading.ThreadAbortException))
				{
					Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", new System.Diagnostics.StackFrame().GetMethod().Name, ex, 4097, (short)Global.EventCategoryType.Mylife);
				}
				throw;
			}
		}
	}
}
