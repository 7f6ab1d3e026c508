/*
 * Code-behind for a WPF user control whose constructor just loads the XAML markup via
 * InitializeComponent, adding no behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace Intel.EVLEVIA.BackupRecover.UI.View
{
    /// <summary>
    /// Interaction logic for SummaryView.xaml
    /// </summary>
    internal partial class SummaryView : UserControl
    {
        public SummaryView()
        {
            InitializeComponent();
        }
    }
}
