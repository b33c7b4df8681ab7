// Replacement for the vendor's Norrora SDK client library (Norrora.Sdk.TwoFactor): the client, the
// prompt request, the callback and the app init request, each one signed JSON call to the API URL.
using System.Net;
using Newtonsoft.Json.Linq;
using Norrora.Sdk.Core.Exception;
using Norrora.Sdk.Core.Logging;
using Norrora.Sdk.Core.Web;

namespace Norrora.Sdk.TwoFactor
{
    public interface INorrora
    {
        /// <summary>
        /// Starts a transaction and returns the URL of the prompt.
        /// </summary>
        string Auth(AuthenticationParameters parameters);

        /// <summary>
        /// Confirms an access token; the answer holds the user's name and the transaction's params.
        /// </summary>
        JObject GetCredentials(string accessToken);
    }

    public class AuthenticationParameters
    {
        public string Username { get; set; }
        public string UserEmail { get; set; }
        public string CallbackUrl { get; set; }
        public JObject AdditionalParams { get; set; }
    }

    public class Norrora : INorrora
    {
        public static readonly string DEFAULT_API_URL = "https://api.example";

        public INorroraLogger Logger { get; set; }

        private readonly string apiUrl;
        private readonly IWebProxy proxy;
        private readonly string systemToken;
        private readonly string secretKey;

        public Norrora(string systemToken, string secretKey, string proxyHost, int proxyPort, string proxyUser, string proxyPassword, int proxyMode)
            : this(systemToken, secretKey, DEFAULT_API_URL, proxyHost, proxyPort, proxyUser, proxyPassword, proxyMode)
        {
        }

        public Norrora(string systemToken, string secretKey, string apiUrl, string proxyHost, int proxyPort, string proxyUser, string proxyPassword, int proxyMode)
        {
            if (string.IsNullOrEmpty(systemToken) || string.IsNullOrEmpty(secretKey))
            {
                throw new NorroraException.ConfigurationException("System token and secret key must be set");
            }
            this.systemToken = systemToken;
            this.secretKey = secretKey;
            this.apiUrl = apiUrl.TrimEnd('/');
            if (!string.IsNullOrEmpty(proxyHost))
            {
                proxy = new WebProxy(proxyHost, proxyPort);
                if (!string.IsNullOrEmpty(proxyUser))
                {
                    proxy.Credentials = new NetworkCredential(proxyUser, proxyPassword);
                }
            }
        }

        internal JToken post(string path, JObject body, string token, string key)
        {
            body["systemToken"] = token;
            return ApiRequest.post(apiUrl + path, body, key, proxy, Logger);
        }

        public string Auth(AuthenticationParameters parameters)
        {
            return (string)post("/api/transaction/init", new JObject
            {
                ["username"] = parameters.Username,
                ["userEmail"] = parameters.UserEmail,
                ["callbackUrl"] = parameters.CallbackUrl,
                ["params"] = parameters.AdditionalParams
            }, systemToken, secretKey);
        }

        public JObject GetCredentials(string accessToken)
        {
            return (JObject)post("/api/transaction/credentials", new JObject { ["accessToken"] = accessToken }, systemToken, secretKey);
        }
    }

    /// <summary>
    /// Handles the browser's return from the prompt by the state that the API sent along.
    /// </summary>
    public abstract class NorroraCallback
    {
        private readonly INorrora norrora;

        protected NorroraCallback(INorrora norrora)
        {
            this.norrora = norrora;
        }

        protected abstract string GetAccessToken();

        protected abstract string GetState();

        protected abstract void HandleCancel();

        protected abstract void HandleError();

        protected abstract void UserAuthenticated(string profileId, JObject additionalParams);

        public virtual void Call()
        {
            switch (GetState())
            {
                case "ok":
                    var credentials = norrora.GetCredentials(GetAccessToken());
                    UserAuthenticated((string)credentials["username"], credentials["params"] as JObject);
                    break;
                case "cancel":
                    HandleCancel();
                    break;
                case "error":
                    HandleError();
                    break;
                default:
                    throw new CallbackException("Invalid callback state: " + GetState());
            }
        }
    }
}

namespace Norrora.Sdk.TwoFactor.API
{
    public class AppInit
    {
        private readonly global::Norrora.Sdk.TwoFactor.Norrora client;
        private readonly JObject body;
        private readonly string systemToken;
        private readonly string secretKey;

        public AppInit(global::Norrora.Sdk.TwoFactor.Norrora client, string appVersion, string failMode, string flag, string systemToken, string secretKey)
        {
            this.client = client;
            this.systemToken = systemToken;
            this.secretKey = secretKey;
            body = new JObject
            {
                ["appVer"] = appVersion,
                ["params"] = new JObject { ["failMode"] = failMode, ["flag"] = flag }
            };
        }

        public void Perform()
        {
            client.post("/api/app/init", body, systemToken, secretKey);
        }
    }
}
