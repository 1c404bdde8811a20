using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using VellevanX.Core.Helpers;

namespace VellevanX.Core.Objects
{
    /// <summary>An e-mail to send. Here it is only queued (table EmailQueue); nothing sends mail.</summary>
    public class UserEmail
    {
        private static readonly DBHelper db = new DBHelper("default");

        internal string sender;

        public Guid accountID { get; set; }
        public string bodyText { get; set; }
        public DateTime creationTimestamp { get; set; }
        public string fromAddress { get; set; }
        public bool htmlBody { get; set; }
        public string subject { get; set; }
        public string toAddresses { get; set; }
        public string bccAddresses { get; set; }
        public string emailType { get; set; }

        /// <summary>Queues the e-mail as it is now; unset times are queued as now.</summary>
        public bool QueueEmail()
        {
            List<SqlParameter> parameters = new List<SqlParameter>
            {
                DBHelper.NewParameter("@accountID", accountID == Guid.Empty ? null : accountID.ToString(), true),
                DBHelper.NewParameter("@senderAddress", sender, true),
                DBHelper.NewParameter("@fromAddress", fromAddress, true),
                DBHelper.NewParameter("@toAddresses", toAddresses, true),
                DBHelper.NewParameter("@bccAddresses", bccAddresses, true),
                DBHelper.NewParameter("@subject", subject, true),
                DBHelper.NewParameter("@bodyText", bodyText, true),
                DBHelper.NewParameter("@htmlBody", htmlBody),
                DBHelper.NewParameter("@emailType", emailType, true),
                DBHelper.NewParameter("@creationTimestamp", creationTimestamp == default(DateTime) ? DateTime.Now : creationTimestamp)
            };
            return db.GetQueryRowCount("QueueEmail", parameters) > 0;
        }

        /// <summary>Stops invitation e-mails to the address from the account whose IdHash the token is; false for an unknown token.</summary>
        public bool UnsubscribeFromInvitationEmail(string token, string email)
        {
            List<SqlParameter> parameters = new List<SqlParameter>
            {
                DBHelper.NewParameter("@idHash", token),
                DBHelper.NewParameter("@emailAddress", email)
            };
            return db.GetQueryRowCount("UnsubscribeFromInvitationEmail", parameters) > 0;
        }
    }
}
