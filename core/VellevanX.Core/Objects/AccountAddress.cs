/*
 * Moves account addresses between stored procedures and objects. PostalAddress fills the shared
 * fields from a row and yields the shared parameters. AccountAddress loads one shipping address or
 * all of them, renders them as result XML, and saves and removes them. A billing-mode save or
 * remove goes to BillingAddress instead. The mode is an AddressMethods value passed as an int. All
 * of the database calls share one DBHelper on the "default" connection string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using VellevanX.Core.Helpers;

namespace VellevanX.Core.Objects
{
    /// <summary>How an address is used: the values the pages pass as a mode.</summary>
    public enum AddressMethods { Shipping = 0, Billing = 1 }

    /// <summary>The fields and columns that shipping and billing addresses share.</summary>
    public abstract class PostalAddress
    {
        public long ID { get; set; }
        public string accountID { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Address { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string CountryISOCode { get; set; }
        public string Phone { get; set; }

        internal void Fill(DataRow row)
        {
            // Unboxing needs the id column to come back as an int; it is then widened to long.
            ID = (int)row["id"];
            accountID = (string)row["accountID"];
            // "as string" turns a DBNull column into null. accountID above is cast directly, so a
            // NULL there throws.
            Title = row["title"] as string;
            FirstName = row["firstName"] as string;
            LastName = row["lastName"] as string;
            Address = row["address"] as string;
            Address2 = row["address2"] as string;
            City = row["city"] as string;
            State = row["state"] as string;
            ZipCode = row["zipCode"] as string;
            CountryISOCode = row["countryISOCode"] as string;
            Phone = row["phone"] as string;
        }

        internal IEnumerable<SqlParameter> AddressParameters()
        {
            // Every field is sent as nullable, so a null field reaches the procedure as SQL NULL
            // rather than being left out.
            yield return DBHelper.NewParameter("@title", Title, true);
            yield return DBHelper.NewParameter("@firstName", FirstName, true);
            yield return DBHelper.NewParameter("@lastName", LastName, true);
            yield return DBHelper.NewParameter("@address", Address, true);
            yield return DBHelper.NewParameter("@address2", Address2, true);
            yield return DBHelper.NewParameter("@city", City, true);
            yield return DBHelper.NewParameter("@state", State, true);
            yield return DBHelper.NewParameter("@zipCode", ZipCode, true);
            yield return DBHelper.NewParameter("@countryISOCode", CountryISOCode, true);
            yield return DBHelper.NewParameter("@phone", Phone, true);
        }
    }

    /// <summary>An account's shipping address (table AccountAddress), or a billing address read into the same shape.</summary>
    public class AccountAddress : PostalAddress
    {
        public enum AddressType { Shipping, Billing }

        /// <summary>
        /// One instance is shared by every AccountAddress; it holds only the two connection
        /// strings, read once.
        /// </summary>
        private static readonly DBHelper db = new DBHelper("default");

        public bool IsDefaultShipping { get; set; }
        public bool IsDefaultBilling { get; set; }
        public bool Billing { get; set; }
        public bool Shipping { get; set; }

        /// <summary>Whether the street lines name a post-office box.</summary>
        public bool IsPOBox
        {
            // The street lines are joined with a space, so "P.O." at the end of Address and "Box
            // 5" in Address2 still match. "PO Box", "p.o.box" and "POBox" also match, but "Post
            // Office Box" does not.
            get { return Regex.IsMatch((Address ?? "") + " " + (Address2 ?? ""), @"\bP\.?\s*O\.?\s*Box\b", RegexOptions.IgnoreCase); }
        }

        /// <summary>Loads the account's address of that type; false when it has none with that id.</summary>
        public bool GetAddressByID(string accountID, int id, AddressType type)
        {
            List<SqlParameter> parameters = new List<SqlParameter> { DBHelper.NewParameter("@accountID", accountID), DBHelper.NewParameter("@addressID", id) };
            // Both the account and the address id are passed, so an id from another account gives
            // no row and false.
            DataRow row = db.GetQueryDataRow(type == AddressType.Shipping ? "AccountAddressGet" : "BillingAddressGet", parameters);
            if (row == null)
                return false;
            Fill(row);
            // Billing rows are not read for these columns; they are set to not shipping and
            // billing.
            Shipping = type == AddressType.Shipping ? (bool)row["isShipping"] : false;
            Billing = type == AddressType.Shipping ? (bool)row["isBilling"] : true;
            // Only the default flag of the requested type is read; the other one stays false.
            IsDefaultShipping = type == AddressType.Shipping && Convert.ToBoolean(row["isDefaultShipping"]);
            IsDefaultBilling = type == AddressType.Billing && Convert.ToBoolean(row["isDefaultBilling"]);
            return true;
        }

        /// <summary>The account's shipping addresses, the default first, then newest first; null when it has none.</summary>
        public AccountAddress[] GetAllShippingAddresses(string accountID)
        {
            // Leaving out @addressID returns every row of the account.
            DataTable table = db.GetQueryDataTable("AccountAddressGet", new List<SqlParameter> { DBHelper.NewParameter("@accountID", accountID) });
            // Callers must handle null; GetAllShippingAddressesXML replaces it with an empty
            // array.
            if (table.Rows.Count == 0)
                return null;
            return table.Rows.Cast<DataRow>().Select(row =>
            {
                AccountAddress address = new AccountAddress();
                address.Fill(row);
                address.Shipping = (bool)row["isShipping"];
                address.Billing = (bool)row["isBilling"];
                address.IsDefaultShipping = Convert.ToBoolean(row["isDefaultShipping"]);
                return address;
            }).ToArray();
        }

        /// <summary>The result XML with a Recipient element for each of the account's shipping addresses.</summary>
        public string GetAllShippingAddressesXML(string accountID)
        {
            AccountAddress[] addresses = GetAllShippingAddresses(accountID) ?? new AccountAddress[0];
            // Each Recipient is written unformatted and the elements are joined into one string
            // body. The label is always empty. A null first or last name leaves a stray space, so
            // "Ann" with no last name gives "Ann ".
            return ReturnCodesHelper.BuildResultXML(ReturnCodes.SUCCESS, string.Concat(addresses.Select(a => new XElement("Recipient",
                new XAttribute("labelID", a.ID), new XAttribute("label", ""), new XAttribute("name", a.FirstName + " " + a.LastName),
                new XAttribute("address", a.Address ?? ""), new XAttribute("address2", a.Address2 ?? ""), new XAttribute("city", a.City ?? ""),
                new XAttribute("zipcode", a.ZipCode ?? ""), new XAttribute("state", a.State ?? ""), new XAttribute("country", a.CountryISOCode ?? ""),
                new XAttribute("phone", a.Phone ?? ""), new XAttribute("isPOBox", a.IsPOBox ? "1" : "0"),
                new XAttribute("isDefault", a.IsDefaultShipping ? "1" : "0")).ToString(SaveOptions.DisableFormatting))));
        }

        /// <summary>
        /// Saves the address, new or existing (ID), as the mode (AddressMethods) says: a shipping address, or a billing
        /// address that keeps its stored card. False for an existing address of another account.
        /// </summary>
        public bool SaveAccountAddress(bool create, int editingMode)
        {
            if (editingMode == (int)AddressMethods.Billing)
            {
                // A create sends ID 0 so that a new billing row is made.
                BillingAddress billing = new BillingAddress
                {
                    ID = create ? 0 : ID, accountID = accountID, Title = Title, FirstName = FirstName, LastName = LastName,
                    Address = Address, Address2 = Address2, City = City, State = State, ZipCode = ZipCode,
                    CountryISOCode = CountryISOCode, Phone = Phone, IsDefaultBilling = IsDefaultBilling, CreditCardNumber = string.Empty
                };
                bool saved = billing.SaveBillingAddress(create);
                // The saved billing row's id is copied back so the caller sees it.
                ID = billing.ID;
                return saved;
            }
            List<SqlParameter> parameters = new List<SqlParameter>
            {
                DBHelper.NewParameter("@addressID", create ? 0 : (int)ID),
                DBHelper.NewParameter("@accountID", accountID),
                DBHelper.NewParameter("@isShipping", Shipping),
                DBHelper.NewParameter("@isBilling", Billing),
                DBHelper.NewParameter("@isDefault", IsDefaultShipping)
            };
            parameters.AddRange(AddressParameters());
            // The procedure returns the saved row's id. GetQueryScalar turns no row or NULL into
            // 0, which is read here as not saved.
            int savedID = db.GetQueryScalar<int>("AccountAddressSave", parameters);
            if (savedID == 0)
                return false;
            ID = savedID;
            return true;
        }

        /// <summary>Removes the account's shipping address (mode AddressMethods.Shipping) and its default mark; false when it has none with that id.</summary>
        public bool RemoveAccountAddressByID(string accountID, long id, int mode)
        {
            // Any mode but Shipping (0), including values outside the enum, removes a billing
            // address.
            if (mode != (int)AddressMethods.Shipping)
                return new BillingAddress().RemoveBillingAddressByID(accountID, id);
            List<SqlParameter> parameters = new List<SqlParameter> { DBHelper.NewParameter("@accountID", accountID), DBHelper.NewParameter("@addressID", (int)id) };
            // The procedure matches on both the account and the id, so a count of 0 means that
            // account had no such address.
            return db.GetQueryRowCount("AccountAddressRemove", parameters) > 0;
        }
    }
}
