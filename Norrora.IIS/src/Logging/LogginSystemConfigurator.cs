/*
 * Configures log4net from an XML file whose path is read from a registry value under
 * HKEY_LOCAL_MACHINE, and watches that file for later edits. ConfigureOnce guards the setup with a
 * static lock and a flag. Only the first call does the work, and later calls are ignored whatever
 * path they pass.
 */
using System.IO;
using Microsoft.Win32;
using log4net.Config;

namespace Norrora.IIS.Logging
{
    public class LogginSystemConfigurator {

        public static readonly string PATH_TO_FILE_KEY = "logConfigurationFile";

        private static object initialisationLock = new object();
        private static bool notYetInitialised = true;
        public string BaseRegistryPath { get; set; }

        public LogginSystemConfigurator()
        {
        }

        public static void ConfigureOnce(string baseRegistryPath)
        {
            lock (initialisationLock)
            {
                if (notYetInitialised )
                {
                    new LogginSystemConfigurator {
                        BaseRegistryPath = baseRegistryPath
                    }.configure();
                    notYetInitialised = false;
                }
            }
        }

        public string getLogFileConfigurationPath()
        {
            var path = "";
            // A missing key leaves the path empty, and a present key without the value also yields
            // an empty string through the GetValue default.
            using (var keyHandle = Registry.LocalMachine.OpenSubKey(BaseRegistryPath))
            {
                if (keyHandle != null)
                {
                    path = keyHandle.GetValue(PATH_TO_FILE_KEY, "").ToString();
                }
            }
            return path;
        }

        private void configure()
        {
            try
            {
                XmlConfigurator.ConfigureAndWatch(new FileInfo(getLogFileConfigurationPath()));
            }
            catch (System.Exception)
            {
            }
        }
    }
}
