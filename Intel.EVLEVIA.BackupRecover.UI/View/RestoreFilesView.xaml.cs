/*
 * Code-behind for the restore-files window. The constructor only loads the window's content
 * declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Intel.EVLEVIA.BackupRecover.UI.View
{
    /// <summary>
    /// Interaction logic for RestoreFilesView.xaml
    /// </summary>
    internal partial class RestoreFilesView : Window
    {
        public RestoreFilesView()
        {
            InitializeComponent();
        }
    }
}
