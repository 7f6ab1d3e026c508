/*
 * Code-behind for a WPF user control; its constructor only loads the control's XAML-declared
 * content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Intel.EVLEVIA.BackupRecover.UI.View
{
    /// <summary>
    /// Interaction logic for AlertsView.xaml
    /// </summary>
    internal partial class AlertsView : UserControl
    {
        public AlertsView()
        {
            InitializeComponent();
        }
    }
}
