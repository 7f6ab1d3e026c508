namespace Intel.EVLEVIA.PCHealthCenter.UI.View
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The PC health center's setup dialog.
    /// </summary>
    internal partial class SetupView : Window
    {
        public SetupView()
        {
            InitializeComponent();
        }
    }
}
