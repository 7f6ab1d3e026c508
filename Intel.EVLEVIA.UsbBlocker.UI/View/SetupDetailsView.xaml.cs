namespace Intel.EVLEVIA.UsbBlocker.UI.View
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The USB blocker's setup tabs: devices, exceptions and categories.
    /// </summary>
    internal partial class SetupDetailsView : UserControl
    {
        public SetupDetailsView()
        {
            InitializeComponent();
        }
    }
}
