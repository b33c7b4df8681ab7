/*
 * Signals a token whose signature is valid but whose timestamp the lifetime manager rejects. The
 * protected constructor supports serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Norrora.IIS.Token
{
    [Serializable]
    public class ExpiredToken : Exception
    {
        public ExpiredToken()
        {
        }

        public ExpiredToken(string message) : base(message)
        {
        }

        public ExpiredToken(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected ExpiredToken(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
