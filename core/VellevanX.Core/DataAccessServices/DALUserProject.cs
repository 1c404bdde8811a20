using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using VellevanX.Core.Helpers;
using VellevanX.Core.Schemas.UserProject;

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

        /// <summary>The project's store, or null when the project has none.</summary>
        public userProjectStore GetUserProjectStore(int? projectPK)
        {
            DataRow row = db.GetQueryDataRow("GetUserProjectStore", new List<SqlParameter> { DBHelper.NewParameter("@projectPK", (object)projectPK ?? DBNull.Value) });
            return row == null ? null : new userProjectStore { preorderDeadline = (DateTime)row["preorderDeadline"] };
        }
    }
}
