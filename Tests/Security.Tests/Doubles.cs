/*
 * Shared fixtures for the test classes. RegistryTest sets up the process-wide registry folder and
 * directory file and offers registry and port helpers. The Fake classes are minimal
 * HttpContextBase, request, response and session doubles that keep headers, cookies and session
 * values in plain collections. Parallel test runs are switched off for the whole assembly, because
 * the tests share environment variables, one registry folder, registry keys and static caches.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Principal;
using System.Web;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// Points Mono's registry and the directory stand-in at a fresh folder before any test uses them.
    /// </summary>
    public abstract class RegistryTest
    {
        protected const string OWA_KEY = @"SOFTWARE\Norrora\OWA";

        /// <summary>
        /// Runs once per process, before any derived test class is first used. Every test therefore
        /// shares one new registry folder and directory file, and both environment variables are
        /// set before any test reads the registry or the directory.
        /// </summary>
        static RegistryTest()
        {
            var folder = Path.Combine(Path.GetTempPath(), "security-tests-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", folder);
            // The directory holds a single account, alice in corp.example. DirectoryTests relies
            // on it for both its found and its not-found cases.
            File.WriteAllText(Path.Combine(folder, "directory.xml"), "<domain name=\"corp.example\"><user sam=\"alice\" upn=\"alice@corp.example\" email=\"alice@mail.example\" sid=\"S-1-5-21-1-2-3-1105\" /></domain>");
            Environment.SetEnvironmentVariable("DIRECTORY_ACCOUNTS_FILE", Path.Combine(folder, "directory.xml"));
        }

        /// <summary>
        /// Replaces the whole key. The old subtree is deleted first, without throwing when it is
        /// absent, so values from an earlier test never remain. Arguments alternate name and value
        /// and must come in pairs. For example, ("FailMode", "Deny", "sendUPN", 1) writes a string
        /// value and an int value.
        /// </summary>
        protected static void writeSettings(string key, params object[] namesAndValues)
        {
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
            using (var handle = Registry.LocalMachine.CreateSubKey(key))
            {
                for (int i = 0; i < namesAndValues.Length; i += 2)
                {
                    handle.SetValue((string)namesAndValues[i], namesAndValues[i + 1]);
                }
            }
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose a free loopback port. The listener is stopped
        /// before returning, so the caller's server can bind that port afterwards.
        /// </summary>
        protected static int freePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    public class FakeRequest : HttpRequestBase
    {
        private readonly Uri url;
        private readonly string applicationPath;
        private readonly NameValueCollection headers = new NameValueCollection();
        private readonly HttpCookieCollection cookies = new HttpCookieCollection();

        public FakeRequest(string url, string applicationPath = "/owa")
        {
            this.url = new Uri(url);
            this.applicationPath = applicationPath;
        }

        public override Uri Url => url;
        public override string RawUrl => url.PathAndQuery;
        public override string Path => url.AbsolutePath;
        public override string ApplicationPath => applicationPath;
        public override NameValueCollection Headers => headers;
        public override HttpCookieCollection Cookies => cookies;
        /// <summary>
        /// The query is parsed again on every access, so changes made to a returned collection are
        /// not kept.
        /// </summary>
        public override NameValueCollection Params => HttpUtility.ParseQueryString(url.Query);
    }

    public class FakeResponse : HttpResponseBase
    {
        private readonly HttpCookieCollection cookies = new HttpCookieCollection();
        public override HttpCookieCollection Cookies => cookies;
    }

    /// <summary>
    /// Session double in which a missing name reads as null instead of throwing, and Add overwrites
    /// an existing value instead of failing on a duplicate.
    /// </summary>
    public class FakeSession : HttpSessionStateBase
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public override object this[string name]
        {
            get => values.TryGetValue(name, out var value) ? value : null;
            set => values[name] = value;
        }
        public override void Add(string name, object value) => values[name] = value;
    }

    public class FakeContext : HttpContextBase
    {
        private readonly HttpRequestBase request;
        private readonly HttpResponseBase response = new FakeResponse();
        private readonly HttpSessionStateBase session = new FakeSession();

        public FakeContext(HttpRequestBase request, string user = null)
        {
            this.request = request;
            // Passing no user leaves User null, which is how the tests model an anonymous request.
            // Otherwise User is a Basic-authenticated identity with no roles.
            User = user == null ? null : new GenericPrincipal(new GenericIdentity(user, "Basic"), new string[0]);
        }

        public override HttpRequestBase Request => request;
        public override HttpResponseBase Response => response;
        public override HttpSessionStateBase Session => session;
        public override IPrincipal User { get; set; }
    }
}
