namespace Intel.EVLEVIA.PCHealthCenter.UI.View
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The PC health center's summary pane.
    /// </summary>
    internal partial class SummaryView : UserControl
    {
        public SummaryView()
        {
            InitializeComponent();
        }
    }
}
