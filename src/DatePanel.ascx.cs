/*
 * Builds a date picker from three drop-down lists for month, day and year, and converts between
 * their selections and a nullable DateTime. Page_Init fills the lists once. The Date and IsEmpty
 * properties then read or write the selected values. Each list starts with a placeholder item
 * whose value is "", so that "" marks an unchosen part.
 */
namespace MyAccount
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	using VellevanX.Core.Helpers;
	/// <summary>
	/// The lblLabel field and the three drop-down fields are page controls that the Label, IsEmpty
	/// and Date properties read and write directly.
	/// </summary>
	public class DatePanel : System.Web.UI.UserControl
	{
		protected Label lblLabel;
		protected DropDownList ddlMonth;
		protected DropDownList ddlDay;
		protected DropDownList ddlYear;

		public string Label
		{
			get { return lblLabel.Text; }
			set { lblLabel.Text = value; }
		}

		/// <summary>
		/// True only when all three lists sit on their "" placeholders. If only March is chosen,
		/// the values concatenate to "3" and the panel is not empty.
		/// </summary>
		public bool IsEmpty
		{
			get { return (ddlMonth.SelectedValue + ddlDay.SelectedValue + ddlYear.SelectedValue) == ""; }
		}

		public DateTime? Date
		{
			get
			{
				// Joins the values as month-day-year, for example "2-30-1999", and leaves the
				// conversion to FrameworkHelper.TryParse. An unchosen part yields text such as
				// "2--1999".
				return FrameworkHelper.TryParse<DateTime>(string.Format("{0}-{1}-{2}", ddlMonth.SelectedValue, ddlDay.SelectedValue, ddlYear.SelectedValue));
			}
			set
			{
				// A null value moves all three lists back to their "" placeholders.
				if (!value.HasValue)
				{
					ddlMonth.SelectedValue = ddlDay.SelectedValue = ddlYear.SelectedValue = "";
					return;
				}

				// Values are written without leading zeros, for example March 5 gives "3" and "5",
				// to match the item values built below. The year must be one the list holds, from
				// 1900 through the current year.
				ddlMonth.SelectedValue = value.Value.Month.ToString();
				ddlDay.SelectedValue = value.Value.Day.ToString();
				ddlYear.SelectedValue = value.Value.Year.ToString();
			}
		}

		protected void Page_Init(object sender, EventArgs e)
		{
			// Filling only while the month list is empty keeps later initialisations from
			// appending a second set of items.
			if (ddlMonth.Items.Count == 0)
			{
				this.PopulateMonth(ddlMonth);
				this.PopulateDay(ddlDay);
				this.PopulateYear(ddlYear);
				this.DataBind();
			}
		}

		protected void PopulateMonth(DropDownList list)
		{
			list.Items.Add(new ListItem("Month", ""));

			list.Items.Add(new ListItem("Jan", "1"));
			list.Items.Add(new ListItem("Feb", "2"));
			list.Items.Add(new ListItem("Mar", "3"));
			list.Items.Add(new ListItem("Apr", "4"));
			list.Items.Add(new ListItem("May", "5"));
			list.Items.Add(new ListItem("Jun", "6"));
			list.Items.Add(new ListItem("Jul", "7"));
			list.Items.Add(new ListItem("Aug", "8"));
			list.Items.Add(new ListItem("Sep", "9"));
			list.Items.Add(new ListItem("Oct", "10"));
			list.Items.Add(new ListItem("Nov", "11"));
			list.Items.Add(new ListItem("Dec", "12"));
		}

		protected void PopulateDay(DropDownList list)
		{
			list.Items.Add(new ListItem("Day", ""));

			for (int Day = 1; Day <= 31; Day++)
			{
				string item = Day.ToString();
				list.Items.Add(new ListItem(item, item));
			}
		}

		protected void PopulateYear(DropDownList list)
		{
			list.Items.Add(new ListItem("Year", ""));

			// Years run downward from the current year to 1900, so the most recent year is listed
			// first.
			for (int Year = DateTime.Today.Year; Year >= 1900; Year--)
			{
				string item = Year.ToString();
				list.Items.Add(new ListItem(item, item));
			}

		}
	}
}
