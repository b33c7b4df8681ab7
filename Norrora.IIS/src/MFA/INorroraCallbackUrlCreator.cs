/*
 * Derives a callback URL string from the given request context.
 */
using System.Web;

namespace Norrora.IIS.MFA
{
    public interface INorroraCallbackUrlCreator
    {
        string create(HttpContextBase context);
    }
}
