/*
 * Queries the WMI class Win32_ServerFeature, either to log every instance or to test whether one
 * has a given numeric ID. Each call enumerates the instances afresh and disposes the class, the
 * collection and each object.
 */
using log4net;
using System;
using System.Management;

namespace InstallTools
{
    public class WindowsServerFeatures
    {
        /// <summary>
        /// The check verbs pass these to has(), which compares them with each instance's ID
        /// property.
        /// </summary>
        public static uint IIS_FEATURE = 2;
        public static uint RD_WEB_FEATURE = 134;

        private static readonly ILog log = LogManager.GetLogger(typeof(WindowsServerFeatures));

        public void listAllToLog()
        {
            using (ManagementClass managementClass = new ManagementClass(new ManagementPath("Win32_ServerFeature")))
            using (ManagementObjectCollection instances = managementClass.GetInstances())
            {
                foreach (ManagementObject managementObject in instances)
                {
                    using (managementObject)
                    {
                        log.InfoFormat("Instance (name ; id): {0} ; {1}", managementObject.GetPropertyValue("Name").ToString(), managementObject.GetPropertyValue("ID"));
                    }
                }
            }
        }

        public Boolean has(uint featureId)
        {
            using (ManagementClass managementClass = new ManagementClass(new ManagementPath("Win32_ServerFeature")))
            using (ManagementObjectCollection instances = managementClass.GetInstances())
            {
                foreach (ManagementObject managementObject in instances)
                {
                    using (managementObject)
                    {
                        // ID is compared through its text form; the first match returns true at
                        // once, and no match, including an empty collection, gives false.
                        if(uint.Parse(managementObject.GetPropertyValue("ID").ToString())  == featureId){
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
