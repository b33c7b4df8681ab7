/*
 * Turns the installer's command line into one verb object and runs that verb's work. The library
 * picks the verb class and fills its option properties. Adding and removing the HTTP module are
 * handled in this class through IISModuleManager, which edits the module list of an application
 * under "Default Web Site" and commits it. The other verbs run their own run methods. Failures are
 * logged through log4net and turned into exit codes.
 */
using CommandLine;
using InstallTools.ActionDescriptions;
using InstallTools.Actions.Descriptions;
using log4net;
using log4net.Config;
using Norrora.IIS.Settings;
using Norrora.Sdk.TwoFactor;
using System;

[assembly: XmlConfigurator]

namespace InstallTools
{
    class Program
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// Each handler ends the process through Environment.Exit, so the exit code is the
        /// installer's only result. Code placed after ParseArguments would not run for those verbs.
        /// </summary>
        static void Main(string[] args)
        {
            // This catch handles exceptions from parsing and from any handler that lets one
            // escape. It logs the exception and exits with EXIT_ERROR.
            try
            {
                // The parser picks the verb class from the first argument. Only the WithParsed
                // whose type matches the parsed object runs, so the order of these calls does not
                // matter.
                Parser.Default.ParseArguments<AddHttpModule, RemoveHttpModule, ListServerFeatures, CheckForIIS, CheckForRDWeb, CheckForAppInIIS, AppPoolOperations, VirtualDirectoryOperations, SecretSessionKeyOperations, PrintAssemblyInfo>(args)
                  .WithParsed<AddHttpModule>(options => AddHttpModule(options))
                  .WithParsed<RemoveHttpModule>(removeOptions => RemoveHttpModule(removeOptions))
                  .WithParsed<CheckForIIS>(checkForIISOptions => checkForIISOptions.run())
                  .WithParsed<ListServerFeatures>(listSFOptions => listSFOptions.run())
                  .WithParsed<CheckForRDWeb>(rdWebOpt => rdWebOpt.run())
                  .WithParsed<CheckForAppInIIS>(opt => opt.run())
                  .WithParsed<PrintAssemblyInfo>(opt => opt.run(opt))
                  .WithParsed<VirtualDirectoryOperations>(opt => opt.run())
                  .WithParsed<SecretSessionKeyOperations>(opt => opt.run())
                  .WithParsed<AppPoolOperations>(opt => opt.run())
                  .WithNotParsed<object>((errors) =>
                  {
                      // Bad or missing arguments, and help or version requests, all exit with 2.
                      Environment.Exit(ExitCodes.EXIT_COMMAND_LINE_PARSING_ERROR);
                  });
            }
            catch (Exception e)
            {
                log.Error("Error occurred while running install tools", e);
                Environment.Exit(ExitCodes.EXIT_ERROR);
            }
        }

        private static void AddHttpModule(AddHttpModule options)
        {
            try
            {
                log.Info("Starting adding a Norrora http module");
                // setModule looks for the application at path "/" plus the lower-cased name. If it
                // is missing, CannotFindApplicationException reaches the catch below and the exit
                // code is EXIT_ERROR.
                IISModuleManager manager = new IISModuleManager(options.WebApplicationName);
                manager.setModule(options.ModuleName, options.ModuleDll, options.ModuleType);

                // Only the "owa" application also sends an app/init request. A failure there is
                // logged inside the call and does not change the exit code.
                if (options.WebApplicationName == "owa")
                {
                    // The constructor only sets up registry-backed settings. The request itself is
                    // built from the token, key and API values given on the command line.
                    CheckApplicationOperation owaOpt = new CheckApplicationOperation();
                    
                    // Any failMode other than exactly "bypass", including "Bypass", is sent as
                    // "False".
                    bool failOptBool = options.FailMode == "bypass";

                    // The bool is sent as text. For example, "--failMode bypass" becomes "True",
                    // and "block" becomes "False".
                    owaOpt.PerformAppInitRequestToCore(options.SystemToken, options.SecretKey, failOptBool.ToString(), options.API);
                }

                log.Info("Norrora http module added properly");
                Environment.Exit(ExitCodes.EXIT_OK);
            }
            catch (Exception e)
            {
                log.Error("Error occurred while adding Norrora http module", e);
                Environment.Exit(ExitCodes.EXIT_ERROR);
            }
        }

        private static void RemoveHttpModule(RemoveHttpModule removeOptions)
        {
            try
            {
                log.Info("Starting removal of a Norrora http module");
                IISModuleManager manager = new IISModuleManager(removeOptions.WebApplicationName);
                // An absent module is skipped without error, so removing a module that was never
                // added still logs success and exits with EXIT_OK.
                manager.removeModule(removeOptions.ModuleName);
                log.Info("Norrora http module removed properly");

                Environment.Exit(ExitCodes.EXIT_OK);
            }
            catch (Exception e)
            {
                log.Error("Error occurred while removing Norrora http module", e);
                Environment.Exit(ExitCodes.EXIT_ERROR);
            }
        }
    }
}
