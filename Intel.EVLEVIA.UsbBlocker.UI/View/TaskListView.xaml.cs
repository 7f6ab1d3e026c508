namespace Intel.EVLEVIA.UsbBlocker.UI.View
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The USB blocker's device categories, allowed or not.
    /// </summary>
    internal partial class TaskListView : UserControl
    {
        public TaskListView()
        {
            InitializeComponent();
        }
    }
}
