/*
 * Lets a signed-in user view and edit profile details: gender, birthday, children's birthdays and
 * the kinds of product they like. Page_Load checks the session and fills the controls from the
 * account only on the first request. btnSubmit_Click validates the dates, maps them onto the
 * account's child rows by position and saves everything in one SubmitChanges. After a successful
 * save it emits a startup script that calls the client-side onSuccess function with
 * wwwSiteAddress.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using VellevanX;
using VellevanX.Core;
using VellevanX.Core.DBContext;
using VellevanX.Core.Helpers;
using VellevanX.Core.Logger;
using VellevanX.Core.Objects;
using VellevanX.Core.Utility;

namespace MyAccount
{
    public partial class AccountStep2 : AccountPageBase
    {
        /// <summary>
        /// Uses the same timeout rule as the other panels: a setting that is not an integer gives
        /// 30 minutes.
        /// </summary>
        protected int SessionTimeoutMin
        {
            get
            {
                int timeout;
                if (int.TryParse(Pilot.Access["AccountSessionTimeoutInMin"], out timeout))
                {
                    return timeout;
                }

                return 30;
            }
        }

        #region ⦁ Events ⦁
        protected void Page_Load(object sender, EventArgs e)
        {
            lblError.Text = "";
            pnlSuccess.Visible = false;

            if (Authenticate(SessionTimeoutMin))
            {
                if (!IsPostBack)
                {
                    PopulateFields();
                }
            }
            else
            {
                lblError.Text = "Your session has expired. Please sign in again.";
            }

            pnlError.Visible = lblError.Text != "";
            pnlAuthenticated.Visible = lblError.Text == "";
        }
        #endregion

        #region ⦁ Methods ⦁
        protected void PopulateFields()
        {
            try
            {
                using (var db = VellevanXDataContext.GetInstance())
                {
                    var account = db.Accounts.First(a => a.id == accountToken.token.accountID);
                    if (account.genderID.HasValue)
                    {
                        // FindByValue returns null for a gender value with no list item, IndexOf
                        // then gives -1, and a SelectedIndex of -1 leaves nothing selected.
                        ddlGender.SelectedIndex = ddlGender.Items.IndexOf(ddlGender.Items.FindByValue(account.genderID.ToString()));
                    }
                    dtpBirthday.Date = account.birthday;
                    // Child birthdays are added in childIndex order, the order in which saving
                    // matches them.
                    foreach (var birthday in account.Childs.OrderBy(c => c.childIndex).Select(c => c.birthday))
                    {
                        dtlChildren.Add(birthday);
                    }
                    // Checkbox values "0" to "6" map to the seven product flags in a fixed order,
                    // which btnSubmit_Click repeats; comparing with true leaves a null flag
                    // unchecked. If an item is missing, FindByValue returns null and the catch
                    // reports a load error.
                    cblProducts.Items.FindByValue("0").Selected = account.doesLikeBook == true;
                    cblProducts.Items.FindByValue("1").Selected = account.doesLikeCard == true;
                    cblProducts.Items.FindByValue("2").Selected = account.doesLikeCalendar == true;
                    cblProducts.Items.FindByValue("3").Selected = account.doesLikePanel == true;
                    cblProducts.Items.FindByValue("4").Selected = account.doesLikePrint == true;
                    cblProducts.Items.FindByValue("5").Selected = account.doesLikePoster == true;
                    cblProducts.Items.FindByValue("6").Selected = account.doesLikeCanvas == true;
                    
                }
            }
            catch (Exception ex)
            {
                Logger.SystemEventLog.WriteException(ex);
                lblError.Text = "There was a problem retrieving your account information. Please try again or contact support.";
            }
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            // Click handlers run after Page_Load, so isAuthenticated already reflects this
            // request's check.
            if (!IsValid || !isAuthenticated) return;
            try
            {
                using (var db = VellevanXDataContext.GetInstance())
                {
                    var account = db.Accounts.First(a => a.id == accountToken.token.accountID);
                    account.genderID = FrameworkHelper.TryParse<byte>(ddlGender.SelectedValue);
                    DateTime? birthday = null;
                    // An empty picker clears the birthday; a non-empty picker whose Date has no
                    // value rejects the save.
                    if (!dtpBirthday.IsEmpty)
                    {
                        birthday = dtpBirthday.Date;
                        if (!birthday.HasValue)
                        {
                            lblError.Text = "Invalid date selected for Birthday.";
                            pnlError.Visible = true;
                            // Returning before SubmitChanges drops the gender change already made
                            // on the account, because the data context is disposed without saving.
                            return;
                        }
                    }
                    account.birthday = birthday;


                    var children = dtlChildren.Dates;

                    // A single unreadable child date rejects the whole save, so every later .Value
                    // call is made on a non-null date.
                    if (children.Any(c => c == null))
                    {
                        lblError.Text = "Invalid child date.";
                        pnlError.Visible = true;
                        return;

                    }

                    // Existing children, sorted by childIndex, are matched to the posted dates by
                    // position, the same order PopulateFields used to fill the list.
                    var existingChildren = account.Childs.OrderBy(c => c.childIndex).ToList();


                    // Positions that already exist are updated in place, and further dates are
                    // inserted with their position as childIndex. For example, 2 stored children
                    // and 4 posted dates update positions 0 and 1 and insert children with
                    // childIndex 2 and 3.
                    for (byte i = 0; i < children.Count; i++)
                    {
                        if (existingChildren.Count - 1 >= i)
                        {
                            existingChildren[i].birthday = children[i].Value;
                        }
                        else
                        {
                            var child = new Child
                            {
                                parentAccountID = account.id,
                                childIndex = i,
                                birthday = children[i].Value,
                            };

                            db.Childs.InsertOnSubmit(child);
                        }
                    }

                    // Stored children beyond the posted count are deleted; with 3 stored and 2
                    // posted, only existingChildren[2] is removed. When more dates are posted than
                    // stored, this loop does nothing.
                    for (byte i = (byte)children.Count; i < existingChildren.Count; i++)
                    {
                        db.Childs.DeleteOnSubmit(existingChildren[i]);
                    }

                    account.doesLikeBook = cblProducts.Items.FindByValue("0").Selected;
                    account.doesLikeCard = cblProducts.Items.FindByValue("1").Selected;
                    account.doesLikeCalendar = cblProducts.Items.FindByValue("2").Selected;
                    account.doesLikePanel = cblProducts.Items.FindByValue("3").Selected;
                    account.doesLikePrint = cblProducts.Items.FindByValue("4").Selected;
                    account.doesLikePoster = cblProducts.Items.FindByValue("5").Selected;
                    account.doesLikeCanvas = cblProducts.Items.FindByValue("6").Selected;

                    db.SubmitChanges();
                }
                pnlSuccess.Visible = true;
                // Registered only after a successful commit; because the key is onSuccessScript,
                // registering it twice in one request still adds the script once.
                ClientScript.RegisterStartupScript(
                    this.GetType(), "onSuccessScript", string.Format("onSuccess(\"{0}\");", wwwSiteAddress), true
                );
            }
            catch (Exception ex)
            {
                Logger.SystemEventLog.WriteException(ex);
                // Page_Load has already set panel visibility, so the error panel is shown
                // directly.
                lblError.Text = "There was a problem updating your account. Please contact support.";
                pnlError.Visible = true;
            }
        }
        #endregion
    }
}
