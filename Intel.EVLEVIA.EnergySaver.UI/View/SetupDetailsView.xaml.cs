namespace Intel.EVLEVIA.EnergySaver.UI.View
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using Intel.EVLEVIA.Common.UI;
    using Intel.EVLEVIA.Common.UI.Extentions;
    using Microsoft.Win32;
    using Utils;

    /// <summary>
    /// Interaction logic for SetupDetailsView.xaml
    /// </summary>
    [DesignTimeVisible(false)]
    internal partial class SetupDetailsView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetupDetailsView"/> class.
        /// </summary>
        public SetupDetailsView()
        {
            // Loads the day-by-day schedule editor from the matching XAML; no logic runs here
            // beyond that.
            this.InitializeComponent();
        }

    }
}
