/*
 * Implements the listServerFeatures verb, which writes the name and ID of each Windows server
 * feature instance to the log; run sets no exit code itself.
 */
namespace InstallTools
{
    using CommandLine;
    using log4net;
    [Verb("listServerFeatures", false, HelpText = "List all features of the Windows server")]
    internal class ListServerFeatures
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ListServerFeatures));

        public void run()
        {
            WindowsServerFeatures serverFeatures = new WindowsServerFeatures();
            serverFeatures.listAllToLog();
        }
    }
}
