using System;
using Norrora.Sdk.Core.Exception;

namespace Norrora.IIS.MFA
{
    /// <summary>
    /// Exception thrown in case of user cancellation of Norrora action.
    /// </summary>
    public class NorroraCallbackCanceledException : CallbackException
    {
        /// <summary>
        /// Thrown for a cancelled callback; the message carries the callback state value.
        /// </summary>
        public NorroraCallbackCanceledException(String message) : base(message)
        {
        }
    }
}
