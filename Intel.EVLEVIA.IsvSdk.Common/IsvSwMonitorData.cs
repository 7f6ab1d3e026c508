using System;
using System.Collections.Generic;

namespace Intel.EVLEVIA.IsvSdk.Common
{
    /// <summary>
    /// Software the registered ISV applications want monitored (service data file section, and
    /// part of a registration request).
    /// </summary>
    [Serializable]
    public class IsvSwMonitorData
    {
        public IsvSwMonitorData()
        {
            IsvSoftwareData = new List<IsvSoftwareData>();
        }

        public List<IsvSoftwareData> IsvSoftwareData { get; set; }
    }
}
