/*
 * Implements the secretSessionKey verb. For the generate operation, it creates a random key with
 * SecretSessionKeyGenerator and stores it as the string value named by -n, under the
 * HKEY_LOCAL_MACHINE subkey given by -r. Any other operation text does nothing. On success, run
 * just returns instead of calling Environment.Exit.
 */
using CommandLine;
using InstallTools;
using InstallTools.ActionDescriptions;
using log4net;
using Microsoft.Win32;
using System;

[Verb("secretSessionKey", HelpText = "Operations related to secret session key")]
public class SecretSessionKeyOperations
{
    private static readonly ILog log = LogManager.GetLogger(typeof(SecretSessionKeyOperations));
    [Option('o', "operation", Required = true, HelpText = "supported operations:\n generate - generates new secret session key and places it under given registry key\n")]
    public string OperationType { get; set; }

    [Option('r', "registyrKey", Required = true, HelpText = "registry key value")]
    public string RegistryKey { get; set; }

    [Option('n', "registrySubKeyName", Required = true, HelpText = "registry sub key name")]
    public string SubKeyName { get; set; }

    internal void run()
    {
        try
        {
            if (OperationType.ToLower() == "generate")
            {
                generateAndSetSessionKeyInRegistry();
            }
        }
        catch (Exception ex)
        {
            // Any failure, including registry access errors, is logged and ends the process with
            // EXIT_ERROR (1).
            log.Error("Operation failed.", ex);
            Environment.Exit(ExitCodes.EXIT_ERROR);
        }
    }

    private void generateAndSetSessionKeyInRegistry()
    {
        log.Info("Generating secret session key ");
        string generatedKey = SecretSessionKeyGenerator.generateKey();

        // Only the location is logged, never the key itself.
        log.InfoFormat("Saving it under registry key: {0}\\{1} and value: {2}", Registry.LocalMachine.Name, RegistryKey, SubKeyName);

        // Registry.SetValue creates the subkey when it is missing and replaces an existing value,
        // so running generate again overwrites the previous key.
        Registry.SetValue(Registry.LocalMachine.Name + "\\" + RegistryKey, SubKeyName, generatedKey, RegistryValueKind.String);
    }
}
