/*
 * Sends the app/init request of the two-factor SDK to its core service. The constructor wires a
 * registry-backed settings provider, rooted at BASE_REGISTRY_PATH, into the default factory.
 * PerformAppInitRequestToCore builds its own client straight from its arguments and does not use
 * that factory.
 */
using Norrora.IIS.MFA;
using Norrora.IIS.Settings;
using Norrora.Sdk.TwoFactor;
using Norrora.Sdk.TwoFactor.API;
using System;
using System.DirectoryServices;
using System.Xml.XPath;
using log4net;
using Norrora.Sdk.Core;
using Norrora.Sdk.Core.Security.Signature;
using Norrora.Sdk.Core.Web;


namespace InstallTools.ActionDescriptions
{
    public class CheckApplicationOperation : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CheckApplicationOperation));

        internal static readonly string BASE_REGISTRY_PATH = "SOFTWARE\\Norrora\\OWA";

		public Norrora2FAFactory NorroraFactory { get; set; }
		public INorroraSettingsProvider SettingsProvider { get; set; }

		public CheckApplicationOperation()
        {
			SettingsProvider = new WindowsRegistryBasedNorroraSettingsProvider() { BaseRegistryPath = BASE_REGISTRY_PATH };
			NorroraFactory = new DefaultNorrora2FAFactory() { NorroraSettingsProvider = SettingsProvider };
		}

        public void PerformAppInitRequestToCore(string token, string key, string failmode, string api)
        {
            try
            {
                // The client gets token, key and api, with empty strings and zeros in its other
                // slots; false.ToString() passes the text "False" to AppInit.
                var apiMethod = new AppInit(new Norrora.Sdk.TwoFactor.Norrora(token, key, api, "", 0, "", "", 0), "1.2.0", failmode, false.ToString(), token, key);
                log.Info("Performing app/init request");
                apiMethod.Perform();
            }
            catch (Exception e)
            {
                // Failures are only logged, so the caller carries on whether or not the request
                // succeeded.
                log.Error("Error occured during app/init request to the Core", e);
            }
        }

        /// <summary>
        /// Holds no resources, so Dispose does nothing; it only lets callers use a using block.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
