using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace Intel.EVLEVIA.PCHealthCenter.Common
{
    /// <summary>
    /// Stored settings and run bookkeeping of one health-center task; kept in HealthCenterData.
    /// </summary>
    public class TaskData
    {
        public TaskData()
        {
        }

        public string Name { get; set; }

        public TaskType TaskType { get; set; }

        public TaskFrequency TaskFrequency { get; set; }

        /// <summary>
        /// Time of day the task runs. Not written directly: XmlSerializer keeps no TimeSpan value,
        /// so the file holds it as TimeOfDayValue.
        /// </summary>
        [XmlIgnore]
        public TimeSpan TimeOfDay { get; set; }

        /// <summary>
        /// TimeOfDay as an xs:duration string (element "TimeOfDay"); for the XML file only.
        /// </summary>
        [XmlElement("TimeOfDay")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string TimeOfDayValue
        {
            get { return XmlConvert.ToString(TimeOfDay); }
            set { TimeOfDay = string.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value); }
        }

        public DayOfWeek DayOfWeek { get; set; }

        public bool IsSelected { get; set; }

        public DateTime TaskSchedulingSettingDate { get; set; }

        public bool IgnoreFailure { get; set; }

        public bool IgnoreMisconfiguration { get; set; }

        public bool IgnoreIncomplete { get; set; }

        public bool TaskFailedErrorMessageWasSent { get; set; }

        public DateTime LastKnownSuccesfullRun { get; set; }

        public DateTime LastUnsucesfullWarning { get; set; }

        /// <summary>
        /// Application id (as text) of the ISV that registered the task; empty for built-in tasks.
        /// </summary>
        public string Guid { get; set; }

        public string ExecutionCommand { get; set; }

        public string ExecutionCommandArguments { get; set; }
    }
}
