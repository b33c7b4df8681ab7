/*
 * Implements the appPool command-line verb. The parser fills OperationType and AppPoolName from -o
 * and -n, and run() looks the pool up through a new IIS ServerManager and recycles it when the
 * operation is recycle. run() ends the whole process instead of returning: success exits with
 * EXIT_TRUE (0), while a missing pool, an unknown operation or any exception exits with EXIT_FALSE
 * (3).
 */
using CommandLine;
using log4net;
using Microsoft.Web.Administration;
using System;

namespace InstallTools.ActionDescriptions
{
    [Verb("appPool", HelpText = "Operations on a application pools")]
    internal class AppPoolOperations
    {
        private ILog log = LogManager.GetLogger(typeof(AppPoolOperations));

        [Option('o', "operation", Required = true, HelpText = "supported operations:\n recycle - performs recycle\n")]
        public string OperationType { get; set; }

        [Option('n', "name", Required = true)]
        public string AppPoolName { get; set; }

        internal void run()
        {
            try
            {
                log.InfoFormat("Performing operation {0} on app pool {1}...", OperationType, AppPoolName);

                var serverManager = new ServerManager();

                // Indexing by name gives null when no pool matches, which the branch below relies
                // on.
                ApplicationPool ap = serverManager.ApplicationPools[AppPoolName];

                // A missing pool is logged, and the process exits with EXIT_FALSE (3).
                if (ap != null)
                {

                    // Operations other than "recycle" are rejected and also exit with EXIT_FALSE.
                    if (OperationType.ToLower() == "recycle")
                    {
                        // Recycle app pool
                        log.InfoFormat("Recycling app pool {0}...", AppPoolName);
                        ObjectState state = ap.Recycle();
                        // Recycle returns the pool's state after the request, and that state is
                        // logged as it is.
                        log.InfoFormat("App pool {0} recycled, its state: {1}...", AppPoolName, state);
                    }
                    else
                    {
                        throw new Exception("invalid operation type: " + OperationType);
                    }

                }
                else
                {
                    log.ErrorFormat("Can not find app pool with name {0}", AppPoolName);
                    Environment.Exit(ExitCodes.EXIT_FALSE);
                }

                // Reached only after a successful recycle, because the missing-pool branch has
                // already ended the process and an invalid operation has thrown.
                Environment.Exit(ExitCodes.EXIT_TRUE);
            }
            catch (Exception ex)
            {
                log.Error("Operation failed.", ex);
                Environment.Exit(ExitCodes.EXIT_FALSE);
            }
        }

    }
}
