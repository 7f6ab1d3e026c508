/*
 * Places the unconfigured pop-up in the bottom-right corner of the work area and saves its
 * never-remind choice when it closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Intel.EVLEVIA.UI.ViewModels;
using Intel.EVLEVIA.Utils;
using Window = System.Windows.Window;

namespace Intel.EVLEVIA.UI.Views
{
    /// <summary>
    /// Interaction logic for UnConfiguredPopUpView.xaml
    /// </summary>
    internal partial class UnConfiguredPopUpView : Window
    {
        public UnConfiguredPopUpView()
        {
            InitializeComponent();
            // The work area leaves out the taskbar; for example, Right 1920, Bottom 1040 and a
            // 300x200 window give Left 1620 and Top 840.
            var workArea = SystemParameters.WorkArea;
            this.Left = workArea.Right - this.Width;
            this.Top = workArea.Bottom - this.Height;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            var viewModel = (DataContext as UnConfiguredPopUpViewModel).DetailsViewModel;
            // Without a details view model there is no choice to save.
            if(viewModel == null)
                return;

            // Save failures are only logged, so the window still closes.
            try
            {
                AllUsersGuiData.Instance.NeverRemindEvleviaUnconfigured = viewModel.NeverRemindMe;
                AllUsersGuiData.Instance.Save();
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Error(ex);
            }
        }
    }
}
