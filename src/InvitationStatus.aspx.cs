/*
 * Shows an account's referral invitations and its Pribero amounts. Page_Load accepts only a
 * query-string token that decrypts and is under 30 minutes old; otherwise it redirects to login.
 * With a valid token it builds a table of emailed invitations, a second table that counts the rest
 * in one summary row, and a message with the earned, used and available amounts. GetTableCell
 * builds every cell, and GetImageFromStatus picks each status icon from the status text. Any other
 * error is logged and the request moves to an error page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using VellevanX.Core.DataAccessServices;
using VellevanX.Core.Objects;
using VellevanX.Core.Utility;
using VellevanX.Core.Logger;
using System.Drawing;

namespace MyAccount
{
	/**
     * Place this page at the same level as web.config to function properly
    **/
    public class InvitationStatus : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.WebControls.PlaceHolder PlaceHolder1;
        protected System.Web.UI.HtmlControls.HtmlGenericControl invitationsStatusMessage;

        protected void Page_Load(object sender, EventArgs e)
        {
            bool hasAccountToken = false;
            try
            {
                if (Request.QueryString["token"] != null)
                {
                    accountTokenUnEncrypted = Account.GetDecryptedToken(Request.QueryString["token"]);
                    // The token must decrypt and be less than half an hour old. A token made 20
                    // minutes ago passes; one made 40 minutes ago sends the visitor to login.
                    if (accountTokenUnEncrypted != null && accountTokenUnEncrypted.token.creationTimestamp > System.DateTime.Now.AddHours(-0.5))
                    {
                        hasAccountToken = true;
                    }
                }

                if (hasAccountToken == false)
                {
                    // Response.Redirect ends the response by throwing ThreadAbortException, so
                    // nothing below runs without a token. The empty catch further down swallows
                    // that exception so it is not logged as an error.
                    Response.Redirect(Pilot.Access["LoginURL"] + "?path=" + HttpUtility.UrlEncode(Pilot.Access["InvitationStatusURL"]) + "?x=1");    //add the &x=1 for login not to send sso cookie if we were logged in from a dirty store.
                }

                DALAccount account = new DALAccount();
                // The account ID is taken from the decrypted token only.
                AccountInvitation[] invitations = account.GetAccountInvitationStatus(accountTokenUnEncrypted.token.accountID);

                // Counts invitations whose Invited flag is false. These are not listed one by one
                // but summed into the second table.
                int countExisting = 0;

                // With no invitation data neither table is built, but the Pribero message is still
                // written.
                if (invitations != null)
                {
                    Table tableInvites = new Table();
                    tableInvites.Style.Add("width", "100%");
                    tableInvites.CellPadding = 0;
                    tableInvites.CellSpacing = 0;
                    PlaceHolder1.Controls.Add(tableInvites);

                    TableRow tableRowInvit = new TableRow();

                    // The three column widths add up to 100%: 50 + 33 + 17.
                    tableRowInvit.Cells.Add(GetTableCell("50%", "orderLabelRowBold", "Email", null));
                    tableRowInvit.Cells.Add(GetTableCell("33%", "orderLabelRowBold", "Updated", null));
                    tableRowInvit.Cells.Add(GetTableCell("17%", "orderLabelRowBold", "Status", null));

                    tableInvites.Rows.Add(tableRowInvit);

                    //blank row
                    TableRow tableRowInvitBlank = new TableRow();

                    TableCell cellInvitBlank = new TableCell();
                    // The divider row spans all three columns and draws a thin gray line under the
                    // header.
                    cellInvitBlank.ColumnSpan = 3;
                    HtmlGenericControl blankrule = new HtmlGenericControl("div");
                    blankrule.Attributes["style"] = @"width: 100%; height: 1px; border-bottom: rgb(217, 217, 217) 1px solid; margin-bottom: 2px;";
                    cellInvitBlank.Controls.Add(blankrule);
                    tableRowInvitBlank.Cells.Add(cellInvitBlank);

                    tableInvites.Rows.Add(tableRowInvitBlank);

                    // Starts at 1, so the first listed invitation is plain and every second one
                    // (2nd, 4th, ...) gets the light blue background.
                    int invitedCount = 1;
                    foreach (AccountInvitation invitation in invitations)
                    {
                        if (invitation.Invited == true)
                        {
                            TableRow tableRowInvitValue = new TableRow();
                            tableRowInvitValue.Height = Unit.Pixel(25);
                            if (invitedCount % 2 == 0) tableRowInvitValue.BackColor = Color.FromArgb(241, 248, 254);
                            
                            // The address is HTML-encoded because GetTableCell writes its text
                            // into the page as markup.
                            tableRowInvitValue.Cells.Add(GetTableCell("50%", "orderLabelRow", HttpUtility.HtmlEncode(invitation.EmailAddress), "Images/referral_status_person.png"));
                            tableRowInvitValue.Cells.Add(GetTableCell("33%", "orderLabelRow", invitation.CreationTimestamp.ToString(), null));
                            // The status text picks the icon. A status GetImageFromStatus does not
                            // know gives null, and the cell then shows the text without an icon.
                            tableRowInvitValue.Cells.Add(GetTableCell("17%", "orderLabelRow", invitation.GetStatusText(), GetImageFromStatus(invitation.GetStatusText())));

                            tableInvites.Rows.Add(tableRowInvitValue);

                            invitedCount++;
                        }
                        else
                        {
                            countExisting++;
                        }
                    }
                }

                // The second table appears only when at least one invitation was not sent by
                // email.
                if (countExisting > 0)
                {
                    Table tableInvitesExisting = new Table();
                    // The width value carries an extra margin-top declaration, which is written
                    // into the rendered style attribute after the width.
                    tableInvitesExisting.Style.Add("width", "100%; margin-top: 15px;");
                    tableInvitesExisting.CellPadding = 0;
                    tableInvitesExisting.CellSpacing = 0;
                    PlaceHolder1.Controls.Add(tableInvitesExisting);

                    TableRow tableRowInvitExisting = new TableRow();

                    tableRowInvitExisting.Cells.Add(GetTableCell("83%", "orderLabelRowBold", "Other", null));
                    tableRowInvitExisting.Cells.Add(GetTableCell("17%", "orderLabelRowBold", "Status", null));

                    tableInvitesExisting.Rows.Add(tableRowInvitExisting);

                    //blank row
                    TableRow tableRowInvitBlank = new TableRow();

                    TableCell cellInvitBlank = new TableCell();
                    // Two columns here: 83 + 17 = 100%.
                    cellInvitBlank.ColumnSpan = 2;
                    HtmlGenericControl blankrule = new HtmlGenericControl("div");
                    blankrule.Attributes["style"] = @"width: 100%; height: 1px; border-bottom: rgb(217, 217, 217) 1px solid; margin-bottom: 5px;";
                    cellInvitBlank.Controls.Add(blankrule);
                    tableRowInvitBlank.Cells.Add(cellInvitBlank);

                    tableInvitesExisting.Rows.Add(tableRowInvitBlank);


                    TableRow tableRowInvitExistingValue = new TableRow();

                    // This text contains markup on purpose, since GetTableCell places it in the
                    // label without encoding.
                    tableRowInvitExistingValue.Cells.Add(GetTableCell("83%", "orderLabelRow", "Anonymous <span class='orderLabelRowGray'>(people that you didn't invite via email, but followed the link you posted)</span>", "Images/referral_status_person.png"));
                    // For example, a countExisting of 3 shows "3 Completions" beside the checkmark
                    // icon.
                    tableRowInvitExistingValue.Cells.Add(GetTableCell("17%", "orderLabelRow", countExisting + " Completions", "Images/referral_status_checkmark.png"));

                    tableInvitesExisting.Rows.Add(tableRowInvitExistingValue);
                }

                double usedPribero = 0;
                double totalPribero = 0;
                double availablePribero = 0;
                // The three amounts come back through ref parameters and stay 0 if the call does
                // not set them.
                account.GetAccountPriberoDetail(accountTokenUnEncrypted.token.accountID, ref totalPribero, ref usedPribero, ref availablePribero);
                // Each amount is printed with two decimals, so 12.5 shows as 12.50. The token from
                // the query string is URL-encoded back into the invite link, so the next page
                // receives the same token.
                invitationsStatusMessage.InnerHtml = String.Format("<label class='inviteRow11'>So far you've earned <strong>${0}</strong> Pribero of the <strong>$200</strong> maximum bonus possible from referrals.<br/>You have used ${1} worth of Pribero and your current Pribero balance is <strong>${2}</strong>.<br/><br/><a class='inviteLink11Blue' href='/MyAccount/InviteFriends.aspx?token={3}'>Invite more people to join Vellevan!</a> or visit <a href='http://www.vellevan.example/support/referrals-faq.html' class='inviteLink11Blue'>Referrals FAQ</a> if you have any questions.</label>",
                    totalPribero.ToString("0.00"), usedPribero.ToString("0.00"), availablePribero.ToString("0.00"), HttpUtility.UrlEncode(Request.QueryString["token"]));
            }
            catch (System.Threading.ThreadAbortException)
            {

            }
            catch (Exception ex)
            {
                // Logs the full exception text, then hands the request to the error page with a
                // fixed message in its query string.
                Logger.SystemEventLog.WriteException("Vellevan Server, Version 0.1.0", "Error logging in to InviteFriends.\n" + ex.ToString(),
                    ex, System.Diagnostics.EventLogEntryType.Error, (int)VellevanX.Core.Constant.EventID.General_Issue, (short)VellevanX.Core.Constant.EventCategory.General);
                string errorMsg = "There was a problem logging in to invite friends. Please contact support.";
                Context.Server.Transfer("ErrorPage.aspx?msg=" + errorMsg);
            }
        }

        /// <summary>
        /// Maps the four known status texts to icon paths. Any other text returns null, which
        /// GetTableCell treats as no icon.
        /// </summary>
        private string GetImageFromStatus(string status)
        {
            switch (status)
            {
                case "Invited":
                    return "Images/referral_status_envelope.png";
                case "Completed":
                    return "Images/referral_status_checkmark.png";
                case "Expired":
                    return "Images/referral_status_clock.png";
                case "Existing User":
                    return "Images/referral_status_exclamation.png";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds a cell of the given width holding an optional icon followed by a label. With an
        /// icon, the label text starts with two non-breaking spaces to set it apart from the image.
        /// The text is inserted as markup, so callers encode user data before passing it in.
        /// </summary>
        private TableCell GetTableCell(string width, string cssClass, string text, string image)
        {
            TableCell cell = new TableCell();
            cell.Style.Add("width", width);

            Label lbl = new Label();
            lbl.CssClass = cssClass;

            if (image != null)
            {
                System.Web.UI.WebControls.Image imgStatus = new System.Web.UI.WebControls.Image();
                imgStatus.AlternateText = String.Empty;
                imgStatus.ImageUrl = image;
                imgStatus.Style.Add("vertical-align", "middle");
                cell.Controls.Add(imgStatus);

                lbl.Text = "&nbsp; &nbsp;";
            }

            lbl.Text += text;
            cell.Controls.Add(lbl);

            return cell;
        }

        /// <summary>
        /// Page_Load replaces this with the decrypted token before it is read, because a missing or
        /// stale token redirects first.
        /// </summary>
        private AccountToken accountTokenUnEncrypted = new AccountToken();
    }
}
