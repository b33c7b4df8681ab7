/*
 * Plain settings object that a settings provider fills in. Any property the provider leaves unset
 * keeps the default declared here. ToString gives a one-line summary for logging.
 */
using System;

namespace Norrora.IIS.Settings
{
    /// <summary>
    /// Holds all add-on settings; defaults apply when the registry has no value.
    /// </summary>
    public class NorroraApplicationSettings
    {

        public string SystemToken { get; set; }
        
        public string SecretKey { get; set; }

        public bool BlockWhenAuthenticationFails { get; set; }
        
        public string ApiUrl { get; set; }

        public bool DebugNorroraRequests { get; set; }

        /// <summary>
        /// 600000 ms is ten minutes.
        /// </summary>
        public int MaxWaitTimeForNorroraAuthenticationMs { get; set; } = 600000;

        /// <summary>
        /// Eight hours, 28800 seconds; zero or less means tokens never expire.
        /// </summary>
        public int AuthCookieLifeDurationSec { get; set; } = (int) new TimeSpan(8,0,0).TotalSeconds;

        /// <summary>
        /// Only code in this assembly can set this. The registry provider never assigns it, so it
        /// stays null when settings come from the registry.
        /// </summary>
        public string NorroraAuthPath { get; internal set; }

        public bool SendUPNAsUserName { get; set; }

        /// <summary>
        /// Only code in this assembly can set this. The registry provider copies it from the main
        /// key's secretSessionKey value, or leaves it empty.
        /// </summary>
        public string SessionSecretKey { get; internal set; }

        public string SecretStorageKey { get; set; }

        public string Modules { get; set; }

        public string ProxyHost { get; set; }

        /// <summary>
        /// Stays 0 when the proxy key or its ProxyPort value is absent.
        /// </summary>
        public int ProxyPort { get; set; }

        public string ProxyUser { get; set; }

        public string ProxyPassword { get; set; }

        /// <summary>
        /// Read as a DWORD from the main key, with 0 when the value is missing.
        /// </summary>
        public int ProxyMode { get; set; }

        public override string ToString()
        {
            // The secret key, session key and proxy credentials are left out of this summary. A
            // null Modules prints as empty text, not "null".
            return string.Format("Block when auth fails: {0},  api Url: {1},system token {2}, debug Norrora requests {3}, sendUPN: {4}, maxRequestTimeout: {5}ms, modules: {6}"
                , BlockWhenAuthenticationFails, ApiUrl ?? "null", SystemToken ?? "null", DebugNorroraRequests, SendUPNAsUserName, MaxWaitTimeForNorroraAuthenticationMs, Modules);
        }

    }
}
