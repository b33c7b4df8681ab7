using log4net;
using Newtonsoft.Json.Linq;
using Norrora.Sdk.Core.Exception;
using Norrora.Sdk.TwoFactor;
using System;
using System.Web;

namespace Norrora.IIS.MFA
{
    /// <summary>
    /// Class responsible for creating callback object for web applications
    /// </summary>
    public class NorroraWebCallback : NorroraCallback, INorroraWebCallback
    {
        /// <summary>
        /// Reads the callback's token and state from the request parameters and marks the stored
        /// state once the user is authenticated.
        /// </summary>
        private static ILog log = LogManager.GetLogger(typeof(NorroraWebCallback));

        private readonly HttpRequestBase currentRequest;
        private readonly INorroraState norroraState;

        public NorroraWebCallback(INorrora norrora2fa, 
            HttpRequestBase currentRequest,
            INorroraState norroraState) : base(norrora2fa)
        {
            this.currentRequest = currentRequest;
            this.norroraState = norroraState;
        }

        /// <summary>
        /// Params merges query string, form, cookies and server variables, so the value can come
        /// from any of them.
        /// </summary>
        protected override string GetAccessToken()
        {
            return this.currentRequest.Params["norroraToken"];
        }

        protected override string GetState()
        {
            return this.currentRequest.Params["norroraState"];
        }

        /// <summary>
        /// Cancellation and error both surface as exceptions, leaving the caller to decide the
        /// response.
        /// </summary>
        protected override void HandleCancel()
        {
            throw new NorroraCallbackCanceledException(String.Format("Norrora Auth canceled - norroraState {0}", GetState()));
        }

        protected override void HandleError()
        {
            throw new NorroraCallbackErrorException();
        }

        protected override void UserAuthenticated(string profileId, JObject additionalParams)
        {
            this.norroraState.setAuthenticatedWithNorrora();
            log.InfoFormat("User {0} authenticated properly with Norrora", profileId);
        }

        /// <summary>
        /// A request counts as a callback only when a non-empty norroraState parameter is present;
        /// the token is not checked here.
        /// </summary>
        public Boolean isNorroraCallbackRequest()
        {
            return !string.IsNullOrEmpty(GetState());
        }

        public override void Call()
        {
            // The access token is a credential, so only the state goes to the debug log.
            log.DebugFormat("Handling Norrora callback, norroraState: {0}", GetState());
            base.Call();
        }
    }
}
