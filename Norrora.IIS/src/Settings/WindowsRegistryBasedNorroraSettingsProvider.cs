/*
 * Builds a NorroraApplicationSettings from two HKLM keys. The key at BaseRegistryPath supplies the
 * token, secret keys, fail mode, API server, UPN flag, timeouts, modules and proxy mode. A fixed
 * proxy key supplies the proxy host, port and credentials. Every value has a fallback: string
 * reads default to empty or fixed text, the numeric helpers swallow parse errors and return the
 * class default, and the flag parsers turn unknown text into false. Missing secrets only produce
 * log warnings, and the settings object is still returned.
 */
using System;
using log4net;
using Microsoft.Win32;

namespace Norrora.IIS.Settings
{
    /// <summary>
    /// Settings are read again from HKLM on every LoadSettings call, so registry edits apply
    /// without a restart.
    /// </summary>
    public class WindowsRegistryBasedNorroraSettingsProvider : INorroraSettingsProvider
    {
        /// <summary>
        /// This is a path relative to HKLM. It is static and public, so changing it affects every
        /// provider instance.
        /// </summary>
        public static string proxyRegistry = "SOFTWARE\\Norrora\\NorroraProxySettings";
        public string baseRegistryPath;

        private ILog log = LogManager.GetLogger(typeof(WindowsRegistryBasedNorroraSettingsProvider));

        /// <summary>
        /// This is the main key's path relative to HKLM.
        /// </summary>
        public string BaseRegistryPath
        {
            get
            {
                return baseRegistryPath;
            }
            set
            {
                baseRegistryPath = value;
            }
        }

        public NorroraApplicationSettings LoadSettings()
        {
            // These three start as empty strings so they are non-null even when the main key is
            // absent, which is what the final check looks at.
            NorroraApplicationSettings result = new NorroraApplicationSettings()
            {
                SystemToken = "",
                SecretKey = "",
                ApiUrl = ""
            };

            // With no main key, the empty strings and class defaults remain and a warning is
            // logged.
            using (var keyHandle = Registry.LocalMachine.OpenSubKey(BaseRegistryPath))
            {
                if (keyHandle != null)
                {
                    // GetValue returns the given default when the value is missing, and ToString
                    // turns any stored type into text, for example a DWORD 5 into "5".
                    result.SystemToken = keyHandle.GetValue("SystemToken", "").ToString();
                    result.SecretKey = keyHandle.GetValue("SecretKey", "").ToString();
                    // For example, FailMode "Secure" gives true, while an empty or missing value
                    // gives false.
                    result.BlockWhenAuthenticationFails = parseFailMode(keyHandle.GetValue("FailMode", "").ToString());
                    result.ApiUrl = keyHandle.GetValue("NorroraApiServer", "https://api.example").ToString();
                    result.DebugNorroraRequests = parseDebugNorroraRequest(keyHandle.GetValue("DebugRequests", "").ToString());
                    result.SendUPNAsUserName = getSendUPNAsUsernameSetting(keyHandle);
                    // The current class default (28800) is passed in, so a missing or unparsable
                    // value keeps it.
                    result.AuthCookieLifeDurationSec = getCookieLifeDuration(keyHandle, result.AuthCookieLifeDurationSec);
                    // The registry holds seconds and the helper returns milliseconds, for example
                    // 30 becomes 30000.
                    result.MaxWaitTimeForNorroraAuthenticationMs = getMaxRequestTimeout(keyHandle, result.MaxWaitTimeForNorroraAuthenticationMs);
                    result.SessionSecretKey = getSecretSessionKey(keyHandle);
                    // Modules is kept as raw comma-separated text. Without a value, it becomes the
                    // two-entry default list.
                    result.Modules = keyHandle.GetValue("Modules", "owa,ecp").ToString();
                    // The unboxing casts need DWORD values; a string value throws an
                    // InvalidCastException out of LoadSettings.
                    result.ProxyMode = (int)keyHandle.GetValue("ProxyMode", 0);
                }
                else
                {
                    log.Warn("Can not read norrora settings from a registry (main key does not exists)");
                }
            }
            
            // Proxy values come from a fixed key, independent of the base path.
            using (var proxyKeyHandle = Registry.LocalMachine.OpenSubKey(proxyRegistry))
            {
                // Without the proxy key, the proxy strings stay null and the port stays 0.
                if (proxyKeyHandle != null)
                {
                    result.ProxyHost = proxyKeyHandle.GetValue("ProxyHost", "").ToString();
                    // Like ProxyMode, this unboxing cast needs a DWORD value.
                    result.ProxyPort = (int)proxyKeyHandle.GetValue("ProxyPort", 0);
                    result.ProxyUser = proxyKeyHandle.GetValue("ProxyUsername", "").ToString();
                    result.ProxyPassword = proxyKeyHandle.GetValue("ProxyPassword", "").ToString();
                }
            }
            // This runs even when the main key was missing, so in that case both warnings are
            // logged.
            checkConfigAndLogWarningsIfNeccessary(result);
            return result;
        }


