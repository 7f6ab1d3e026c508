/*
 * Shows a Windows Forms tray icon whose color follows the worst severity reported by monitored
 * applications, and shows balloon tips for their events. The constructor picks the three state
 * icons, builds the context menu, starts a message watcher and creates the hybrid popup service
 * over the shared balloon filter. Each watcher message records its application's severity, then
 * either raises the update-available event or recolors the icon and shows a balloon.
 * RefreshNotifyIconStatuses rebuilds the severity table from the service manager and recolors the
 * icon. Menu clicks and double-click are forwarded as parameterless events, and Dispose hides the
 * icon and releases the watcher, the popup service and the icons.
 */
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.ServiceManager.Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Intel.EVLEVIA.UI
{
    #region Type Definitions

    /// <summary>
    /// Parameterless callback type shared by the exit, open-application and check-for-update menu
    /// events.
    /// </summary>
    internal delegate void NotificationIconClickHandler();

    internal delegate void NotificationIconDoubleClickHandler();

    /// <summary>
    /// Raised only for update-available messages received while the current user is an
    /// administrator.
    /// </summary>
    internal delegate void NotificationIconUpdateAvailableMessageArrivedHandler();

    #endregion

    internal sealed class NotificationIcon :
#pragma warning disable SA1649 // File name should match first type name
        IDisposable
#pragma warning restore SA1649 // File name should match first type name
    {
        /// <summary>
        /// Timeout in milliseconds requested for each balloon tip.
        /// </summary>
        private const int DefaultBalloonTipTimeout = 30000; // 30 seconds

        /// <summary>
        /// Milliseconds the thread running the watcher callback sleeps after each balloon, so the
        /// next balloon is not shown before this time has passed on that thread.
        /// </summary>
        private const int MinimalBalloonTipTimeoutShowUp = 4000;

        /// <summary>
        /// The constructor gives this event id a Critical setting in the balloon filter.
        /// </summary>
        private const int OemKeyConfigurationEventId = 203;

        /// <summary>
        /// Messages with this id never produce a balloon or an icon change; they only set the
        /// global update flag for admin users.
        /// </summary>
        private const int UpdateAvailableEventId = 134;

        #region public members

        public event NotificationIconDoubleClickHandler DoubleClick;

        public event NotificationIconClickHandler ExitClick;

        public event NotificationIconClickHandler OpenApplicationClick;
        public event NotificationIconClickHandler CheckUpdateClick;

        public event NotificationIconUpdateAvailableMessageArrivedHandler UpdateAvailableMessageArrived;

        public NotifyIcon NotifyIcon
        {
            get { return this._notifyIcon; }
        }

        #endregion

        #region ContextMenu indexes

        /// <summary>
        /// Matches the order items are added in the constructor (exit 0, open application 1, check
        /// for update 2); the item starts disabled, and this index is how it can be found again.
        /// </summary>
        public static int CheckForUpdateIndex = 2;

        #endregion

        #region private members

        private NotifyIcon _notifyIcon;
        /// <summary>
        /// Consulted before every balloon; the hybrid popup service rewrites its per-source
        /// settings while it runs.
        /// </summary>
        private readonly NotificationMessagesFilter _messagesFilter = new NotificationMessagesFilter();
        /// <summary>
        /// Used only when choosing the icon color and never configured in this class, so it keeps
        /// whatever settings a new filter starts with.
        /// </summary>
        private readonly NotificationMessagesFilter _iconFilter = new NotificationMessagesFilter();

        private MessageEventWatcherImpl _watcher;
        /// <summary>
        /// Application id to its latest severity; UpdateKnownSources replaces it whole and each
        /// watcher message overwrites one entry.
        /// </summary>
        private Dictionary<Guid, SeverityLevel> _knownSources = new Dictionary<Guid, SeverityLevel>();
        private readonly Services.HybridPopFilterationService _hybridPopFilterationService;
        private readonly Icon _okIcon;
        private readonly Icon _warningIcon;
        private readonly Icon _errorIcon;
        #endregion

        public NotificationIcon()
        {
            // Embedded defaults, replaced below only by icon files named in the saved UI settings.
            _okIcon = Properties.Resources.SynoLorGreenIcon;
            _warningIcon = Properties.Resources.TrayIcon_yellow;
            _errorIcon = Properties.Resources.TrayIcon_red;

            bool missing;
            var data = UiSettingsData.Load(out missing);
            if (!missing)
            {
                // One bad path stops the remaining overrides: if the warning file fails to load, a
                // custom OK icon stays applied and the error icon stays the default.
                try
                {
                    if (data.TrayIconSuccess != null) { _okIcon = new Icon(data.TrayIconSuccess.UriSource.LocalPath); }
                    if (data.TrayIconWarning != null) { _warningIcon = new Icon(data.TrayIconWarning.UriSource.LocalPath); }
                    if (data.TrayIconError != null) { _errorIcon = new Icon(data.TrayIconError.UriSource.LocalPath); }
                }
                catch (Exception e)
                {
                    Utils.EvleviaLogger.Instance.Error(e);
                }
            }

            // Starts on the OK icon; RefreshNotifyIconStatuses at the end of the constructor sets
            // the real state.
            this._notifyIcon = new NotifyIcon
            {
                Icon = _okIcon,
                Visible = true
            };

            this._notifyIcon.DoubleClick += this.NotifyIconDoubleClick;

            var contextMenuStrip = new ContextMenuStrip();
            var exitToolStripMenuItem = new ToolStripMenuItem
            {
                Text = Common.UI.Properties.Resources.NotificationIconExit,
            };
            var openApplicationToolStripMenuItem = new ToolStripMenuItem
            {
                Text = Common.UI.Properties.Resources.NotificationIconOpenApplication,
            };
            var checkForUpdateToolStripMenuItem = new ToolStripMenuItem
            {
                Text = Common.UI.Properties.Resources.NotificationIconCheckForUpdate,
                Enabled = false
            };
            // Insertion order fixes the menu indexes that CheckForUpdateIndex relies on.
            contextMenuStrip.Items.Add(exitToolStripMenuItem);
            contextMenuStrip.Items.Add(openApplicationToolStripMenuItem);
            contextMenuStrip.Items.Add(checkForUpdateToolStripMenuItem);
            this._notifyIcon.ContextMenuStrip = contextMenuStrip;

            exitToolStripMenuItem.Click += this.NotifyIconExitClick;
            openApplicationToolStripMenuItem.Click += this.NotifyIconOpenApplicationClick;
            checkForUpdateToolStripMenuItem.Click += this.NotifyIconCheckForUpdateClick;
            // NotifyIcon.Text rejects text of 64 or more characters; a 70-character name becomes
            // its first 60 characters plus "...", 63 in all.
            _notifyIcon.Text = GlobalApplicationInfo.ProductName.Length < 64 ? GlobalApplicationInfo.ProductName : GlobalApplicationInfo.ProductName.Substring(0, 60) + "..."; // for the icon, max is 64 chars

            this._watcher = new MessageEventWatcherImpl();
            this._watcher.EventArrived += WatcherEventArrived;

            this._watcher.Start();

            // Receives the same filter ShowBalloonTip uses, so its source settings decide which
            // balloons appear.
            _hybridPopFilterationService = new Services.HybridPopFilterationService(_messagesFilter);
            _messagesFilter.SetEventFilter(OemKeyConfigurationEventId, SeverityLevel.Critical);
            this.RefreshNotifyIconStatuses();
        }

        /// <summary>
        /// Queries the service manager afresh, then recolors; the order matters because UpdateIcon
        /// reads only the table.
        /// </summary>
        public void RefreshNotifyIconStatuses()
        {
            this.UpdateKnownSources();
            this.UpdateIcon();
        }

        private void UpdateKnownSources()
        {
            // A new dictionary drops applications the service manager no longer reports.
            this._knownSources = new Dictionary<Guid, SeverityLevel>();
            var sm = new ServiceManager.Common.ServiceManager();
            var apps = sm.ApplicationsState();

            foreach (var app in apps)
            {
                Utils.EvleviaLogger.Instance.Verbose(app.ApplicationId.ToString() + ": " + app.ApplicationSeverityLevel);
                // When an id is reported twice, the first entry's severity is kept.
                if (this._knownSources.ContainsKey(app.ApplicationId))
                {
                    Utils.EvleviaLogger.Instance.Verbose("Already contains.");
                    continue;
                }

                this._knownSources.Add(app.ApplicationId, app.ApplicationSeverityLevel);
            }
        }

        public void Dispose()
        {
            if (this._notifyIcon != null)
            {
                this._notifyIcon.Visible = false;
                var icon = this._notifyIcon.Icon;
                this._notifyIcon.Icon = null;
                icon.Dispose();
                this._notifyIcon.Dispose();
                this._notifyIcon = null;
            }

            // Stopping the watcher ends further callbacks that would touch the icon being torn
            // down.
            if (this._watcher != null)
            {
                this._watcher.Stop();
                this._watcher.Dispose();
                this._watcher = null;
            }

            if (this._hybridPopFilterationService != null)
            {
                this._hybridPopFilterationService.Dispose();
            }

            if (_okIcon != null)
            {
                _okIcon.Dispose();
            }
            if (_warningIcon != null)
            {
                _warningIcon.Dispose();
            }
            if (_errorIcon != null)
            {
                _errorIcon.Dispose();
            }
        }

        private void WatcherEventArrived(ServiceManager.Common.EvleviaMessage evleviaMessage)
        {
            // Recorded for every message, including update-available ones, so the next UpdateIcon
            // or refresh sees it.
            this._knownSources[evleviaMessage.ApplicationId] = evleviaMessage.ApplicationSeverityLevel;
            Utils.EvleviaLogger.Instance.Verbose(evleviaMessage.ApplicationId.ToString() + ": " + evleviaMessage.ApplicationSeverityLevel);

            // if the message is update available, check if user Is admin and then move on
            if (evleviaMessage.EventId == UpdateAvailableEventId)
            {
                // check that the user is admin (update can be applied only if its an admin)
                if (Utils.WindowsUtils.IsUserAdmin())
                {
                    // flag the available update in the global application info
                    GlobalApplicationInfo.UpdateAvailable = true;
                    // Non-admin users get no flag and no event; only the severity above is
                    // recorded.
                    if (this.UpdateAvailableMessageArrived != null)
                    {
                        this.UpdateAvailableMessageArrived();
                    }
                }
            }
            else
            {
                // update the icon and show the balloon tip.
                this.UpdateIcon();
                this.ShowBalloonTip(evleviaMessage);
            }
        }

        private void ShowBalloonTip(ServiceManager.Common.EvleviaMessage evleviaMessage)
        {
            // Balloons are filtered by application, event id and event severity, unlike the icon
            // color, which uses the separate icon filter.
            if (!_messagesFilter.DoesMessagePassFilter(evleviaMessage.ApplicationId, evleviaMessage.EventId, evleviaMessage.EventSeverityLevel))
                return;

            ToolTipIcon icon;

            // Error and Critical share the error glyph; any value not listed shows no glyph.
            switch (evleviaMessage.EventSeverityLevel)
            {
                case SeverityLevel.Error:
                case SeverityLevel.Critical:
                    icon = ToolTipIcon.Error;
                    break;
                case SeverityLevel.Warning:
                    icon = ToolTipIcon.Warning;
                    break;
                case SeverityLevel.Information:
                    icon = ToolTipIcon.Info;
                    break;
                default:
                    {
                        icon = ToolTipIcon.None;
                    }

                    break;
            }

            // An empty message shows the title alone; otherwise title and message go through the
            // localized notification format.
            var tip = evleviaMessage.Message.Length == 0
                ? evleviaMessage.EventTitle
                : string.Format(Utils.LocalizedMessages.GetMessage(Utils.MessagesId.Notification), evleviaMessage.EventTitle, evleviaMessage.Message);

            // An empty title with an empty message produces no balloon.
            if (string.IsNullOrEmpty(tip))
                return;

            this._notifyIcon.ShowBalloonTip(DefaultBalloonTipTimeout, evleviaMessage.ApplicationName, tip, icon);
            // Blocks the calling thread for four seconds after each balloon.
            System.Threading.Thread.Sleep(MinimalBalloonTipTimeoutShowUp);
        }

        private void UpdateIcon()
        {
            // Takes the numerically largest severity among sources that pass the icon filter
            // (checked with event id 0), counting filtered-out sources as Information; for example
            // Warning and Error give Error and the red icon, and an empty table gives the OK icon.
            var level = this._knownSources.Count == 0
                ? SeverityLevel.Information
                : this._knownSources.Max(src =>
                    this._iconFilter.DoesMessagePassFilter(src.Key, 0, src.Value)
                        ? src.Value
                        : SeverityLevel.Information);

            // None (no state) leaves the current icon as it is.
            switch (level)
            {
                case SeverityLevel.Error:
                case SeverityLevel.Critical:
                    this._notifyIcon.Icon = this._errorIcon;
                    break;
                case SeverityLevel.Warning:
                    this._notifyIcon.Icon = this._warningIcon;
                    break;
                case SeverityLevel.Information:
                    this._notifyIcon.Icon = this._okIcon;
                    break;
            }
        }

        /// <summary>
        /// Forwards only when someone has subscribed; otherwise the click is ignored, as in the
        /// handlers below.
        /// </summary>
        private void NotifyIconDoubleClick(object sender, EventArgs e)
        {
            if (this.DoubleClick != null)
            {
                this.DoubleClick();
            }
        }

        private void NotifyIconExitClick(object sender, EventArgs e)
        {
            if (this.ExitClick != null)
            {
                this.ExitClick();
            }
        }

        private void NotifyIconOpenApplicationClick(object sender, EventArgs e)
        {
            if (this.OpenApplicationClick != null)
            {
                this.OpenApplicationClick();
            }
        }

        private void NotifyIconCheckForUpdateClick(object sender, EventArgs e)
        {
            if (this.CheckUpdateClick != null)
            {
                this.CheckUpdateClick();
            }
        }
    }
}
