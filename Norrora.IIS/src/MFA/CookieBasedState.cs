using log4net;
using Norrora.IIS.Token;
using System;
using System.Linq;
using System.Web;

namespace Norrora.IIS.MFA
{
    /// <summary>
    /// Records second-factor completion in a signed cookie whose payload binds the user name to the
    /// cookie name, so a cookie issued to one user never validates for another.
    /// </summary>
    public class CookieBasedState : INorroraState
    {
        private static ILog log = LogManager.GetLogger(typeof(CookieBasedState));
        private HttpContextBase context;

        public static readonly string DEFAULT_COOKIE_NAME = "norrora";

        /// <summary>
        /// Name of Norrora cookie
        /// </summary>
        public string CookieName { get; set; } = DEFAULT_COOKIE_NAME;

        /// <summary>
        /// Handler for authentication token encoding or decoding. 
        /// </summary>
        /// <remarks>Each payload included in authentication token was created with the same TokenLifeTimeManager!</remarks>
        public IAuthenticationTokenHandler AuthenticationTokenHandler { get; set; }

        public CookieBasedState(HttpContextBase httpContext)
        {
            this.context = httpContext;
        }

        /// <summary>
        /// Any failure to decode the cookie counts as not authenticated; an expired token also
        /// clears the cookie so the browser stops sending it.
        /// </summary>
        public bool isAuthenticatedWithNorrora()
        {
            try
            {
                HttpCookie requestCookie = this.context.Request.Cookies.Get(CookieName);

                if (requestCookie == null)
                {
                    return false; // User was not authenticated with Norrora yet
                }

                // Sends the incoming cookie back with HttpOnly and Secure set, so the browser's
                // stored copy gets those flags even if it lacked them.
                ResetCookieFlags(requestCookie, this.context);

                // The payload must equal the current one exactly, e.g. "alice|norrora"; a changed
                // sign-in name or cookie name fails the check.
                return string.Equals(AuthenticationTokenHandler.getPayload(requestCookie.Value), createTokenPayload());
            }
            catch (ExpiredToken ex)
            {
                log.Debug("Logging off from Norrora! The following error occurred while checking cookie content: ", ex);
                this.logOutFromNorrora();
            }
            catch (Exception ex)
            {
                log.Debug("The following error occurred while checking cookie content: ", ex);
            }

            return false;
        }

        private void ResetCookieFlags(HttpCookie cookie,  HttpContextBase context)
        {
            log.Debug("ResetCookieFlags()");

            cookie.HttpOnly = true;
            cookie.Secure = true;
            context.Response.Cookies.Set(cookie);
        }

        /// <summary>
        /// Browsers drop a cookie only when it is overwritten with a past expiry under the same
        /// name, hence the empty cookie dated ten days back.
        /// </summary>
        public void logOutFromNorrora()
        {
            log.DebugFormat("Removing auth cookie {0}", CookieName);

            //Create empty cookie to remove it
            HttpCookie requestCookie = new HttpCookie(CookieName);
            requestCookie.Expires = DateTime.Now.AddDays(-10);
            //Use Response Cookies to override cookie object on browser side
            this.context.Response.Cookies.Set(requestCookie);
        }

        public void setAuthenticatedWithNorrora()
        {
            log.Debug("setAuthenticatedWithNorrora()");

            HttpCookie httpCookie = this.createCookie();
            this.context.Response.Cookies.Add(httpCookie);
        }

        private HttpCookie createCookie()
        {
            log.Debug("createCookie()");

            //Get a string to be saved as a payload inside an authentication token.
            string tokenPayload = this.createTokenPayload();

            //Create an authentication token handler and use it to encode the payload
            string tokenValue = AuthenticationTokenHandler.createTokenForPayload(tokenPayload);

            //Create an cookie object
            HttpCookie requestCookie = new HttpCookie(CookieName, tokenValue);
            requestCookie.Secure = true;
            requestCookie.HttpOnly = true;

            return requestCookie;
        }

        /// <summary>
        /// Depends on context.User being set; an anonymous request yields an empty name, giving a
        /// payload such as "|norrora".
        /// </summary>
        private String createTokenPayload()
        {
            String username = this.context.User.Identity.Name;

            return username + "|" + this.CookieName;
        }

        /// <summary>
        /// Bypass issues the same cookie as a completed check, so later requests cannot tell the
        /// two apart.
        /// </summary>
        public void setBypassedByNorrora()
        {
            log.Debug("setBypassedByNorrora()");
            HttpCookie httpCookie = this.createCookie();

            //Using context response, because of need to override cookie
            context.Response.Cookies.Add(httpCookie);
        }
    }
}
