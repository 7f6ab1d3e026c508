/*
 * Backs the update settings panel. It shows whether an update is known, runs a manual check inside
 * a modal progress dialog, and hands off to the check-updates dialog for downloading. The check
 * first asks the service manager. If that throws, the code falls back to UpdateUtils and retries
 * up to CheckForUpdateRetries times. A successful check writes the global UpdateAvailable flag and
 * marks the look for refresh. After the progress dialog closes, UpdateLookAfterCheck records that
 * a check ran and swaps the icon.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Controls;
using Intel.EVLEVIA.Common.UI.ViewModels;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.UI.ViewModels 
{
    /// <summary>
    /// View model for the update settings panel; the Show* and EnableCheckNowButton properties are
    /// computed from GlobalApplicationInfo.UpdateAvailable and the per-instance _checkPerformed
    /// flag, so they only refresh when UpdateLookAfterCheck raises their change notifications.
    /// </summary>
    internal class UpdateDetailsViewModel : ViewModelBase 
    {
        /// <summary>
        /// Upper bound on UpdateUtils attempts in the fallback path; for example, with 3 a success
        /// on attempt 2 ends the loop early.
        /// </summary>
        private const int CheckForUpdateRetries = 3;
        private BitmapImage _icon;
        /// <summary>
        /// False until a check in this instance succeeds, which hides the up-to-date text and the
        /// icon before the first check.
        /// </summary>
        private bool _checkPerformed;

        public UpdateDetailsViewModel()
        {
            try
            {
                // Chooses the warning icon when an update is already known and the success icon
                // otherwise; if loading fails, the error is logged and Icon stays null.
                Icon = GlobalApplicationInfo.UpdateAvailable ? new BitmapImage(new Uri(@"/RalreVan;component/Views/Images/non_critical_small.png", UriKind.Relative)) : new BitmapImage(new Uri(@"/RalreVan;component/Views/Images/successful_small.png", UriKind.Relative));
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Error(ex);
            }
            
        }

        #region Bindable Properties

        public string UpdateSettingsDescription
        {
            get
            {
                // Inserts ProductName into the localized description template.
                return string.Format(Intel.EVLEVIA.Common.UI.Properties.Resources.UpdateSettingsDescription, ProductName);
            }
        }
        public BitmapImage Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                NotifyPropertyChanged("Icon");
            }
        }

        public bool EnableCheckNowButton
        {
            get
            {
                // Check Now is disabled once an update is known to be available.
                return !GlobalApplicationInfo.UpdateAvailable;
            }
        }

        public bool ShowSoftwareUpToDate
        {
            get
            {
                // Up-to-date is shown only after a check in this instance found no update.
                return !GlobalApplicationInfo.UpdateAvailable && _checkPerformed;
            }
        }

        public bool ShowNewUpdateAvailable
        {
            get
            {
                return GlobalApplicationInfo.UpdateAvailable;
            }
        }

        public bool ShowIcon
        {
            get
            {
                // The icon appears when an update is known or when a check has been run.
                return GlobalApplicationInfo.UpdateAvailable || _checkPerformed;
            }
        }

        public bool ShowDownload
        {
            get
            {
                return (GlobalApplicationInfo.UpdateAvailable);
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Closes the panel window and then opens the check-updates dialog, which offers the
        /// download.
        /// </summary>
        public ICommand DownloadUpdate
        {
            get
            {
                return new RelayCommand<Window>(param =>
                    {
                        try
                        {
                            if (param != null)
                                param.Close();
                            CheckUpdatesViewModel.LaunchCheckUpdateWindow();

                        }
                        catch (Exception ex)
                        {
                            EvleviaLogger.Instance.Error(ex, SupportInfo.CheckForSWUpdateFails);
                        }
                    });
            }
        }

        public ICommand CheckForUpdate
        {
            get
            {
                return new RelayCommand<Window>(param =>
                    {
                        // Both locals are captured by the check action below; updateLook is
                        // written inside the progress dialog and read after ShowDialog returns.
                        Window owner = param;
                        bool updateLook = false;
                        Action<Window> checkForUpdate = (wnd) => 
                        { 
                            try
                            {
                                var serviceManager = new ServiceManager.Common.ServiceManager();
                                // Primary path: a successful call sets the global flag and marks
                                // the look for refresh. Any exception moves to the UpdateUtils
                                // fallback.
                                GlobalApplicationInfo.UpdateAvailable = serviceManager.CheckForAvailableUpdate();
                                updateLook = true;
                            }
                            catch (Exception ex)
                            {
                                EvleviaLogger.Instance.Error(ex, SupportInfo.CheckForSWUpdateFails);
                                UpdateUtils updateUtils = new UpdateUtils();
                                int operationResult = -1;
                                for (int i = 0; i < CheckForUpdateRetries; i++)
                                {
                                    try
                                    {
                                        try
                                        {
                                            // The configuration file is saved before each
                                            // InitUpdate attempt.
                                            TangoCreekXmlFile.Instance.Save();
                                        }
                                        catch (Exception exception)
                                        {
                                            EvleviaLogger.Instance.Error(exception);
                                            MessageBoxView.Error(Intel.EVLEVIA.Common.UI.Properties.Resources.CheckUpdateError);
                                            if (wnd != null)
                                            {
                                                // The close is queued on the window's own
                                                // dispatcher, so it works whichever thread runs this
                                                // action.
                                                wnd.Dispatcher.BeginInvoke((Action)wnd.Close);
                                            }
                                        }

                                        EvleviaUpdateStatus updateStatus;
                                        IntPtr pointer;
                                        operationResult = updateUtils.InitUpdate(out pointer);
                                        if (operationResult == UpdateUtilsConstants.EvleviaClientUpdateUtilsErrorOk)
                                        {
                                            operationResult = updateUtils.GetUpdateStatus(pointer, out updateStatus);
                                            if (operationResult == UpdateUtilsConstants.EvleviaClientUpdateUtilsErrorOk)
                                            {
                                                // Any status other than Ok counts as an available
                                                // update, and the loop stops on the first fully
                                                // successful attempt.
                                                GlobalApplicationInfo.UpdateAvailable = (updateStatus != EvleviaUpdateStatus.Ok ? true : false);
                                                updateLook = true;
                                                break;
                                            }
                                        }
                                        // Reached only when InitUpdate or GetUpdateStatus returned
                                        // a non-Ok code, since success breaks out first; the code
                                        // is logged and the loop tries again.
                                        EvleviaLogger.Instance.Error(string.Format(LocalizedMessages.GetUnlocalizedMessage(MessagesId.InitUpdateFails), operationResult));

                                    }
                                    catch (Exception ex1)
                                    {
                                        EvleviaLogger.Instance.Error(ex1, SupportInfo.CheckForSWUpdateFails);
                                    }
                                }
                                // Uses the result of the last attempt: an Ok code means no error
                                // box, while a code still at -1 or any failure code shows the
                                // error and closes the window.
                                if (operationResult != UpdateUtilsConstants.EvleviaClientUpdateUtilsErrorOk)
                                {
                                    MessageBoxView.Error(Intel.EVLEVIA.Common.UI.Properties.Resources.CheckUpdateError);
                                    if (wnd != null)
                                    {
                                        wnd.Dispatcher.BeginInvoke((Action)wnd.Close);
                                    }
                                }
                            }
                        };
                        try
                        {
                            // The check action and owner are handed to the progress dialog;
                            // ShowDialog blocks until that dialog closes.
                            var progressBarView = new ProgressBarDialogView(checkForUpdate, owner)
                            {
                                DataContext = new ProgressBarDialogViewModel(),
                                Owner = owner
                            };

                            progressBarView.ShowDialog();
                            // The panel refreshes only when a check produced a result, so a failed
                            // check leaves the previous look in place.
                            if (updateLook)
                                UpdateLookAfterCheck();
                        }
                        catch (Exception ex)
                        {
                            EvleviaLogger.Instance.Error(ex);
                        }
                    });
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Marks the check as performed and picks the icon again. Icon notifies through its own
        /// setter; the computed flags have no setters, so each is notified here by name. Any new
        /// property that depends on UpdateAvailable or _checkPerformed must be added to this list.
        /// </summary>
        private void UpdateLookAfterCheck()
        {
            try
            {
                _checkPerformed = true;
                Icon = GlobalApplicationInfo.UpdateAvailable ? new BitmapImage(new Uri(@"/RalreVan;component/Views/Images/non_critical_small.png", UriKind.Relative)) : new BitmapImage(new Uri(@"/RalreVan;component/Views/Images/successful_small.png", UriKind.Relative));
                NotifyPropertyChanged("EnableCheckNowButton");
                NotifyPropertyChanged("ShowSoftwareUpToDate");
                NotifyPropertyChanged("ShowNewUpdateAvailable");
                NotifyPropertyChanged("ShowIcon");
                NotifyPropertyChanged("ShowDownload");
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Error(ex);
            }
            
        }

        #endregion


    }
}
