/*
 * Creates the per-request MFA state object from the HTTP context.
 */
using System.Web;

namespace Norrora.IIS.MFA
{
    public interface INorroraStateFactory
    {
        INorroraState create(HttpContextBase httpContext);
    }
}
