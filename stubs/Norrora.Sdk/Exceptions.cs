// Replacement for the exceptions of the vendor's Norrora SDK client library (Norrora.Sdk.Core.Exception).
namespace Norrora.Sdk.Core.Exception
{
    public class NorroraException : System.Exception
    {
        public NorroraException(string message) : base(message)
        {
        }

        /// <summary>
        /// Thrown when the system token or the secret key is missing.
        /// </summary>
        public class ConfigurationException : NorroraException
        {
            public ConfigurationException(string message) : base(message)
            {
            }
        }
    }

    public class CallbackException : NorroraException
    {
        public CallbackException(string message) : base(message)
        {
        }
    }

    public class UserBypassedException : NorroraException
    {
        public UserBypassedException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown when the API can not be reached.
    /// </summary>
    public class ConnectionException : NorroraException
    {
        public ConnectionException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// An error answer of the API, carrying the service's message.
    /// </summary>
    public class APIException : NorroraException
    {
        public APIException(string message) : base(message)
        {
        }

        public class InvalidSignatureException : APIException
        {
            public InvalidSignatureException(string message) : base(message)
            {
            }
        }

        public class InvalidCoreResponseHttpStatus : APIException
        {
            public InvalidCoreResponseHttpStatus(string message) : base(message)
            {
            }
        }
    }
}
