using System;

namespace Norrora.IIS.User
{
    /// <summary>
    /// Provider for <code>UserData</code>
    /// </summary>
    public interface IUserDataProvider
    {
        /// <summary>
        /// Looks up UserData for the given user name.
        /// </summary>
        UserData get(String user);
    }
}
