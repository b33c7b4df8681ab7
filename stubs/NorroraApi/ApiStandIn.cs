// Plain stand-in for the Norrora API service (the vendor's cloud): a console program on 127.0.0.1
// that accepts one system token and secret key, checks each request's signature, keeps transactions
// in memory and answers the calls of the Norrora SDK replacement.
// Usage: mono NorroraApi.exe PORT SYSTEM_TOKEN SECRET_KEY [BYPASSED_USER ...]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Norrora.Sdk.Core.Security.Signature;

namespace NorroraApi
{
    public class ApiStandIn
    {
        private class Transaction
        {
            public string Username;
            public string CallbackUrl;
            public JToken Params;
        }

        public string Url { get; }

        /// <summary>
        /// The app init requests received, in order.
        /// </summary>
        public ConcurrentQueue<JObject> AppInits { get; } = new ConcurrentQueue<JObject>();

        private readonly string systemToken;
        private readonly string secretKey;
        private readonly HashSet<string> bypassedUsers;
        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, Transaction> transactions = new ConcurrentDictionary<string, Transaction>();
        private readonly ConcurrentDictionary<string, Transaction> accessTokens = new ConcurrentDictionary<string, Transaction>();

        public ApiStandIn(int port, string systemToken, string secretKey, IEnumerable<string> bypassedUsers)
        {
            Url = "http://127.0.0.1:" + port + "/";
            this.systemToken = systemToken;
            this.secretKey = secretKey;
            this.bypassedUsers = new HashSet<string>(bypassedUsers);
            listener.Prefixes.Add(Url);
        }

        public static void Main(string[] args)
        {
            new ApiStandIn(int.Parse(args[0]), args[1], args[2], args.Skip(3)).Start();
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        handle(listener.GetContext());
                    }
                    catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
            Console.WriteLine("Norrora API stand-in listening on " + Url);
        }

        public void Stop()
        {
            listener.Close();
        }

        private void handle(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            if (context.Request.HttpMethod == "GET" && path.StartsWith("/prompt/"))
            {
                if (!transactions.TryRemove(path.Substring("/prompt/".Length), out var transaction))
                {
                    reply(context, 404, "Unknown transaction");
                    return;
                }
                var accessToken = Guid.NewGuid().ToString("N");
                accessTokens[accessToken] = transaction;
                var separator = transaction.CallbackUrl.Contains("?") ? "&" : "?";
                context.Response.Redirect(transaction.CallbackUrl + separator + "norroraToken=" + accessToken + "&norroraState=ok");
                context.Response.Close();
                return;
            }

            string body;
            using (var reader = new StreamReader(context.Request.InputStream))
            {
                body = reader.ReadToEnd();
            }
            Console.WriteLine("{0}: {1}", path, body);
            var request = JObject.Parse(body);
            if ((string)request["systemToken"] != systemToken)
            {
                replyError(context, "APIException", "Project error");
            }
            else if (Signer.sign(body, secretKey) != context.Request.Headers[Signer.HEADER])
            {
                replyError(context, "InvalidSignatureException", "Invalid signature");
            }
            else if (path == "/api/app/init")
            {
                AppInits.Enqueue(request);
                replyResult(context, "ok");
            }
            else if (path == "/api/transaction/init")
            {
                if (bypassedUsers.Contains((string)request["username"]))
                {
                    replyError(context, "UserBypassedException", "User bypassed");
                    return;
                }
                var id = Guid.NewGuid().ToString("N");
                transactions[id] = new Transaction
                {
                    Username = (string)request["username"],
                    CallbackUrl = (string)request["callbackUrl"],
                    Params = request["params"]
                };
                replyResult(context, Url + "prompt/" + id);
            }
            else if (path == "/api/transaction/credentials")
            {
                if (accessTokens.TryRemove((string)request["accessToken"] ?? "", out var transaction))
                {
                    replyResult(context, new JObject { ["username"] = transaction.Username, ["params"] = transaction.Params });
                }
                else
                {
                    replyError(context, "APIException", "Unknown access token");
                }
            }
            else
            {
                reply(context, 404, "Unknown method");
            }
        }

        private static void replyResult(HttpListenerContext context, JToken result)
        {
            reply(context, 200, new JObject { ["status"] = "OK", ["result"] = result }.ToString(Formatting.None));
        }

        private static void replyError(HttpListenerContext context, string exception, string message)
        {
            reply(context, 200, new JObject
            {
                ["status"] = "ERROR",
                ["result"] = new JObject { ["exception"] = exception, ["errorMessage"] = message }
            }.ToString(Formatting.None));
        }

        private static void reply(HttpListenerContext context, int status, string text)
        {
            Console.WriteLine("-> {0} {1}", status, text);
            var bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
