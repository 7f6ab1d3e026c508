namespace Intel.EVLEVIA.UsbBlocker.UI.View
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The USB blocker's summary pane.
    /// </summary>
    internal partial class SummaryView : UserControl
    {
        public SummaryView()
        {
            InitializeComponent();
        }
    }
}
