/*
 * Builds an absolute logout URL for the request: OWA's logoff page when the application path is
 * "/owa", otherwise ECP's logoff page with a url parameter pointing back to the application root.
 */
using System;
using System.Web;

namespace Norrora.OWA
{
    public class LogoutUrlProvider
    {
        public static string LOGOUT_SUFFIX_OWA = "logoff.owa";
        public static string LOGOUT_SUFFIX_ECP = @"logoff.aspx?src=exch";

        public LogoutUrlProvider() 
        {
        }

        public string get(HttpRequestBase request)
        {
            // Scheme, host and any non-default port, with no path.
            var rootUrl = request.Url.GetLeftPart(UriPartial.Authority);
            // The match is exact and case-sensitive, so "/OWA" takes the ECP branch.
            if (request.ApplicationPath == "/owa")
            {
                return $"{rootUrl}{request.ApplicationPath}/{LOGOUT_SUFFIX_OWA}";
            } 
            // if app is installed not in /owa but it is ecp
            return $"{rootUrl}{request.ApplicationPath}/{LOGOUT_SUFFIX_ECP}&url={rootUrl}{request.ApplicationPath}/";
        }
    }
}
