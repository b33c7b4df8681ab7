/*
 * Requires the challenge unless the request path after the application path contains
 * rdweb/norrora/, ignoring case, so requests for those paths are exempt.
 */
using System.Web;

namespace Norrora.IIS.HttpContext
{
    public class RequestedResourceIsApropriateForNorroraChecker : IHttpContextRequiresNorroraChecker
    {
        public override bool requiresNorroraAuthentication(HttpContextBase context)
        {
            return !context.Request.Path.Substring(context.Request.ApplicationPath.Length).ToLower().Contains("rdweb/norrora/");
        }
    }
}
