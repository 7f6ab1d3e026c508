using System.ComponentModel;

namespace Intel.EVLEVIA.Common.Contracts
{
    /// <summary>
    /// What the main window shows of an application: its name, text, status and tile image.
    /// </summary>
    public interface IApplicationModel : INotifyPropertyChanged
    {
        string ApplicationName { get; set; }

        string ShortDescription { get; set; }

        /// <summary>
        /// The name by which the command line selects the application.
        /// </summary>
        string CommandLineIdentifier { get; set; }

        ApplicationStatus Status { get; set; }

        /// <summary>
        /// The tile image: an image object of the UI (a BitmapImage); this assembly holds no UI types.
        /// </summary>
        object LargeImage { get; set; }
    }
}
