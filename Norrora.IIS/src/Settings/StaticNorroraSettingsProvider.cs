/*
 * Returns the settings object given at construction, the same instance on every call, so changes
 * made to that object reach all callers.
 */
namespace Norrora.IIS.Settings
{
    /**
     * Provides configuration based on application static settings
     */
    public class StaticNorroraSettingsProvider : INorroraSettingsProvider
    {

        private NorroraApplicationSettings staticSettings;

        public StaticNorroraSettingsProvider(NorroraApplicationSettings settings)
        {
            staticSettings = settings;
        }

        public NorroraApplicationSettings LoadSettings()
        {
            return staticSettings;
        }
    }
}
