using Intel.EVLEVIA.Common.UI.Contracts;

namespace Intel.EVLEVIA.ThirdPartyApp.UI
{
    /// <summary>
    /// The templates of the third-party tiles, merged into the main window's resources.
    /// </summary>
    [ApplicationResources]
    internal partial class ApplicationDictionary
    {
        public ApplicationDictionary()
        {
            InitializeComponent();
        }
    }
}
