/*
 * Provides a growing list of dated entries. DateList holds a Repeater of DateListItem controls,
 * each showing a DatePanel and a delete button. The list's state lives in the child controls, so
 * every change reads the current models back through Models, edits that list and rebinds the
 * repeater. Only the last entry has its delete button enabled. Clicking it walks up from the
 * button to the enclosing DateList and calls Remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using VellevanX.Core.Helpers;

namespace MyAccount
{
    public class DateListItemModel
    {
        public string Label { get; set; }
        public DateTime? Date { get; set; }
        public bool IsRemoveEnabled { get; set; }
    }

    public class DateListItem : System.Web.UI.UserControl
    {
        public EventHandler deleteClick;

        protected DatePanel datePanel;
        protected ImageButton btnDelete;

        /// <summary>
        /// The getter builds a new model from the controls on each call, so editing the returned
        /// object changes nothing until it is assigned back through the setter.
        /// </summary>
        public DateListItemModel Model
        {
            get
            {
                return new DateListItemModel()
                {
                    Label = this.datePanel.Label,
                    Date = this.datePanel.Date,
                    IsRemoveEnabled = btnDelete.Visible
                };
            }
            set
            {
                this.datePanel.Label = value.Label;
                this.datePanel.Date = value.Date;
                this.btnDelete.Visible = value.IsRemoveEnabled;
            }
        }

        /// <summary>
        /// Returns the first DateList found by walking up the Parent chain, or null if none
        /// encloses the control.
        /// </summary>
        protected DateList GetAncestorDateList(Control control)
        {
            DateList list = control as DateList;
            if ((list == null) && (control != null)) return GetAncestorDateList(control.Parent);
            return list;
        }

        protected void btnDelete_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            // Remove always drops the list's last entry; this works because only the last entry
            // shows its button.
            GetAncestorDateList(sender as Control).Remove(); 
        }
    }

    public class DateList : System.Web.UI.UserControl
    {
        protected LinkButton lnkDates;
        protected Panel pnlDates;
        protected Repeater rptDates;
        protected LinkButton lnkAddDate;

        public string ItemLabel { get; set; }
        public string NewLabel { get; set; }
        public string AdditionalLabel { get; set; }

        /// <summary>
        /// Each repeater item adds at most one model, taken from the first DateListItem among its
        /// direct child controls. Items without one are skipped.
        /// </summary>
        protected List<DateListItemModel> Models
        {
            get
            {
                List<DateListItemModel> list = new List<DateListItemModel>();
                foreach (RepeaterItem item in rptDates.Items)
                {
                    foreach (var ctrl in item.Controls)
                    {
                        if (!(ctrl is DateListItem)) continue;
                        list.Add(((DateListItem)ctrl).Model);
                        break;
                    }
                }
                return list;
            }
        }

        public List<DateTime?> Dates
        {
            get { return Models.Select(m => m.Date).ToList(); }
        }

        /// <summary>
        /// This counts repeater items, so it can differ from Models.Count when an item holds no
        /// DateListItem.
        /// </summary>
        public int Count { get { return rptDates.Items.Count; } }

        #region Page Life Cycle Event Handlers ************************************************
        protected void lnkDates_Click(object sender, EventArgs e)
        {
            // The first click creates the first blank entry and switches from the opener link to
            // the add link and the visible panel.
            AddBlankDate();

            lnkDates.Visible = false;
            lnkAddDate.Visible = true;
            pnlDates.Visible = true;
        }

        protected void lnkAddDate_Click(object sender, EventArgs e)
        {
            AddBlankDate();
        }

        protected void delete_Click(object sender, EventArgs e)
        {
            Remove();
        }
        #endregion

        #region Public support functions ****************************************
        protected string GetNextDateLabel()
        {
            // Combines the ordinal from ToOrdinal for the next position with a space and
            // ItemLabel; with two existing items the position is 3.
            return string.Format(@"{0} {1}", (rptDates.Items.Count + 1).ToOrdinal(), ItemLabel);
        }

        protected void AddBlankDate()
        {
            List<DateListItemModel> list = Models;
            // Turning off removal on the previous last entry keeps the rule that only the newest
            // entry can be deleted.
            if (list.Count > 0) list[list.Count - 1].IsRemoveEnabled = false;
            list.Add(new DateListItemModel()
            {
                Label = GetNextDateLabel(),
                IsRemoveEnabled = true
            });
            rptDates.DataSource = list;
            rptDates.DataBind();
        }

        /// <summary>
        /// Adds an entry with a known date and the same last-entry-only removal, and swaps the
        /// opener link for the add link.
        /// </summary>
        public void Add(DateTime date)
        {
            lnkDates.Visible = false;
            lnkAddDate.Visible = true;

            List<DateListItemModel> list = Models;
            if (list.Count > 0) list[list.Count - 1].IsRemoveEnabled = false;
            list.Add(new DateListItemModel()
            {
                Label = GetNextDateLabel(),
                Date = date,
                IsRemoveEnabled = true
            });
            rptDates.DataSource = list;
            rptDates.DataBind();
        }

        public void Remove()
        {
            List<DateListItemModel> list = Models;
            // The list must hold at least one entry; with none, RemoveAt(-1) throws
            // ArgumentOutOfRangeException.
            list.RemoveAt(list.Count - 1);

            // Removing the final entry returns the control to its starting state: panel hidden and
            // only the opener link shown.
            if (list.Count == 0)
            {
                pnlDates.Visible = false;
                lnkDates.Visible = true;
                lnkAddDate.Visible = false;
            }
            else
            {
                list[list.Count - 1].IsRemoveEnabled = true;
            }

            rptDates.DataSource = list;
            rptDates.DataBind();
        }
        #endregion
    }
}
