using System.Collections.Generic;
using System.Data.SqlClient;
using VellevanX.Core.Helpers;

namespace VellevanX.Core.DataAccessServices
{
    /// <summary>The users' projects (table UserProject).</summary>
    public class DALUserProject
    {
        private static readonly DBHelper db = new DBHelper("default");

        /// <summary>Clears the project's auto-generate flag: RETCODE_SUCCESS, or UNSPECIFIED_FAILURE when the user has no such project.</summary>
        public bool ResetAutoGenerateFlag(string userID, string clientID, out ReturnCodes returnCode)
        {
            List<SqlParameter> parameters = new List<SqlParameter>
            {
                DBHelper.NewParameter("@accountID", userID),
                DBHelper.NewParameter("@clientID", clientID)
            };
            bool reset = db.GetQueryRowCount("ResetAutoGenerateFlag", parameters) > 0;
            returnCode = reset ? ReturnCodes.RETCODE_SUCCESS : ReturnCodes.UNSPECIFIED_FAILURE;
            return reset;
        }
    }
}
