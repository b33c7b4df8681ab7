using Norrora.Sdk.TwoFactor;

namespace Norrora.IIS.MFA
{
    /// <summary>
    /// Allows to store information if user was authenticated with Norrora MFA process
    /// </summary>
    public interface INorroraState
    {
        bool isAuthenticatedWithNorrora();

        void logOutFromNorrora();

        void setAuthenticatedWithNorrora();

        void setBypassedByNorrora();
    }
}
