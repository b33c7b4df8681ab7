/*
 * Reads and edits the IIS configuration of one application under Default Web Site through a
 * ServerManager created once per instance. getApplicationForVD returns the site's root
 * application, while getApplicationForModules returns the one at "/" plus the given name.
 * removeModule and setModule edit that application's system.webServer/modules collection and
 * commit straight away. Virtual directory callers instead edit the returned application and commit
 * through the exposed ServerManager. Module type strings are built from assembly metadata supplied
 * by ModuleInfoDetector.
 */
using Microsoft.Web.Administration;
using System;
using System.Linq;
using log4net;
using InstallTools.assemblyInfo;

namespace InstallTools
{
    public class IISModuleManager
    {
        /// <summary>
        /// The same instance that the lookups read from, so committing it saves changes made to the
        /// objects they return.
        /// </summary>
        public ServerManager ServerManager
        {
            get { return serverManager; }
        }

        public IModuleInfoDetector ModuleInfoDetector { get; set; } = new ModuleInfoDetector();

        private ServerManager serverManager;
        private string applicationName;
        private static readonly ILog log = LogManager.GetLogger(typeof(IISModuleManager));

        public IISModuleManager(string applicationName)
        {
            serverManager = new ServerManager();
            this.applicationName = applicationName;
        }

        public Application getApplicationForVD()
        {
            // The site is matched by the exact name "Default Web Site"; a missing site raises the
            // same exception as a missing application.
            var site = serverManager.Sites.AsEnumerable().Where(x => x.Name == "Default Web Site").FirstOrDefault();
            if (site != null)
            {
                // Matches the root path "/" after lower-casing and trimming; applicationName
                // appears only in the error message.
                Application app = site.Applications.Where(x => x.Path.ToLower().Trim() == "/").FirstOrDefault();
                if (app != null)
                {
                    return app;
                }
            }
            throw new CannotFindApplicationException("Can not find application " + applicationName);
        }

        public Application getApplicationForModules()
        {
            var site = serverManager.Sites.AsEnumerable().Where(x => x.Name == "Default Web Site").FirstOrDefault();
            if (site != null)
            {
                // Example: applicationName "Portal" gives "/portal", which matches a stored path
                // of "/Portal" but not "/Portal/Pages".
                Application app = site.Applications.Where(x => x.Path.ToLower().Trim() == "/" + applicationName.ToLower()).FirstOrDefault();
                if (app != null)
                {
                    return app;
                }
            }
            throw new CannotFindApplicationException("Can not find application " + applicationName);
        }

        public void removeModule(string moduleName)
        {
            ConfigurationElementCollection collection = getApplicationForModules().GetWebConfiguration().GetSection("system.webServer/modules").GetCollection();

            var element = getModule(moduleName, collection);

            // A module that is not listed is left alone, and nothing is committed.
            if (element != null)
            {
                log.InfoFormat("Removing module: {0}", moduleName);
                collection.Remove(element);
                serverManager.CommitChanges();
            }
        }

        public void setModule(string moduleName, string moduleDll, string moduleType)
        {
            ConfigurationElementCollection collection = getApplicationForModules().GetWebConfiguration().GetSection("system.webServer/modules").GetCollection();
            var element = getOrCreateModuleElement(moduleName, collection);
            // The type string is rebuilt on every call, so an existing entry picks up the DLL's
            // current version and token.
            element["type"] = generateTypeInfo(moduleDll, moduleType);
            // Overwrites any preCondition that an existing entry had with empty text.
            element["preCondition"] = "";
            serverManager.CommitChanges();
        }

        private string generateTypeInfo(string moduleDll, string moduleType)
        {
            string name = this.ModuleInfoDetector.GetName(moduleDll);
            string version = this.ModuleInfoDetector.GetVersion(moduleDll);
            string culture = this.ModuleInfoDetector.GetCulture(moduleDll);
            string pkt = this.ModuleInfoDetector.GetPublicKeyToken(moduleDll);

            return moduleType + ", " + name + ", Version=" + version + ", Culture=" + culture + ", PublicKeyToken=" + pkt;
        }

        private static ConfigurationElement getModule(string moduleName, ConfigurationElementCollection modulesCollection)
        {
            foreach (ConfigurationElement ele in modulesCollection)
            {
                // The comparison is exact and case-sensitive, and the first match wins.
                if (ele.GetAttributeValue("name").Equals(moduleName))
                {
                    return ele;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the existing entry for updating, or adds a new "add" element with only its name
        /// set; setModule fills in the rest before committing.
        /// </summary>
        private static ConfigurationElement getOrCreateModuleElement(string moduleName, ConfigurationElementCollection modulesCollection)
        {
            foreach (ConfigurationElement ele in modulesCollection)
            {
                if (ele.GetAttributeValue("name").Equals(moduleName))
                {
                    log.InfoFormat("Module {0} already exists, updating it", moduleName);
                    return ele;
                }
            }
            log.InfoFormat("Module {0} does not exists, creating it", moduleName);
            ConfigurationElement newElement = modulesCollection.CreateElement("add");
            newElement["name"] = moduleName;
            modulesCollection.Add(newElement);
            return newElement;
        }
    }
}
