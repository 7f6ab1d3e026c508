using System;
using System.Windows.Forms;
using Microsoft.Win32;


namespace Intel.EVLEVIA.ServiceManager.Service
{
	/// <summary>
	/// Invisible top-level window that exists only to receive SystemEvents notifications and pass
	/// them on to the two handlers given at construction.
	/// </summary>
	internal class HiddenForm : Form
	{
        private readonly EventHandler _onTimeChanged;
        private readonly SessionEndedEventHandler _onSessionEnd;

        public HiddenForm(EventHandler onTimeChanged, SessionEndedEventHandler onSessionEnd)
        {
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();

            _onTimeChanged = onTimeChanged;
            _onSessionEnd = onSessionEnd;
        }

        /// <summary>
        /// Initialize form.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(0, 0);
            FormBorderStyle = FormBorderStyle.None;
            Name = "HiddenForm";
            Text = "HiddenForm";
            WindowState = FormWindowState.Minimized;
            ShowInTaskbar = false;
            Load += HiddenFormLoad;
            FormClosing += HiddenFormFormClosing;
            ResumeLayout(false);
        }

        /// <summary>
        /// Subscribing on Load ties the SystemEvents handlers to this form's lifetime, so they are
        /// removed in FormClosing and not left on the static events.
        /// </summary>
        private void HiddenFormLoad(object sender, EventArgs e)
        {
            //Event raised by the operating system when the system time has changed.
            SystemEvents.TimeChanged += _onTimeChanged;
            //Event raised when user is logging off.
            SystemEvents.SessionEnded += _onSessionEnd;
        }

        /// <summary>
        /// Unsubscribes the same delegate instances added on Load; the static events would
        /// otherwise keep this form and its handlers alive.
        /// </summary>
        private void HiddenFormFormClosing(object sender, FormClosingEventArgs e)
        {
            //Event raised by the operating system when the system time has changed.
            SystemEvents.TimeChanged -= _onTimeChanged;
            //Event raised when user is logging off.
            SystemEvents.SessionEnded -= _onSessionEnd;
        }
    }
}
