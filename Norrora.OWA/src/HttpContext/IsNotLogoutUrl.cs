/*
 * Defines the two app types and a checker that exempts logoff pages from the second factor. The
 * checker picks the OWA or the ECP logoff fragment according to the app type given to its
 * constructor.
 */
using Norrora.IIS.HttpContext;
using System;

namespace Norrora.OWA.HttpContext
{
    public enum ExchangeAppType
    {
        OWA,
        ECP
    }

    class IsNotLogoutUrl : IHttpContextRequiresNorroraChecker
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(IsNotLogoutUrl));

        private ExchangeAppType AppType;

        public IsNotLogoutUrl(ExchangeAppType apptype) 
        {
            AppType = apptype;
            RequireMessage = "this is not a logout url";
            DoesNotRequireMessage = "it is a logout url";
        }

        /// <summary>
        /// Only the absolute path is searched, not the query. For example, "/owa/logoff.owa" gives
        /// false, so no prompt appears on logoff. Any type other than OWA uses the ECP fragment,
        /// and the match is case-sensitive.
        /// </summary>
        public override bool requiresNorroraAuthentication(System.Web.HttpContextBase context)
        {
            if (AppType == ExchangeAppType.OWA)
            {
                return !context.Request.Url.AbsolutePath.Contains(ExchangeConnectorConstants.OWA_LOGOUT_URL);
            }
            else 
            {
                return  !context.Request.Url.AbsolutePath.Contains(ExchangeConnectorConstants.ECP_LOGOUT_URL);
            }
        }
    }
}
