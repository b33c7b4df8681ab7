using System;

namespace Norrora.IIS.Token
{
	/**
	 * Manager for the token's life cycle. Namely manager is responsible for:
	 * <ul>
	 * <li>nonce number management - unique number used to differ fresh tokens from tokens already used</li>
	 * <li>expiration controlling - TLM has to check if the token input is not expired</li> 
	 * </ul>
	 */
	public interface ITokenLifeTimeManager
	{
		/**
		 * String with time and nonce (if any).
		 */
		string getForNewCookie();

		/**
		 * Decides if token input is valid for this TLM.
		 * @throws ExpiredToken when token should be discard as expired
		 * @throws InvalidTokenException when input has wrong format
		 */
		bool isValid(String input);
	}
}
