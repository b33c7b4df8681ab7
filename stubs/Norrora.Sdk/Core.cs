// Replacement for the vendor's Norrora SDK client library: the request logger, the additional
// parameters builder, the request signer and the signed JSON call to the API.
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Norrora.Sdk.Core.Exception;
using Norrora.Sdk.Core.Logging;
using Norrora.Sdk.Core.Security.Signature;

namespace Norrora.Sdk.Core.Logging
{
    public interface INorroraLogger
    {
        void log(string message);
    }
}

namespace Norrora.Sdk.Core
{
    public class ParamsBuilder
    {
        private readonly JObject parameters = new JObject();

        public ParamsBuilder withLogoutUrl(string logoutUrl)
        {
            return withCustomEntry("logoutUrl", logoutUrl);
        }

        public ParamsBuilder withConnectorVersion(string version)
        {
            return withCustomEntry("connectorVersion", version);
        }

        public ParamsBuilder withCustomEntry(string name, string value)
        {
            parameters[name] = value;
            return this;
        }

        public JObject build()
        {
            return parameters;
        }
    }
}

namespace Norrora.Sdk.Core.Security.Signature
{
    public class Signer
    {
        public static readonly string HEADER = "X-Norrora-Signature";

        /// <summary>
        /// Lowercase hex of the HMAC-SHA256 of the body under the secret key.
        /// </summary>
        public static string sign(string body, string secretKey)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secretKey)))
            {
                var sb = new StringBuilder();
                foreach (var b in hmac.ComputeHash(Encoding.UTF8.GetBytes(body)))
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}

namespace Norrora.Sdk.Core.Web
{
    public class ApiRequest
    {
        /// <summary>
        /// One signed JSON POST; returns the answer's result or throws the exception that the answer
        /// stands for.
        /// </summary>
        public static JToken post(string url, JObject body, string secretKey, IWebProxy proxy, INorroraLogger logger)
        {
            string json = body.ToString(Formatting.None);
            logger?.log("Request " + url + ": " + json);
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers[Signer.HEADER] = Signer.sign(json, secretKey);
            if (proxy != null)
            {
                request.Proxy = proxy;
            }

            HttpWebResponse response;
            try
            {
                var bytes = Encoding.UTF8.GetBytes(json);
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                response = (HttpWebResponse)e.Response;
            }
            catch (WebException e)
            {
                throw new ConnectionException(e.Message);
            }

            string answer;
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                answer = reader.ReadToEnd();
            }
            logger?.log("Response " + (int)response.StatusCode + ": " + answer);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new APIException.InvalidCoreResponseHttpStatus("Invalid response status: " + (int)response.StatusCode);
            }

            var result = JObject.Parse(answer);
            if ((string)result["status"] != "OK")
            {
                var message = (string)result["result"]?["errorMessage"];
                switch ((string)result["result"]?["exception"])
                {
                    case "InvalidSignatureException":
                        throw new APIException.InvalidSignatureException(message);
                    case "UserBypassedException":
                        throw new UserBypassedException(message);
                    default:
                        throw new APIException(message);
                }
            }
            return result["result"];
        }
    }
}
