/*
 * Implements the vDir verb, which adds or removes a virtual directory under the root application
 * of Default Web Site through IISModuleManager. run() resolves the application, looks up the
 * alias, dispatches on the lower-cased operation, and makes a single CommitChanges call on the
 * manager's ServerManager. Until that call, the helpers' edits exist only in memory. Success ends
 * the process with EXIT_TRUE; any exception, including a missing site or an unknown operation,
 * ends it with EXIT_FALSE.
 */
using CommandLine;
using log4net;
using Microsoft.Web.Administration;
using System;
using System.IO;

namespace InstallTools.ActionDescriptions
{
    [Verb("vDir", HelpText = "Virtual directory operations")]
    internal class VirtualDirectoryOperations
    {
        private ILog log = LogManager.GetLogger(typeof(VirtualDirectoryOperations));

        [Option('o', "operation", Required = true, HelpText = "supported operations:\n add - adds new virtual directory definition\n remove - removes virtual directory definition")]
        public string OperationType { get; set; }

        [Option('n', "name", Required = true, HelpText = "alias of the virtual directory")]
        public string VirtualDirectoryName { get; set; }

        [Option('a', "appName", Required = true, HelpText = "name of the web application for which virtual directory will be created")]
        public string AppName { get; set; }

        [Option('p', "physicalPath", Required = true, HelpText = "path to the directory")]
        public string PhysicalPath { get; set; }

        internal void run()
        {
            try
            {
                log.InfoFormat("Performing operation {0} on virtual directory {1}...", OperationType, VirtualDirectoryName);

                IISModuleManager iisModuleManager = new IISModuleManager(AppName);
                // Throws CannotFindApplicationException when Default Web Site or its "/"
                // application is missing, and the catch below turns that into EXIT_FALSE.
                var application = iisModuleManager.getApplicationForVD();

                // Null when no directory has this alias; only the remove path uses this lookup,
                // and add looks the alias up again.
                VirtualDirectory vDirectory = application.VirtualDirectories[VirtualDirectoryName];

                switch (OperationType.ToLower())
                {
                    case "remove":
                        removeVDirectory(application, vDirectory);
                        break;
                    case "add":
                        addVirtualDirectory(application);
                        break;
                    default:
                        throw new Exception("invalid operation type: " + OperationType);
                }

                // Commits after either operation, including a remove that found nothing; without
                // this call the edits are never written to the IIS configuration.
                iisModuleManager.ServerManager.CommitChanges();

                Environment.Exit(ExitCodes.EXIT_TRUE);
            }
            catch (Exception ex)
            {
                log.Error("Operation failed.", ex);
                Environment.Exit(ExitCodes.EXIT_FALSE);
            }
        }

        /// <summary>
        /// Removing an absent directory is not an error: it is logged, and run still exits with
        /// EXIT_TRUE.
        /// </summary>
        private void removeVDirectory(Application application, VirtualDirectory virtualDirectory)
        {
            if (virtualDirectory != null)
            {
                application.VirtualDirectories.Remove(virtualDirectory);
                log.InfoFormat("Virtual directory {0} removed", VirtualDirectoryName);
            }
            else
            {
                log.InfoFormat("Virtual directory {0} does not exists", VirtualDirectoryName);
            }
        }

        private void addVirtualDirectory(Application application)
        {
            bool vdExists = application.VirtualDirectories[VirtualDirectoryName] != null;

            // A missing folder only produces a warning; the directory entry is still added or
            // updated.
            if (!Directory.Exists(PhysicalPath))
            {
                log.WarnFormat("Directory : {0} does not exists", PhysicalPath);
            }

            // Works as an upsert: an existing alias keeps its entry and only its PhysicalPath
            // changes, so repeated runs do not fail on a duplicate.
            if (vdExists)
            {
                log.Info("Virtual directory already exists, updating physical path");
                application.VirtualDirectories[VirtualDirectoryName].PhysicalPath = PhysicalPath;
            }
            else
            {
                log.Info("Adding new virtual directory");
                application.VirtualDirectories.Add(VirtualDirectoryName, PhysicalPath);
            }
        }
    }
}
