using System.Windows;
using System.Windows.Input;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.ViewModels;

namespace Intel.EVLEVIA.UI.ViewModels
{
    /// <summary>
    ///  TermsAndConditions is responsible for all the configuration and initialization of TermsAndConditions
    /// </summary>
    class TermsAndConditionsDetailsViewModel : ViewModelBase
    {
        /// <summary>
        /// Gets the acceptance command.
        /// </summary>
        /// <value>
        /// The acceptance command.
        /// </value>
        public ICommand AcceptanceCommand
        {
            get
            {
                return new RelayCommand<Window>(param =>
                {
                    if (param != null)
                    {
                        // A true DialogResult is how the caller tells acceptance from cancel.
                        param.DialogResult = true;
                        param.Close();
                    }
                });
            }
        }

        /// <summary>
        /// Gets or sets the eula.
        /// </summary>
        /// <value>
        /// The eula.
        /// </value>
        public string Eula        {            get; set;        }
    }

    class TermsAndConditionsViewModel : DialogViewViewModel<TermsAndConditionsDetailsViewModel>
    {
        /// <summary>
        /// The licence text is given from outside and shown as it is.
        /// </summary>
        public TermsAndConditionsViewModel(string eula)        {            Title = Common.UI.Properties.Resources.TermsAndConditionsViewModel_License_Agreement;            DetailsViewModel = new TermsAndConditionsDetailsViewModel            {                Eula = eula            };        }    }
}
