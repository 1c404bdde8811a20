/*
 * Acts as the view for UnsubscribePresenter. It exposes the "e" and "t" request values and a
 * write-only Message that sets lblMessage. The presenter runs once per page load.
 */
namespace MyAccount
{
	using VellevanX.Core.Objects;
	using Ninject;
	using System;

	public class Unsubscribe : System.Web.UI.Page, IUnsubscribeView
	{
		protected System.Web.UI.HtmlControls.HtmlLink Link1;
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.Label lblMessage;

		private readonly UnsubscribePresenter presenter;

		public Unsubscribe()
		{
			// The IUnsubscribeService comes from the shared Ninject kernel, and the page passes
			// itself in as the view.
			this.presenter = new UnsubscribePresenter(this, VellevanX.Core.NinjectKernel.Kernel.Get<IUnsubscribeService>());
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			this.presenter.UnsubscribeFromEmail();
		}

		public string EmailAddress
		{
			get
			{
				return this.Request["e"];
			}
		}

		public string EmailType
		{
			get
			{
				return this.Request["t"];
			}
		}

		public string Message
		{
			set { this.lblMessage.Text = value; }
		}
	}
}
