namespace Intel.EVLEVIA.PCHealthCenter.UI.View
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The PC health center's tasks, read only, with Run now and Ignore.
    /// </summary>
    internal partial class TaskListView : UserControl
    {
        public TaskListView()
        {
            InitializeComponent();
        }
    }
}
