using System.Linq;

namespace Norrora.IIS.Settings
{
    /// <summary>
    /// Provider of Norrora MFA settings.
    /// </summary>
    public interface INorroraSettingsProvider
    {
        /// <summary>
        /// Load settings from web.config file
        /// </summary>
        NorroraApplicationSettings LoadSettings();
    }
}
