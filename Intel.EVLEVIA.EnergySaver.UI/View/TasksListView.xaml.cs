namespace Intel.EVLEVIA.EnergySaver.UI.View
{
    using System.ComponentModel;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for TaskListView.xaml
    /// </summary>
    [DesignTimeVisible(false)]
    internal partial class TaskListView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TaskListView"/> class.
        /// </summary>
        public TaskListView()
        {
            // Loads the list of day rows from the matching XAML; nothing else happens here.
            this.InitializeComponent();
        }
    }
}
