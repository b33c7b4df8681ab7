/*
 * Implements the checkIIS verb: asks WindowsServerFeatures whether a server feature whose ID
 * equals IIS_FEATURE is present, and answers through the exit code, EXIT_TRUE (0) for present and
 * EXIT_FALSE (3) for absent.
 */
using CommandLine;
using log4net;
using System;

namespace InstallTools.Actions.Descriptions
{
    [Verb("checkIIS", false, HelpText = "Checks whether IIS service is installed")]
    class CheckForIIS
    {
        private readonly ILog log = LogManager.GetLogger(typeof(CheckForIIS));
        
        internal void run()
        {
            log.Info("Checking for IIS feature...");
            WindowsServerFeatures feature = new WindowsServerFeatures();
            if (feature.has(WindowsServerFeatures.IIS_FEATURE))
            {
                log.Info("Has IIS feature installed");
                Environment.Exit(ExitCodes.EXIT_TRUE);
            }
            else
            {
                log.Info("Has no IIS feature installed");
                Environment.Exit(ExitCodes.EXIT_FALSE);
            }
        }
    }
}
