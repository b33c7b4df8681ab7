/*
 * Returns a copy of a URI without the norroraToken and norroraState query parameters, keeping the
 * others; for example, ?a=1&norroraToken=x becomes ?a=1.
 */
using System;
using System.Web;

namespace Norrora.IIS.Utils
{
    public class NorroraCallbackUrlParams
    {
        public static Uri removeFrom(Uri uri)
        {
            var qscoll = HttpUtility.ParseQueryString(uri.Query);
            var mutable = new UriBuilder(uri);

            qscoll.Remove("norroraToken");
            qscoll.Remove("norroraState");
            mutable.Query = qscoll.ToString();

            return mutable.Uri;
        }
    }
}
