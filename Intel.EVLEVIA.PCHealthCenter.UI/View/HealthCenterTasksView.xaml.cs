namespace Intel.EVLEVIA.PCHealthCenter.UI.View
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The editor of the PC health center's tasks and schedule.
    /// </summary>
    internal partial class HealthCenterTasksView : UserControl
    {
        public HealthCenterTasksView()
        {
            InitializeComponent();
        }
    }
}
