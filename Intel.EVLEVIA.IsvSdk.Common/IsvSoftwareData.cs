using System;

namespace Intel.EVLEVIA.IsvSdk.Common
{
    /// <summary>
    /// One process or service an ISV application asks the software monitor to watch.
    /// </summary>
    [Serializable]
    public class IsvSoftwareData
    {
        public IsvSoftwareData()
        {
        }

        public string ExecutableName { get; set; }

        public string ApplicationName { get; set; }

        public ExcecutableType ExcecutableType { get; set; }

        /// <summary>
        /// Application id (as text) of the ISV application.
        /// </summary>
        public string Guid { get; set; }
    }
}
