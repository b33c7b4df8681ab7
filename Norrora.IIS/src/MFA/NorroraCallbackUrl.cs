/*
 * Uses the full current request URL, query string included, as the callback URL.
 */
using System.Web;

namespace Norrora.IIS.MFA
{
    public class NorroraCallbackUrl : INorroraCallbackUrlCreator
    {
        public string create(HttpContextBase context)
        {
            return context.Request.Url.ToString();
        }
    }
}
