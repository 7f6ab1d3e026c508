using System.Windows;
using System.Windows.Input;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.ViewModels;
using Intel.EVLEVIA.Utils;

namespace Intel.EVLEVIA.UI.ViewModels
{
    class UnConfiguredPopUpDetailsViewModel : ViewModelBase
    {
        private bool _neverRemindMe;

        /// <summary>
        /// Gets the never remind me message.
        /// </summary>
        /// <value>
        /// The never remind me message.
        /// </value>
        public string NeverRemindMeMessage
        {
            get { return LocalizedMessages.GetMessage(MessagesId.NeverRemindMe); }
        }

        /// <summary>
        /// Gets the evlevia not configured message.
        /// </summary>
        /// <value>
        /// The evlevia not configured message.
        /// </value>
        public string EvleviaNotConfiguredMessage
        {
            get { return string.Format(LocalizedMessages.GetMessage(MessagesId.UnconfiguredMessageInPopUp), ProductName); }
        }

        /// <summary>
        /// Gets the configure.
        /// </summary>
        /// <value>
        /// The configure.
        /// </value>
        public string Configure
        {
            get { return LocalizedMessages.GetMessage(MessagesId.ConfigureNow); }
        }

        /// <summary>
        /// Gets the not now.
        /// </summary>
        /// <value>
        /// The not now.
        /// </value>
        public string NotNow
        {
            get { return LocalizedMessages.GetMessage(MessagesId.NotNow); }
        }

        /// <summary>
        /// Gets the configure command.
        /// </summary>
        /// <value>
        /// The configure command.
        /// </value>
        public ICommand ConfigureCommand
        {
            get
            {
                return new RelayCommand<Window>(param =>
                {
                    if (param != null)
                    {
                        // A true result means the user chose to configure now.
                        param.DialogResult = true;
                        param.Close();
                    }
                });
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [never remind me].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [never remind me]; otherwise, <c>false</c>.
        /// </value>
        public bool NeverRemindMe
        {
            get { return _neverRemindMe; }
            set
            {
                // Each change is saved straight away, so the choice holds even if the dialog is
                // cancelled; save failures are only logged.
                _neverRemindMe = value;
                try
                {
                    AllUsersGuiData.Instance.NeverRemindEvleviaUnconfigured = _neverRemindMe;
                    AllUsersGuiData.Instance.Save();
                }
                catch (System.Exception exception)
                {
                    EvleviaLogger.Instance.Error(exception);
                }
            }
        }
    }

    class UnConfiguredPopUpViewModel : DialogViewViewModel<UnConfiguredPopUpDetailsViewModel>
    {
        public UnConfiguredPopUpViewModel()
        {
            Title = string.Format(LocalizedMessages.GetMessage(MessagesId.NotConfiguredTitlePopUp), ProductName);
            DetailsViewModel = new UnConfiguredPopUpDetailsViewModel();
        }
    }
}
