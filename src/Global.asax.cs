/*
 * Runs once at application start. It registers the event-log source used by the pages' logging,
 * loads Pilot settings from the file named by the pilotFilePath app setting, and maps Web API
 * routes of the form api/{controller}/{id} with an optional id.
 */
using System;
using System.Web;
using System.Web.Http;
using System.Web.Http.WebHost;
using System.Web.Routing;
using LandaLin.Core.Utility;
using LandaLin.Core.Logger;


namespace MyAccount
{
    public class Global : HttpApplication
    {
        /// <summary>Event-log categories of the site's pages.</summary>
        public enum EventCategoryType { Mylife = 10 }

        protected void Application_Start(object sender, EventArgs e)
        {
            // The source is registered under the Application log only when absent, because
            // CreateEventSource throws for a source that already exists.
            if (!System.Diagnostics.EventLog.SourceExists("Vellevan Server, Version 0.1.0"))
                System.Diagnostics.EventLog.CreateEventSource("Vellevan Server, Version 0.1.0", "Application");

            Pilot.Initialize(System.Configuration.ConfigurationManager.AppSettings["pilotFilePath"],
                "LandaLin.MyAccount", false);
            RouteTable.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}", defaults: new { id = RouteParameter.Optional });
        }

        protected void Application_End(object sender, EventArgs e)
        {
        }
    }
}
