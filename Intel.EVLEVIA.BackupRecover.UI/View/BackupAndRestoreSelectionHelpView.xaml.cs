/*
 * Code-behind for the selection help view; its constructor only calls InitializeComponent to build
 * the content defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Intel.EVLEVIA.Common.UI.Views;

namespace Intel.EVLEVIA.BackupRecover.UI.View
{
    /// <summary>
    /// Interaction logic for BackupAndRestoreSelectionHelpView.xaml
    /// </summary>
    internal partial class BackupAndRestoreSelectionHelpView
    {
        public BackupAndRestoreSelectionHelpView()
        {
            InitializeComponent();
        }
    }
}
