/*
 * Records MFA completion as a boolean flag in the ASP.NET session, under a key that may carry a
 * suffix so that instances can keep separate flags. Without a session, every write does nothing
 * and the check returns false. Authenticated and bypassed users are stored the same way, so the
 * check cannot tell them apart.
 */
using log4net;
using System;
using System.Linq;
using System.Web;

namespace Norrora.IIS.MFA
{
    /// <summary>
    /// Class is used for determining if client is authenticated with Norrora or not.
    /// </summary>
    public class NorroraState : INorroraState
    {
        private static ILog log = LogManager.GetLogger(typeof(NorroraState));

        public static readonly string SESSION_KEY = "authenticatedWithNorrora";

        private readonly HttpSessionStateBase httpSession;
        private string sessionKey;

        public NorroraState(HttpSessionStateBase session)
        {
            this.httpSession = session;
            // Without a suffix, all instances over one session share the same flag.
            this.sessionKey = NorroraState.SESSION_KEY;
        }

        /// <summary>
        /// The suffix is appended directly, e.g. "A1" gives key "authenticatedWithNorroraA1".
        /// </summary>
        public NorroraState(HttpSessionStateBase session, string sessionKeySuffix)
        {
            this.httpSession = session;
            this.sessionKey = NorroraState.SESSION_KEY + sessionKeySuffix;
        }

        private Boolean sessionExists()
        {
            return this.httpSession != null;
        }

        public virtual Boolean isAuthenticatedWithNorrora()
        {
            // The null check runs first, so a missing key yields false rather than a failed
            // unboxing cast.
            return this.sessionExists() && this.httpSession[this.sessionKey] != null && (bool)this.httpSession[this.sessionKey];
        }

        public void setAuthenticatedWithNorrora()
        {
            if (this.sessionExists())
            {
                log.DebugFormat("Setting user as authenticated with Norrora session key {0}", this.sessionKey);
                this.httpSession.Add(this.sessionKey, true);
            }
        }

        public void setBypassedByNorrora()
        {
            if (this.sessionExists())
            {
                log.DebugFormat("Setting user as bypassed by Norrora, session key {0}", this.sessionKey);
                this.httpSession.Add(this.sessionKey, true);
            }
        }


        public void logOutFromNorrora()
        {
            if (this.sessionExists())
            {
                log.DebugFormat("Logging out from Norrora, session key {0}", this.sessionKey);
                // This sets the value to null instead of removing the key; the check treats null
                // as not authenticated.
                this.httpSession[this.sessionKey] = null;
            }
        }
    }
}