        /// <summary>
        /// The cast fails for a non-string value. That error is caught and logged, and the method
        /// returns an empty string.
        /// </summary>
        private string getSecretStorageKey(RegistryKey keyHandle)
        {
            string keyValue = "";
            try
            {
                string SecretStorageKeyRegistryKey = "secretStorageKey";
                keyValue = (string)keyHandle.GetValue(SecretStorageKeyRegistryKey, "");
                if (string.IsNullOrWhiteSpace(keyValue))
                {
                    log.Error("Secret storage key is empty, please generate one and put it under secretStorageKey in registry");
                }
            }
            catch (Exception e)
            {
                log.Error("Getting secretStorageKey failed", e);
            }

            return keyValue;

        }

        /// <summary>
        /// A missing or empty value is logged and returned as an empty string, which then becomes
        /// the HMAC key.
        /// </summary>
        private string getSecretSessionKey(RegistryKey keyHandle)
        {
            var keyValue = "";
            try
            {
                string secretKeyForNorroraSessionCookie = "secretSessionKey";
                // A non-string value, such as a DWORD, makes the cast throw. The catch below then
                // logs a warning, and keyValue stays empty.
                keyValue = (string)keyHandle.GetValue(secretKeyForNorroraSessionCookie, "");
                if (string.IsNullOrWhiteSpace(keyValue))
                {
                    log.Error("Invalid secret session key");
                }
                else
                {
                    // Only the length is logged, never the key itself.
                    log.DebugFormat("Read secret session key with {0} characters", keyValue.Length);
                }

            }
            catch (Exception e)
            {
                log.Warn("Getting secretSessionKey failed", e);
            }

            return keyValue;
        }

        private int getMaxRequestTimeout(RegistryKey registryKey, int defaultValue)
        {
            try
            {
                // A missing value gives null, so ToString throws and the default is returned.
                // UInt32.Parse also rejects negative text such as "-5", which falls back to the
                // default too.
                return ((int)UInt32.Parse(registryKey.GetValue("maxNorroraAuthWaitTime").ToString())) * 1000;
            }
            catch (Exception) { }
            return defaultValue;
        }

        /// <summary>
        /// Any missing or unparsable value returns the default; values above int.MaxValue wrap
        /// negative and so turn expiry off.
        /// </summary>
        private int getCookieLifeDuration(RegistryKey registryKey, int defaultValue)
        {
            try
            {
                // For example, "3600" gives 3600 seconds, while "abc" or a missing value gives the
                // default.
                return (int)UInt32.Parse(registryKey.GetValue("authCookieLifeDuration").ToString());
            }
            catch (Exception) { }
            return defaultValue;

        }

        /// <summary>
        /// Only 1 enables this; any other value leaves it off, with a warning unless it is 0.
        /// </summary>
        private bool getSendUPNAsUsernameSetting(RegistryKey keyHandle)
        {
            // The unboxing cast needs a DWORD value, and this call is not inside a try, so a
            // string value throws out of LoadSettings.
            int sendUPNvalue = (int)keyHandle.GetValue("sendUPN", 0);
            if (sendUPNvalue == 1)
            {
                return true;
            }

            if (sendUPNvalue != 0 && sendUPNvalue != 1)
            {
                log.Warn("Send UPN has invalid value it should be 0 (do not send UPN as username) or 1 (send UPN as user name)");
            }
            return false;
        }

        private bool parseDebugNorroraRequest(string v)
        {
            return parseBoolean(v, false);
        }

        /// <summary>
        /// Accepts "true" or "false" in any case; anything else gives false.
        /// </summary>
        private bool parseBoolean(string v, bool defaultValue = false)
        {
            bool result;
            // bool.TryParse also ignores surrounding whitespace, so " TRUE " gives true.
            if (bool.TryParse(v, out result))
            {
                return result;
            }
            return false;
        }

        /// <summary>
        /// Case-insensitive; unknown or empty values fall back to not blocking.
        /// </summary>
        private bool parseFailMode(string failMode)
        {
            // For example, "DENY" gives true, and "" or "off" gives false.
            switch (failMode.ToLower())
            {
                case "bypass":
                case "safe":
                    return false;
                case "deny":
                case "secure":
                    return true;
                default:
                    return false;
            }
        }

        private void checkConfigAndLogWarningsIfNeccessary(NorroraApplicationSettings result)
        {
            // IsNullOrEmpty lets a whitespace-only value through without a warning.
            if (string.IsNullOrEmpty(result.SecretKey))
            {
                log.Warn("Secret key is empty");
            }

            if (string.IsNullOrEmpty(result.SystemToken))
            {
                log.Warn("System token is empty");
            }
        }
    }
}
