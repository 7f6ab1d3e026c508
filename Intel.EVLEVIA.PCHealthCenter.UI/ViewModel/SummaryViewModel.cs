/*
 * Drives the PC health center's summary pane. It holds a HealthCenterTasksViewModel built from the
 * service and mirrors that model's IsConfigured into its own. Setup, and every service call made
 * through CallService, end with Reload, which swaps in a fresh tasks view model so the pane shows
 * the state after the action. The TasksViewModel setter detaches and disposes the old model before
 * attaching the new one. Running a task first asks for the service password, and ignoring targets
 * the newest open repair message for that task.
 */
namespace Intel.EVLEVIA.PCHealthCenter.UI.ViewModel
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Security;
    using System.Windows;
    using System.Windows.Input;
    using Intel.EVLEVIA.Common.Configuration;
    using Intel.EVLEVIA.Common.UI;
    using Intel.EVLEVIA.Common.UI.Contracts;
    using Intel.EVLEVIA.Common.UI.Controls;
    using Intel.EVLEVIA.Common.UI.ViewModels;
    using Intel.EVLEVIA.PCHealthCenter.Common;
    using Intel.EVLEVIA.PCHealthCenter.UI.View;
    using Intel.EVLEVIA.Utils;
    using ServiceManagerClient = Intel.EVLEVIA.ServiceManager.Common.ServiceManager;

    /// <summary>
    /// The PC health center's summary: its tasks with their state, last and next run; a task can
    /// be run now, and the alert of a task in trouble ignored. Setup edits the schedule.
    /// </summary>
    [Export]
    internal class SummaryViewModel : StatusViewModelBase<HealthCenterTasksViewModel>
    {
        private readonly IHealthCenterService _service;
        private readonly IApplicationSettings _applicationSettings;

        [ImportingConstructor]
        public SummaryViewModel(IHealthCenterService service, HealthCenterTasksViewModel tasksViewModel, IApplicationSettings applicationSettings)
        {
            _service = service;
            _applicationSettings = applicationSettings;
            SummaryTitleText = service.Application.ApplicationName;
            SummaryText = service.Application.ShortDescription;
            ShowSetupButton = true;
            TasksViewModel = tasksViewModel;
        }

        /// <summary>
        /// The task list; the summary follows its configured state (it reloads on the service's
        /// messages).
        /// </summary>
        public override HealthCenterTasksViewModel TasksViewModel
        {
            get { return base.TasksViewModel; }
            set
            {
                // The old handler is removed before Dispose, so a disposed model can no longer
                // change this summary's IsConfigured.
                if (base.TasksViewModel != null)
                {
                    base.TasksViewModel.PropertyChanged -= OnTasksChanged;
                    base.TasksViewModel.Dispose();
                }
                base.TasksViewModel = value;
                // The value must not be null, or this line throws. Reload and the constructor
                // always pass an instance.
                value.PropertyChanged += OnTasksChanged;
                // The value is copied here because the handler only reports changes made after it
                // is attached.
                IsConfigured = value.IsConfigured;
            }
        }

        public override bool IsAdminRequired
        {
            get { return true; }
        }

        public override bool IsUserLocalAdmin
        {
            // A user who is not a local admin still counts as one once CheckServiceConfigured
            // returns true.
            get { return base.IsUserLocalAdmin || LoginService.CheckServiceConfigured(); }
        }

        /// <summary>
        /// Opens the setup dialog (once the service has a password) and reloads the tasks after it.
        /// </summary>
        public override ICommand SetupCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    // The settings check runs only when the service is not yet configured. If it
                    // returns false, no dialog opens and nothing reloads.
                    if (LoginService.CheckServiceConfigured() || _applicationSettings.CheckConfiguredAndDirectToSetPasswordDialog())
                    {
                        var window = new SetupView { DataContext = new SetupViewModel(_service), Owner = Application.Current.MainWindow };
                        // ShowDialog blocks until the dialog closes, so the Reload after it sees
                        // whatever Save wrote. It also reloads when the dialog is cancelled.
                        window.ShowDialog();
                        Reload();
                    }
                });
            }
        }

        /// <summary>
        /// Runs the task of the row given (EVLEVIA_HealthCenter.RunTask) with the service password.
        /// </summary>
        public ICommand RunTaskCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    var task = param as HealthCenterTaskViewModel;
                    SecureString password;
                    // A parameter that is not a task row, or a cancelled password prompt, returns
                    // without calling the service or reloading.
                    if (task == null || !new LoginService().GetPassword(out password))
                    {
                        return;
                    }
                    CallService(() => _service.RunTask(task.TaskName, password));
                });
            }
        }

        /// <summary>
        /// Ignores the service's alert for the task of the row given (the message that offers its
        /// repair); the task then shows as ignored.
        /// </summary>
        public ICommand IgnoreTaskCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    var task = param as HealthCenterTaskViewModel;
                    if (task == null)
                    {
                        return;
                    }
                    CallService(() =>
                    {
                        // Of the service manager's messages for this application whose EventSubId
                        // equals the task name, that need repair and are not yet ignored, this
                        // takes the one with the latest Timestamp.
                        var message = ServiceManagerClient.GetMessageList()
                            .Where(m => m.ApplicationId == Intel.EVLEVIA.ServiceManager.PCHealthCenter.PCHealthId
                                        && m.EventSubId == task.TaskName && m.NeedRepair && !m.Ignore)
                            .OrderByDescending(m => m.Timestamp)
                            .FirstOrDefault();
                        // When no message matches, nothing changes, but CallService still reloads.
                        if (message != null)
                        {
                            new ServiceManagerClient().IgnoreMessage(message, true);
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Any exception from the call is caught and shown as a generic failure naming ProductName,
        /// then logged.
        /// </summary>
        private void CallService(Action call)
        {
            try
            {
                call();
            }
            catch (Exception ex)
            {
                MessageBoxView.Error(string.Format(LocalizedMessages.GetMessage(MessagesId.OperationFails), ProductName));
                EvleviaLogger.Instance.Error(ex, SupportInfo.PcHealthSettingsFails);
            }
            // The reload runs on success and on failure alike, so the list reflects what the
            // service actually holds.
            Reload();
        }

        private void Reload()
        {
            // Assigning through the property disposes the previous tasks view model.
            TasksViewModel = new HealthCenterTasksViewModel(_service);
        }

        private void OnTasksChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only IsConfigured is forwarded. Other property changes of the task list do not touch
            // the summary.
            if (e.PropertyName == "IsConfigured")
            {
                IsConfigured = TasksViewModel.IsConfigured;
            }
        }
    }
}
