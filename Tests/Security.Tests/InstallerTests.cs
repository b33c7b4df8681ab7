/*
 * Exercises the InstallTools.exe command line end to end by launching it under Mono against a
 * private copy of the sample IIS configuration. After each run the tests inspect the changed XML,
 * the registry, the exit code and the combined output. Each test instance copies the sample tree
 * into a new temp folder in its constructor and deletes it in Dispose, so no test sees another's
 * edits. The child process finds that copy and a WMI file only through environment variables set
 * on its start info. The exit codes asserted are 0 for success, 1 for an unknown web application,
 * 2 for bad arguments and 3 for a failed check or a missing item.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using NorroraApi;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Runs InstallTools.exe under Mono as users do, on a copy of the sample IIS configuration.
    /// </summary>
    public class InstallerTests : RegistryTest, IDisposable
    {
        /// <summary>
        /// Folder of the test assembly. The module file and the build configuration are both
        /// located relative to it.
        /// </summary>
        private static readonly string bin = Path.GetDirectoryName(typeof(InstallerTests).Assembly.Location);
        /// <summary>
        /// Goes five levels up from the output folder to the repository root. For example,
        /// root/Tests/Security.Tests/bin/Debug/&lt;framework&gt; climbs through Debug, bin,
        /// Security.Tests and Tests to reach root.
        /// </summary>
        private static readonly string root = Path.GetFullPath(Path.Combine(bin, "../../../../.."));
        private readonly string iis = Path.Combine(Path.GetTempPath(), "iis-" + Guid.NewGuid());

        public InstallerTests()
        {
            foreach (var file in Directory.GetFiles(Path.Combine(root, "stubs/Microsoft.Web.Administration/sample"), "*", SearchOption.AllDirectories))
            {
                // Keeps each file's path below the sample folder, so .../sample/owa/web.config
                // becomes <iis>/owa/web.config. This expects forward slashes and that "/sample"
                // first occurs at that folder.
                var copy = iis + file.Substring(file.IndexOf("/sample") + "/sample".Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
        }

        public void Dispose()
        {
            Directory.Delete(iis, true);
        }

        protected (int exitCode, string output) install(params string[] args)
        {
            // The name of the folder above the output folder, such as Debug, selects the
            // InstallTools build of the same configuration.
            var configuration = new DirectoryInfo(bin).Parent.Name;
            var exe = Path.Combine(root, "InstallTools/bin", configuration, "net48/InstallTools.exe");
            // Each argument is wrapped in double quotes, so a path containing spaces stays one
            // argument.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(x => "\"" + x + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["IIS_APPLICATIONHOST_CONFIG"] = Path.Combine(iis, "applicationHost.config");
            start.EnvironmentVariables["WMI_INSTANCES_FILE"] = Path.Combine(iis, "wmi.xml");
            using (var process = Process.Start(start))
            {
                // Standard error is drained asynchronously while standard output is read to its
                // end. Reading both synchronously one after the other can block if the child fills
                // the pipe that is not being read.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Standard output and standard error are joined, so message asserts do not depend
                // on which stream the tool used.
                return (process.ExitCode, output + error.Result);
            }
        }

        /// <summary>
        /// Returns the modules section of an application's web.config, or null when the file has no
        /// system.webServer element.
        /// </summary>
        private XElement modules(string app) => XDocument.Load(Path.Combine(iis, app, "web.config")).Root.Element("system.webServer")?.Element("modules");

        /// <summary>
        /// Returns the first application element in document order, which the vDir tests treat as
        /// the one the tool changes.
        /// </summary>
        private XElement rootApplication() => XDocument.Load(Path.Combine(iis, "applicationHost.config")).Descendants("application").First();

        private static readonly string owaDll = Path.Combine(bin, "Norrora.OWA");

        [Fact]
        public void AddHttpModuleWritesEntryAndSendsAppInit()
        {
            // The API fixture accepts the token and key used below and has no bypassed users.
            var api = new ApiStandIn(freePort(), "token", "key", new string[0]);
            api.Start();
            try
            {
                var args = new[] { "addHttpModule", "-w", "owa", "-n", "NorroraOWA", "-d", owaDll, "-t", "Norrora.OWA.OWAModule", "-s", "token", "-k", "key", "-f", "bypass", "-a", api.Url };
                // Running the same install twice must succeed and still leave a single add entry.
                // Across the three successful runs, owa, owa and ecp, exactly two app inits reach
                // the API: one is dequeued below and one remains after the ecp run.
                Assert.Equal(0, install(args).exitCode);
                Assert.Equal(0, install(args).exitCode);
                var entry = modules("owa").Elements("add").Single();
                Assert.Equal("NorroraOWA", (string)entry.Attribute("name"));
                // The type is written assembly-qualified with the module assembly's full name, and
                // preCondition is written as an empty string.
                Assert.Equal("Norrora.OWA.OWAModule, " + typeof(Norrora.OWA.OWAModule).Assembly.FullName, (string)entry.Attribute("type"));
                Assert.Equal("", (string)entry.Attribute("preCondition"));
                Assert.True(api.AppInits.TryDequeue(out var init));
                // The -f bypass option is expected to reach the API as failMode "True", alongside
                // appVer 1.2.0.
                Assert.Equal(("1.2.0", "True"), ((string)init["appVer"], (string)init["params"]["failMode"]));

                args[2] = "ecp";
                Assert.Equal(0, install(args).exitCode);
                Assert.Single(modules("ecp").Elements("add"));
                Assert.Single(api.AppInits);
                args[2] = "missing";
                // An application name that the sample configuration lacks makes the tool exit with
                // 1.
                Assert.Equal(1, install(args).exitCode);
            }
            finally
            {
                api.Stop();
            }
        }

        [Fact]
        public void RemoveHttpModuleRemovesEntryAndAcceptsAbsentOne()
        {
            // Seeds a web.config with another module ahead of the target, to show that only the
            // entry with the given name is removed.
            File.WriteAllText(Path.Combine(iis, "owa/web.config"), "<configuration><system.webServer><modules><add name=\"Other\" /><add name=\"NorroraOWA\" type=\"T\" /></modules></system.webServer></configuration>");
            Assert.Equal(0, install("removeHttpModule", "-w", "owa", "-n", "NorroraOWA").exitCode);
            Assert.Equal(new[] { "Other" }, modules("owa").Elements("add").Select(x => (string)x.Attribute("name")));
            // Removing again when no entry matches still exits 0.
            Assert.Equal(0, install("removeHttpModule", "-w", "owa", "-n", "NorroraOWA").exitCode);
        }

        [Fact]
        public void CheckForAppInIISAnswersByExitCode()
        {
            // The answer comes only through the exit code: ECP is expected in the sample
            // configuration and rdweb is not.
            Assert.Equal(0, install("checkForAppInIIS", "-w", "ECP").exitCode);
            Assert.Equal(3, install("checkForAppInIIS", "-w", "rdweb").exitCode);
        }

        [Fact]
        public void VirtualDirectoryIsAddedUpdatedAndRemoved()
        {
            // Adding a name that already exists updates its physical path instead of adding a
            // second entry.
            Assert.Equal(0, install("vDir", "-o", "add", "-n", "norrora", "-a", "owa", "-p", "/tmp").exitCode);
            Assert.Equal(0, install("vDir", "-o", "add", "-n", "norrora", "-a", "owa", "-p", "/srv/norrora").exitCode);
            Assert.Equal("/srv/norrora", (string)rootApplication().Elements("virtualDirectory").Single(x => (string)x.Attribute("path") == "norrora").Attribute("physicalPath"));

            var before = File.ReadAllText(Path.Combine(iis, "applicationHost.config"));
            // An unknown operation exits with 3 and must leave applicationHost.config unchanged
            // byte for byte, so nothing is committed when the tool fails.
            Assert.Equal(3, install("vDir", "-o", "rename", "-n", "other", "-a", "owa", "-p", "/tmp").exitCode);
            Assert.Equal(before, File.ReadAllText(Path.Combine(iis, "applicationHost.config")));

            Assert.Equal(0, install("vDir", "-o", "remove", "-n", "norrora", "-a", "owa", "-p", "/tmp").exitCode);
            // Exactly one virtual directory is left, which is the single one the sample had before
            // the add.
            Assert.Single(rootApplication().Elements("virtualDirectory"));
        }

        [Fact]
        public void AppPoolIsRecycledAndMissingPoolLogged()
        {
            // Recycling prints the pool's resulting state. A pool name that is absent from
            // applicationPools is logged and exits with 3.
            var result = install("appPool", "-o", "recycle", "-n", "MSExchangeOWAAppPool");
            Assert.Equal(0, result.exitCode);
            Assert.Contains("App pool MSExchangeOWAAppPool recycled, its state: Started", result.output);
            result = install("appPool", "-o", "recycle", "-n", "Missing");
            Assert.Equal(3, result.exitCode);
            Assert.Contains("Can not find app pool with name Missing", result.output);
        }

        [Fact]
        public void SecretSessionKeyIsWrittenToRegistry()
        {
            var key = @"SOFTWARE\Norrora\Key" + Guid.NewGuid().ToString("N");
            // Each run writes to a new registry path, so a key from an earlier run cannot satisfy
            // the asserts.
            Assert.Equal(0, install("secretSessionKey", "-o", "generate", "-r", key, "-n", "secretSessionKey").exitCode);
            using (var handle = Registry.LocalMachine.OpenSubKey(key))
            {
                var value = (string)handle.GetValue("secretSessionKey");
                // Forty bytes encode to 56 Base64 characters: 40 divided by 3, rounded up, gives
                // 14 groups of 4 characters.
                Assert.Equal(56, value.Length);
                Assert.Equal(40, Convert.FromBase64String(value).Length);
            }
        }

        [Fact]
        public void PrintAssemblyInfoPrintsTypeParts()
        {
            var result = install("printAssemblyInfo", "-p", owaDll);
            Assert.Equal(0, result.exitCode);
            var name = typeof(Norrora.OWA.OWAModule).Assembly.GetName();
            // The version is taken from the module assembly this test references, so the expected
            // line follows whatever version was built.
            Assert.Contains($"name=Norrora.OWA, Version={name.Version}, Culture=neutral, PublicKeyToken=null", result.output);
        }

        [Fact]
        public void ServerFeaturesAreCheckedAndListed()
        {
            // WMI queries are answered from this file through WMI_INSTANCES_FILE. checkIIS and
            // checkRDWeb exit 0 when their feature is listed and 3 otherwise. listServerFeatures
            // prints each feature as "Name ; ID".
            File.WriteAllText(Path.Combine(iis, "wmi.xml"), "<instances><Win32_ServerFeature Name=\"Web Server (IIS)\" ID=\"2\" /><Win32_ServerFeature Name=\"Windows PowerShell\" ID=\"417\" /></instances>");
            Assert.Equal(0, install("checkIIS").exitCode);
            Assert.Equal(3, install("checkRDWeb").exitCode);
            var result = install("listServerFeatures");
            Assert.Equal(0, result.exitCode);
            Assert.Contains("Web Server (IIS) ; 2", result.output);
            Assert.Contains("Windows PowerShell ; 417", result.output);

            File.WriteAllText(Path.Combine(iis, "wmi.xml"), "<instances><Win32_ServerFeature Name=\"Remote Desktop Web Access\" ID=\"134\" /></instances>");
            Assert.Equal(3, install("checkIIS").exitCode);
            Assert.Equal(0, install("checkRDWeb").exitCode);
        }

        [Fact]
        public void BadArgumentsExitWithTwo()
        {
            // A verb missing its required options and a verb that does not exist both exit with 2.
            Assert.Equal(2, install("vDir", "-o", "add").exitCode);
            Assert.Equal(2, install("noSuchVerb").exitCode);
        }
    }
}
