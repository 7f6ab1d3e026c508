/*
 * Polls on a timer whether a configured taskbar deskband is shown, and while it is, rewrites the
 * per-source balloon settings of the shared notification filter from the hybrid filtering
 * settings. The constructor arms the timer only when the settings file exists, names a deskband
 * class and a positive timeout, and the tray deskband COM object can be created; otherwise the
 * service stays inert. Each tick acts only on a change: entering the shown state applies
 * per-application popup choices, leaving it resets every source to the lowest severity. A COM
 * failure disposes the service, which releases the COM object and stops the timer.
 */
#region using directives
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.ServiceManager.Common;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;
using Timer = System.Timers.Timer;
using Intel.EVLEVIA.Utils;
#endregion

namespace Intel.EVLEVIA.UI.Services
{
    public sealed class HybridPopFilterationService : IDisposable
    {
        #region Private Members
        /// <summary>
        /// CLSID of the tray deskband COM helper created in the constructor; the deskband whose
        /// visibility is checked comes from the settings instead.
        /// </summary>
        private const string DeskbandClassGuid = "E6442437-6C68-4f52-94DD-2CFED267EFB9";

        private Timer _timer;
        private HybridCommonSettingData _hybridSettings;
        private NotificationMessagesFilter _messageFilter;
        private ITrayDeskband _trayDeskBand;
        private Type _trayDeskbandType;
        private Guid _deskbandGuid;
        /// <summary>
        /// True while the hybrid popup settings are applied, so each tick acts only on a
        /// transition.
        /// </summary>
        private bool _isActive;
        private ServiceManager.Common.ServiceManager _serviceManager;
        #endregion

        #region Constructor
        public HybridPopFilterationService(NotificationMessagesFilter messageFilter)
        {
            // Each early return leaves the timer and COM object null, which Dispose handles.
            if (!HybridCommonSettingData.FileExists)
                return;

            _hybridSettings = HybridCommonSettingData.Load();
            if (_hybridSettings == null ||
                _hybridSettings.HybridSoftware == null ||
                _hybridSettings.HybridFiltering.HybridApplicationFilterings == null)
                return;

            if (_hybridSettings.HybridSoftware.ComClassId == Guid.Empty ||
                _hybridSettings.HybridSoftware.Timeout <= 0)
                return;

            try
            {
                _trayDeskbandType = Type.GetTypeFromCLSID(new Guid(DeskbandClassGuid));
                _trayDeskBand = (ITrayDeskband)Activator.CreateInstance(_trayDeskbandType);
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Error(ex, SupportInfo.HybridPopupFilterationFails);
                Dispose();
                return;
            }

            _isActive = false;
            _serviceManager = new ServiceManager.Common.ServiceManager();
            _messageFilter = messageFilter;

            // Timeout is in seconds, so 5 gives a 5000 ms interval; the timer repeats and fires
            // Elapsed on a thread-pool thread.
            _timer = new Timer(_hybridSettings.HybridSoftware.Timeout * 1000);
            _timer.Elapsed += CheckSimpleTab;
            _timer.Enabled = true;
        }
        #endregion

        #region CheckSimpleTab
        /// <summary>
        /// For ticks seeing shown, shown, hidden: the first applies the popup settings, the second
        /// does nothing, the third resets them.
        /// </summary>
        private void CheckSimpleTab(object sender, ElapsedEventArgs e)
        {
            if (IsSimpleTabActive())
            {
                if (!_isActive)
                {
                    SetPopNotification();
                    _isActive = true;
                }
            }
            else
            {
                if (_isActive)
                {
                    ResetPopFilteration();
                    _isActive = false;
                }
            }
        }

        private bool IsSimpleTabActive()
        {
            int result;

            try
            {
                // Copied into a field because the COM method takes the id by reference.
                _deskbandGuid = _hybridSettings.HybridSoftware.ComClassId;
                result = _trayDeskBand.IsDeskBandShown(ref _deskbandGuid);

                // S_OK means shown and S_FALSE hidden; any other HRESULT is logged and treated as
                // hidden.
                switch (result)
                {
                    case (int)HRESULT.S_OK:
                        return true;
                    case (int)HRESULT.S_FALSE:
                        return false;
                    default:
                        ReportError((HRESULT)result);
                        return false;
                }
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Error(ex, SupportInfo.HybridPopupFilterationFails);
                // Dispose stops the timer, so after an exception polling ends for good.
                Dispose();
                return false;
            }
        }

