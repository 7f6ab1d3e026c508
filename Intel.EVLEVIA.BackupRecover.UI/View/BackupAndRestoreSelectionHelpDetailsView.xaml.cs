/*
 * Code-behind for the selection help details view; its constructor only builds the XAML content
 * through InitializeComponent.
 */
using System.ComponentModel.Composition;
using Intel.EVLEVIA.Common.UI;

namespace Intel.EVLEVIA.BackupRecover.UI.View
{
    /// <summary>
    /// Interaction logic for BackupAndRestoreSelectionHelpDetailsView.xaml
    /// </summary>
    public partial class BackupAndRestoreSelectionHelpDetailsView
    {
        public BackupAndRestoreSelectionHelpDetailsView()
        {
            InitializeComponent();
        }
    }
}
