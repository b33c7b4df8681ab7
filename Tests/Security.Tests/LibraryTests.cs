/*
 * Unit tests for the library pieces the modules build on. They cover the chain of checks that
 * decides whether a request needs the second factor, settings read from the registry and their
 * defaults, and user-name normalisation. They also cover stripping callback parameters from a URL,
 * second-factor state kept in the session, and the API client factory run against ApiStandIn.
 * Registry values are written through writeSettings under the shared OWA key, so each test first
 * rewrites the key it reads.
 */
using System;
using System.Collections.Generic;
using Norrora.IIS.HttpContext;
using Norrora.IIS.MFA;
using Norrora.IIS.Settings;
using Norrora.IIS.User;
using Norrora.IIS.Utils;
using Norrora.Sdk.Core.Exception;
using NorroraApi;
using Xunit;

namespace Security.Tests
{
    public class LibraryTests : RegistryTest
    {
        /// <summary>
        /// Check double that counts its calls and returns a fixed answer, used to see how far the
        /// chain runs.
        /// </summary>
        private class Counting : IHttpContextRequiresNorroraChecker
        {
            public bool Answer;
            public int Calls;
            public override bool requiresNorroraAuthentication(System.Web.HttpContextBase context)
            {
                Calls++;
                return Answer;
            }
        }

        [Fact]
        public void ChecksChainStopsAtFirstFalse()
        {
            var context = new FakeContext(new FakeRequest("http://host/owa/"), "CORP\\alice");
            var last = new Counting { Answer = true };
            var checker = new NorroraAuthenticationRequiredChecker
            {
                NorroraAuthenticationRequiredCheckers = new List<IHttpContextRequiresNorroraChecker> { new Counting { Answer = false }, last }
            };
            // A false first check ends the chain without calling the second one, so the checks
            // combine as a short-circuit AND.
            Assert.False(checker.needsNorroraAuthentication(context));
            Assert.Equal(0, last.Calls);
            // An empty list of checks is expected to require authentication.
            Assert.True(new NorroraAuthenticationRequiredChecker { NorroraAuthenticationRequiredCheckers = new List<IHttpContextRequiresNorroraChecker>() }.needsNorroraAuthentication(context));
        }

        [Fact]
        public void DefaultChecksNeedASignedInUserOutsideTheAddOnPages()
        {
            var checker = new NorroraAuthenticationRequiredChecker();
            // With the default checks, a signed-in user on an ordinary page needs the second
            // factor. An anonymous request does not, and neither does the login page under
            // rdweb/norrora.
            Assert.True(checker.needsNorroraAuthentication(new FakeContext(new FakeRequest("http://host/owa/"), "CORP\\alice")));
            Assert.False(checker.needsNorroraAuthentication(new FakeContext(new FakeRequest("http://host/owa/"))));
            Assert.False(checker.needsNorroraAuthentication(new FakeContext(new FakeRequest("http://host/owa/rdweb/norrora/login.aspx"), "CORP\\alice")));
        }

        [Fact]
        public void RegistrySettingsAreRead()
        {
            // sendUPN is written as an int and authCookieLifeDuration as a string, so the reader
            // has to accept both value kinds. FailMode Deny is expected to read as
            // BlockWhenAuthenticationFails.
            writeSettings(OWA_KEY, "SystemToken", "token", "SecretKey", "key", "FailMode", "Deny", "NorroraApiServer", "http://127.0.0.1:1",
                "DebugRequests", "true", "sendUPN", 1, "authCookieLifeDuration", "60", "secretSessionKey", "session", "Modules", "owa");
            // Proxy values live under the separate key named by proxyRegistry. That key is deleted
            // right after loading so that later tests see no proxy.
            writeSettings(WindowsRegistryBasedNorroraSettingsProvider.proxyRegistry, "ProxyHost", "proxy", "ProxyPort", 3128);
            var settings = new WindowsRegistryBasedNorroraSettingsProvider { BaseRegistryPath = OWA_KEY }.LoadSettings();
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(WindowsRegistryBasedNorroraSettingsProvider.proxyRegistry, false);

            Assert.Equal(("token", "key", true, "http://127.0.0.1:1", true, true), (settings.SystemToken, settings.SecretKey, settings.BlockWhenAuthenticationFails, settings.ApiUrl, settings.DebugNorroraRequests, settings.SendUPNAsUserName));
            Assert.Equal((60, "session", "owa", "proxy", 3128), (settings.AuthCookieLifeDurationSec, settings.SessionSecretKey, settings.Modules, settings.ProxyHost, settings.ProxyPort));
        }

