using Intel.EVLEVIA.Common.UI.Properties;

namespace Intel.EVLEVIA.Common.UI.ViewModels
{
    /// <summary>
    /// The progress dialog shown while a long job runs: a text and a running bar.
    /// </summary>
    public class ProgressBarDialogViewModel : ViewModelBase
    {
        public string Message
        {
            get { return Resources.ProgressBarDialogView_PleaseWait; }
        }
    }
}
