using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using VellevanX.Core.Helpers;
using VellevanX.Core.Utility;

namespace VellevanX.Core.Objects
{
    /// <summary>A customer's account (table Account) and the sign-in token issued for it.</summary>
    public class Account
    {
        public Guid ID { get; private set; }
        public string EmailAddress { get; private set; }
        public int brandID { get; private set; }

        /// <summary>A hash of the account's id that links (such as unsubscribe links) carry instead of the id.</summary>
        public string IdHash { get; private set; }

        /// <summary>The token in an encrypted token string, or null when it doesn't decrypt.</summary>
        public static AccountToken GetDecryptedToken(string tokenValue)
        {
            return AccountToken.Decrypt(tokenValue, Pilot.Access["TokenEncryptionKey"]);
        }

        /// <summary>
        /// Whether the token was issued to that installation (its id in any Guid format), and, with checkExpiration,
        /// within the AccountSessionTimeoutInMin setting's minutes.
        /// </summary>
        public static bool IsValidToken(AccountToken token, string installationID, bool checkExpiration)
        {
            Guid tokenInstallation, requestInstallation;
            if (token == null || !Guid.TryParse(token.token.installationID, out tokenInstallation)
                || !Guid.TryParse(installationID, out requestInstallation) || tokenInstallation != requestInstallation)
                return false;
            return !checkExpiration || token.token.creationTimestamp.AddMinutes(int.Parse(Pilot.Access["AccountSessionTimeoutInMin"])) > DateTime.Now;
        }

        /// <summary>A new encrypted token for the account, signed in now from the installation.</summary>
        internal static string NewEncryptedToken(string accountID, string installationID)
        {
            AccountToken.TokenData data = new AccountToken.TokenData
            {
                accountID = accountID,
                installationID = installationID,
                creationTimestamp = DateTime.Now
            };
            return AccountToken.Encrypt(data, Pilot.Access["TokenEncryptionKey"]);
        }

        /// <summary>Loads the account (its id with or without dashes); false when there is none.</summary>
        public bool GetAccountByID(string accountID)
        {
            List<SqlParameter> parameters = new List<SqlParameter> { DBHelper.NewParameter("@accountID", new Guid(accountID).ToString()) };
            DataRow row = new DBHelper("default").GetQueryDataRow("AccountGetByID", parameters);
            if (row == null)
                return false;
            ID = new Guid((string)row["id"]);
            EmailAddress = (string)row["emailAddress"];
            brandID = (int)row["brandID"];
            IdHash = (string)row["idHash"];
            return true;
        }

        /// <summary>The setting's name for the brand: "key_brandID" where the settings have it, else the key.</summary>
        public string GetPilotKey(string key, int brandID)
        {
            string brandKey = key + "_" + brandID;
            return Pilot.Access[brandKey] != null ? brandKey : key;
        }
    }
}
