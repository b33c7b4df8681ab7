/*
 * Turns a login name into UserData by looking the account up in Active Directory and choosing the
 * Norrora username from the result. A name containing @ is treated as a UPN and anything else as a
 * down-level name. The lookup searches by UPN or by normalised sAMAccountName. The result is built
 * with the UPN or with a DOMAIN\sam name, depending on the SendUPNAsUserName setting. Directory
 * failures are logged and treated like a missing account, and CanNotGetUserDataError is thrown
 * only when no username can be produced.
 */
using System;
using System.DirectoryServices.AccountManagement;
using log4net;
using Norrora.IIS.Settings;

namespace Norrora.IIS.User
{
    public class ActiveDirectoryUserDataProvider : IUserDataProvider
    {
        /// <summary>
        /// Must be set before get is called; the settings are loaded on every call.
        /// </summary>
        public INorroraSettingsProvider NorroraSettingsProvider { get; set; }

        /// <summary>
        /// A plain copy of the principal's fields, so the data stays usable after the directory
        /// objects are disposed.
        /// </summary>
        public class ADUserData
        {
            public string UPN { get; set; }
            public string SamAccountName { get; set; }
            public string Email { get; set; }
            public string SID { get; set; }
            public string Domain { get; set; }

            public override string ToString()
            {
                return $"UPN: {UPN}; SamAccountName: {SamAccountName}; Email: {Email}; SID: {SID}; Domain: {Domain}";
            }
        }


        public IUserNameNormalisationStrategy UserNameNormalisationStrategy { get; set; } = new DomainNameBasedNormalisationStrategy();

        /// <summary>
        /// Keeps the directory lookup behind a replaceable property. The context factory and the
        /// search are virtual, so a subclass can substitute its own.
        /// </summary>
        public class InternalADUserDataProvider
        {
            private ILog log = LogManager.GetLogger(typeof(InternalADUserDataProvider));

            protected virtual PrincipalContext createPrincipalContext()
            {
                // Binds to the domain that the computer running the code belongs to.
                return new PrincipalContext(ContextType.Domain);
            }

            /// <summary>
            /// Returns null when no account matches; the context and the principal are disposed before
            /// returning.
            /// </summary>
            public virtual ADUserData findUserPrincipal(string name, IdentityType identityType)
            {
                log.DebugFormat("Searching for user data {0}", name);
                using (var context = createPrincipalContext())
                {
                    log.DebugFormat("Searching in context {0}", context);
                    using (var user = UserPrincipal.FindByIdentity(context, identityType, name))
                    {
                        log.DebugFormat("Found {0}", user);
                        if (user == null)
                        {
                            return null;
                        }
                        // Domain takes the context's name, which the down-level name builder
                        // prefers over the text after @ in the UPN.
                        return new ADUserData
                        {
                            UPN = user.UserPrincipalName,
                            SamAccountName = user.SamAccountName,
                            Email = user.EmailAddress,
                            SID = user.Sid.Value,
                            Domain = context.Name
                        };
                    }
                }
            }
        }

        public InternalADUserDataProvider UserDataGetter { get; set; } = new InternalADUserDataProvider();


        public UserData @get(string ntlmOrUPN)
        {
            var nameIsUPN = ntlmOrUPN.Contains("@");
            log.DebugFormat("Getting user data for: {0}, from AD (login isUPN: {1})", ntlmOrUPN, nameIsUPN);
            var principal = getUserDataFromInternalProvider(ntlmOrUPN, nameIsUPN);

            if (NorroraSettingsProvider.LoadSettings().SendUPNAsUserName)
            {
                return collectDataWithUPNAsNorroraUsername(ntlmOrUPN, nameIsUPN, principal);
            }
            else
            {
                return collectDataWithNTLMAsNorroraUsername(ntlmOrUPN, nameIsUPN, principal);
            }
        }

