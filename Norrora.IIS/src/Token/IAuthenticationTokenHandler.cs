using System;
using System.Linq;

namespace Norrora.IIS.Token
{
    /// <summary>
    /// An authentication token combines token lifetime and custom payload information.
    /// </summary>
    public interface IAuthenticationTokenHandler
    {
        /// <summary>
        /// Gets payload information from the authentication token.
        /// </summary>
        /// <param name="tokenInput">an authentication token. String must not be empty</param>
        /// <exception cref="ArgumentException">When tokenInput is null, empty or blank.</exception>
        /// <exception cref="Norrora.RDWeb.IIS.Token.InvalidToken">When signature check has failed or input string has illegal format.</exception>
        /// <exception cref="ExpiredToken">When TokenLifeTimeManager manager has passed token as expired.</exception>
        string getPayload(String tokenInput);

        /// <summary>
        /// Creates an authentication token for given payload.
        /// </summary>
        /// <remarks>Result of this method is an input for getPayload method!</remarks>
        string createTokenForPayload(String payload);
    }
}
