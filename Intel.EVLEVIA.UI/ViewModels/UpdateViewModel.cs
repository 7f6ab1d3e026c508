/*
 * Shows the software update dialog as a single instance tracked in a static field.
 * LaunchUpdateWindow moves to the UI thread, creates and shows the modal view only when none is
 * open, and then brings it forward. The view's Closed handler clears the field, so the next launch
 * creates a fresh dialog. LaunchedWindowIsActive lets callers ask whether the dialog is open, and
 * failures during launch are logged rather than thrown.
 */
using System;
using System.Windows;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Controls;
using Intel.EVLEVIA.Common.UI.ViewModels;
using Intel.EVLEVIA.UI.Views;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.UI.ViewModels
{ 
    internal class UpdateViewModel : DialogViewViewModel<UpdateDetailsViewModel>
    {
        public UpdateViewModel()
        {
            DetailsViewModel = new UpdateDetailsViewModel();

            Title = Common.UI.Properties.Resources.SoftwareUpdate;
        }

        /// <summary>
        /// Non-null from creation until the view's Closed event fires; all members below read or
        /// reset it.
        /// </summary>
        private static UpdateView _updateView; //indicates that update dialog in on the screen
        public static void LaunchUpdateWindow()
        {
            try
            {
                // Dispatcher.Invoke blocks the caller until the delegate returns, and the
                // ShowDialog inside it returns only once the dialog closes, so a caller on another
                // thread waits that long.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                 (Action)(() =>
                                                 {
                                                     if (_updateView == null)
                                                     {
                                                         _updateView = new UpdateView
                                                                           {
                                                                               DataContext = new UpdateViewModel(),
                                                                               Owner = Application.Current.MainWindow,
                                                                               WindowStartupLocation = WindowStartupLocation.CenterOwner
                                                                           };
                                                         _updateView.Closed += CloseUpdateWindow;
                                                         // ShowDialog is modal, so when the dialog is created
                                                         // here the focus call below runs after it has closed
                                                         // and the field is null; the focus call only acts
                                                         // when the dialog was already open.
                                                         _updateView.ShowDialog();
                                                     }
                                                     FocusUpdateWindow();
                                                 }));
            }
            catch(Exception e)
            {
                EvleviaLogger.Instance.Error(e, SupportInfo.CheckForSWUpdateFails);
            }
        }

        public static void CloseUpdateWindow(object sender, EventArgs eventArgs)
        {
            _updateView = null;
        }

        public static bool LaunchedWindowIsActive()
        {
            return _updateView != null;
        }

        public static void FocusUpdateWindow()
        {
            if (_updateView != null)
            {
                // Restores a minimized window before activating it.
                _updateView.WindowState = WindowState.Normal;
                _updateView.Activate();

                // If Activate didn't work, this might : 
                _updateView.Topmost = true;
                _updateView.Topmost = false;

                // .NET 4.0 way : 
                _updateView.Focus();
            }
        }
    }
}
