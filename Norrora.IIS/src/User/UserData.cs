/*
 * Holds a user's Norrora username, email and SID, which can be set after construction only within
 * this assembly. The constructor turns null arguments into empty strings.
 */
namespace Norrora.IIS.User
{
    public class UserData
    {
        public string Email { get; internal set; }

        public string NorroraUsername { get; internal set; }

        public string SID { get; internal set; }

        public UserData(string norroraUsername, string email, string SID)
        {
            this.NorroraUsername = norroraUsername ?? "";
            this.Email = email ?? "";
            this.SID = SID ?? "";
        }
    }
}
