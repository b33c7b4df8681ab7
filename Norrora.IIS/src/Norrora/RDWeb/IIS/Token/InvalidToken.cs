/*
 * Raised when a token is null, malformed or fails its signature check.
 */
using System;

namespace Norrora.RDWeb.IIS.Token
{
    public class InvalidToken : Exception
    {
        public InvalidToken(string message) : base(message)
        {
        }
    }
}
