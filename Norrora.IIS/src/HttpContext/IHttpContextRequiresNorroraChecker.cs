/*
 * Base for one yes/no test on a request, with a log text for each answer. Subclasses set the texts
 * and implement the test.
 */
using System.Web;

namespace Norrora.IIS.HttpContext
{
    public abstract class IHttpContextRequiresNorroraChecker
    {
        public string DoesNotRequireMessage { get; set; }

        public string RequireMessage { get; set; }

        public abstract bool requiresNorroraAuthentication(HttpContextBase context);
    }
}
