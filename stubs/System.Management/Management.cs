// Plain stand-in for System.Management (WMI, Windows' own service; Mono's throws
// NotImplementedException). The class instances are read from the XML file named by the environment
// variable WMI_INSTANCES_FILE: one element an instance, named after its class, its attributes the
// instance's properties.
using System;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management
{
    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public class ManagementClass : IDisposable
    {
        private readonly string className;

        public ManagementClass(ManagementPath path)
        {
            className = path.Path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(className);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly string className;

        /// <summary>
        /// A WQL query; its instances are those of the class named after FROM.
        /// </summary>
        public ManagementObjectSearcher(string queryString)
        {
            className = Regex.Match(queryString, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(className);
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly string className;

        public ManagementObjectCollection(string className)
        {
            this.className = className;
        }

        public IEnumerator GetEnumerator()
        {
            var file = Environment.GetEnvironmentVariable("WMI_INSTANCES_FILE") ?? "wmi.xml";
            return XDocument.Load(file).Root.Elements()
                .Where(x => string.Equals(x.Name.LocalName, className, StringComparison.OrdinalIgnoreCase))
                .Select(x => new ManagementObject(x)).GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject : IDisposable
    {
        private readonly XElement instance;

        public ManagementObject(XElement instance)
        {
            this.instance = instance;
        }

        public object GetPropertyValue(string propertyName)
        {
            return (string)instance.Attribute(propertyName);
        }

        public void Dispose()
        {
        }
    }
}
