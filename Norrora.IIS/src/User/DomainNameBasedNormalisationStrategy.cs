namespace Norrora.IIS.User
{
    public class DomainNameBasedNormalisationStrategy : IUserNameNormalisationStrategy
    {
        public string normalise(string name)
        {
            int indexOfDomainNameSeparator = name.IndexOf("\\");
            if (indexOfDomainNameSeparator != -1)
            {
                return name.Substring(indexOfDomainNameSeparator + 1);
            }
            int indexOfUserPrincipal = name.IndexOf("@");
            if (indexOfUserPrincipal != -1)
            {
                return name.Substring(0, indexOfUserPrincipal);
            }

            return name;
        }
    }
}
