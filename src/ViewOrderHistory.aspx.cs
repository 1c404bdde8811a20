/*
 * Order history page that authenticates the account and binds three grids, each with its own SQL
 * data source filtered by the account's ID, and supplies per-row helper methods that turn order
 * fields into display text and links. The helpers share page state: SetStatus stores the row's
 * status label in currentStatus, which ShippingURL, ShippingDescription, CancelURL and
 * CancelDescription then read. ShippingURL in turn sets currentTrackingNumber for
 * ShippingDescription. So for each row SetStatus must run first and ShippingURL before
 * ShippingDescription. GridView3_RowDataBound fills each row of the third grid and runs one
 * stored-procedure query per row to list its codes and count them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using VellevanX.Core.DataAccessServices;
using VellevanX.Core.Logger;
using VellevanX.Core.Utility;
using VellevanX.Core.Helpers;

namespace MyAccount
{
    public partial class ViewOrderHistory : AccountPageBase
    {
        /// <summary>
        /// Calendar-day window for GridView3 cancel links: created 29 days ago gives a difference
        /// of 29 and shows the link, while 30 days hides it.
        /// </summary>
        private const int IDD_CANCEL_DAYS = 30;
    /// <summary>
    /// Status code that SetStatus maps to "Cancelled" and that GridView3_RowDataBound shows as a
    /// cancellation date instead of a cancel link.
    /// </summary>
    private const int ORDER_STATUS_CANCELLED = 210;
        /// <summary>
        /// Minutes after creation during which an "In Production" order's first line offers
        /// cancellation, in both CancelURL and CancelDescription.
        /// </summary>
        private const int CANCEL_TIMELIMIT = 30;

        /// <summary>
        /// Status label of the row currently being rendered, written by SetStatus and read by the
        /// other row helpers.
        /// </summary>
        protected string currentStatus;
        /// <summary>
        /// ShippingURL leaves this either a tracking number or string.Empty, so ShippingDescription
        /// only gives a correct answer after ShippingURL has run for the same row.
        /// </summary>
        protected string currentTrackingNumber;
        protected bool isCurrentFirstLine;
        /// <summary>
        /// Title of the last row that got a share link, used by ShareLink to skip repeats within a
        /// multi-line order.
        /// </summary>
        protected string previousProjectTitle;
        /// <summary>
        /// Set in Page_Load after authentication succeeds and inserted into share links, so it
        /// stays null for unauthenticated requests.
        /// </summary>
        protected string tokenUrlEncoded;

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
        }

        /// <summary>
        /// Order number of the previous GridView3 row; starts empty so the first row always shows
        /// its number.
        /// </summary>
        private string previousOrderNumber = "";

        /// <summary>
        /// Shared by ShippingURL to read tracking numbers and shipping details.
        /// </summary>
        protected DALShipping dalShipping = new DALShipping();

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Hidden first so the grid stays hidden if authentication or the grid setup fails.
            GridView1.Visible = false;

            try
            {
                if (Authenticate())
                {
                    // The token is URL-encoded once here so ShareLink can insert it directly into
                    // the share-link template.
                    tokenUrlEncoded = HttpUtility.UrlEncode(tokenValue);
                }
                else
                {
                    // Redirect with endResponse true aborts the thread by throwing
                    // ThreadAbortException, which the empty catch below swallows so a normal
                    // redirect is not logged as an error.
                    Response.Redirect(Pilot.Access["LoginURL"] + "?LoginType=ViewOrderHistory&tab=" +
                                      Request.QueryString["tab"], true);
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                string msg = "There was a problem logging in to view your order history. Please contact support.";
                Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0",
                    "Error logging in to ViewOrderHistory.\n" + ex, ex, EventLogEntryType.Error,
                    0, 4097);
                Context.Server.Transfer("ErrorPage.aspx?msg=" + msg);
            }

            // Checked separately from the try above, so grid setup runs only for an authenticated
            // account.
            if (isAuthenticated)
            {
                try
                {
                    if (!Page.IsPostBack)
                    {
                        // Set only on the first request; on postbacks the controls' Visible values
                        // come back from view state.
                        IDDOrdersSpan.Visible = Pilot.IsTrue(Pilot.Access["ShowIDD"]);
						preOrdersSpan.Visible = Pilot.IsTrue(Pilot.Access["ShowYearbooks"]);
                    }

                    // Each data source needs its account filter and connection string set before
                    // DataBind below, or its query would run without them.
                    GridView1Source.SelectParameters["accountID"].DefaultValue =
                        accountToken.token.accountID;
                    GridView1Source.ConnectionString = Pilot.Access["VellevanX"];
                    GridView1.Visible = true;
                    // Hides the fifth column by position, so reordering the grid's columns changes
                    // which one is hidden.
                    if (!Pilot.IsTrue(Pilot.Access["AllowSharing"]))
                        GridView1.Columns[4].Visible = false;

                    GridView2Source.SelectParameters["accountID"].DefaultValue =
                        accountToken.token.accountID;
                    GridView2Source.ConnectionString = Pilot.Access["VellevanX"];
                    GridView2.Visible = true;

                    GridView3Source.SelectParameters["accountID"].DefaultValue =
                        accountToken.token.accountID;
                    GridView3Source.ConnectionString = Pilot.Access["VellevanX"];
                    GridView3.Visible = true;
                    // Binds the whole page, which is when the row helpers and
                    // GridView3_RowDataBound run.
                    DataBind();
                }
                catch (Exception ex)
                {
                    string msg = "There was an error in bringing up your order history. Please contact support.";
                    Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0",
                        "Error generating results in ViewOrderHistory.\n" + ex, ex, EventLogEntryType.Error,
                        0, 4097);
                    Context.Server.Transfer("ErrorPage.aspx?msg=" + msg);
                }
            }
        }

        public string ConnString()
        {
            return Pilot.Access["VellevanX"];
        }


        /// <summary>
        /// Raises the command timeout to 60 seconds for any data source whose selecting event is
        /// wired to this handler.
        /// </summary>
        protected void Selecting(object sender, SqlDataSourceSelectingEventArgs e)
        {
            e.Command.CommandTimeout = 60;
        }

        /// <summary>
        /// Maps a numeric status to one of four labels and caches it in currentStatus. Statuses 3
        /// and 8 depend on the ship time: status 3 shipped yesterday gives "Shipped", while a ship
        /// time tomorrow gives "In Production". For example, 210 gives "Cancelled" and 9 gives
        /// "Unknown".
        /// </summary>
        protected string SetStatus(short status, DateTime shipTimestamp)
        {
            switch (status)
            {
                case 8:
                case 3:
                    if (shipTimestamp < DateTime.Now)
                    {
                        currentStatus = "Shipped";
                        return currentStatus;
                    }
                    else
                    {
                        currentStatus = "In Production";
                        return currentStatus;
                    }
                case 0:
                case 2:
                case 5:
                case 6:
                case 7:
                case 80:
                case 100:
                case 101:
                case 102:
                case 110:
                case 111:
                case 112:
                    currentStatus = "In Production";
                    return currentStatus;
                case 4:
                case ORDER_STATUS_CANCELLED:
                case 500:
                    currentStatus = "Cancelled";
                    return currentStatus;
                default:
                    currentStatus = "Unknown";
                    return currentStatus;
            }
        }

        /// <summary>
        /// For "Shipped" it returns a tracking URL only when a tracking number is found and no
        /// shipping partner was used. For "In Production" it returns the change-shipping link.
        /// Every other path returns empty and clears the tracking number. Uri.EscapeDataString
        /// throws on null, so the links need a token in the query string.
        /// </summary>
        protected string ShippingURL(string orderNumber, string partnerOrderNumber, string orderItemResultXML, string vellevanSku)
        {
            switch (currentStatus)
            {
                case "Shipped":
                    currentTrackingNumber = dalShipping.GetTrackingNumber(orderItemResultXML);
                    if (!string.IsNullOrEmpty(currentTrackingNumber))
                    {
                        string sentToName = "";
                        string shippingVia = "";
                        bool noShippingPartnerUsed = true;
                        // partnerOrderNumber must be non-null here because it is trimmed before
                        // the call.
                        dalShipping.GetShippingViaDescription(orderNumber, partnerOrderNumber.Trim(), currentTrackingNumber, out noShippingPartnerUsed, out sentToName, out shippingVia);
                        if (noShippingPartnerUsed)
                        {
                            // The first character of the SKU is passed through to choose the
                            // tracking URL, so vellevanSku must not be empty here.
                            return ShippingHelper.GetShippingURL(currentTrackingNumber, false, vellevanSku.Substring(0, 1));
                        }
                    }
                    break;
                case "In Production":
                    currentTrackingNumber = string.Empty;
                    return Pilot.Access["ChangeShippingBaseURL"] + "?orderNumber="
                                                                + orderNumber + "&token=" + Uri.EscapeDataString(Request.QueryString["token"]);
                default:
                    break;
            }
            // Clearing the tracking number here keeps ShippingDescription from offering "Track
            // Shipment" on rows that got no URL.
            currentTrackingNumber = string.Empty;
            return string.Empty;
        }

        /// <summary>
        /// Gives the link text that matches ShippingURL's result for the same row.
        /// </summary>
        protected string ShippingDescription()
        {
            if (currentTrackingNumber != string.Empty)
            {
                return "Track Shipment";
            }
            else if (currentStatus == "In Production")
            {
                return "Change Shipping";
            }
            else
            {
                return "N/A";
            }
        }

        /// <summary>
        /// Pre-orders get a cancel link on line "0" whatever their status or age. Regular orders
        /// get one only on line "0", only while "In Production" and only within CANCEL_TIMELIMIT
        /// minutes. For example, an order created at 10:00 has its link at 10:20 because 10:30 is
        /// later, but not at 10:31. DateTime.Parse uses the current culture to read the timestamp.
        /// </summary>
        protected string CancelURL(string orderNumber, string creationTimestamp, string orderLine, bool isPreOrder = false)
        {
            if (isPreOrder)
            {
                if (orderLine == "0")
                {
                    return Pilot.Access["CancelPreOrderBaseURL"] + "?preOrderNumber="
                    + orderNumber + "&token=" + Uri.EscapeDataString(Request.QueryString["token"]);
                }
                else
                {
                    return string.Empty;
                }
            }

            if (orderLine == "0") //first page of orderItems
            {
                if (currentStatus == "In Production" && DateTime.Parse(creationTimestamp).AddMinutes(CANCEL_TIMELIMIT) > DateTime.Now)
                {
                    return Pilot.Access["CancelBaseURL"] + "?orderNumber="
                                                         + orderNumber + "&token=" + Uri.EscapeDataString(Request.QueryString["token"]);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Only line "0" shows the order number; the other lines get a non-breaking space so the
        /// cell still renders.
        /// </summary>
        protected string OrderDescription(string orderNumber, string orderLine)
        {
            return orderLine == "0" ? orderNumber : "&nbsp;";
        }

        protected string ShareLink(string orderLine, string vellevanSku, string projectTitle, string clientID)
        {
            if (orderLine != "0" && projectTitle == previousProjectTitle) 
                return "&nbsp;";  // we don't show Share Link for Multi-Line Orders

            // Returns before previousProjectTitle is updated, so a non-shareable row does not
            // affect the repeat check for the next row.
            if (!SKUUtil.IsSKUShareable(vellevanSku))
                return String.Empty;

            previousProjectTitle = projectTitle;
            try
            {
                // Template placeholders 0 to 3 receive the SKU, the encoded title, the client ID
                // and the encoded token. A malformed template throws FormatException, which is
                // logged and yields an empty link.
                return string.Format(Pilot.Access["ShareLinkTemplate"], vellevanSku, HttpUtility.UrlEncode(projectTitle), clientID, tokenUrlEncoded);
            }
            catch (Exception e)
            {
                Logger.SystemEventLog.WriteException(e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Repeats CancelURL's conditions so the link text agrees with the URL. An eligible first
        /// line gets "Click to Cancel", an ineligible first line gets "N/A" and any other line gets
        /// a blank.
        /// </summary>
        protected string CancelDescription(string creationTimestamp, string orderLine, bool isPreOrder = false)
        {
            string click = "Click to Cancel";
            string na = "N/A";
            string blank = "&nbsp;";

            if (isPreOrder)
            {
                if (orderLine == "0")
                {
                    return click;
                }
                else
                {
                    return blank;
                }
            }

            if (orderLine == "0")
            {
                if (currentStatus == "In Production" && DateTime.Parse(creationTimestamp).AddMinutes(CANCEL_TIMELIMIT) > DateTime.Now)
                {
                    return click;
                }
                else
                {
                    return na;
                }
            }
            else
            {
                return blank;
            }
        }

        /// <summary>
        /// Runs only for data rows. Each row blanks a repeated order number, appends its expiration
        /// date, shows either the cancellation date or a cancel link, and lists the codes returned
        /// for its order and line.
        /// </summary>
        protected void GridView3_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // Requires orderNumber and orderLine as the grid's data keys; int.Parse throws if
                // orderLine is not numeric.
                string orderNum = GridView3.DataKeys[e.Row.RowIndex]["orderNumber"].ToString();
                int orderLine = int.Parse(GridView3.DataKeys[e.Row.RowIndex]["orderLine"].ToString());
                DataRowView rowView = (DataRowView)e.Row.DataItem;
                Literal orderNumberLiteral = (Literal)e.Row.FindControl("orderNumberLiteral");
                Label qtyLabel = (Label)e.Row.FindControl("qtyLabel");
                Label codeLabel = (Label)e.Row.FindControl("codeLabel");
                Label expirationLabel = (Label)e.Row.FindControl("expirationLabel");

                HyperLink cancelLink = (HyperLink)e.Row.FindControl("cancelLink");
                Label canceledLabel = (Label)e.Row.FindControl("canceledLabel");

                // Blanking works only if rows of the same order arrive next to each other.
                if (orderNum == previousOrderNumber)
                {
                    orderNumberLiteral.Text = "&nbsp;";
                }
                else
                {
                    orderNumberLiteral.Text = orderNum;
                }

                previousOrderNumber = orderNum;

                if (!rowView.Row.IsNull("expirationDate"))
                {
                    DateTime expDate = (DateTime)rowView.Row["expirationDate"];
                    expirationLabel.Text = expirationLabel.Text + expDate.ToShortDateString() + "<br/>";
                }
                else
                {
                    expirationLabel.Text += "n/a<br/>";
                }
                // Unboxing casts need a smallint status and non-null datetime columns, or they
                // throw InvalidCastException.
                short orderStatus = (short)rowView.Row["orderStatus"];
                DateTime modifiedDate = (DateTime)rowView.Row["modificationTimestamp"];
                DateTime createDate = (DateTime)rowView.Row["creationTimestamp"];
                // The time of day is dropped so the difference counts calendar days: an order
                // created yesterday at 23:59 counts as 1 day today.
                createDate = new DateTime(createDate.Year, createDate.Month, createDate.Day);
                if (orderStatus == ORDER_STATUS_CANCELLED)
                {
                    canceledLabel.Visible = true;
                    canceledLabel.Text = "Order canceled on " + modifiedDate.ToShortDateString();
                }
                else
                {
                    int dateDiff = DateTime.Today.Subtract(createDate).Days;
                    if (dateDiff < IDD_CANCEL_DAYS)
                    {
                        cancelLink.Visible = true;
                        // JavaScriptStringEncode escapes quotes so the order number cannot end the
                        // script's string literal.
                        cancelLink.NavigateUrl = "javascript:confirmCancel('" + HttpUtility.JavaScriptStringEncode(orderNum) + "')";
                    }
                }

                //Get Code Text
                using (SqlConnection conn = new SqlConnection(Pilot.Access["VellevanX"]))
                {
                    // Opens a new connection for every data row, so a grid of N rows makes N
                    // database round trips.
                    conn.Open();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = @"[VellevanX].[AcctMgmt_GetIDDOrder]";
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@orderNumber", orderNum);
                        cmd.Parameters.AddWithValue("@orderLine", orderLine);
                        // CloseConnection closes the connection as soon as the reader closes.
                        using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                        {
                            int countOfRows = 0;
                            while (reader.Read())
                            {
                                countOfRows++;
                                // Each returned row adds one code line, and the row count becomes
                                // the quantity: three rows show three codes and "3".
                                codeLabel.Text = codeLabel.Text + reader["codeUpperCase"]?.ToString() + "<br/>";
                            }
                            reader.Close();
                            // Uses invariant culture so the count is written the same way under
                            // any page culture.
                            qtyLabel.Text = countOfRows.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    conn.Close();
                }
            }
        }

        protected void GridView3_RowCreated(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType != DataControlRowType.Header && e.Row.RowIndex > 0)
            {
            }
        }
    }
}
