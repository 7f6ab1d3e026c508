using System;
using System.Windows;
using System.Windows.Threading;

namespace Intel.EVLEVIA.Common.UI.Controls
{
    /// <summary>
    /// A modal progress dialog that runs a job once it is shown and closes itself when the job is
    /// done, so that ShowDialog returns after the job. The job runs on the UI thread and gets the
    /// dialog; what it queues on the dispatcher runs before the dialog closes.
    /// </summary>
    public partial class ProgressBarDialogView : Window
    {
        private readonly Action<Window> _work;
        private bool _started;
        private bool _closed;

        public ProgressBarDialogView(Action<Window> work, Window owner)
        {
            InitializeComponent();
            _work = work;
            if (owner != null && owner.IsVisible)
            {
                Owner = owner;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            ContentRendered += OnContentRendered;
            Closed += (sender, e) => _closed = true;
        }

        private void OnContentRendered(object sender, EventArgs e)
        {
            if (_started)
            {
                return;
            }
            _started = true;
            try
            {
                if (_work != null)
                {
                    _work(this);
                }
            }
            finally
            {
                // Queued below normal priority: work the job queued runs first.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(CloseOnce));
            }
        }

        private void CloseOnce()
        {
            if (!_closed)
            {
                Close();
            }
        }
    }
}
