/*
 * Code-behind for ApplicationSettingsDetailsView, hidden from the designer toolbox by
 * DesignTimeVisible(false); the constructor only loads the XAML-defined content.
 */
using System.ComponentModel;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.UI.Internal;
using Intel.EVLEVIA.UI.ViewModels;

namespace Intel.EVLEVIA.UI.Views
{
    [DesignTimeVisible(false)]
    internal partial class ApplicationSettingsDetailsView
    {
        public ApplicationSettingsDetailsView()
        {
            InitializeComponent();
        }
    }
}
