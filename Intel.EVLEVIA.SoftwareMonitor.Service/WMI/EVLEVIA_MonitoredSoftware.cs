using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Instrumentation;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.Common.Unsafe;
using Intel.EVLEVIA.Security.Authenticode;
using Intel.EVLEVIA.SoftwareMonitor.Common;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.SoftwareMonitor.Service.WMI
{
    /// <summary>
    /// One monitored process or service, keyed by its executable name. The static tasks set the
    /// monitored list and the time between checks.
    /// </summary>
    [ManagementEntity(Name = "EVLEVIA_MonitoredSoftware", Singleton = false)]
    public class EVLEVIA_MonitoredSoftware : WmiImportedBase<SoftwareMonitorWmiImports>
    {
        [ManagementBind]
        public EVLEVIA_MonitoredSoftware([ManagementName("ExecutableName")] string executableName)
        {
            ExecutableName = executableName;
        }

        /// <summary>
        /// Process name (without .exe) or service name.
        /// </summary>
        [ManagementKey]
        public string ExecutableName { get; set; }

        [ManagementProbe]
        public string ApplicationName { get; set; }

        /// <summary>
        /// A SoftwareType value.
        /// </summary>
        [ManagementProbe]
        public int Type { get; set; }

        /// <summary>
        /// Application id of the owner (an ISV application or the product itself).
        /// </summary>
        [ManagementProbe]
        public string Guid { get; set; }

        [ManagementProbe]
        public bool Ignore { get; set; }

        /// <summary>
        /// Process id last seen; -1 until the software has been seen once.
        /// </summary>
        [ManagementProbe]
        public int Pid { get; set; }

        /// <summary>
        /// A SoftwareState value: the result of the last check.
        /// </summary>
        [ManagementProbe]
        public int State { get; set; }

        /// <summary>
        /// Signature baseline of the executable; the service keeps it, WMI does not serve it.
        /// </summary>
        public FileCertInfo FileCertInfoObject { get; set; }

        [ManagementEnumerator]
        public static IEnumerable<EVLEVIA_MonitoredSoftware> Enumerate()
        {
            try
            {
                return Imports.SoftwareMonitor.EnumerateSoftwaresToMonitor().ToList();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// Replaces the monitored list: entry i is executableNames[i] (not empty), shown as
        /// applicationNames[i] (else as its executable name), of type types[i] (a SoftwareType value)
        /// and owned by guids[i] (the product itself where guids has no entry).
        /// </summary>
        [ManagementTask]
        public static int SetObjectsToMonitor(char[] servicePassword, string[] executableNames, string[] applicationNames, int[] types, string[] guids)
        {
            return SafeRunWmiTask(
                () => Imports.SoftwareMonitor.SetObjectsToMonitor(ToMonitoredSoftware(executableNames, applicationNames, types, guids)),
                SecurityUtilsUnsafe.ConvertToSecureString(servicePassword),
                true);
        }

        [ManagementTask]
        public static int GetTimeout(out int timeout)
        {
            return SafeRunWmiTask(() => (int)Imports.SoftwareMonitor.Timeout, out timeout);
        }

        /// <summary>
        /// Sets the seconds between checks, 1 to 65535: the value is the interval of a timer.
        /// </summary>
        [ManagementTask]
        public static int SetTimeout(char[] servicePassword, int timeout)
        {
            return SafeRunWmiTask(
                () =>
                {
                    if (timeout < 1 || timeout > ushort.MaxValue)
                    {
                        throw new ArgumentException("The timeout must be 1 to 65535 seconds.", "timeout");
                    }

                    Imports.SoftwareMonitor.Timeout = (ushort)timeout;
                },
                SecurityUtilsUnsafe.ConvertToSecureString(servicePassword),
                true);
        }

        private static List<EVLEVIA_MonitoredSoftware> ToMonitoredSoftware(string[] executableNames, string[] applicationNames, int[] types, string[] guids)
        {
            executableNames = executableNames ?? new string[0];
            if (applicationNames == null || types == null || applicationNames.Length != executableNames.Length || types.Length != executableNames.Length)
            {
                throw new ArgumentException("Each monitored software needs a name and a type.");
            }

            var softwares = new List<EVLEVIA_MonitoredSoftware>();
            for (var i = 0; i < executableNames.Length; i++)
            {
                if (StringUtils.IsTrimmedStringNullOrEmpty(executableNames[i]))
                {
                    throw new ArgumentException(LocalizedMessages.GetMessage(MessagesId.MissingSoftwareMonitorExecutableName));
                }

                if (!Enum.IsDefined(typeof(SoftwareType), types[i]))
                {
                    throw new ArgumentException("Unknown software type " + types[i] + ".");
                }

                softwares.Add(new EVLEVIA_MonitoredSoftware(executableNames[i])
                {
                    ApplicationName = StringUtils.IsTrimmedStringNullOrEmpty(applicationNames[i]) ? executableNames[i] : applicationNames[i],
                    Type = types[i],
                    Guid = guids != null && i < guids.Length && !StringUtils.IsTrimmedStringNullOrEmpty(guids[i])
                        ? guids[i]
                        : SoftwareMonitorImpl.ApplicationId.ToString()
                });
            }

            return softwares;
        }
    }
}
