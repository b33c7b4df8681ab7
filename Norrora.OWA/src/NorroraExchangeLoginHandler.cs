/*
 * Decides, for one authenticated request, whether the second factor must run, and then drives it.
 * The constructor wires registry-backed settings, cookie-based state, Active Directory user lookup
 * and a checker chain that depends on the app type. handle first confirms the module is enabled,
 * then either completes a callback and redirects back, sends a document request to the prompt, or
 * blocks anything else. Every outcome goes through NorroraEventHandler, which must be set before
 * handle runs. Connection and configuration errors bypass or block depending on settings; any
 * other error shows the error page.
 */
using Norrora.IIS;
using Norrora.IIS.HttpContext;
using Norrora.IIS.MFA;
using Norrora.IIS.OS;
using Norrora.IIS.Settings;
using Norrora.IIS.User;
using Norrora.IIS.Utils;
using Norrora.Sdk.Core.Exception;
using static Norrora.Sdk.Core.Exception.APIException;
using Norrora.Sdk.TwoFactor;
using System;
using System.Collections.Generic;
using System.Web;
using Norrora.IIS.Logging;
using Norrora.OWA.HttpContext;

namespace Norrora.OWA
{
    public class NorroraExchangeLoginHandler
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(NorroraExchangeLoginHandler));

        /// <summary>
        /// Enum name as a string, matched against the Modules setting in handle.
        /// </summary>
        private string appType { get; set; }
        public INorroraEventHandler NorroraEventHandler { get; set; }
        public Norrora2FAFactory NorroraFactory { get; set; }
        public IUserDataProvider UserDataProvider { get; set; }
        public LogoutUrlProvider LogoutUrlProvider { get; private set; }
        public INorroraStateFactory NorroraStateFactory { get; set; }
        public INorroraSettingsProvider SettingsProvider { get; set; }
		
        private OsInfoProvider osInfoProvider;

        private NorroraAuthenticationRequiredChecker norroraIsRequired;

        public NorroraExchangeLoginHandler(ExchangeAppType apptype = ExchangeAppType.OWA)
        {
            this.appType = apptype.ToString();
            this.SettingsProvider = new WindowsRegistryBasedNorroraSettingsProvider()
            {
                BaseRegistryPath = ExchangeConnectorConstants.BASE_REGISTRY_PATH
            };
            // Shares the same SettingsProvider, so state, user lookup and the factory all read one
            // registry root.
            this.NorroraStateFactory = new CookieBasedNorroraStateFactory()
            {
                SettingsProvider = this.SettingsProvider,
                CookieName = ExchangeConnectorConstants.COOKIE_NAME
            };
            // The OWA chain includes the health-mailbox exemption; the ECP chain leaves it out but
            // is otherwise the same and in the same order.
            if (apptype == ExchangeAppType.OWA)
            {
                norroraIsRequired = new NorroraAuthenticationRequiredChecker()
                {
                    NorroraAuthenticationRequiredCheckers = new List<IHttpContextRequiresNorroraChecker>(new IHttpContextRequiresNorroraChecker[]
                    {
                        new FirstFactorIsFinished(),
                        new IsNotLogoutUrl(apptype),
                        new IsNotHealthCheckMailBox(),
						new PageCanBeAccessedWithout2FAInExchange(), 
                        new WasNotAuthenticatedWithNorrora()
                        {
                            NorroraStateFactory = this.NorroraStateFactory,
						}
                    })
                };
            }
            else 
            {
                norroraIsRequired = new NorroraAuthenticationRequiredChecker()
                {
                    NorroraAuthenticationRequiredCheckers = new List<IHttpContextRequiresNorroraChecker>(new IHttpContextRequiresNorroraChecker[]
                    {
                        new FirstFactorIsFinished(),
                        new IsNotLogoutUrl(apptype),
						new PageCanBeAccessedWithout2FAInExchange(),
                        new WasNotAuthenticatedWithNorrora()
                        {
                            NorroraStateFactory = this.NorroraStateFactory,
						}
                    })
                };
            }

            this.NorroraFactory = new DefaultNorrora2FAFactory()
            {
                NorroraSettingsProvider = this.SettingsProvider
            };
            this.osInfoProvider = new OsInfoProvider();
            this.UserDataProvider = new ActiveDirectoryUserDataProvider()
            {
                NorroraSettingsProvider = this.SettingsProvider
            };

            LogoutUrlProvider = new LogoutUrlProvider();
        }

        public void handle(HttpContextBase context)
        {
            try 
            {
                // bypasses module if this particular module is not enabled
                if (!this.SettingsProvider.LoadSettings().Modules.ToLower().Contains(this.appType.ToLower()))
                {
                    return;
                }

				if (norroraIsRequired.needsNorroraAuthentication(context))
                {
                    INorrora norrora = this.NorroraFactory.create();
                    INorroraWebCallback norroraCallback = this.createNorroraCallback(norrora, context);
                    // The callback check comes before the document check, so a returning callback
                    // is completed even when the request would not count as a standard document
                    // request.
                    if (norroraCallback.isNorroraCallbackRequest())
                    {
                        // This is Norrora callback
                        norroraCallback.Call();
                        log.Debug($"Context URL {NorroraCallbackUrlParams.removeFrom(context.Request.Url)}");
                        // Callback parameters are removed, so the user lands on the originally
                        // requested URL without them.
                        var requestedUrlAfterRedirect = NorroraCallbackUrlParams.removeFrom(context.Request.Url);
                        log.Debug($"Requested URL {requestedUrlAfterRedirect}. Check for redirect after callback");

                        NorroraEventHandler.redirectToRequestedPageAfterCallback(requestedUrlAfterRedirect);

                    }
                    else if (isAStandardDocumentRequest(context))
                    {
                        string username = context.User.Identity.Name;

                        // The first-factor identity name is the key for the Active Directory
                        // lookup that supplies the username, email and SID sent to the prompt.
                        UserData userData = this.UserDataProvider.get(username);

                        string url = getRedirectUrl(norrora, context, userData);
                        NorroraEventHandler.redirectToPrompt(url);
                    }
                    else 
                    {
                        log.Debug("This is not a standard document request. Can not use Norrora.");
                        NorroraEventHandler.blockDueToNotADocumentRequest();
                    }
                }
            }
            catch (UserBypassedException bypassException)
            {
                // A bypass marks the state as bypassed and writes no response, so the request
                // continues to its page.
                log.Debug("User bypassed: ", bypassException);
                this.bypassUser(context);
            }
			catch (NorroraException re) when (re is ConnectionException || re is NorroraException.ConfigurationException || ExceptionUtils.isInvalidSystemTokenException(re) || ExceptionUtils.isInvalidSecretKeyException(re) || re is InvalidCoreResponseHttpStatus)
			{
				this.handleFailModeDependentNorroraException(re, context);
			}
			catch (Exception ex)
            {
                this.redirectToErrorPage(ex);
            }
        }

        private bool isAStandardDocumentRequest(HttpContextBase context)
        {
            // The XHR checker is reused: true means the request is not XHR, so the browser can
            // follow a redirect.
            return new IsNotXHRRequest().requiresNorroraAuthentication(context);
        }

        private void redirectToErrorPage(Exception ex)
        {
            NorroraEventHandler.blockDueToException(ex);
        }

		private void handleFailModeDependentNorroraException(NorroraException re, HttpContextBase context)
		{
			// These checks only add log hints; the outcome depends on the setting below.
			if (ExceptionUtils.isInvalidSecretKeyException(re))
			{
				log.Error("Please check your secret key value");
			}
			if (ExceptionUtils.isInvalidSystemTokenException(re))
			{
				log.Error("Please check system token value");
			}
			// BlockWhenAuthenticationFails is reloaded here. When it is true the error page is
			// shown; when it is false the user is marked bypassed and passes.
			if (this.SettingsProvider.LoadSettings().BlockWhenAuthenticationFails)
			{
				this.redirectToErrorPage(re);
			}
			else
			{
				log.Info("Bypassing Norrora authentication since the following error occurred: ", re);
				this.bypassUser(context);
			}
		}

        private void bypassUser(HttpContextBase context)
        {
            log.Info("User bypassed");
            NorroraStateFactory.create(context).setBypassedByNorrora();
        }

        public virtual string getRedirectUrl(INorrora norrora, HttpContextBase context, UserData userData)
        {
            log.Debug("Redirecting to Norrora prompt");

            AuthenticationParameters authenticationParameters = this.createAuthenticationParametersFrom(context, userData);
            string authUrl = norrora.Auth(authenticationParameters);
            // A null or empty URL is turned into an exception that reaches handle's catch blocks
            // instead of issuing a redirect to nowhere.
            if(String.IsNullOrEmpty(authUrl))
            {
                log.Error("Cannot redirect to Norrora prompt, because it is empty, please check that you selected proper application type in Admin Console");
                throw new NorroraException("Empty redirect url");
            }
            return authUrl;
        }

        private AuthenticationParameters createAuthenticationParametersFrom(HttpContextBase context, UserData userData)
        {
            NorroraCallbackUrl callback = new NorroraCallbackUrl();
            Newtonsoft.Json.Linq.JObject additionalParameters = createAdditionalParameters(context.Request,userData);
            // The username and email come from the Active Directory record, and the callback URL
            // is built from the current request so the prompt can return here.
            return new AuthenticationParameters()
            {
                Username = userData.NorroraUsername,
                UserEmail = userData.Email,
                CallbackUrl = callback.create(context),
                AdditionalParams = additionalParameters
            };
        }

        private Newtonsoft.Json.Linq.JObject createAdditionalParameters(HttpRequestBase request, UserData userData)
        {
            // Besides the logout URL used as the cancel target, the extra parameters carry the
            // connector version, the OS name and version, and the user's SID.
            log.Debug("Logoff url for cancel signin " + this.LogoutUrlProvider.get(request));
            return
                new Sdk.Core.ParamsBuilder()
                .withLogoutUrl(this.LogoutUrlProvider.get(request))
                .withConnectorVersion(this.GetType().Assembly.GetName().Version.ToString())
                .withCustomEntry("os", string.Format("{0} - v: {1}", this.osInfoProvider.GetOsName(), this.osInfoProvider.GetOsVersion()))
                .withCustomEntry("SID", userData.SID)
                .build();
        }

        public virtual INorroraWebCallback createNorroraCallback(INorrora norrora, HttpContextBase context)
        {
            // Each callback gets a state object created from this request's context by the
            // cookie-based factory.
            return new NorroraWebCallback(norrora, context.Request, NorroraStateFactory.create(context));
        }
    }
}
