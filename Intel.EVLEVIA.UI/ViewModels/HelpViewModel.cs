/*
 * Wraps a new HelpDetailsViewModel in a dialog view model and sets the dialog title to the contact
 * caption.
 */
using Intel.EVLEVIA.Common.UI.ViewModels;
using Intel.EVLEVIA.Common.UI.Properties;

namespace Intel.EVLEVIA.UI.ViewModels
{
    internal class HelpViewModel : DialogViewViewModel<HelpDetailsViewModel>
    {
        public HelpViewModel()
        {
            DetailsViewModel = new HelpDetailsViewModel();
            Title = Resources.MainWindow_Contact;
        }
    }
}
