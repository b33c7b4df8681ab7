/*
 * Treats a request as needing the challenge unless its x-requested-with header, trimmed and
 * lower-cased, equals xmlhttprequest. A missing header counts as a normal request.
 */
using System.Web;

namespace Norrora.IIS.HttpContext
{
    public class IsNotXHRRequest : IHttpContextRequiresNorroraChecker
    {
        public IsNotXHRRequest()
        {
            DoesNotRequireMessage = "it is a xhr request";
            RequireMessage = "it is a normal document request";
        }

        public override bool requiresNorroraAuthentication(HttpContextBase context)
        {
            return (context.Request.Headers["x-requested-with"] ?? "").Trim().ToLower() != "xmlhttprequest";
        }
    }
}
