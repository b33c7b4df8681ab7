/*
 * Builds the SDK two-factor client from settings that are reloaded on every create call. It picks
 * the constructor by whether an API URL is configured and can attach a log4net request logger.
 */
using Norrora.IIS.Settings;
using Norrora.Sdk.Core.Logging;
using Norrora.Sdk.TwoFactor;

namespace Norrora.IIS.MFA
{
    /// <summary>
    /// Default factory that creates instance of Norrora class that handles MFA process
    /// </summary>
    public class DefaultNorrora2FAFactory : Norrora2FAFactory
    {
        /// <summary>
        /// Must be set before create is called, because create dereferences it without a null
        /// check.
        /// </summary>
        public INorroraSettingsProvider NorroraSettingsProvider { get; set; }

        public INorrora create()
        {
            NorroraApplicationSettings settings = this.NorroraSettingsProvider.LoadSettings();
            Norrora.Sdk.TwoFactor.Norrora norrora2fa;

            // A null or empty ApiUrl selects the constructor without a URL argument; any other
            // value is passed through.
            if (string.IsNullOrEmpty(settings.ApiUrl))
            {
                norrora2fa = new Norrora.Sdk.TwoFactor.Norrora(
                    settings.SystemToken,
                    settings.SecretKey,
                    settings.ProxyHost,
                    settings.ProxyPort,
                    settings.ProxyUser,
                    settings.ProxyPassword,
                    settings.ProxyMode
                );
            }
            else
            {
                norrora2fa = new Norrora.Sdk.TwoFactor.Norrora(
                    settings.SystemToken,
                    settings.SecretKey,
                    settings.ApiUrl,
                    settings.ProxyHost,
                    settings.ProxyPort,
                    settings.ProxyUser,
                    settings.ProxyPassword,
                    settings.ProxyMode
                );
            }

            // Request logging through log4net is attached only when DebugNorroraRequests is on.
            if (settings.DebugNorroraRequests)
            {
                norrora2fa.Logger = new NorroraLogger();
            }

            // Each call builds and returns a new instance.
            return norrora2fa;
        }
    }
}
