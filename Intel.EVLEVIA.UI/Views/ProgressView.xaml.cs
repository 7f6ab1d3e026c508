using System;
using System.Windows;
using System.Windows.Controls;
using Intel.EVLEVIA.UI.ViewModels;

namespace Intel.EVLEVIA.UI.Views
{
    /// <summary>
    /// Interaction logic for ProgressView.xaml
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class ProgressView : Window
    {
        public ProgressView()
        {
            InitializeComponent();
        }
        private void WindowStateChanged(object sender, EventArgs e)
        {
            // This runs only for the Minimized state; Normal and Maximized changes leave the owner
            // open.
            if (this.WindowState == WindowState.Minimized)
            {
                // Closing the owner also closes this owned window. Owner must be set before the
                // window is minimized, or this line throws.
                this.Owner.Close();   // To close the anti-theft window when minimise this view.
            }
        }

    }
}
