// Plain stand-in for System.DirectoryServices.AccountManagement (Active Directory, a directory
// service; Mono has none). The domain's name and its accounts are read from the XML file named by
// the environment variable DIRECTORY_ACCOUNTS_FILE:
// <domain name="corp.example"><user sam="..." upn="..." email="..." sid="S-1-5-..." /></domain>
using System;
using System.Linq;
using System.Security.Principal;
using System.Xml.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Domain
    }

    public enum IdentityType
    {
        SamAccountName,
        UserPrincipalName
    }

    public class PrincipalContext : IDisposable
    {
        internal readonly XElement Domain;

        public PrincipalContext(ContextType contextType)
        {
            Domain = XDocument.Load(Environment.GetEnvironmentVariable("DIRECTORY_ACCOUNTS_FILE") ?? "directory.xml").Root;
        }

        public string Name => (string)Domain.Attribute("name");

        public void Dispose()
        {
        }
    }

    public class UserPrincipal : IDisposable
    {
        private readonly XElement user;

        private UserPrincipal(XElement user)
        {
            this.user = user;
        }

        public string UserPrincipalName => (string)user.Attribute("upn");

        public string SamAccountName => (string)user.Attribute("sam");

        public string EmailAddress => (string)user.Attribute("email");

        public SecurityIdentifier Sid => new SecurityIdentifier((string)user.Attribute("sid"));

        /// <summary>
        /// Matches the account name or the UPN without regard to case; null when no account matches.
        /// </summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            var attribute = identityType == IdentityType.UserPrincipalName ? "upn" : "sam";
            var user = context.Domain.Elements("user")
                .FirstOrDefault(x => string.Equals((string)x.Attribute(attribute), identityValue, StringComparison.OrdinalIgnoreCase));
            return user == null ? null : new UserPrincipal(user);
        }

        public override string ToString()
        {
            return SamAccountName;
        }

        public void Dispose()
        {
        }
    }
}
