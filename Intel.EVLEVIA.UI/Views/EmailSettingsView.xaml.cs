/*
 * Code-behind for the email settings user control; it only loads its XAML layout and is hidden
 * from designer toolboxes.
 */
using System.Windows.Controls;
using System.ComponentModel;

namespace Intel.EVLEVIA.UI.Views
{
    /// <summary>
    /// Interaction logic for EmailSettingsView.xaml
    /// </summary>
    [DesignTimeVisible(false)]
    internal partial class EmailSettingsView : UserControl
    {
        public EmailSettingsView()
        {
            InitializeComponent();
        }
    }
}
