using System.Collections.Generic;
using System.Data.SqlClient;
using VellevanX.Core.Helpers;

namespace LandaLin.Core.Objects
{
    /// <summary>The LandaLin face of VellevanX's account; the same token and account data.</summary>
    public class Account : VellevanX.Core.Objects.Account
    {
        /// <summary>Records that this account invited the address (an address with an account already is an existing user).</summary>
        public bool InviteFriend(string toAddress)
        {
            List<SqlParameter> parameters = new List<SqlParameter>
            {
                DBHelper.NewParameter("@accountID", ID.ToString()),
                DBHelper.NewParameter("@emailAddress", toAddress)
            };
            return new DBHelper("default").GetQueryRowCount("AccountInviteFriend", parameters) > 0;
        }
    }
}
