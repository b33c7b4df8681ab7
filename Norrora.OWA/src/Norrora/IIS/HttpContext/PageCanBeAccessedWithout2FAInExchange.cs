/*
 * Exempts pages from the second factor by path. The absolute path is lowercased and tested for two
 * fragments, so the match ignores case and also hits those fragments deeper in the path.
 */
using Norrora.IIS.HttpContext;

namespace Norrora.IIS.HttpContext
{
    public class PageCanBeAccessedWithout2FAInExchange : IHttpContextRequiresNorroraChecker
    {
        public PageCanBeAccessedWithout2FAInExchange() 
        {
            RequireMessage = "page can be accessed only by authenticated user";
            DoesNotRequireMessage = "page can be accessed by not authenticated user";
        }

        public override bool requiresNorroraAuthentication(System.Web.HttpContextBase context)
        {
            // returns false for these pages so Norrora authentication is not performed in that case
            var url = context.Request.Url.AbsolutePath.ToLower();
            return !(url.Contains("owa/auth.owa") || url.Contains("owa/norrora/"));
        }
    }
}
