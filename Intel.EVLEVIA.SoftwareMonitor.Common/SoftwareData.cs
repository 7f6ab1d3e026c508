using System;
using Intel.EVLEVIA.Security.Authenticode;

namespace Intel.EVLEVIA.SoftwareMonitor.Common
{
    /// <summary>
    /// Stored entry of one monitored process or service, with the signature baseline and process
    /// id last seen for it.
    /// </summary>
    public class SoftwareData
    {
        public SoftwareData()
        {
            Pid = -1;
        }

        /// <summary>
        /// Process name (without .exe) or service name.
        /// </summary>
        public string ExecutableName { get; set; }

        public string ApplicationName { get; set; }

        public SoftwareType ExecutableType { get; set; }

        /// <summary>
        /// Application id of the owner (an ISV application or the product itself).
        /// </summary>
        public Guid Guid { get; set; }

        public bool Ignore { get; set; }

        public bool IsIntelApp { get; set; }

        /// <summary>
        /// Signature of the executable when first seen; later ones are compared with it.
        /// </summary>
        public FileCertInfo FileCertInfoObject { get; set; }

        /// <summary>
        /// Process id last seen; -1 until the software has been seen once.
        /// </summary>
        public int Pid { get; set; }
    }
}
