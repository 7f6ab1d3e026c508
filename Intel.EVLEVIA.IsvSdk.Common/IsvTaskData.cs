using System;

namespace Intel.EVLEVIA.IsvSdk.Common
{
    /// <summary>
    /// One health task an ISV application registers: the command the health center runs and how
    /// often.
    /// </summary>
    [Serializable]
    public class IsvTaskData
    {
        public IsvTaskData()
        {
            // IsvTaskFrequency has no 0 member, and an undefined value can't be written to XML.
            TaskFrequency = IsvTaskFrequency.Daily;
        }

        public string Name { get; set; }

        public string ExecutionCommandPath { get; set; }

        public string ExecutionCommandArguments { get; set; }

        public IsvTaskFrequency TaskFrequency { get; set; }

        /// <summary>
        /// Application id (as text) of the ISV application.
        /// </summary>
        public string Guid { get; set; }
    }
}
