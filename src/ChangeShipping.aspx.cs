/*
 * Shows the shipping address of one order and, while the order is recent, a link to cancel it.
 * Page_Load authenticates, redirecting to login with the orderNumber carried along. It then calls
 * DBConn to open a connection and a stored-procedure command held in conn and comm. With them it
 * runs AcctMgmt_GetShippingInfo for the account and order and closes the connection in finally.
 * The first returned row fills the address labels, and its creationTimestamp decides between the
 * cancel link and the too-late message.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace MyAccount
{
    public class ChangeShipping : AccountPageBase
    {
        /// <summary>
        /// DBConn sets both fields and the finally block in Page_Load clears them, so they hold
        /// values only between those two points in a request.
        /// </summary>
        protected System.Data.SqlClient.SqlConnection conn;
        protected System.Data.SqlClient.SqlCommand comm;

        protected HtmlGenericControl divLogo;
        protected HtmlForm Form1;
        protected Label ShippingLabel;
        protected Label ErrorLabel;
        protected Label line0;
        protected Label line1;
        protected Label line2;
        protected Label line3;
        protected Label line4;
        protected Label Cancel;
        protected HyperLink CancelLink;
        protected Label TooLate;

        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary> 
        private void InitializeComponent()
        {

        }

        protected void Page_Load(object sender, EventArgs e)
        {
            #region Authenticate the web login
            try
            {
                if (!this.Authenticate(null))
                {
                    // The orderNumber from the query string is passed along to the login page.
                    Response.Redirect(VellevanX.Core.Utility.Pilot.Access["LoginURL"] + "?LoginType=ChangeShipping"
                        + @"&orderNumber=" + Request.QueryString["orderNumber"], true);
                }

                if (!Page.IsPostBack)
                {
                    // The logo's visibility comes from the branding setting through Pilot.IsTrue.
                    // It is set on first load only; on postback the control keeps its earlier
                    // state.
                    divLogo.Visible = VellevanX.Core.Utility.Pilot.IsTrue(VellevanX.Core.Utility.Pilot.Access["ShowVellevanBranding"]);
                }            
            }
            catch (System.Threading.ThreadAbortException) { /* Raised by a Response.Redirect(). No exception to log. */ }
            catch (Exception Ex)
            {
                VellevanX.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", "Error logging in to ChangeShipping.\n" + Ex.ToString(), Ex);
                string Message = @"There was a problem logging in to access your shipping details. Please contact support.";
                Context.Server.Transfer(@"ErrorPage.aspx?msg=" + Message);
            }
            #endregion

            #region Get Shipping Info
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();
            try
            {
                DBConn();	// create the DB connection

                // The procedure name is the DBPrefix setting plus a dot, e.g. a prefix "dbo" gives
                // "dbo.AcctMgmt_GetShippingInfo".
                comm.CommandText = VellevanX.Core.Utility.Pilot.Access["DBPrefix"] + ".AcctMgmt_GetShippingInfo";

                comm.Parameters.AddWithValue("accountID", accountToken.token.accountID);
                comm.Parameters.AddWithValue("orderNumber", Request.QueryString["orderNumber"]);
                System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(comm);
                // The connection was already opened in DBConn. The result set is stored as a table
                // named "Report" and read back as Tables[0].
                adapter.Fill(ds, "Report");
                dt = ds.Tables[0];
            }
            catch(Exception Ex)
            {
                VellevanX.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", "Error getting shipping info in ChangeShipping.\n" + Ex.ToString(), Ex);
                string Message = @"There was an error in bringing up your shipping information. Please contact support.";
                Context.Server.Transfer(@"ErrorPage.aspx?msg=" + Message);
            }
            finally
            {
                // Closing and clearing the fields here releases the connection whether or not the
                // query succeeded.
                if(conn != null)
                {
                    conn.Close();	// close the DB connection
                    comm = null;
                    conn = null;
                }
            }
            #endregion

            #region Display results
            //
            //		Pretty print the address
            //
            if (dt.Rows[0]["line0"].ToString() == "")
            {
                ShippingLabel.Visible = false;
                ErrorLabel.Visible = true;
            }
            else
            {
                line0.Text = dt.Rows[0]["line0"].ToString();
                line1.Text = dt.Rows[0]["line1"].ToString();
                // When line2 is empty, line3 and line4 move up one place so no blank line appears,
                // and the line4 label is left unset.
                if(dt.Rows[0]["line2"].ToString() != "")
                {
                    line2.Text = dt.Rows[0]["line2"].ToString();
                    line3.Text = dt.Rows[0]["line3"].ToString();
                    line4.Text = dt.Rows[0]["line4"].ToString();
                }
                else
                {
                    line2.Text = dt.Rows[0]["line3"].ToString();
                    line3.Text = dt.Rows[0]["line4"].ToString();
                }
                // The cancel link appears only while the order is under 29 minutes old by server
                // local time: an order created at 10:00 shows it until 10:29. The query string's
                // token is escaped with Uri.EscapeDataString before it is added to the link.
                if(DateTime.Parse(dt.Rows[0]["creationTimestamp"].ToString()).AddMinutes(29.0) > System.DateTime.Now )
                {
                    CancelLink.NavigateUrl = VellevanX.Core.Utility.Pilot.Access["CancelBaseURL"] + "?orderNumber=" + Request.QueryString["orderNumber"]
                        + @"&token=" + Uri.EscapeDataString(Request.QueryString["token"]);
                    Cancel.Visible = true;
                }
                else
                {
                    TooLate.Visible = true;
                }              
            }
            #endregion
        }

        /// <summary>
        /// Prepares conn and comm for Page_Load: an open connection from the VellevanX setting and
        /// a stored-procedure command on it with a 60-second timeout. On failure the error is
        /// logged and the request is transferred to the error page.
        /// </summary>
        protected void DBConn()
        {
            // Method to create the DB Connection, command, set login info, and parameters

            #region Create the DB Connection
            try
            {
                conn = new System.Data.SqlClient.SqlConnection(VellevanX.Core.Utility.Pilot.Access["VellevanX"]);
                conn.Open();
                comm = new System.Data.SqlClient.SqlCommand();
                comm.CommandTimeout = 60;
                comm.Connection = conn;
                comm.CommandType = System.Data.CommandType.StoredProcedure;
            }
            catch (Exception Ex)
            {
                VellevanX.Core.Logger.Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", "Error connecting to database in ChangeShipping.\n" + Ex.ToString(), Ex);
                string Message = @"There was an error in obtaining your shipping information. Please contact support.";
                Context.Server.Transfer(@"ErrorPage.aspx?msg=" + Message);
            }
            #endregion
        }
    }
}