        private void SetPopNotification()
        {
            var hybridApps = _hybridSettings.HybridFiltering.HybridApplicationFilterings;
            HybridApplicationFiltering hybridApp;

            foreach (var item in _serviceManager.ApplicationsState())
            {
                // An application missing from the hybrid list gets the lowest severity; a listed
                // one gets the lowest when ShowPopup is set and the highest otherwise.
                hybridApp = hybridApps.Find(app => app.ApplicationId == item.ApplicationId);

                if (hybridApp == null)
                {
                    _messageFilter.SetSourceFilter(item.ApplicationId, MinSeverityLevel);
                    continue;
                }

                var severity = hybridApp.ShowPopup ? MinSeverityLevel : MaxSeverityLevel;
                _messageFilter.SetSourceFilter(item.ApplicationId, severity);
            }

            // The service manager's own application id is given a setting by the same rule as the
            // applications above.
            var evleviaHybridApp = hybridApps.Find(app => app.ApplicationId == ServiceManager.Common.ServiceManager.ApplicationId);

            if (evleviaHybridApp == null)
            {
                _messageFilter.SetSourceFilter(ServiceManager.Common.ServiceManager.ApplicationId, MinSeverityLevel);
                return;
            }

            var evleviaHybridAppSeverity = evleviaHybridApp.ShowPopup ? MinSeverityLevel : MaxSeverityLevel;
            _messageFilter.SetSourceFilter(ServiceManager.Common.ServiceManager.ApplicationId, evleviaHybridAppSeverity);
        }

        /// <summary>
        /// Every source, including the service manager's own id, goes back to the lowest severity,
        /// whatever was set before.
        /// </summary>
        private void ResetPopFilteration()
        {
            foreach (var item in _serviceManager.ApplicationsState())
            {
                _messageFilter.SetSourceFilter(item.ApplicationId, MinSeverityLevel);
            }

            _messageFilter.SetSourceFilter(ServiceManager.Common.ServiceManager.ApplicationId, MinSeverityLevel);
        }
        #endregion

        #region Severity properties
        /// <summary>
        /// Largest numeric SeverityLevel, found by reflection on every read; Cast&lt;int&gt; throws
        /// for a non-int enum, and then Critical is returned.
        /// </summary>
        private SeverityLevel MaxSeverityLevel
        {
            get
            {
                try
                {
                    return (SeverityLevel)Enum.GetValues(typeof(SeverityLevel)).Cast<int>().Max();
                }
                catch (Exception ex)
                {
                    EvleviaLogger.Instance.Error(ex);
                    return SeverityLevel.Critical;
                }
            }
        }

        /// <summary>
        /// Smallest numeric SeverityLevel, falling back to the enum's zero value on failure.
        /// </summary>
        private SeverityLevel MinSeverityLevel
        {
            get
            {
                try
                {
                    return (SeverityLevel)Enum.GetValues(typeof(SeverityLevel)).Cast<int>().Min();
                }
                catch (Exception ex)
                {
                    EvleviaLogger.Instance.Error(ex);
                    return default(SeverityLevel);
                }
            }
        }
        #endregion

        private void ReportError(HRESULT result)
        {
            EvleviaLogger.Instance.Error(string.Format(SupportInfo.CheckSimpleTabError, result));
        }

        /// <summary>
        /// Can run from failure paths as well as from the owner; exceptions are logged and not
        /// rethrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_trayDeskBand != null &&
                    Marshal.IsComObject(_trayDeskBand))
                {
                    Marshal.ReleaseComObject(_trayDeskBand);
                }

                if (_timer != null)
                {
                    _timer.Enabled = false;
                    _timer.Dispose();
                }
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Error(ex);
            }
        }
    }
}
