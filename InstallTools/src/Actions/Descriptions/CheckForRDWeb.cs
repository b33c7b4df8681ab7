/*
 * Implements the checkRDWeb verb: asks WindowsServerFeatures whether a server feature whose ID
 * equals RD_WEB_FEATURE is present, and answers through the exit code, EXIT_TRUE (0) when found
 * and EXIT_FALSE (3) when not.
 */
using CommandLine;
using log4net;
using System;

namespace InstallTools.Actions.Descriptions
{
    [Verb("checkRDWeb", false, HelpText = "Checks whether RD Web Access service is installed")]
    class CheckForRDWeb
    {
        private readonly ILog log = LogManager.GetLogger(typeof(CheckForRDWeb));


        internal void run()
        {
            log.Info("Checking for RD Web Access feature...");
            WindowsServerFeatures feature = new WindowsServerFeatures();
            if (feature.has(WindowsServerFeatures.RD_WEB_FEATURE))
            {
                log.Info("Has RD Web Access feature installed");
                Environment.Exit(ExitCodes.EXIT_TRUE);
            }
            else
            {
                log.Info("Has no RD Web Access installed");
                Environment.Exit(ExitCodes.EXIT_FALSE);
            }
        }
    }
}
