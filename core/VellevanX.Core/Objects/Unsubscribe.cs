using System.Collections.Generic;
using System.Data.SqlClient;
using VellevanX.Core.Helpers;

namespace VellevanX.Core.Objects
{
    /// <summary>A page that unsubscribes an address from a kind of e-mail.</summary>
    public interface IUnsubscribeView
    {
        string EmailAddress { get; }
        string EmailType { get; }
        string Message { set; }
    }

    public interface IUnsubscribeService
    {
        /// <summary>Records that the address wants no more e-mails of that type; false when it can't.</summary>
        bool Unsubscribe(string emailAddress, string emailType);
    }

    /// <summary>Records opt-outs in table EmailOptOut.</summary>
    public class UnsubscribeService : IUnsubscribeService
    {
        public bool Unsubscribe(string emailAddress, string emailType)
        {
            List<SqlParameter> parameters = new List<SqlParameter>
            {
                DBHelper.NewParameter("@emailAddress", emailAddress),
                DBHelper.NewParameter("@emailType", emailType)
            };
            return new DBHelper("default").GetQueryRowCount("EmailUnsubscribe", parameters) > 0;
        }
    }

    public class UnsubscribePresenter
    {
        private readonly IUnsubscribeView view;
        private readonly IUnsubscribeService service;

        public UnsubscribePresenter(IUnsubscribeView view, IUnsubscribeService service)
        {
            this.view = view;
            this.service = service;
        }

        /// <summary>Unsubscribes the view's address from the view's e-mail type and tells the view how it went.</summary>
        public void UnsubscribeFromEmail()
        {
            string emailAddress = view.EmailAddress;
            string emailType = view.EmailType;
            if (string.IsNullOrEmpty(emailAddress) || string.IsNullOrEmpty(emailType) || !service.Unsubscribe(emailAddress, emailType))
            {
                view.Message = "Sorry, we could not unsubscribe you. Please use the link in your e-mail again.";
                return;
            }
            view.Message = string.Format("{0} will no longer receive {1} e-mails from us.",
                System.Web.HttpUtility.HtmlEncode(emailAddress), System.Web.HttpUtility.HtmlEncode(emailType));
        }
    }
}
