/*
 * Supplies the identity parts of a module assembly, which IISModuleManager and PrintAssemblyInfo
 * join into a type string.
 */
namespace InstallTools
{
    public interface IModuleInfoDetector
    {
        string GetVersion(string moduleDll);
        string GetCulture(string moduleDll);
        string GetPublicKeyToken(string moduleDll);
        string GetName(string moduleDll);
    }
}
