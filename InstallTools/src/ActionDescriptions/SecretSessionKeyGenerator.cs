/*
 * Produces a random secret as 40 bytes from the cryptographic random number generator, returned as
 * Base64 text.
 */
using System;
using System.Security.Cryptography;

namespace InstallTools.ActionDescriptions
{
    public class SecretSessionKeyGenerator
    {
        private const int KEY_SIZE = 40;

        public static string generateKey()
        {
            return new SecretSessionKeyGenerator().generate();
        }

        internal string generate()
        {
            var bytes = new byte[KEY_SIZE];
            var generator = new RNGCryptoServiceProvider();
            generator.GetBytes(bytes);
            // 40 bytes encode to 56 Base64 characters ending in "==" padding, because 40 leaves a
            // remainder of 1 when divided by 3.
            return Convert.ToBase64String(bytes);
        }

    
    }
}
