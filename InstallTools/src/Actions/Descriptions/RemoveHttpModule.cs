/*
 * Parsed arguments of the removeHttpModule verb: the web application name and the name of the
 * module entry to remove, both required.
 */
using CommandLine;

namespace InstallTools.Actions.Descriptions
{
    [Verb("removeHttpModule", false, HelpText = "Removes http module from the web application")]
    class RemoveHttpModule
    {
        [Option('w', "webApplicationName", Required = true)]
        public string WebApplicationName { get; set; }

        [Option('n', "moduleName", Required = true)]
        public string ModuleName { get; set; }
    }
}
