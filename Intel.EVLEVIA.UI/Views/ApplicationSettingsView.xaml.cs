/*
 * Code-behind for ApplicationSettingsView, excluded from the designer toolbox; construction only
 * loads the XAML content.
 */
using System.ComponentModel;

namespace Intel.EVLEVIA.UI.Views
{
    [DesignTimeVisible(false)]
    public partial class ApplicationSettingsView
    {
        public ApplicationSettingsView()
        {
            InitializeComponent();
        }

    }
}
