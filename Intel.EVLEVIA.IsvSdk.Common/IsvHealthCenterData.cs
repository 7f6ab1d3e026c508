using System;
using System.Collections.Generic;

namespace Intel.EVLEVIA.IsvSdk.Common
{
    /// <summary>
    /// Health tasks of the registered ISV applications (service data file section, and part of a
    /// registration request).
    /// </summary>
    [Serializable]
    public class IsvHealthCenterData
    {
        public IsvHealthCenterData()
        {
            TasksData = new List<IsvTaskData>();
        }

        public List<IsvTaskData> TasksData { get; set; }
    }
}