        [Fact]
        public void MissingRegistrySettingsGiveDefaults()
        {
            // FailMode safe reads as not blocking, and an unparsable cookie lifetime falls back to
            // 28800. Values that are absent default to empty strings, "owa,ecp" for Modules and
            // false for sendUPN.
            writeSettings(OWA_KEY, "FailMode", "safe", "authCookieLifeDuration", "not a number");
            var settings = new WindowsRegistryBasedNorroraSettingsProvider { BaseRegistryPath = OWA_KEY }.LoadSettings();
            Assert.Equal(("", false, "owa,ecp", 28800, false), (settings.SystemToken, settings.BlockWhenAuthenticationFails, settings.Modules, settings.AuthCookieLifeDurationSec, settings.SendUPNAsUserName));
            // A registry path that does not exist still loads, giving an empty ApiUrl.
            Assert.Equal("", new WindowsRegistryBasedNorroraSettingsProvider { BaseRegistryPath = @"SOFTWARE\Norrora\None" }.LoadSettings().ApiUrl);
        }

        [Fact]
        public void UserNamesAreNormalised()
        {
            var strategy = new DomainNameBasedNormalisationStrategy();
            // Down-level, UPN and bare forms of a name all reduce to the bare account name.
            Assert.Equal(new[] { "jdoe", "jdoe", "jdoe" }, new[] { strategy.normalise("CORP\\jdoe"), strategy.normalise("jdoe@corp.example"), strategy.normalise("jdoe") });
        }

        [Fact]
        public void CallbackParametersAreRemovedFromUrl()
        {
            // Only norroraToken and norroraState are dropped, and other parameters such as a=1 are
            // kept.
            var url = NorroraCallbackUrlParams.removeFrom(new Uri("http://host/owa/?a=1&norroraToken=t&norroraState=ok"));
            Assert.Equal("http://host/owa/?a=1", url.ToString());
        }

        [Fact]
        public void SessionStateRemembersSecondFactor()
        {
            var context = new FakeContext(new FakeRequest("http://host/owa/"), "alice");
            // The session key is "authenticatedWithNorrora" followed by SessionSuffix; A1 gives
            // authenticatedWithNorroraA1. Factories with different suffixes therefore keep
            // separate flags.
            var state = new HttpSessionBasedNorroraStateFactory { SessionSuffix = "A1" }.create(context);
            Assert.False(state.isAuthenticatedWithNorrora());
            state.setAuthenticatedWithNorrora();
            Assert.True(state.isAuthenticatedWithNorrora());
            Assert.True((bool)context.Session["authenticatedWithNorroraA1"]);
            // A second factory with the same suffix reads the same session flag, so
            // WasNotAuthenticatedWithNorrora treats the user as already done.
            Assert.False(new WasNotAuthenticatedWithNorrora { NorroraStateFactory = new HttpSessionBasedNorroraStateFactory { SessionSuffix = "A1" } }.requiresNorroraAuthentication(context));
            state.logOutFromNorrora();
            Assert.False(state.isAuthenticatedWithNorrora());
            // State built from null reports not authenticated rather than throwing.
            Assert.False(new NorroraState(null).isAuthenticatedWithNorrora());
        }

        [Fact]
        public void ClientFromRegistrySettingsGetsPromptUrl()
        {
            // API fixture that accepts this token and key and treats the user named "bypassed" as
            // bypassed.
            var api = new ApiStandIn(freePort(), "token", "key", new[] { "bypassed" });
            api.Start();
            try
            {
                writeSettings(OWA_KEY, "SystemToken", "token", "SecretKey", "key", "NorroraApiServer", api.Url);
                var factory = new DefaultNorrora2FAFactory { NorroraSettingsProvider = new WindowsRegistryBasedNorroraSettingsProvider { BaseRegistryPath = OWA_KEY } };
                // A working client returns a URL under the API's prompt/ path.
                var url = factory.create().Auth(new Norrora.Sdk.TwoFactor.AuthenticationParameters { Username = "CORP\\alice", CallbackUrl = "http://host/owa/" });
                Assert.StartsWith(api.Url + "prompt/", url);
                Assert.Throws<UserBypassedException>(() => factory.create().Auth(new Norrora.Sdk.TwoFactor.AuthenticationParameters { Username = "bypassed" }));

                // Every create() reads the registry again, so rewriting the key between calls is
                // enough to change the credentials. A wrong secret key and an unknown system token
                // each surface as a NorroraException that ExceptionUtils can classify.
                writeSettings(OWA_KEY, "SystemToken", "token", "SecretKey", "wrong", "NorroraApiServer", api.Url);
                Assert.True(ExceptionUtils.isInvalidSecretKeyException(Assert.ThrowsAny<NorroraException>(() => factory.create().Auth(new Norrora.Sdk.TwoFactor.AuthenticationParameters()))));
                writeSettings(OWA_KEY, "SystemToken", "other", "SecretKey", "key", "NorroraApiServer", api.Url);
                Assert.True(ExceptionUtils.isInvalidSystemTokenException(Assert.ThrowsAny<NorroraException>(() => factory.create().Auth(new Norrora.Sdk.TwoFactor.AuthenticationParameters()))));
                writeSettings(OWA_KEY, "NorroraApiServer", api.Url);
                // With no token or key in the registry, create itself throws
                // ConfigurationException before any request is sent.
                Assert.Throws<NorroraException.ConfigurationException>(() => factory.create());
            }
            finally
            {
                api.Stop();
            }
        }
    }
}
