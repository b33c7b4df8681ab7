/*
 * Fixed-message callback exception thrown when the callback reports an error.
 */
using Norrora.Sdk.Core.Exception;

namespace Norrora.IIS.MFA
{
    public class NorroraCallbackErrorException : CallbackException
    {
        public NorroraCallbackErrorException() : base("Norrora callback state is error") { }
    }
}
