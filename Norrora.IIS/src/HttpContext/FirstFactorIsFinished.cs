/*
 * Lets a request go on toward the Norrora challenge only once the current principal reports an
 * authenticated identity. A null user or a null identity counts as not authenticated.
 */
using System.Web;

namespace Norrora.IIS.HttpContext
{
    public class FirstFactorIsFinished : IHttpContextRequiresNorroraChecker
    {
        public FirstFactorIsFinished()
        {
            RequireMessage = "first factor is finished";
            DoesNotRequireMessage = "user was not authenticated with first factor yet";
        }

        public override bool requiresNorroraAuthentication(HttpContextBase context)
        {
            return context.User != null && context.User.Identity != null && context.User.Identity.IsAuthenticated;
        }
    }
}
