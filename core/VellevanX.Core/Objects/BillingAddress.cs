using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using VellevanX.Core.Helpers;

namespace VellevanX.Core.Objects
{
    /// <summary>A billing address with its card (table BillingAddress): the number encrypted, a label such as xxxx-xxxx-xxxx-1111 to show.</summary>
    public class BillingAddress : PostalAddress
    {
        private static readonly DBHelper db = new DBHelper("default");

        public string CreditCardNumber { get; set; }
        public string CreditCardLabel { get; set; }
        public bool IsDefaultBilling { get; set; }
        public short ExpiresMonth { get; set; }
        public short ExpiresYear { get; set; }

        /// <summary>Loads the account's billing address; false when it has none with that id.</summary>
        public bool GetAddressByID(string accountID, int id)
        {
            List<SqlParameter> parameters = new List<SqlParameter> { DBHelper.NewParameter("@accountID", accountID), DBHelper.NewParameter("@addressID", id) };
            DataRow row = db.GetQueryDataRow("BillingAddressGet", parameters);
            if (row == null)
                return false;
            Fill(row);
            CreditCardLabel = row["creditCardLabel"] as string;
            ExpiresMonth = row["expiresMonth"] is DBNull ? (short)0 : (short)row["expiresMonth"];
            ExpiresYear = row["expiresYear"] is DBNull ? (short)0 : (short)row["expiresYear"];
            IsDefaultBilling = Convert.ToBoolean(row["isDefaultBilling"]);
            return true;
        }

        /// <summary>
        /// Saves the address, new or existing (ID); an empty card number keeps the stored number, and no label (null) the
        /// stored label and expiry. False for another account's address.
        /// </summary>
        public bool SaveBillingAddress(bool create)
        {
            List<SqlParameter> parameters = new List<SqlParameter>
            {
                DBHelper.NewParameter("@addressID", create ? 0 : (int)ID),
                DBHelper.NewParameter("@accountID", accountID),
                DBHelper.NewParameter("@creditCardNumber", CreditCardNumber, true),
                DBHelper.NewParameter("@creditCardLabel", CreditCardLabel, true),
                DBHelper.NewParameter("@expiresMonth", ExpiresMonth),
                DBHelper.NewParameter("@expiresYear", ExpiresYear),
                DBHelper.NewParameter("@isDefault", IsDefaultBilling)
            };
            parameters.AddRange(AddressParameters());
            int savedID = db.GetQueryScalar<int>("BillingAddressSave", parameters);
            if (savedID == 0)
                return false;
            ID = savedID;
            return true;
        }

        /// <summary>Removes the account's billing address and its default mark; false when it has none with that id.</summary>
        public bool RemoveBillingAddressByID(string accountID, long id)
        {
            List<SqlParameter> parameters = new List<SqlParameter> { DBHelper.NewParameter("@accountID", accountID), DBHelper.NewParameter("@addressID", (int)id) };
            return db.GetQueryRowCount("BillingAddressRemove", parameters) > 0;
        }
    }
}
