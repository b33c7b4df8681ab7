/*
 * Classifies SDK exceptions. An invalid-signature exception marks a bad secret key. An
 * APIException whose message equals project error, in any letter case, marks a bad system token.
 */
using Norrora.Sdk.Core.Exception;

namespace Norrora.IIS.Utils
{
    public class ExceptionUtils
    {
        public static bool isInvalidSecretKeyException(NorroraException re)
        {
            return re is Norrora.Sdk.Core.Exception.APIException.InvalidSignatureException;
        }

        public static bool isInvalidSystemTokenException(NorroraException re)
        {
            return re is Norrora.Sdk.Core.Exception.APIException && re.Message.ToLower() == "project error";
        }

    }
}
