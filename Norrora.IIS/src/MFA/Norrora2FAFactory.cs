using Norrora.Sdk.TwoFactor;
namespace Norrora.IIS.MFA
{
    /// <summary>
    /// Factory for preparing instance of Norrora class used in two factor authentication process.
    /// </summary>
    public interface Norrora2FAFactory
    {
        /// <summary>
        /// Creates instance of Norrora class used in two factor authentication process.
        /// </summary>
        INorrora create();
    }
}