        /// <summary>
        /// For a down-level login the typed name is used as it is. For a UPN login the name must be
        /// rebuilt from the directory record.
        /// </summary>
        private UserData collectDataWithNTLMAsNorroraUsername(string ntlmOrUPN, bool nameIsUPN, ADUserData principal)
        {
            var downLevelName = "";

            if (nameIsUPN)
            {
                downLevelName = getDownLevelLogonNameFromUPN(ntlmOrUPN, principal);
            }
            else
            {
                downLevelName = ntlmOrUPN;
            }

            // This is reached when a UPN login found no account, because
            // getDownLevelLogonNameFromUPN then returns an empty string.
            if (string.IsNullOrWhiteSpace(downLevelName))
            {
                throw new CanNotGetUserDataError("Can not get username for Norrora login, NTLM (Down-Level Logon Name) is empty. It usually means that used tried to login with UPN, and ntlm couldn't be determined, please check if access to a Active Directory is possible");
            }

            // Without a directory record, the email and SID are empty strings.
            if (principal != null)
            {
                return new UserData(downLevelName, principal.Email, principal.SID);
            }
            else
            {
                return new UserData(downLevelName, "", "");
            }
        }

        /// <summary>
        /// A UPN login with no directory record falls back to the typed UPN. A down-level login
        /// with no record, or a record without a UPN, throws.
        /// </summary>
        private UserData collectDataWithUPNAsNorroraUsername(string ntlmOrUPN, bool loginNameIsUPN, ADUserData principal)
        {
            if (loginNameIsUPN && principal == null)
            {
                log.DebugFormat("No additional user data provided, using only username ");
                return new UserData(ntlmOrUPN, "", "");
            }

            throwIfInvalidUPN(principal);
            return new UserData(principal.UPN, principal.Email, principal.SID);
        }

        private static void throwIfInvalidUPN(ADUserData principal)
        {
            if (principal == null || string.IsNullOrWhiteSpace(principal.UPN))
            {
                throw new CanNotGetUserDataError("Can not get username for Norrora login, UPN is empty, it ussually means, that user tried to login with NTLM, and UPN couldn't be determined, please check if UPN is set in Active Directory");
            }
        }

        /// <summary>
        /// Any exception from normalisation or from the search is logged and yields null, so
        /// callers cannot tell a directory failure from an unknown account.
        /// </summary>
        private ADUserData getUserDataFromInternalProvider(string ntlmOrUPN, bool nameIsUPN)
        {
            ADUserData principal = null;
            try
            {
                if (nameIsUPN)
                {
                    principal = UserDataGetter.findUserPrincipal(ntlmOrUPN, IdentityType.UserPrincipalName);
                }
                else
                {
                    string name;
                    name = UserNameNormalisationStrategy.normalise(ntlmOrUPN);
                    principal = UserDataGetter.findUserPrincipal(name, IdentityType.SamAccountName);
                }
                log.DebugFormat("Found the following: {0} ", principal == null ? " none" : principal.ToString());
            }
            catch (Exception e)
            {
                log.Warn("Error occurred, while getting data from AD for user" + ntlmOrUPN, e);
            }

            return principal;
        }

        /**
         * result should be like this: "DOMAIN\\samAccountName"
         */
        private string getDownLevelLogonNameFromUPN(string upn, ADUserData principal)
        {
            if (principal == null)
            {
                return "";
            }

            var domain = "";
            if (string.IsNullOrEmpty(principal.Domain))
            {
                var index = upn.IndexOf('@');
                if (index != -1 && index < upn.Length)
                {
                    domain = upn.Substring(index + 1);
                }
            }
            else
            {
                domain = principal.Domain;
            }

            // A domain with no dot is used whole. An empty domain, as when @ ends the UPN, yields
            // a name that starts with the backslash.
            var firstAppearence = domain.IndexOf('.');
            if (firstAppearence == -1)
            {
                return domain + "\\" + principal.SamAccountName;
            }

            return domain.Substring(0, firstAppearence) + "\\" + principal.SamAccountName;
        }

        private ILog log = LogManager.GetLogger(typeof(ActiveDirectoryUserDataProvider));
    }
}
