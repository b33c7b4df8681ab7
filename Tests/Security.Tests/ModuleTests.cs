/*
 * The tests drive full requests against a running ApiStandIn. A signed-in user is sent to the
 * prompt, and the prompt redirects back with norroraToken and norroraState. The callback then sets
 * the norroraExchange cookie, which lets later requests through. A Recorder captures which handler
 * event fired, so a null event means the request passed untouched. Each test starts its own API on
 * a free port in the constructor and stops it in Dispose, after writing settings that point at it.
 */
using System;
using System.Net;
using System.Web;
using Norrora.IIS.MFA;
using Norrora.OWA;
using Norrora.OWA.HttpContext;
using Norrora.Sdk.Core.Exception;
using NorroraApi;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The modules' second factor through NorroraExchangeLoginHandler as they create it, against the
    /// API stand-in.
    /// </summary>
    public class ModuleTests : RegistryTest, IDisposable
    {
        /// <summary>
        /// Keeps only the last event and its value; both fields stay null when the handler raises
        /// no event.
        /// </summary>
        private class Recorder : INorroraEventHandler
        {
            public string Event;
            public object Value;
            public void redirectToPrompt(string url) => (Event, Value) = ("prompt", url);
            public void blockDueToException(Exception ex) => (Event, Value) = ("error", ex);
            public void redirectToRequestedPageAfterCallback(Uri requestedUrl) => (Event, Value) = ("back", requestedUrl.ToString());
            public void blockDueToNotADocumentRequest() => (Event, Value) = ("blocked", null);
        }

        private readonly ApiStandIn api = new ApiStandIn(freePort(), "token", "key", new string[0]);

        public ModuleTests()
        {
            api.Start();
            settings(api.Url, "bypass");
        }

        public void Dispose()
        {
            api.Stop();
        }

        /// <summary>
        /// Each call rewrites the whole OWA key, so a test can switch the API URL, fail mode,
        /// enabled modules or system token partway through.
        /// </summary>
        private static void settings(string apiUrl, string failMode, string modules = "owa,ecp", string systemToken = "token")
        {
            writeSettings(OWA_KEY, "SystemToken", systemToken, "SecretKey", "key", "NorroraApiServer", apiUrl, "FailMode", failMode,
                "Modules", modules, "secretSessionKey", "session key");
        }

        /// <summary>
        /// The app type sets the request's application path to /owa or /ecp and is also passed to
        /// the handler. An optional cookie is added to the request as if the browser had sent it.
        /// </summary>
        private static (Recorder recorder, FakeContext context) handle(string url, string user = "CORP\\alice", HttpCookie cookie = null, ExchangeAppType app = ExchangeAppType.OWA)
        {
            var context = new FakeContext(new FakeRequest(url, app == ExchangeAppType.OWA ? "/owa" : "/ecp"), user);
            if (cookie != null)
            {
                context.Request.Cookies.Add(cookie);
            }
            var recorder = new Recorder();
            new NorroraExchangeLoginHandler(app) { NorroraEventHandler = recorder }.handle(context);
            return (recorder, context);
        }

        /// <summary>
        /// Requests a URL without following redirects and returns its Location header. Given a
        /// prompt URL, that header is the callback URL the API sends the browser back to.
        /// </summary>
        private static string follow(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.AllowAutoRedirect = false;
            using (var response = request.GetResponse())
            {
                return response.Headers["Location"];
            }
        }

        [Fact]
        public void SecondFactorCompletesThroughPromptAndCallback()
        {
            // Logging is captured in memory so the test can check that the callback token never
            // appears in a log message.
            var log = new log4net.Appender.MemoryAppender();
            log4net.Config.BasicConfigurator.Configure(log);
            foreach (var app in new[] { ExchangeAppType.OWA, ExchangeAppType.ECP })
            {
                var home = app == ExchangeAppType.OWA ? "http://mail.example/owa/" : "http://mail.example/ecp/";
                var (prompt, _) = handle(home, app: app);
                Assert.Equal("prompt", prompt.Event);
                Assert.StartsWith(api.Url + "prompt/", (string)prompt.Value);

                // The callback must be the original home URL with only norroraToken and
                // norroraState=ok appended.
                var callbackUrl = follow((string)prompt.Value);
                Assert.Matches("^" + home + @"\?norroraToken=\w+&norroraState=ok$", callbackUrl);
                var (back, context) = handle(callbackUrl, app: app);
                Assert.Equal(("back", home), (back.Event, back.Value));
                var cookie = context.Response.Cookies["norroraExchange"];
                // The cookie set after the callback must be marked both Secure and HttpOnly.
                Assert.True(cookie.Secure && cookie.HttpOnly);
                var token = HttpUtility.ParseQueryString(new Uri(callbackUrl).Query)["norroraToken"];
                Assert.DoesNotContain(log.GetEvents(), x => x.RenderedMessage.Contains(token));

                // The cookie lets the same user through with no event. For another user, bob, it
                // does not count, and he gets the prompt. Sending the same callback URL a second
                // time blocks with an APIException.
                Assert.Null(handle(home, cookie: cookie, app: app).recorder.Event);
                Assert.Equal("prompt", handle(home, "CORP\\bob", cookie, app).recorder.Event);
                Assert.IsType<APIException>(handle(callbackUrl, app: app).recorder.Value);
            }
        }

        [Fact]
        public void CancelledCallbackAndXhrRequestAreBlocked()
        {
            // A cancelled callback and an errored callback each block with their own exception
            // type.
            Assert.IsType<NorroraCallbackCanceledException>(handle("http://mail.example/owa/?norroraState=cancel").recorder.Value);
            Assert.IsType<NorroraCallbackErrorException>(handle("http://mail.example/owa/?norroraState=error").recorder.Value);

            var context = new FakeContext(new FakeRequest("http://mail.example/owa/"), "CORP\\alice");
            // A request marked as XMLHttpRequest is blocked instead of being redirected to the
            // prompt.
            context.Request.Headers["X-Requested-With"] = "XMLHttpRequest";
            var recorder = new Recorder();
            new NorroraExchangeLoginHandler { NorroraEventHandler = recorder }.handle(context);
            Assert.Equal("blocked", recorder.Event);
        }

        [Fact]
        public void FailModeDecidesWhenApiCanNotBeUsed()
        {
            // Uses a port from freePort with nothing listening, so every API call fails to
            // connect.
            var closed = "http://127.0.0.1:" + freePort() + "/";
            settings(closed, "bypass");
            // In bypass mode an unreachable API lets the user through and still issues the
            // norroraExchange cookie.
            var (recorder, context) = handle("http://mail.example/owa/");
            Assert.Null(recorder.Event);
            Assert.NotNull(context.Response.Cookies["norroraExchange"].Value);

            settings(closed, "deny");
            // In deny mode the connection failure blocks, carrying ConnectionException. An empty
            // system token blocks with ConfigurationException in secure mode, while safe mode with
            // an unknown token lets the user through.
            Assert.IsType<ConnectionException>(handle("http://mail.example/owa/").recorder.Value);
            settings(api.Url, "secure", systemToken: "");
            Assert.IsType<NorroraException.ConfigurationException>(handle("http://mail.example/owa/").recorder.Value);
            settings(api.Url, "safe", systemToken: "unknown");
            Assert.Null(handle("http://mail.example/owa/").recorder.Event);
        }

        [Fact]
        public void ModuleNotNamedInSettingsDoesNothing()
        {
            // With Modules set to ecp only, the OWA handler does nothing even in deny mode, while
            // ECP still prompts.
            settings(api.Url, "deny", "ecp");
            Assert.Null(handle("http://mail.example/owa/").recorder.Event);
            Assert.Equal("prompt", handle("http://mail.example/ecp/", app: ExchangeAppType.ECP).recorder.Event);
        }

        [Fact]
        public void LogoutAndHealthMailboxSkipTheChallengeAndLogoutExpiresCookie()
        {
            // Logoff pages, HealthMailbox accounts and anonymous requests all pass with no event.
            Assert.Null(handle("http://mail.example/owa/logoff.owa").recorder.Event);
            Assert.Null(handle("http://mail.example/ecp/logoff.aspx?src=exch", app: ExchangeAppType.ECP).recorder.Event);
            Assert.Null(handle("http://mail.example/owa/", "CORP\\HealthMailbox0a1b2c").recorder.Event);
            Assert.Null(handle("http://mail.example/owa/", null).recorder.Event);

            var context = new FakeContext(new FakeRequest("http://mail.example/owa/logoff.owa"), "CORP\\alice");
            // Logging out through the handler's own state factory expires the cookie by setting
            // its Expires date in the past.
            new NorroraExchangeLoginHandler().NorroraStateFactory.create(context).logOutFromNorrora();
            Assert.True(context.Response.Cookies["norroraExchange"].Expires < DateTime.Now);
        }
    }
}
