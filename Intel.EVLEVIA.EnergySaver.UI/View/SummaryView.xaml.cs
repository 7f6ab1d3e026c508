namespace Intel.EVLEVIA.EnergySaver.UI.View 
{
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using Intel.EVLEVIA.Common.UI.UserControls;

    /// <summary>
    /// Interaction logic for SummaryView.xaml
    /// </summary>
    [DesignTimeVisible(false)]
    internal partial class SummaryView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SummaryView"/> class.
        /// </summary>
        public SummaryView()
        {
            // Loads the summary tile layout from the matching XAML; this class adds no behaviour
            // of its own.
            this.InitializeComponent();
        }
    }
}
