namespace Intel.EVLEVIA.EnergySaver.UI.View
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using Intel.EVLEVIA.Common.UI.UserControls;

    /// <summary>
    /// Interaction logic for SetupView.xaml
    /// </summary>
    [DesignTimeVisible(false)]
    internal partial class SetupView : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetupView"/> class.
        /// </summary>
        public SetupView()
        {
            // Builds the setup window. The summary sets its DataContext and owner before showing
            // it modally.
            this.InitializeComponent();
        }
    }
}
