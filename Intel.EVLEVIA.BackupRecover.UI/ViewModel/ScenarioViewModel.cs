/*
 * Base for wizard pages: it holds the Next button's text and enabled flag for binding, and raises
 * Next with a step name when the page moves on. The default NextCommand sends an empty name;
 * derived pages override NextCommand and OnNext to send their own steps.
 */
using System;
using System.Windows.Input;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Common.UI;
using Intel.EVLEVIA.Common.UI.Properties;

namespace Intel.EVLEVIA.BackupRecover.UI.ViewModel
{
    internal class ScenarioViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts false, so Next stays disabled until a derived page enables it.
        /// </summary>
        private bool _canMoveToNextStep;
        private string _nextStepText;

        public ScenarioViewModel()
        {
            NextStepText = Resources.Next_Button;
        }

        public string NextStepText
        {
            get { return _nextStepText; }
            set
            {
                _nextStepText = value;
                NotifyPropertyChanged("NextStepText");
            }
        }

        public virtual ICommand NextCommand
        {
            get { return new RelayCommand(param => OnNext(new EventArgs<string>(string.Empty))); }
        }

        public bool CanMoveToNextStep
        {
            get { return _canMoveToNextStep; }
            set
            {
                _canMoveToNextStep = value;
                NotifyPropertyChanged("CanMoveToNextStep");
            }
        }

        public event EventHandler<EventArgs<string>> Next;

        protected virtual void OnNext(EventArgs<string> e)
        {
            // Copying the delegate first means a handler removed after the null check cannot make
            // the call fail.
            var handler = Next;
            if (handler != null) handler(this, e);
        }
    }
}
