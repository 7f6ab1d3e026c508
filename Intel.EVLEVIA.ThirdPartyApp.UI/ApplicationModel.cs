using Intel.EVLEVIA.Common.Contracts;

namespace Intel.EVLEVIA.ThirdPartyApp.UI
{
    /// <summary>
    /// One third-party or OEM tile of the main window: the program it starts, its texts, link and
    /// images, as the service (EVLEVIA_IsvCarouselApplications) or the OEM tile list give them.
    /// </summary>
    public class ApplicationModel : ApplicationModelBase
    {
        public ApplicationModel()
        {
            Status = ApplicationStatus.Normal;
        }
    }
}
