/*
 * Tests HMACSha256AuthenticationTokenHandler. A token made for a payload gives that payload back
 * under the same key. A changed payload, a different key, a malformed token or null throws
 * InvalidToken, and expiry is decided by the injected ITokenLifeTimeManager.
 */
using Norrora.IIS.Token;
using Norrora.RDWeb.IIS.Token;
using Xunit;

namespace Security.Tests
{
    public class TokenTests
    {
        private static HMACSha256AuthenticationTokenHandler handler(ITokenLifeTimeManager lifeTime, string key = "session key")
        {
            return new HMACSha256AuthenticationTokenHandler { Key = key, TokenLifeTimeManager = lifeTime };
        }

        [Fact]
        public void TokenRoundTripsItsPayload()
        {
            var token = handler(new TokenLifeTimeManager()).createTokenForPayload("alice|norroraExchange");
            Assert.Equal("alice|norroraExchange", handler(new TokenLifeTimeManager()).getPayload(token));
        }

        [Fact]
        public void TamperedTokenOrOtherKeyIsRejected()
        {
            var token = handler(new TokenLifeTimeManager()).createTokenForPayload("alice|norroraExchange");
            var parts = token.Split('|');
            // The forged token puts another Base64 payload in the first of the three |-separated
            // parts and keeps the other two unchanged, so it must fail verification.
            var forged = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("mallory|norroraExchange")) + "|" + parts[1] + "|" + parts[2];
            Assert.Throws<InvalidToken>(() => handler(new TokenLifeTimeManager()).getPayload(forged));
            Assert.Throws<InvalidToken>(() => handler(new TokenLifeTimeManager(), "other key").getPayload(token));
            Assert.Throws<InvalidToken>(() => handler(new TokenLifeTimeManager()).getPayload("no delimiters"));
            Assert.Throws<InvalidToken>(() => handler(new TokenLifeTimeManager()).getPayload(null));
        }

        [Fact]
        public void ExpiredTokenIsRejectedUnlessLifetimeIsOff()
        {
            // A negative lifetime makes a new token already expired, so it throws ExpiredToken.
            // AlwaysValidTokenLifeTimeManager still accepts the same token, which shows expiry
            // comes only from the lifetime manager. An unparsable time reads as invalid rather
            // than throwing.
            var old = new TokenLifeTimeManager { TokenLifeTimeInSeconds = -60 };
            var token = handler(old).createTokenForPayload("alice");
            Assert.Throws<ExpiredToken>(() => handler(old).getPayload(token));
            Assert.Equal("alice", handler(new AlwaysValidTokenLifeTimeManager()).getPayload(token));
            Assert.False(new TokenLifeTimeManager().isValid("not a time"));
        }
    }
}
