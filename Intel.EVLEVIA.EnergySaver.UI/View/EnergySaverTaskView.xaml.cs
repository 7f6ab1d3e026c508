namespace Intel.EVLEVIA.EnergySaver.UI.View
{
    using System.ComponentModel;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for EnergySaverTaskView.xaml
    /// </summary>
    [DesignTimeVisible(false)]
    internal partial class EnergySaverTaskView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EnergySaverTaskView"/> class.
        /// </summary>
        public EnergySaverTaskView()
        {
            // Loads the layout for one day row from the matching XAML; no logic of its own.
            this.InitializeComponent();
        }
    }
}
