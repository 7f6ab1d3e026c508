/*
 * Code-behind for a backup-and-recovery user control. The constructor only loads its content
 * declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Intel.EVLEVIA.BackupRecover.UI.View
{
    /// <summary>
    /// Interaction logic for SetupDetailsView.xaml
    /// </summary>
    internal partial class SetupDetailsView : UserControl
    {
        public SetupDetailsView()
        {
            InitializeComponent();
        }
    }
}
