/*
 * Builds a cookie-backed Norrora state for each request. It hands the state the configured cookie
 * name and a newly made HMAC token handler keyed with the session secret from the settings.
 * Settings are reloaded on every create call, so changed settings apply from the next request.
 * CookieName and SettingsProvider must be set before create is used.
 */
using System.Web;
using Norrora.IIS.Settings;
using Norrora.IIS.Token;
using log4net;

namespace Norrora.IIS.MFA
{
    public class CookieBasedNorroraStateFactory : INorroraStateFactory
    {
        private static ILog log = LogManager.GetLogger(typeof(CookieBasedNorroraStateFactory));

        public string CookieName { get; set; }

        public INorroraSettingsProvider SettingsProvider { get; set; }

        public INorroraState create(HttpContextBase httpContext)
        {
            log.Debug("Creating norrora state");
            var settings = SettingsProvider.LoadSettings();
            log.DebugFormat("Settings: {0}", settings);
            return new CookieBasedState(httpContext)
            {
                CookieName = this.CookieName,
                AuthenticationTokenHandler = createAuthenticationTokenHandler(settings)
            };
        }

        private static IAuthenticationTokenHandler createAuthenticationTokenHandler(NorroraApplicationSettings settings)
        {
            log.DebugFormat("Creating token handler, auth token life time: {0}s", settings.AuthCookieLifeDurationSec);
            HMACSha256AuthenticationTokenHandler tokenHandler = new HMACSha256AuthenticationTokenHandler()
            {
                Key = settings.SessionSecretKey
            };
            // A positive lifetime limits tokens to that many seconds; for example, 3600 makes a
            // token older than one hour invalid. Zero or a negative value gives tokens with no age
            // limit.
            if (settings.AuthCookieLifeDurationSec > 0)
            {
                tokenHandler.TokenLifeTimeManager = new TokenLifeTimeManager
                {
                    TokenLifeTimeInSeconds = settings.AuthCookieLifeDurationSec
                };
            }
            else
            {
                log.DebugFormat("Auth cookie duration is: {0}s, setting non limited lifetime of a cookie",
                    settings.AuthCookieLifeDurationSec);
                tokenHandler.TokenLifeTimeManager = new AlwaysValidTokenLifeTimeManager();
            }

            return tokenHandler;
        }
    }
}
