/*
 * Holds the parsed arguments of the addHttpModule verb: the target web application, the module's
 * name, DLL and class, and the token, secret key, fail mode and api values. Every option is
 * required, so parsing fails when any of them is left out.
 */
using CommandLine;

namespace InstallTools.Actions.Descriptions
{
    [Verb("addHttpModule", false, HelpText = "Adds http module to the web application")]
    class AddHttpModule
    {
        [Option('w', "webApplicationName", Required = true)]
        public string WebApplicationName { get; set; }

        [Option('n', "moduleName", Required = true)]
        public string ModuleName { get; set; }

        [Option('d', "moduleDll", Required = true)]
        public string ModuleDll { get; set; }

        [Option('t', "moduleClassName", Required = true)]
        public string ModuleType { get; set; }

        [Option('s', "systemToken", Required = true)]
        public string SystemToken { get; set; }

        [Option('k', "secretKey", Required = true)]
        public string SecretKey { get; set; }

        [Option('f', "failMode", Required = true)]
        public string FailMode { get; set; }

        [Option('a', "api", Required = true)]
        public string API { get; set; }

    }
}
