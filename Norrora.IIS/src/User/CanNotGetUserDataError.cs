/*
 * Reports that no Norrora username could be derived for a login.
 */
using Norrora.Sdk.Core.Exception;

namespace Norrora.IIS.User
{
    public class CanNotGetUserDataError : NorroraException
    {
        public CanNotGetUserDataError(string message) : base(message)
        {
        }
    }
}
