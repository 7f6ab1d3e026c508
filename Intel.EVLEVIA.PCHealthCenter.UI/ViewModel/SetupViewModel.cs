namespace Intel.EVLEVIA.PCHealthCenter.UI.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security;
    using System.Windows;
    using System.Windows.Input;
    using Intel.EVLEVIA.Common.UI;
    using Intel.EVLEVIA.Common.UI.Extentions;
    using Intel.EVLEVIA.Common.UI.ViewModels;
    using Intel.EVLEVIA.PCHealthCenter.Common;
    using Properties = Intel.EVLEVIA.Common.UI.Properties;

    /// <summary>
    /// The PC health center's setup dialog: the tasks to run, how often, and the day and hour.
    /// Save needs the service password.
    /// </summary>
    internal class SetupViewModel : SetupViewModelBase<HealthCenterTasksViewModel>
    {
        public SetupViewModel(IHealthCenterService service)
        {
            DetailsViewModel = new HealthCenterTasksViewModel(service, false);
            SetupTitle = service.Application.ApplicationName;
            SetupSubTitle2 = DetailsViewModel.PcHealthTasksName;
            SetupInformation = service.Application.ShortDescription;
            AppletIcon = GetType().Assembly.SetBitmap("/View/Images/app-icon_health_120.png");
            RestoreDefaultsIsVisible = true;
        }

        /// <summary>
        /// The day names the schedule offers, as the details' Day reads them.
        /// </summary>
        public IEnumerable<string> Days
        {
            get
            {
                return new[]
                {
                    Properties.Resources.Sunday_day, Properties.Resources.Monday_day, Properties.Resources.Tuesday_day,
                    Properties.Resources.Wednesday_day, Properties.Resources.Thursday_day, Properties.Resources.Friday_day,
                    Properties.Resources.Saturday_day
                };
            }
        }

        /// <summary>
        /// The whole hours the schedule offers, as the details' TimeOfDayString reads them.
        /// </summary>
        public IEnumerable<string> Hours
        {
            get { return Enumerable.Range(0, 24).Select(hour => new DateTime().AddHours(hour).ToShortTimeString()).ToList(); }
        }

        /// <summary>
        /// Saves the schedule with the service password; the dialog closes once saved.
        /// </summary>
        public override ICommand SaveCommand
        {
            get
            {
                return new RelayCommand<Window>(window =>
                {
                    SecureString password;
                    if (!new LoginService().GetPassword(out password))
                    {
                        return;
                    }
                    if (DetailsViewModel.Save(password) && window != null)
                    {
                        window.Close();
                    }
                });
            }
        }

        /// <summary>
        /// Puts the recommended tasks back in the dialog (saved with Save).
        /// </summary>
        public override ICommand RestoreDefaultsCommand
        {
            get { return new RelayCommand(param => DetailsViewModel.RestoreDefaults()); }
        }
    }
}
