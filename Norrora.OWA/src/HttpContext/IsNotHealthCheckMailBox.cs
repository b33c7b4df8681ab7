/*
 * Exempts health-check mailbox accounts from the second factor. Authentication is required unless
 * the user name contains "healthmailbox", compared without regard to case. With no user or
 * identity the name becomes empty, so authentication is required.
 */
using Norrora.IIS.HttpContext;
using System;

namespace Norrora.OWA.HttpContext
{
    class IsNotHealthCheckMailBox : IHttpContextRequiresNorroraChecker
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(IsNotHealthCheckMailBox));

        public IsNotHealthCheckMailBox()
        {
            RequireMessage = "it is normal mail box";
            DoesNotRequireMessage = "it is a health check mail box";
        }

        public override bool requiresNorroraAuthentication(System.Web.HttpContextBase context)
        {
            return !(getUserNameOrEmpty(context).ToLower().Contains("healthmailbox"));
        }

        private static string getUserNameOrEmpty(System.Web.HttpContextBase context)
        {
            return context.User?.Identity?.Name ?? "";
        }
    }
}
