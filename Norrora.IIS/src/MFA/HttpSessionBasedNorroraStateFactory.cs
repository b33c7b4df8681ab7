/*
 * Creates session-backed state, using the default session key unless a non-empty SessionSuffix is
 * appended to it.
 */
using Norrora.IIS.MFA;
using System.Web;

namespace Norrora.IIS.MFA
{
    public class HttpSessionBasedNorroraStateFactory : INorroraStateFactory
    {
        public string SessionSuffix { get; set; }

        public virtual INorroraState create(HttpContextBase context)
        {
            if (string.IsNullOrEmpty(SessionSuffix))
            {
                return new NorroraState(context.Session);
            }
            return new NorroraState(context.Session, SessionSuffix);    
        }
    }
}
