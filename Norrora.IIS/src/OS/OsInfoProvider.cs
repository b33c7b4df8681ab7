/*
 * Reports the operating system caption and version through WMI queries on Win32_OperatingSystem,
 * caching each result in static fields shared by all instances. The first lookup fixes the value
 * whether it succeeds or fails. A null result or any exception stores Not provided, which is then
 * returned without another query.
 */
using System;
using System.Linq;
using System.Management;
using log4net;

namespace Norrora.IIS.OS
{
    public class OsInfoProvider
    {
        public static readonly string NOT_PROVIDED = "Not provided";

        private static ILog log = LogManager.GetLogger(typeof(OsInfoProvider));

        /// <summary>
        /// These are public and static, so the cache can be read or reset from outside; setting a
        /// field back to null makes the next call query again.
        /// </summary>
        public static string cachedOsName = null;
        public static string cachedOsVersion = null;

        public string GetOsName()
        {
            try
            {
                if (cachedOsName == null)
                {
                    object osname = DoGetOsName();
                    cachedOsName = osname != null ? osname.ToString() : NOT_PROVIDED;
                }
            }
            catch (Exception ex)
            {
                log.Warn("Can not get os info: ", ex);
                cachedOsName = NOT_PROVIDED;
            }
            return cachedOsName;
        }

        /// <summary>
        /// Virtual so a subclass can replace the WMI query. It returns the Caption of the first
        /// result row, or null when the query yields no rows.
        /// </summary>
        public virtual object DoGetOsName()
        {
            return new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem")
                                            .Get()
                                            .Cast<ManagementObject>()
                                            .Select(x => x.GetPropertyValue("Caption"))
                                            .FirstOrDefault();
        }

        public string GetOsVersion()
        {
            try
            {
                if (cachedOsVersion == null)
                {
                    object osversion = DoGetOsVersion();
                    cachedOsVersion = osversion != null ? osversion.ToString() : NOT_PROVIDED;
                }
            }
            catch (Exception ex)
            {
                log.Warn("Can not get os version: ", ex);
                cachedOsVersion = NOT_PROVIDED;
            }
            return cachedOsVersion;
        }

        /// <summary>
        /// Follows the same pattern as DoGetOsName, for the Version property.
        /// </summary>
        public virtual object DoGetOsVersion()
        {
            return new ManagementObjectSearcher("SELECT Version FROM Win32_OperatingSystem")
                                        .Get()
                                        .Cast<ManagementObject>()
                                        .Select(x => x.GetPropertyValue("Version"))
                                        .FirstOrDefault();
        }
    }
}
