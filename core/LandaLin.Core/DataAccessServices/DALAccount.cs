using System;
using LandaLin.Core.Objects;

namespace LandaLin.Core.DataAccessServices
{
    /// <summary>The LandaLin forms of VellevanX's account calls.</summary>
    public class DALAccount
    {
        /// <summary>Signs in: the account and a new encrypted token, or false for a wrong e-mail address or password.</summary>
        public bool AccountWebLogin(string emailAddress, string password, string installationID, ref Account customer, ref string token)
        {
            string accountID = VellevanX.Core.DataAccessServices.DALAccount.Authenticate(emailAddress, password);
            if (accountID == null)
                return false;
            customer = new Account();
            customer.GetAccountByID(accountID);
            token = Account.NewEncryptedToken(accountID, installationID);
            return true;
        }

        /// <summary>
        /// Registers a new account; false when the e-mail address is taken.
        /// The site passes the unused… parameters as null; they are accepted and not stored.
        /// </summary>
        public bool RegisterNewAccount(string emailAddress, string password, Guid unused3, int siteID, byte status,
            object unused6, string firstName, string lastName, object unused9, byte initialProduct,
            object unused11, object unused12, object unused13, ref string accountID)
        {
            return VellevanX.Core.DataAccessServices.DALAccount.Register(emailAddress, password, siteID, status, false,
                firstName, lastName, initialProduct, out accountID);
        }
    }
}
