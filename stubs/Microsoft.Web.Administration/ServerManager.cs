// Plain stand-in for Microsoft.Web.Administration, IIS's configuration API (IIS is a host program
// that can't be had here). It reads the applicationHost.config file named by the environment variable
// IIS_APPLICATIONHOST_CONFIG, in IIS's own format, and the web.config files of the applications'
// root physical paths; nothing is written until CommitChanges, which writes the files that changed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    /// <summary>
    /// Only Started and Stopped exist in this stub; the library's ObjectState also has Starting,
    /// Stopping and Unknown.
    /// </summary>
    public enum ObjectState
    {
        Started,
        Stopped
    }

    public class ServerManager
    {
        private readonly List<ConfigFile> files = new List<ConfigFile>();

        public ServerManager()
        {
            var host = open(Environment.GetEnvironmentVariable("IIS_APPLICATIONHOST_CONFIG") ?? "applicationHost.config");
            var applicationHost = host.Document.Root.Element("system.applicationHost");
            Sites = applicationHost.Element("sites").Elements("site").Select(x => new Site(this, x)).ToList();
            ApplicationPools = new ApplicationPoolCollection(applicationHost.Element("applicationPools"));
        }

        public List<Site> Sites { get; }

        public ApplicationPoolCollection ApplicationPools { get; }

        internal string HostFolder => Path.GetDirectoryName(Path.GetFullPath(files[0].Path));

        internal ConfigFile open(string path)
        {
            var file = files.FirstOrDefault(x => x.Path == path);
            if (file == null)
            {
                file = new ConfigFile(path);
                files.Add(file);
            }
            return file;
        }

        public void CommitChanges()
        {
            foreach (var file in files.Where(x => x.Document.ToString() != x.Loaded))
            {
                file.Document.Save(file.Path);
                file.Loaded = file.Document.ToString();
            }
        }
    }

    internal class ConfigFile
    {
        public readonly string Path;
        public readonly XDocument Document;
        public string Loaded;

        public ConfigFile(string path)
        {
            Path = path;
            Document = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("configuration"));
            Loaded = File.Exists(path) ? Document.ToString() : "";
        }
    }

    public class Site
    {
        public Site(ServerManager manager, XElement element)
        {
            Name = (string)element.Attribute("name");
            Applications = element.Elements("application").Select(x => new Application(manager, x)).ToList();
        }

        public string Name { get; }

        public List<Application> Applications { get; }
    }

    public class Application
    {
        private readonly ServerManager manager;

        public Application(ServerManager manager, XElement element)
        {
            this.manager = manager;
            Path = (string)element.Attribute("path");
            VirtualDirectories = new VirtualDirectoryCollection(element);
        }

        public string Path { get; }

        public VirtualDirectoryCollection VirtualDirectories { get; }

        /// <summary>
        /// The web.config in the physical path of the application's root virtual directory; relative
        /// paths start at applicationHost.config's folder.
        /// </summary>
        public Configuration GetWebConfiguration()
        {
            var root = Environment.ExpandEnvironmentVariables(VirtualDirectories["/"].PhysicalPath);
            return new Configuration(manager.open(System.IO.Path.Combine(manager.HostFolder, root, "web.config")).Document);
        }
    }

    public class VirtualDirectoryCollection
    {
        private readonly XElement application;

        public VirtualDirectoryCollection(XElement application)
        {
            this.application = application;
        }

        public VirtualDirectory this[string path]
        {
            get
            {
                var element = application.Elements("virtualDirectory").FirstOrDefault(x => (string)x.Attribute("path") == path);
                return element == null ? null : new VirtualDirectory(element);
            }
        }

        public VirtualDirectory Add(string path, string physicalPath)
        {
            var element = new XElement("virtualDirectory", new XAttribute("path", path), new XAttribute("physicalPath", physicalPath));
            application.Add(element);
            return new VirtualDirectory(element);
        }

        public void Remove(VirtualDirectory virtualDirectory)
        {
            virtualDirectory.Element.Remove();
        }
    }

    public class VirtualDirectory
    {
        internal readonly XElement Element;

        public VirtualDirectory(XElement element)
        {
            Element = element;
        }

        public string PhysicalPath
        {
            get => (string)Element.Attribute("physicalPath");
            set => Element.SetAttributeValue("physicalPath", value);
        }
    }

    public class Configuration
    {
        private readonly XDocument document;

        public Configuration(XDocument document)
        {
            this.document = document;
        }

        /// <summary>
        /// The section at a path such as "system.webServer/modules", made in memory when missing.
        /// </summary>
        public ConfigurationSection GetSection(string sectionPath)
        {
            var element = document.Root;
            foreach (var name in sectionPath.Split('/'))
            {
                var child = element.Element(name);
                if (child == null)
                {
                    child = new XElement(name);
                    element.Add(child);
                }
                element = child;
            }
            return new ConfigurationSection(element);
        }
    }

    public class ConfigurationSection
    {
        private readonly XElement element;

        public ConfigurationSection(XElement element)
        {
            this.element = element;
        }

        public ConfigurationElementCollection GetCollection()
        {
            return new ConfigurationElementCollection(element);
        }
    }

    public class ConfigurationElementCollection : IEnumerable
    {
        private readonly XElement element;

        public ConfigurationElementCollection(XElement element)
        {
            this.element = element;
        }

        public IEnumerator GetEnumerator()
        {
            return element.Elements("add").Select(x => new ConfigurationElement(x)).GetEnumerator();
        }

        public ConfigurationElement CreateElement(string elementTagName)
        {
            return new ConfigurationElement(new XElement(elementTagName));
        }

        public void Add(ConfigurationElement configurationElement)
        {
            element.Add(configurationElement.Element);
        }

        public void Remove(ConfigurationElement configurationElement)
        {
            configurationElement.Element.Remove();
        }
    }

    public class ConfigurationElement
    {
        internal readonly XElement Element;

        public ConfigurationElement(XElement element)
        {
            Element = element;
        }

        public object this[string attributeName]
        {
            get => GetAttributeValue(attributeName);
            set => Element.SetAttributeValue(attributeName, value);
        }

        /// <summary>
        /// In this stub the value is always a string or null, whereas the library returns values
        /// typed by the configuration schema, such as bool or long.
        /// </summary>
        public object GetAttributeValue(string attributeName)
        {
            return (string)Element.Attribute(attributeName);
        }
    }

    public class ApplicationPoolCollection
    {
        private readonly XElement element;

        public ApplicationPoolCollection(XElement element)
        {
            this.element = element;
        }

        public ApplicationPool this[string name]
        {
            get
            {
                var pool = element.Elements("add").FirstOrDefault(x => (string)x.Attribute("name") == name);
                return pool == null ? null : new ApplicationPool(pool);
            }
        }
    }

    public class ApplicationPool
    {
        private readonly XElement element;

        public ApplicationPool(XElement element)
        {
            this.element = element;
        }

        /// <summary>
        /// A pool that IIS does not start by itself (autoStart="false") stays stopped.
        /// </summary>
        public ObjectState Recycle()
        {
            // This stub only derives a state from autoStart; the library's Recycle asks IIS to
            // recycle the pool, which never happens here.
            return (bool?)element.Attribute("autoStart") == false ? ObjectState.Stopped : ObjectState.Started;
        }
    }
}
