/*
 * Checks how ActiveDirectoryUserDataProvider turns a login into user data, and how OsInfoProvider
 * reads the operating system name and version from a WMI instances file. The user lookups run
 * against the one-account directory file that RegistryTest writes. Each lookup builds a fresh
 * provider whose only setting is SendUPNAsUserName, so that flag alone decides which form of user
 * name comes back.
 */
using System;
using System.IO;
using Norrora.IIS.OS;
using Norrora.IIS.Settings;
using Norrora.IIS.User;
using Xunit;

namespace Security.Tests
{
    public class DirectoryTests : RegistryTest
    {
        private static UserData get(string login, bool sendUPN)
        {
            return new ActiveDirectoryUserDataProvider
            {
                NorroraSettingsProvider = new StaticNorroraSettingsProvider(new NorroraApplicationSettings { SendUPNAsUserName = sendUPN })
            }.get(login);
        }

        [Fact]
        public void DownLevelLoginGetsDirectoryData()
        {
            // A down-level login found in the directory keeps its own spelling as the user name
            // and gains the directory's email and SID. With the flag on, the same login yields the
            // directory's UPN instead.
            var user = get("CORP\\alice", false);
            Assert.Equal(("CORP\\alice", "alice@mail.example", "S-1-5-21-1-2-3-1105"), (user.NorroraUsername, user.Email, user.SID));
            Assert.Equal("alice@corp.example", get("CORP\\alice", true).NorroraUsername);
        }

        [Fact]
        public void UPNLoginGivesDownLevelNameOrUPNBySetting()
        {
            var user = get("alice@corp.example", false);
            // A UPN login with the flag off is expected to come back as the lower-case down-level
            // name corp\alice. With the flag on, even an upper-case ALICE@ login yields the
            // directory's own UPN spelling.
            Assert.Equal(("corp\\alice", "S-1-5-21-1-2-3-1105"), (user.NorroraUsername, user.SID));
            Assert.Equal("alice@corp.example", get("ALICE@corp.example", true).NorroraUsername);
        }

        [Fact]
        public void AccountMissingFromDirectory()
        {
            // An unknown down-level login with the flag off passes through with empty email and
            // SID. An unknown UPN with the flag on passes through as given. Only the two
            // conversions that need a directory hit, UPN to down-level and down-level to UPN,
            // throw CanNotGetUserDataError.
            var user = get("CORP\\nobody", false);
            Assert.Equal(("CORP\\nobody", "", ""), (user.NorroraUsername, user.Email, user.SID));
            Assert.Equal("nobody@corp.example", get("nobody@corp.example", true).NorroraUsername);
            Assert.Throws<CanNotGetUserDataError>(() => get("nobody@corp.example", false));
            Assert.Throws<CanNotGetUserDataError>(() => get("CORP\\nobody", true));
        }

        [Fact]
        public void OsInfoComesFromWmi()
        {
            var file = Path.Combine(Path.GetTempPath(), "wmi-" + Guid.NewGuid() + ".xml");
            File.WriteAllText(file, "<instances><Win32_OperatingSystem Caption=\"Windows Server 2022 Datacenter\" Version=\"10.0.20348\" /></instances>");
            Environment.SetEnvironmentVariable("WMI_INSTANCES_FILE", file);
            // The OS name and version are cached in static fields. Clearing both forces the new
            // provider to read the file named by WMI_INSTANCES_FILE rather than reuse an earlier
            // result.
            OsInfoProvider.cachedOsName = OsInfoProvider.cachedOsVersion = null;
            var provider = new OsInfoProvider();
            Assert.Equal(("Windows Server 2022 Datacenter", "10.0.20348"), (provider.GetOsName(), provider.GetOsVersion()));
        }
    }
}
