/*
 * Code-behind for a backup-and-recovery user control. The constructor only loads the content
 * declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Intel.EVLEVIA.BackupRecover.UI.View
{
    /// <summary>
    /// Interaction logic for ScenarioSelectionView.xaml
    /// </summary>
    internal partial class ScenarioSelectionView : UserControl
    {
        public ScenarioSelectionView()
        {
            InitializeComponent();
        }
    }
}
