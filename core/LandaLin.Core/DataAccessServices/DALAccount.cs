using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using LandaLin.Core.Enums;
using LandaLin.Core.Helpers;
using LandaLin.Core.Objects;
using LandaLin.Core.Utility;
using VellevanX.Core.Helpers;

namespace LandaLin.Core.DataAccessServices
{
    /// <summary>The LandaLin forms of VellevanX's account calls, and password reset requests.</summary>
    public class DALAccount
    {
        private static readonly DBHelper db = new DBHelper("default");
        private readonly VellevanX.Core.DataAccessServices.DALAccount accounts = new VellevanX.Core.DataAccessServices.DALAccount();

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

        /// <summary>
        /// Stores a reset request (valid for the ResetPasswordValidHours setting) for the address's account and gives its
        /// URL and the account's brand; false, with the error XML, when no account has the address.
        /// </summary>
        public bool AccountResetPasswordRequest(string emailAddress, string ip, bool syb, ref string resetUrl, ref string resultXML, ref int? brandID)
        {
            string id = Guid.NewGuid().ToString();
            List<SqlParameter> parameters = new List<SqlParameter>
            {
                DBHelper.NewParameter("@requestID", id),
                DBHelper.NewParameter("@emailAddress", emailAddress),
                DBHelper.NewParameter("@ip", ip, true),
                DBHelper.NewParameter("@syb", syb),
                DBHelper.NewParameter("@validHours", int.Parse(Pilot.Access["ResetPasswordValidHours"]))
            };
            DataRow row = db.GetQueryDataRow("AccountResetPasswordRequest", parameters);
            if (row == null)
            {
                resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Error);
                return false;
            }
            brandID = (int)row["brandID"];
            resetUrl = Pilot.Access["ResetPasswordURL"] + "?id=" + id;
            resultXML = ReturnCodesHelper.BuildResultXML(ReturnCodes.Success);
            return true;
        }

        /// <summary>The address, SelleRo flag and brand of an unexpired, unused reset request; false when there is none.</summary>
        public bool GetAccountResetPasswordRequest(string id, ref string emailAddress, ref bool syb, ref int? brandID)
        {
            List<SqlParameter> parameters = new List<SqlParameter> { DBHelper.NewParameter("@requestID", id) };
            DataRow row = db.GetQueryDataRow("GetAccountResetPasswordRequest", parameters);
            if (row == null)
                return false;
            emailAddress = (string)row["emailAddress"];
            syb = (bool)row["syb"];
            brandID = (int)row["brandID"];
            return true;
        }

        /// <summary>Gives the address's account the new password and closes its open reset requests.</summary>
        public bool AccountResetPassword(string emailAddress, int? brandID, string newPassword, string ip, ref string resultXML)
        {
            List<SqlParameter> parameters = new List<SqlParameter> { DBHelper.NewParameter("@emailAddress", emailAddress) };
            DataRow row = db.GetQueryDataRow("AccountResetPassword", parameters);
            bool changed = row != null && accounts.AccountChangePassword((string)row["id"], newPassword);
            resultXML = ReturnCodesHelper.BuildResultXML(changed ? ReturnCodes.Success : ReturnCodes.Error);
            return changed;
        }

        public bool GetAccountInviteInfo(string accountID, ref string url, ref string senderEmail, ref string first, ref string last)
        {
            return accounts.GetAccountInviteInfo(accountID, ref url, ref senderEmail, ref first, ref last);
        }

        public bool AccountChangeName(string accountID, string firstName, string lastName)
        {
            List<SqlParameter> parameters = new List<SqlParameter>
            {
                DBHelper.NewParameter("@accountID", accountID),
                DBHelper.NewParameter("@firstName", firstName, true),
                DBHelper.NewParameter("@lastName", lastName, true)
            };
            return db.GetQueryRowCount("AccountChangeName", parameters) > 0;
        }
    }
}
