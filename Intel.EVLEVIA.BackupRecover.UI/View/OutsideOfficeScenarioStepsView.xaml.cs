/*
 * Code-behind for a backup-and-recovery user control. The constructor only loads the visual tree
 * declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Intel.EVLEVIA.BackupRecover.UI.View
{
    /// <summary>
    /// Interaction logic for OutsideOfficeScenarioStepsView.xaml
    /// </summary>
    internal partial class OutsideOfficeScenarioStepsView : UserControl
    {
        public OutsideOfficeScenarioStepsView()
        {
            InitializeComponent();
        }
    }
}
