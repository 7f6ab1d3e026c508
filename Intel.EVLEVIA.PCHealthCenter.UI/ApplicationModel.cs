namespace Intel.EVLEVIA.PCHealthCenter.UI
{
    using System.ComponentModel.Composition;
    using Intel.EVLEVIA.Common.Configuration;
    using Intel.EVLEVIA.Common.Contracts;
    using Intel.EVLEVIA.Utils;

    /// <summary>
    /// The PC health center as the main window lists it; its status follows the service's
    /// messages (HealthCenterTasksViewModel).
    /// </summary>
    [Export]
    internal class ApplicationModel : ApplicationModelBase
    {
        public ApplicationModel()
        {
            ApplicationName = GlobalApplicationInfo.PcHealthAppName;
            ShortDescription = LocalizedMessages.GetMessage(MessagesId.PcHealthDescription);
            Status = ApplicationStatus.Normal;
        }
    }
}
