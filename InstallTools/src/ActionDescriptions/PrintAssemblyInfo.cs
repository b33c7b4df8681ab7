using CommandLine;
using InstallTools.assemblyInfo;
using log4net;
using System;

namespace InstallTools.ActionDescriptions
{
    [Verb("printAssemblyInfo", false, HelpText = "Prints info about given assembly/dll")]
    class PrintAssemblyInfo
    {
        private ILog log = LogManager.GetLogger(typeof(PrintAssemblyInfo));

        [Option('p', "assemblyPath", Required = true)]
        public string AssemblyPath { get; set; }

        public IModuleInfoDetector ModuleInfoDetector { get; set; } = new ModuleInfoDetector();

        internal void run(PrintAssemblyInfo opt)
        {
            try
            {
                var publicKeyToken = ModuleInfoDetector.GetPublicKeyToken(opt.AssemblyPath);
                var version = ModuleInfoDetector.GetVersion(opt.AssemblyPath);
                var culture = ModuleInfoDetector.GetCulture(opt.AssemblyPath);
                var name = ModuleInfoDetector.GetName(opt.AssemblyPath);
                Console.WriteLine("name=" + name + ", Version=" + version + ", Culture=" + culture + ", PublicKeyToken=" + publicKeyToken);
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred: ", ex);
                Environment.Exit(ExitCodes.EXIT_FALSE);
            }
        }
    }
}
