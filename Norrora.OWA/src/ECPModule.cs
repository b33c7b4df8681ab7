/*
 * Hooks an ECP web application into the second-factor flow by subscribing two handlers to each
 * request. After authentication, requests for the ECP root, or any URL carrying a "norrorastate"
 * marker, go to a new NorroraExchangeLoginHandler built for ECP, which reports its outcome through
 * an HttpModuleEventHandler bound to this application and response. Before the page handler runs,
 * ECP logoff URLs clear the stored state so the next login is prompted again. Both handlers first
 * tag the log thread with the user, and both catch and log every exception, so a failure here
 * never ends the request by itself.
 */
using Norrora.OWA.HttpContext;
using Norrora.IIS;
using System;
using System.Web;
using Norrora.IIS.Logging;

namespace Norrora.OWA
{
    public class ECPModule : IHttpModule
    {
        /// <summary>
        /// Raised by one in Init and shown in the init, dispose and per-session log tags.
        /// </summary>
        public int Id { get; private set; }

        private static log4net.ILog log;

        /// <summary>
        /// Runs once per type before the first instance is used, so logging is configured before
        /// log is assigned and before any handler writes to it.
        /// </summary>
        static ECPModule()
        {
            LogginSystemConfigurator.ConfigureOnce(ExchangeConnectorConstants.BASE_REGISTRY_PATH);
            log = log4net.LogManager.GetLogger(typeof(ECPModule));
        }

        public ECPModule()
        {
        }

        public void Dispose()
        {
            log.DebugFormat("Disposing module Norrora OWA with id {0}", Id);
        }

        public void Init(HttpApplication context)
        {
            // Id is logged before it is incremented, so this line shows the value from before this
            // Init call.
            log.DebugFormat("Initialising Norrora ECP v{1} connector module on server: {0} (module id: {2})", context.Server.MachineName, GetType().Assembly.GetName().Version, Id);
            this.Id = Id + 1;
            // PostAuthenticateRequest fires once the first-factor identity is on context.User,
            // which the checkers read; PreRequestHandlerExecute comes later, after session state
            // is acquired.
            context.PostAuthenticateRequest += loginHandler;
			context.PreRequestHandlerExecute += logoutHandler;
		}

		private void logoutHandler(object sender, EventArgs e)
		{
			try
			{
				// The handler is built here only to reach its cookie-based NorroraStateFactory;
				// handle is never called on it.
				var norroraExchangeLoginHandler = new NorroraExchangeLoginHandler(ExchangeAppType.ECP);
				var context = new HttpContextWrapper(((HttpApplication) sender).Context);
				setupLoggingContext(context);
				// The test is a substring match on the whole URL, so "ecp/logoff" anywhere,
				// including the query string, counts as logout.
				if (isLogoutRequest(context))
				{
					log.Debug("This is logout request processing it...");
					var norroraState = norroraExchangeLoginHandler.NorroraStateFactory.create(context);
					norroraState.logOutFromNorrora();
					log.Info("User properly logged out from Norrora");
				}
			}
			catch (Exception ex)
			{
				log.Error("Error occurred in logout handler: ", ex);
			}
		}

		private bool isLogoutRequest(System.Web.HttpContextBase context)
        {
            return context.Request.Url.ToString().Contains(ExchangeConnectorConstants.ECP_LOGOUT_URL);
        }

        private void loginHandler(object sender, EventArgs e)
        {
            try
            {
                NorroraExchangeLoginHandler norroraExchangeLoginHandler = new NorroraExchangeLoginHandler(Norrora.OWA.HttpContext.ExchangeAppType.ECP);
                HttpApplication app = (HttpApplication)sender;
                HttpContextBase context = new HttpContextWrapper(app.Context);
                setupLoggingContext(context);
				// Must be set before handle, because every redirect or block that handle decides
				// goes through this event handler.
				norroraExchangeLoginHandler.NorroraEventHandler = createNorroraEventHandler(app, context.Response);

                // Only the ECP root or callback-style URLs are handed on. The path is lowercased,
                // so "/ECP/" matches, but "/ecp" with no trailing slash or "/ecp/default.aspx"
                // does not.
                if (
                    context.Request.Path.ToLower().EndsWith("/ecp/") ||
                    context.Request.RawUrl.ToLower().Contains("norrorastate"))
                {
                    log.Debug(string.Format("AppType: {0}", Norrora.OWA.HttpContext.ExchangeAppType.ECP));
                    // Callback parameters are stripped from the URL before it is logged.
                    log.DebugFormat("Handling ecp url: {0}", Norrora.IIS.Utils.NorroraCallbackUrlParams.removeFrom(context.Request.Url));
                    norroraExchangeLoginHandler.handle(context);
                }
			}
			catch (Exception ex)
            {
                log.Error("Unexpected exception occurred", ex);
            }
        }

        private INorroraEventHandler createNorroraEventHandler(HttpApplication app, HttpResponseBase response)
        {
            // A new instance per request ties redirects and CompleteRequest to this request's
            // response and application.
            return new HttpModuleEventHandler() { response = response, application = app };
        }

        /// <summary>
        /// Prepare debug log
        /// </summary>
        /// <param name="context">Http context</param>
        protected virtual void setupLoggingContext(HttpContextBase context)
        {
            // Builds the per-request log tag. For example, user "alice" on Negotiate gives
            // "alice(True|Negotiate)", and with a session "abc" and Id 1 it becomes
            // "alice(True|Negotiate) (1: abc|Negotiate) ".
            var userName = "Anonymous";
            if (context.User != null && context.User.Identity != null)
            {
                if (string.IsNullOrWhiteSpace(context.User.Identity.Name))
                    userName = "-EMPTY-";
                else userName = context.User.Identity.Name;
                userName += string.Format("({0}|{1})", context.User.Identity.IsAuthenticated, context.User.Identity.AuthenticationType);
            }

            if (context.Session != null)
            {
                userName += " (" + Id + ": " + context.Session.SessionID + "|" + context.User?.Identity?.AuthenticationType + ") ";
            }
            // Set on every request because worker threads are reused, so a stale tag from an
            // earlier request would otherwise stay on the thread.
            log4net.ThreadContext.Properties["user"] = userName;
        }
    }
}
