/*
 * Writes diagnostic details to the debug log: the path properties of the current request, the
 * running ASP.NET applications with their app domains, the special folder locations and the full
 * set of environment variables. Nothing is returned and no state is kept; each method reads its
 * sources again on every call.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Web;
using System.Web.Hosting;
using log4net;

namespace Norrora.IIS.Info
{
    [ExcludeFromCodeCoverage]
    class HttpApplicationInfoPrinter
    {
        private static ILog log = LogManager.GetLogger(typeof(HttpApplicationInfoPrinter));

        public void detailedRequestInfoToLog(HttpApplication app)
        {
            // Values are HTML-encoded before logging, so characters such as < and & appear as
            // entities in the log.
            log.Debug(app.Server.HtmlEncode(System.DateTime.Now.ToString()));
            log.Debug("Execution file path: " + app.Server.HtmlEncode(app.Request.CurrentExecutionFilePath));
            log.Debug("Application path " + app.Server.HtmlEncode(app.Request.ApplicationPath));
            log.Debug("App relative current execution path" + app.Server.HtmlEncode(app.Request.AppRelativeCurrentExecutionFilePath));
            log.Debug("File paht: " + app.Server.HtmlEncode(app.Request.FilePath));
            log.Debug("Path: " + app.Server.HtmlEncode(app.Request.Path));
        }

        public void applicationInfoToLog()
        {
            var applicationManager = ApplicationManager.GetApplicationManager();
            // For each application that the hosting ApplicationManager reports as running, logs
            // the application and then looks up its app domain by the same ID.
            foreach (ApplicationInfo info in applicationManager.GetRunningApplications())
            {
                log.DebugFormat("Application: {0}, path {1}, virtual path: {2}", info.ID, info.PhysicalPath, info.VirtualPath);
                var domain = applicationManager.GetAppDomain(info.ID);
                log.DebugFormat("App domain: friendly name: {0}, identity full name: {1}", domain.FriendlyName, domain.BaseDirectory, domain.BaseDirectory);
            }

            log.DebugFormat("app data : {0}, local app data {1}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData));

            log.DebugFormat("Data dir: {0}", System.AppDomain.CurrentDomain.GetData("DataDirectory"));


        }

        public void environmentVariablesToLog()
        {
            // All variables go into a single debug entry, one per line, so a large environment
            // produces one long message.
            IDictionary variables = System.Environment.GetEnvironmentVariables();
            StringBuilder sb = new StringBuilder("Printing env variables");
            foreach (DictionaryEntry de in variables)
            {
                sb.AppendFormat("{0} - {1} \r\n", de.Key, de.Value);
            }
            log.Debug(sb.ToString());
        }
    }
}
