/*
 * WPF user control code-behind; the constructor calls InitializeComponent to build the
 * XAML-declared content and holds no other logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Intel.EVLEVIA.BackupRecover.UI.View
{
    /// <summary>
    /// Interaction logic for TaskListView.xaml
    /// </summary>
    internal partial class TaskListView : UserControl
    {
        public TaskListView()
        {
            InitializeComponent();
        }
    }
}
