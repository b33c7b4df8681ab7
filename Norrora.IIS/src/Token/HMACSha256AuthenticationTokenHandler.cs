/*
 * Creates and verifies signed tokens of the form base64(payload)|timestamp|MAC. The MAC is the
 * Base64 HMAC-SHA256 of the first two parts, keyed with the UTF-8 bytes of Key. The timestamp
 * comes from TokenLifeTimeManager, which must be set before either public method is used.
 * getPayload checks the signature first and the age second, then returns the decoded payload.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Norrora.IIS.Token
{

    public class HMACSha256AuthenticationTokenHandler : IAuthenticationTokenHandler
    {
        public string Key
        {
            get => Encoding.UTF8.GetString(keyInBytes);
            set
            {
                keyInBytes = Encoding.UTF8.GetBytes(value);
            }
        }

        public ITokenLifeTimeManager TokenLifeTimeManager { get; set; }

        /// <summary>
        /// The delimiter must not occur in Base64 text or in the timestamp, or getPayload will
        /// split a genuine token into more than three parts. The default pipe meets both
        /// conditions.
        /// </summary>
        public char Delimiter { get; set; } = '|';

        private byte[] keyInBytes = new byte[1];

        public string createTokenForPayload(string input)
        {

            string payloadInBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(input));

            // Base64-encoding the payload keeps any delimiter characters inside it from breaking
            // the three-part layout.
            string cleanTicket = string.Format("{0}{1}{2}", payloadInBase64, Delimiter, TokenLifeTimeManager.getForNewCookie());

            string mac = computeMAC(cleanTicket);

            return string.Format("{0}{1}{2}", cleanTicket, Delimiter, mac);
        }

        private string computeMAC(string cleanInput)
        {
            using (HMACSHA256 hmac = new HMACSHA256(keyInBytes))
            {
                byte[] hashMessage = stringToBytesArray(cleanInput);
                return bytesToBase64String(hmac.ComputeHash(hashMessage));
            }
        }

        /// <summary>
        /// Compares every character whatever the first difference, so the time taken does not tell
        /// how much of a signature matches.
        /// </summary>
        private static bool fixedTimeEquals(string left, string right)
        {
            int difference = left.Length ^ right.Length;
            for (int i = 0; i < left.Length && i < right.Length; i++)
            {
                difference |= left[i] ^ right[i];
            }
            return difference == 0;
        }

        private string bytesToBase64String(byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }

        private static byte[] stringToBytesArray(string cleanCookieValue)
        {
            return Encoding.UTF8.GetBytes(cleanCookieValue);
        }

        public string getPayload(string token)
        {
            if (token == null)
            {
                throw new Norrora.RDWeb.IIS.Token.InvalidToken("Token is null");
            }

            string[] separated = token.Split(Delimiter);

            if (separated.Length != 3)
            {
                throw new Norrora.RDWeb.IIS.Token.InvalidToken("Token format is invalid");
            }


            var payloadInBase64 = separated[0];
            var timestamp = separated[1];
            var mac = separated[2];

            // Because the signature is verified before the age, a tampered token raises
            // InvalidToken even when its timestamp is also stale.
            if (!fixedTimeEquals(computeMAC(payloadInBase64 + Delimiter + timestamp), mac))
            {
                throw new Norrora.RDWeb.IIS.Token.InvalidToken("Token content and signature does not match");
            }

            if (!TokenLifeTimeManager.isValid(timestamp))
            {
                throw new ExpiredToken();
            }
            // This decode only sees text that was encoded with the same key, since the MAC has
            // already matched.
            return Encoding.UTF8.GetString(Convert.FromBase64String(payloadInBase64));
        }

    }
}
