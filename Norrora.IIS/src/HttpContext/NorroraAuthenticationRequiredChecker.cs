/*
 * Runs a list of request checks in order and requires the Norrora challenge only when every check
 * answers yes, logging which answers led to the result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using log4net;
using Norrora.IIS.HttpContext;

namespace Norrora.IIS.HttpContext
{
    public class NorroraAuthenticationRequiredChecker
    {
        private static ILog log = LogManager.GetLogger(typeof(NorroraAuthenticationRequiredChecker));

        /// <summary>
        /// Default checks do not include IsNotXHRRequest or WasNotAuthenticatedWithNorrora.
        /// </summary>
        public List<IHttpContextRequiresNorroraChecker> NorroraAuthenticationRequiredCheckers { get; set; } = new List<IHttpContextRequiresNorroraChecker>(new IHttpContextRequiresNorroraChecker[] {
            new FirstFactorIsFinished(),
            new RequestedResourceIsApropriateForNorroraChecker()
            });


        /// <summary>
        /// Stops at the first check that answers no, so the checks after it are not run, and an
        /// empty list returns true. A null message falls back to the check's type name, so the log
        /// line names every check that was evaluated.
        /// </summary>
        public virtual bool needsNorroraAuthentication(HttpContextBase context)
        {
            log.Debug("Checking whether request requires Norrora...");
            StringBuilder sb = new StringBuilder();
            foreach (var check in NorroraAuthenticationRequiredCheckers)
            {

                // Because of this, list order matters: with the defaults, the resource check runs
                // only for requests whose user is already authenticated.
                if (check.requiresNorroraAuthentication(context))
                {
                    sb.Append(String.Format("{0} ,", check.RequireMessage ?? check.GetType().Name));
                }
                else
                {
                    sb.AppendFormat(" {0}", check.DoesNotRequireMessage ?? check.GetType().Name);
                    log.DebugFormat("Does not require Norrora challenge: {0}", sb.ToString());
                    return false;
                }
            }
            log.DebugFormat("Requires Norrora challenge: {0}", sb.ToString());
            return true;
        }
    }
}
