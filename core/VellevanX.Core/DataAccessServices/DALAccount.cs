/*
 * Registers accounts, checks sign-ins and changes passwords, and reads an account's invite,
 * invitation, referral-credit, card and billing-address data through stored procedures on one
 * shared "default" DBHelper. Register and AccountChangePassword each draw a fresh salt from
 * NewSalt and store it base64-encoded beside the result of Hash. Authenticate reads that salt back
 * and recomputes the hash, so every hash ever stored depends on Hash's fixed parameters. The
 * LandaLin account layer calls the internal Register and Authenticate directly, so those methods
 * serve both sites. The read methods fill ref parameters or build XML strings with
 * ReturnCodesHelper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using VellevanX.Core.Helpers;
using VellevanX.Core.Objects;
using VellevanX.Core.Utility;

namespace VellevanX.Core.DataAccessServices
{
    /// <summary>Account registration and sign-in. Passwords are kept as salted PBKDF2 hashes.</summary>
    public class DALAccount
    {
        internal const byte AccountEmailUnconfirmed = 1;

        /// <summary>
        /// Static, so every instance and the static methods share the one helper.
        /// </summary>
        private static readonly DBHelper db = new DBHelper("default");

        /// <summary>
        /// Registers a new account with the e-mail address and password; false when the address is taken.
        /// The site passes the unused… parameters as null or empty; they are accepted and not stored.
        /// </summary>
        public bool RegisterNewAccount(string emailAddress, string password, Guid unused3, string unused4, int subscribe,
            object unused6, object unused7, object unused8, object unused9, byte initialProduct,
            object unused11, object unused12, object unused13, out string accountID)
        {
            // Any nonzero subscribe becomes emailSignup true (for example, 1 gives true and 0
            // gives false); the site id is 0 and the names are stored as null.
            return Register(emailAddress, password, 0, AccountEmailUnconfirmed, subscribe != 0, null, null, initialProduct, out accountID);
        }

        /// <summary>
        /// The new account's key is a fresh GUID string; accountID receives it only when the insert
        /// reports a row.
        /// </summary>
        internal static bool Register(string emailAddress, string password, int siteID, byte status, bool emailSignup,
            string firstName, string lastName, byte initialProduct, out string accountID)
        {
            byte[] salt = NewSalt();
            string id = Guid.NewGuid().ToString();
            List<SqlParameter> parameters = new List<SqlParameter>
            {
                DBHelper.NewParameter("@accountID", id),
                DBHelper.NewParameter("@emailAddress", emailAddress),
                DBHelper.NewParameter("@passwordSalt", Convert.ToBase64String(salt)),
                DBHelper.NewParameter("@passwordHash", Hash(password, salt)),
                DBHelper.NewParameter("@siteID", siteID),
                DBHelper.NewParameter("@statusID", status),
                DBHelper.NewParameter("@emailSignup", emailSignup),
                DBHelper.NewParameter("@firstName", firstName, true),
                DBHelper.NewParameter("@lastName", lastName, true),
                DBHelper.NewParameter("@initialProduct", initialProduct)
            };
            // The affected-row count is the only success signal; zero rows, as for an address
            // already taken, means nothing was registered.
            bool registered = db.GetQueryRowCount("AccountRegister", parameters) > 0;
            accountID = registered ? id : string.Empty;
            return registered;
        }

        /// <summary>Checks the e-mail address and password: the account, or false with a message.</summary>
        public bool AccountWebLogin(string emailAddress, string password, string installationID, out Account account, out string message)
        {
            // Both out parameters must be assigned on every path, so account starts as null before
            // the early return.
            account = null;
            string accountID = Authenticate(emailAddress, password);
            if (accountID == null)
            {
                // Authenticate returns null both for an unknown address and for a wrong password,
                // so one message covers both cases.
                message = "The e-mail address or password is incorrect.";
                return false;
            }
            account = new Account();
            account.GetAccountByID(accountID);
            message = string.Empty;
            return true;
        }

        /// <summary>Gives the account a new password (a new salt and hash); false when there is no such account.</summary>
        public bool AccountChangePassword(string accountID, string newPassword)
        {
            // A new salt on each change means the old salt and hash pair is replaced completely,
            // not just the hash.
            byte[] salt = NewSalt();
            List<SqlParameter> parameters = new List<SqlParameter>
            {
                DBHelper.NewParameter("@accountID", accountID),
                DBHelper.NewParameter("@passwordSalt", Convert.ToBase64String(salt)),
                DBHelper.NewParameter("@passwordHash", Hash(newPassword, salt))
            };
            return db.GetQueryRowCount("AccountChangePassword", parameters) > 0;
        }

        /// <summary>The account's invite URL (the www site's join page with its IdHash), e-mail address and names; false when there is no such account.</summary>
        public bool GetAccountInviteInfo(string accountID, ref string inviteURL, ref string emailAddress, ref string firstName, ref string lastName)
        {
            DataRow row = db.GetQueryDataRow("AccountGetByID", AccountParameter(accountID));
            if (row == null)
                return false;
            // The URL is the WwwSiteAddress setting followed directly by "/join?ref=" and the
            // idHash; a setting ending in "/" would therefore give "//join".
            inviteURL = Pilot.Access["WwwSiteAddress"] + "/join?ref=" + (string)row["idHash"];
            emailAddress = (string)row["emailAddress"];
            // Null name columns become empty strings, while emailAddress and idHash are cast
            // directly and must be present.
            firstName = row["firstName"] as string ?? "";
            lastName = row["lastName"] as string ?? "";
            return true;
        }

        /// <summary>The account's invitations and the sign-ups through its link, newest first; null when there are none.</summary>
        public AccountInvitation[] GetAccountInvitationStatus(string accountID)
        {
            DataTable table = db.GetQueryDataTable("GetAccountInvitationStatus", AccountParameter(accountID));
            // An account with no rows gets null rather than an empty array, so callers must check
            // for null.
            if (table.Rows.Count == 0)
                return null;
            return table.Rows.Cast<DataRow>().Select(row => new AccountInvitation
            {
                Invited = (bool)row["invited"],
                EmailAddress = row["emailAddress"] as string,
                CreationTimestamp = (DateTime)row["creationTimestamp"],
                Status = (string)row["status"]
            }).ToArray();
        }

        /// <summary>The referral credit (Pribero) the account earned, used and has left.</summary>
        public bool GetAccountPriberoDetail(string accountID, ref double total, ref double used, ref double available)
        {
            DataRow row = db.GetQueryDataRow("GetAccountPriberoDetail", AccountParameter(accountID));
            total = (double)row["total"];
            used = (double)row["used"];
            // available is computed here rather than read from the database: a total of 50 and
            // used of 20 give 30.
            available = total - used;
            return true;
        }

        /// <summary>The result XML with a PaymentOption element for each of the account's saved cards.</summary>
        public bool AccountGetPaymentOptions(string accountID, ref string xml)
        {
            DataTable table = db.GetQueryDataTable("AccountPaymentList", AccountParameter(accountID));
            // Each card row becomes one PaymentOption element string and the strings are
            // concatenated; with no cards the result XML has no such elements and the method still
            // returns true.
            xml = ReturnCodesHelper.BuildResultXML(ReturnCodes.SUCCESS, string.Concat(table.Rows.Cast<DataRow>().Select(row => new XElement("PaymentOption",
                new XAttribute("id", row["id"]), new XAttribute("creditCard", row["creditCardLabel"] as string ?? ""),
                new XAttribute("expiresMonth", row["expiresMonth"]), new XAttribute("expiresYear", row["expiresYear"]),
                new XAttribute("isDefault", (bool)row["isDefault"] ? "1" : "0")).ToString())));
            return true;
        }

        /// <summary>A BillingAddress element for the account's billing address; false when it has none with that id.</summary>
        public bool AccountGetBillingAddressOptions(string accountID, long billingAddressID, ref string xml)
        {
            BillingAddress address = new BillingAddress();
            if (!address.GetAddressByID(accountID, (int)billingAddressID))
                return false;
            // Null text fields become empty attributes, the name joins first and last names with a
            // space, and DisableFormatting keeps the element on one line.
            xml = new XElement("BillingAddress", new XAttribute("labelID", address.ID), new XAttribute("name", address.FirstName + " " + address.LastName),
                new XAttribute("address", address.Address ?? ""), new XAttribute("address2", address.Address2 ?? ""), new XAttribute("city", address.City ?? ""),
                new XAttribute("zipcode", address.ZipCode ?? ""), new XAttribute("state", address.State ?? ""), new XAttribute("country", address.CountryISOCode ?? ""),
                new XAttribute("phone", address.Phone ?? ""), new XAttribute("creditCard", address.CreditCardLabel ?? ""),
                new XAttribute("expiresMonth", address.ExpiresMonth), new XAttribute("expiresYear", address.ExpiresYear),
                new XAttribute("isDefault", address.IsDefaultBilling ? "1" : "0")).ToString(SaveOptions.DisableFormatting);
            return true;
        }

        /// <summary>
        /// A new list is built on each call because an SqlParameter already added to one command's
        /// parameter collection cannot be added to another.
        /// </summary>
        private static List<SqlParameter> AccountParameter(string accountID)
        {
            return new List<SqlParameter> { DBHelper.NewParameter("@accountID", accountID) };
        }

        /// <summary>The id of the account with that e-mail address and password, or null.</summary>
        internal static string Authenticate(string emailAddress, string password)
        {
            List<SqlParameter> parameters = new List<SqlParameter> { DBHelper.NewParameter("@emailAddress", emailAddress) };
            // The lookup uses the address alone; the password is checked here in code, not by the
            // procedure.
            DataRow row = db.GetQueryDataRow("AccountGetLogin", parameters);
            if (row == null)
                return null;
            // The stored base64 salt is decoded and the password is hashed with the same Hash
            // settings used when it was saved.
            string hash = Hash(password, Convert.FromBase64String((string)row["passwordSalt"]));
            // A match gives the account id; a mismatch gives the same null as an unknown address.
            return hash == (string)row["passwordHash"] ? (string)row["id"] : null;
        }

        private static byte[] NewSalt()
        {
            // Sixteen bytes from a cryptographic random generator, which is 24 characters once
            // base64-encoded for @passwordSalt.
            byte[] salt = new byte[16];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                random.GetBytes(salt);
            return salt;
        }

        internal static string Hash(string password, byte[] salt)
        {
            // PBKDF2 with SHA-256 and 10000 iterations yields 32 bytes, which is 44 base64
            // characters; a null password is hashed as an empty string. Changing the iteration
            // count, the algorithm or the output length would make every stored hash stop
            // matching.
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password ?? "", salt, 10000, HashAlgorithmName.SHA256))
                return Convert.ToBase64String(pbkdf2.GetBytes(32));
        }
    }
}
