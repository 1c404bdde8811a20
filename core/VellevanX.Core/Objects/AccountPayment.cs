/*
 * Saves and removes an account's saved cards through stored procedures, with one DBHelper shared
 * by every instance. SavePaymentMethod sends the instance's properties and, on success, copies
 * back the id and label the database returns. RemoveAccountPayment works only on the ids passed to
 * it, not on the instance's.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using VellevanX.Core.Helpers;

namespace VellevanX.Core.Objects
{
    /// <summary>A saved card (table AccountPayment): the number encrypted, a label to show.</summary>
    public class AccountPayment
    {
        private static readonly DBHelper db = new DBHelper("default");

        public int ID { get; set; }
        public Guid AccountID { get; set; }
        public string CreditCardNumber { get; set; }
        public string CreditCardLabel { get; set; }
        public short ExpiresMonth { get; set; }
        public short ExpiresYear { get; set; }
        public bool IsDefault { get; set; }

        /// <summary>Saves the card, new or existing (ID); no number keeps the stored card. False for another account's card.</summary>
        public bool SavePaymentMethod(bool create)
        {
            // With create true the payment id is sent as 0 whatever ID holds, so a leftover ID
            // does not turn the insert into an update.
            List<SqlParameter> parameters = new List<SqlParameter>
            {
                DBHelper.NewParameter("@paymentID", create ? 0 : ID),
                DBHelper.NewParameter("@accountID", AccountID.ToString()),
                DBHelper.NewParameter("@creditCardNumber", CreditCardNumber, true),
                DBHelper.NewParameter("@creditCardLabel", CreditCardLabel, true),
                DBHelper.NewParameter("@expiresMonth", ExpiresMonth),
                DBHelper.NewParameter("@expiresYear", ExpiresYear),
                DBHelper.NewParameter("@isDefault", IsDefault)
            };
            DataRow row = db.GetQueryDataRow("AccountPaymentSave", parameters);
            // No row back means nothing was saved; ID and the label keep their old values.
            if (row == null)
                return false;
            ID = (int)row["id"];
            // The label is replaced by the one the database kept, which may differ from what was
            // sent.
            CreditCardLabel = row["creditCardLabel"] as string;
            return true;
        }

        public bool RemoveAccountPayment(string accountID, int paymentID)
        {
            List<SqlParameter> parameters = new List<SqlParameter> { DBHelper.NewParameter("@accountID", accountID), DBHelper.NewParameter("@paymentID", paymentID) };
            // True when the procedure affected at least one row.
            return db.GetQueryRowCount("AccountPaymentRemove", parameters) > 0;
        }
    }
}
