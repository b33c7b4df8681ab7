/*
 * Holds shared constants: the registry root for settings and logging, the state cookie name, and
 * the logoff fragments that modules and checkers match as substrings.
 */
namespace Norrora.OWA
{
    public class ExchangeConnectorConstants
    {
        public ExchangeConnectorConstants()
        {
        }

        internal static readonly string BASE_REGISTRY_PATH = @"SOFTWARE\Norrora\OWA";

        public static readonly string COOKIE_NAME = "norroraExchange";

        public static readonly string OWA_LOGOUT_URL = @"owa/logoff.owa";

        public static readonly string ECP_LOGOUT_URL = @"ecp/logoff";
    }
}
