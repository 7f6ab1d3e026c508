using System;

namespace Intel.EVLEVIA.ServiceManager.Common
{
    /// <summary>
    /// The state of one of the service's applications, as EVLEVIA_ApplicationState gives it.
    /// </summary>
    public class ApplicationState
    {
        public Guid ApplicationId { get; set; }
        public SeverityLevel ApplicationSeverityLevel { get; set; }
    }
}
