namespace Intel.EVLEVIA.UsbBlocker.UI.View
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The USB blocker's setup dialog.
    /// </summary>
    internal partial class SetupView : Window
    {
        public SetupView()
        {
            InitializeComponent();
        }
    }
}
