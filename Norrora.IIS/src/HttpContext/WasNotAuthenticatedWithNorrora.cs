/*
 * Requires the challenge while the Norrora state built for the request reports no Norrora
 * authentication. The state factory defaults to the session-based one and can be replaced through
 * its property.
 */
using System.Web;
using Norrora.IIS.MFA;

namespace Norrora.IIS.HttpContext
{
    public class WasNotAuthenticatedWithNorrora : IHttpContextRequiresNorroraChecker
    {
        public INorroraStateFactory NorroraStateFactory { get; set; } = new HttpSessionBasedNorroraStateFactory();

        public WasNotAuthenticatedWithNorrora()
        {
            DoesNotRequireMessage = "it is already authenticated with Norrora";
            RequireMessage = "was not authenticated with Norrora yet";
        }

        public override bool requiresNorroraAuthentication(HttpContextBase context)
        {
            return !NorroraStateFactory.create(context).isAuthenticatedWithNorrora();
        }
    }
}
