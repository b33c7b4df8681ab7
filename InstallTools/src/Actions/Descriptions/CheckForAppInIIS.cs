/*
 * Implements the checkForAppInIIS verb, which reports through the exit code whether Default Web
 * Site has an application at "/" plus the given name. The path is compared after lower-casing both
 * sides. Found exits with EXIT_TRUE (0); not found exits with EXIT_FALSE (3).
 */
namespace InstallTools.Actions.Descriptions
{
    using CommandLine;
    using log4net;
    using System;
    [Verb("checkForAppInIIS", false, HelpText = "Checks whether RD Web Access application exists")]
    class CheckForAppInIIS
    {
        private readonly ILog log = LogManager.GetLogger(typeof(CheckForAppInIIS));

        [Option('w', "webApplicationName", Required = true)]
        public string WebApplicationName { get; set; }

        internal void run()
        {
            log.InfoFormat("Checking for {0} application in IIS...", WebApplicationName);

            try
            {
                IISModuleManager manager = new IISModuleManager(WebApplicationName);
                manager.getApplicationForModules();
                log.InfoFormat("Has {0} application installed in IIS", WebApplicationName);
                Environment.Exit(ExitCodes.EXIT_TRUE);
            }
            catch (CannotFindApplicationException e)
            {
                // Only the not-found exception is handled; any other exception leaves run without
                // choosing an exit code.
                log.InfoFormat("Has no {0} application installed in IIS ", WebApplicationName);
                log.Info("Exception: ", e);
                Environment.Exit(ExitCodes.EXIT_FALSE);
            }

            

        }
    }
}
