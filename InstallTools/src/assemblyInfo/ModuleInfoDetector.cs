/*
 * Gets an assembly's identity parts by loading moduleDll + ".dll", so callers pass the path
 * without its extension; each method calls LoadFrom separately.
 */
using System.Reflection;

namespace InstallTools.assemblyInfo
{
    public class ModuleInfoDetector : IModuleInfoDetector
    {
        public string GetCulture(string moduleDll)
        {
            var marker = "Culture=";
            var name = Assembly.LoadFrom(moduleDll + ".dll").GetName().ToString();
            var startIx = name.IndexOf(marker) + marker.Length;
            var endIx = name.IndexOf(',', startIx);
            return name.Substring(startIx, endIx - startIx);
        }

        public string GetPublicKeyToken(string moduleDll)
        {
            var marker = "PublicKeyToken=";
            var name = Assembly.LoadFrom(moduleDll + ".dll").GetName().ToString();
            var startIx = name.IndexOf(marker) + marker.Length;
            // Takes everything after "PublicKeyToken=" to the end, for example "null" for an
            // unsigned assembly.
            return name.Substring(startIx, name.Length - startIx);
        }

        public string GetVersion(string moduleDll)
        {
            return Assembly.LoadFrom(moduleDll + ".dll").GetName().Version.ToString();
        }

        public string GetName(string moduleDll)
        {
            return Assembly.LoadFrom(moduleDll + ".dll").GetName().Name;
        }
    }
}
