/*
 * Code-behind for a backup-and-recovery user control. The constructor only loads the content
 * declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Intel.EVLEVIA.BackupRecover.UI.View
{
    /// <summary>
    /// Interaction logic for OutsideOfficeScenarioView.xaml
    /// </summary>
    internal partial class OutsideOfficeScenarioView : UserControl
    {
        public OutsideOfficeScenarioView()
        {
            InitializeComponent();
        }
    }
}
