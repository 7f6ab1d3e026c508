using Intel.EVLEVIA.Common.UI.ViewModels;

namespace Intel.EVLEVIA.UI.ViewModels
{
    internal class TangoCreekTermsAndConditionsViewModel : DialogViewViewModel<TangoCreekTermsAndConditionsDetailsViewModel>
    {
        public TangoCreekTermsAndConditionsViewModel()
        {
            // Wraps the details view model so the dialog caller can read the consent choice after
            // it closes.
            Title = Common.UI.Properties.Resources.TangoCreekTermsAndConditionsViewModel_Update_Consent_Agreement;
            DetailsViewModel = new TangoCreekTermsAndConditionsDetailsViewModel();
        }

        /// <summary>
        /// Gets a value indicating whether [notify on software update].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [notify on software update]; otherwise, <c>false</c>.
        /// </value>
        public bool NotifyOnSoftwreUpdate
        {
            // Reflects the last radio choice, whether or not the dialog was accepted.
            get { return DetailsViewModel.NotifyOnSoftwreUpdate; }
        }
    }
}
