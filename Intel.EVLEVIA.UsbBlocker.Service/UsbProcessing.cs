using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.ConfigurationData;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.ServiceManager.Common.Contracts;
using Intel.EVLEVIA.UsbBlocker.Common;
using Intel.EVLEVIA.Utils;
using Microsoft.Win32;
using SynoLor;

namespace Intel.EVLEVIA.UsbBlocker.Service
{
    /// <summary>
    /// This class handles all communications required by the USB Blocker.  It has to perform the following functions:
    /// 1) Block connections of devices matching policy set by the user.
    /// 2) Block connections of all mass storage devices if the user has enabled wormBlocker.
    /// </summary>
    [Export(typeof(IApplication))]
    [Export(typeof(IUnconfigure))]
    [Export(typeof(IUsbBlocker))]
    internal class UsbProcessing : IUsbBlocker, IApplication, IUnconfigure, IDisposable
    {
        /// <summary>
        /// UsbServices.
        /// </summary>
        public enum UsbServices
        {
            /// <summary>
            /// USBSTOR service.
            /// </summary>
            USBSTOR,
            /// <summary>
            /// USB Audio service.
            /// </summary>
            UsbAudio,
            /// <summary>
            /// USB Video service.
            /// </summary>
            UsbVideo,
            /// <summary>
            /// Unknown service.
            /// </summary>
            UnknownService
        }

        /// <summary>
        /// BlockAction.
        /// </summary>
        public enum BlockAction
        {
            /// <summary>
            /// AddDevice action.
            /// </summary>
            AddDevice,
            /// <summary>
            /// DeleteDevice action.
            /// </summary>
            DeleteDevice
        }

        /// <summary>
        /// Device registry state of service.
        /// </summary>
        public enum DeviceRegistryState
        {
            /// <summary>
            /// Start service.
            /// </summary>
            Start = 3,
            /// <summary>
            /// Stop service.
            /// </summary>
            Stop = 4
        }

        /// <summary>
        /// Mapping of UsbServices and inf paths.
        /// </summary>
        private static readonly Dictionary<UsbServices, string> InfPaths = new Dictionary<UsbServices, string>
                                                                              {
                                                                                  {
                                                                                      UsbServices.USBSTOR,
                                                                                      Environment.ExpandEnvironmentVariables(
                                                                                      @"%systemroot%\inf\USBSTOR")
                                                                                  },
                                                                                  {
                                                                                      UsbServices.UsbVideo,
                                                                                      Environment.ExpandEnvironmentVariables(
                                                                                      @"%systemroot%\inf\usbvideo")
                                                                                  },
                                                                                  {
                                                                                      UsbServices.UsbAudio,
                                                                                      Environment.ExpandEnvironmentVariables(
                                                                                      @"%systemroot%\inf\wdma_usb")
                                                                                  }
                                                                              };

        /// <summary>
        /// Mapping of UsbServices and drivers paths.
        /// </summary>
        private static readonly Dictionary<UsbServices, string> DriversPaths = new Dictionary<UsbServices, string>
                                                                              {
                                                                                  {
                                                                                      UsbServices.USBSTOR,
                                                                                      Environment.SystemDirectory + @"\drivers\USBSTOR.SYS"
                                                                                  },
                                                                                  {
                                                                                      UsbServices.UsbVideo,
                                                                                      Environment.SystemDirectory + @"\drivers\usbvideo.SYS"
                                                                                  },
                                                                                  {
                                                                                      UsbServices.UsbAudio,
                                                                                      Environment.SystemDirectory + @"\drivers\usbaudio.SYS"
                                                                                  }
                                                                              };      

        /// <summary>
        /// Never install the driver to enable a device.
        /// </summary>
        private const int NeverInstallDriver = 0;

        /// <summary>
        /// Service Credentials to determine if the service has been configured for this user.
        /// </summary>
        private readonly IServiceCredentials _serviceCredentials;

        /// <summary>
        /// IUsbPinvokeLayer interface.
        /// </summary>
        private readonly IUsbPinvokeLayer _usbPinvokeLayer;

        /// <summary>
        /// This variable holds a reference to the usb blocking data
        /// </summary>
        private UsbBlockingData _data;

        /// <summary>
        /// IMessages interface.
        /// </summary>
        private readonly IMessages _messages;

        /// <summary>
        /// Usb severity level.
        /// </summary>
        private SeverityLevel _usbSeverityLevel;

        /// <summary>
        /// IServiceData interface.
        /// </summary>
        private readonly IServiceData _serviceData;

        /// <summary>
        /// ManagementEventWatcher interface to listen device arrival events.
        /// </summary>
        private ManagementEventWatcher _deviceChangedManagementEventWatcher = null;

        /// <summary>
        /// ManagementEventWatcher interface to listen device error events.
        /// </summary>
        private ManagementEventWatcher _disabledDevicesManagementWatcher = null;

        /// <summary>
        /// Dispose flag.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Object to synchronize the devices enabling/blocking.
        /// </summary>
        private object _criticalSectionBlock = new object();

        /// <summary>
        /// List of devices that are being enabled.
        /// </summary>
        private List<string> _currentlyProcessingList = new List<string>();

        /// <summary>
        /// Sync object.
        /// </summary>
        private object _sync = new object();

        /// <summary>
        /// List of connected devices.
        /// </summary>
        private Dictionary<string, string> _connectedDevices = new Dictionary<string, string>();

        /// <summary>
        /// Returns whether or not a policy is enabled for the usb blocker.
        /// </summary>
        private bool UsbBlockerConfigured
        {
            get { return _data.UsbBlockerConfigured; }
            set { _data.UsbBlockerConfigured = value; }
        }

        /// <summary>
        /// This variable is the policy for the Manageability Usb blocker.  This policy is established by the 
        /// IT Admin, and the user cannot change it.
        /// </summary>
        public UsbPolicy Policy
        {
            get { return _data.Policy; }
            private set { _data.Policy = value; }
        }

        /// <summary>
        /// Gets or sets set of devices that are blocked by usb processing.
        /// </summary>
        public HashSet<string> BlockedDevices
        {
            get { return _data.BlockedDevices; }
            set
            {
                // Clears and refills the set held by _data, so the instance stored there stays the
                // same.
                _data.BlockedDevices.Clear();
                _data.BlockedDevices.UnionWith(value);
            }
        }
        
        /// <summary>
        /// Device whitelist that will not be blocked
        /// </summary>
        public List<UsbDevice> WhiteList
        {
            get
            {
                // The first read of the whitelist seeds it with every device connected at that
                // moment, so those devices are whitelisted.
                if (!_data.SnapShotCompleted)
                {
                    TakeSnapShot();
                }
                
                return _data.WhiteList;
            }

            private set
            {
                // Clears and refills the list held by _data, so the instance stored there stays
                // the same.
                _data.WhiteList.Clear();
                _data.WhiteList.AddRange(value);
            }
        }

        /// <summary>
        /// Checks if Search for Drivers Updates is enabled.
        /// </summary>
        public bool IsSearchForDriversUpdatesEnabled
        {
            get
            {
                try
                {
                    var registryInterface = new RegistryInterface();
                    var status = registryInterface.Open(
                        RegistryInterface.HkeyLocalMachine,
                        @"SOFTWARE\Microsoft\Windows\CurrentVersion\DriverSearching",
                        false,
                        false,
                        false);
                    // Any failure to open or read the key is reported as enabled. Only a readable
                    // SearchOrderConfig of 0 gives false.
                    if (status != 0)
                    {
                        return true;
                    }

                    var searchOrderConfig = 0;
                    status = registryInterface.ReadInt(
                        "SearchOrderConfig",
                        ref searchOrderConfig);
                    if (status != 0)
                    {
                        registryInterface.Close();
                        return true;
                    }

                    if (searchOrderConfig != 0)
                    {
                        registryInterface.Close();
                        return true;
                    }

                    registryInterface.Close();
                    return false;
                }
                catch (Exception ex)
                {
                    EvleviaLogger.Instance.Verbose(
                        string.Format("[UsbProcessing.IsSearchForDriversUpdatesEnabled] EXCEPTION: {0} (type {1})\n", ex.Message, ex.GetType()));

                    // An exception is also reported as enabled.
                    return true;
                }
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="messages">Messages interface.</param>
        /// <param name="pinvoke">IPinvoke interface.</param>
        /// <param name="serviceData">IServiceData Interface.</param>
        public UsbProcessing(
            IMessages messages,
            IUsbPinvokeLayer pinvoke,
            IServiceData serviceData)
            : this(
                messages,
                pinvoke,
                new UsbBlockingData(
                    new UsbPolicy(),
                    new List<UsbDevice>(),
                    false),
                serviceData,
                null)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="messages">Messages interface.</param>
        /// <param name="pinvoke">IPinvoke interface.</param>
        /// <param name="data">Data used be the blocker</param>
        /// <param name="serviceData">IServiceData Interface.</param>
        /// <param name="serviceCredentials">IServiceCredentials interface</param>
        [ImportingConstructor]
        public UsbProcessing(
            IMessages messages,
            IUsbPinvokeLayer pinvoke,
            UsbBlockingData data,
            IServiceData serviceData,
            IServiceCredentials serviceCredentials)
        {
            _messages = messages;
            _usbPinvokeLayer = pinvoke;
            _data = data;
            _usbSeverityLevel = SeverityLevel.Normal;
            _serviceData = serviceData;
            _serviceCredentials = serviceCredentials;
        }

        #region IApplication Members

        /// <summary>
        /// Sets the policy of the USB blocker.  This function must also update all necessary binary
        /// resources required to implement WormBlocker.
        /// </summary>
        /// <remarks>
        ///     This function must also update the binary resources associated with WormBlocker, if there
        ///     is any work to be done.
        /// </remarks>
        /// <param name="newPolicy"></param>
        public void SetPolicy(UsbPolicy newPolicy)
        {
            try
            {
                using (new RevertToSelfContext())
                {
                    // The policy is stored, announced and saved only when it differs from the
                    // current one. The rescan below runs on every call.
                    if (!Policy.Equals(newPolicy))
                    {
                        Policy = newPolicy;

                        // Add an Infocenter message that the policy has been changed
                        _messages.AddMessage(UsbBlockerImpl.ApplicationId,
                                             MessagesId.UsbBlockerMessage,
                                             MessagesId.UsbBlockerMessage_EventSubId_PolicyUpdated,
                                             MessagesId.UsbBlockerMessage_EventSubId_None,
                                             SeverityLevel.Informational,
                                             _usbSeverityLevel);

                        // Set up the device arrival callback
                        if (!UsbBlockerConfigured)
                        {
                            UsbBlockerConfigured = true;
                            SubscribeToDeviceEvent();
                        }
                        else if (Policy.None)
                        {
                            UnsubscribeToDeviceEvent();
                            UsbBlockerConfigured = false;
                        }

                        // Save the policy for next time the service starts
                        _serviceData.Save();
                    }

                    // Passing true lets the scan re-enable devices recorded as blocked once the
                    // new policy and whitelist allow them. The scan runs on its own thread, so
                    // this call returns before it finishes.
                    ScanUsbDevices(true);
                }
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Verbose(
                        string.Format("[UsbProcessing.SetPolicy] EXCEPTION: {0} (type {1})\n", ex.Message, ex.GetType()));
                EvleviaLogger.Instance.Verbose(
                        string.Format("[UsbProcessing.SetPolicy] EXCEPTION STACK: {0}\n", ex.StackTrace));
                // The error is logged and then rethrown to the caller.
                throw;
            }
        }

        /// <summary>
        /// Sets the whiteList of the USB blocker.
        /// </summary>
        /// <param name="whiteList">White list.</param>
        public void SetWhiteList(List<UsbDevice> whiteList)
        {
            try
            {
                using (new RevertToSelfContext())
                {
                    // Reading WhiteList here may take the initial snapshot first. The lists count
                    // as equal when the counts match and every new entry is contained in the
                    // current list; order is ignored.
                    if (whiteList.Count == WhiteList.Count)
                    {
                        var listsAreEqual = true;
                        foreach (var deviceInstance in whiteList)
                        {
                            if (!WhiteList.Contains(deviceInstance))
                            {
                                listsAreEqual = false;
                                break;
                            }
                        }

                        if (listsAreEqual)
                        {
                            return;
                        }
                    }

                    // The setter copies into the list held by _data rather than replacing the
                    // reference.
                    WhiteList = whiteList;

                    // Add an Infocenter message that the whitelist has been changed
                    _messages.AddMessage(
                        UsbBlockerImpl.ApplicationId,
                        MessagesId.UsbBlockerMessage,
                        MessagesId.UsbBlockerMessage_EventSubId_WhitelistUpdated,
                        MessagesId.UsbBlockerMessage_EventSubId_None,
                        SeverityLevel.Informational,
                        _usbSeverityLevel);

                    // Save the whitelist for next time the service starts
                    _serviceData.Save();
                }
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Verbose(
                    string.Format("[UsbProcessing.SetWhiteList] EXCEPTION: {0} (type {1})\n", ex.Message, ex.GetType()));
                EvleviaLogger.Instance.Verbose(
                    string.Format("[UsbProcessing.SetWhiteList] EXCEPTION STACK: {0}\n", ex.StackTrace));
                throw;
            }
        }

        /// <summary>
        /// Gets the whitelist; the first read takes the snapshot, as WhiteList does.
        /// </summary>
        /// <returns>Devices never blocked.</returns>
        public List<UsbDevice> GetWhiteList()
        {
            return WhiteList;
        }

        /// <summary>
        /// Gets the usb devices currently connected.
        /// </summary>
        /// <returns>List of connected devices.</returns>
        public List<UsbDevice> GetConnectedDevices()
        {
            // Enumerates first, so the lists read below reflect the devices attached now.
            _usbPinvokeLayer.EnumUsbDevices();

            var connectedDevices = new List<UsbDevice>();

            var devices = _usbPinvokeLayer.GetUsbDeviceList(false);
            foreach (var usbInfoObject in devices)
            {
                if (DeviceShouldBeIgnored(usbInfoObject))
                    continue;

                connectedDevices.Add(usbInfoObject.Device);
            }

            // Game devices are added without the ignore filter.
            var gameDevices = _usbPinvokeLayer.GetUsbDeviceList(true);
            foreach (var usbInfoObject in gameDevices)
            {
                connectedDevices.Add(usbInfoObject.Device);
            }

            return connectedDevices;
        }

        /// <summary>
        /// Checks if a connected device would be blocked by the new settings but is not blocked by the current ones.
        /// </summary>
        /// <param name="newPolicy">New policy.</param>
        /// <param name="whiteList">New white list.</param>
        /// <returns>True - if such a device is connected. False - otherwise.</returns>
        public bool CheckUsbDeviceInstalled(UsbPolicy newPolicy, List<UsbDevice> whiteList)
        {
            try
            {
                EvleviaLogger.Instance.Verbose("[UsbProcessing.CheckUsbDeviceInstalled] INFO: starting CheckUsbDeviceInstalled\n");

                var deviceWouldBeBlocked = false;
                // With a None policy nothing can become blocked, so no device list is read.
                if (newPolicy.None)
                {
                    EvleviaLogger.Instance.Verbose("[UsbProcessing.CheckUsbDeviceInstalled] INFO: policy set to none skip checking blocking devices\n");
                    return false;
                }

                var devices = _usbPinvokeLayer.GetUsbDeviceList(false);
                foreach (var usbInfoObject in devices)
                {
                    if (DeviceShouldBeIgnored(usbInfoObject))
                        continue;

                    // A device counts only if the new settings block it and the current settings
                    // do not. A device that is already blocked today does not make this return
                    // true.
                    deviceWouldBeBlocked = usbInfoObject.BlockThisDevice(newPolicy, whiteList);
                    if (deviceWouldBeBlocked)
                    {
                        deviceWouldBeBlocked = !usbInfoObject.BlockThisDevice(Policy, WhiteList);
                    }

                    if (deviceWouldBeBlocked)
                    {
                        break;
                    }
                }

                // The game list is checked only when no non-game device qualified.
                if (!deviceWouldBeBlocked)
                {
                    var gameDevices = _usbPinvokeLayer.GetUsbDeviceList(true);
                    foreach (var usbInfoObject in gameDevices)
                    {
                        if (DeviceShouldBeIgnored(usbInfoObject))
                            continue;

                        deviceWouldBeBlocked = usbInfoObject.BlockThisDevice(newPolicy, whiteList);
                        if (deviceWouldBeBlocked)
                        {
                            deviceWouldBeBlocked = !usbInfoObject.BlockThisDevice(Policy, WhiteList);
                        }

                        if (deviceWouldBeBlocked)
                        {
                            break;
                        }
                    }
                }

                return deviceWouldBeBlocked;
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Verbose(
                    string.Format("[UsbProcessing.CheckUsbDeviceInstalled] EXCEPTION: {0} (type {1})]\n", ex.Message, ex.GetType()));
                EvleviaLogger.Instance.Verbose(
                    string.Format("[UsbProcessing.CheckUsbDeviceInstalled] EXCEPTION STACK: {0}\n", ex.StackTrace));
                // Any failure reports that no device would be blocked.
                return false;
            }
        }

        /// <summary>
        /// Enumerates the usb devices.
        /// </summary>
        public void EnumDevices()
        {
            _usbPinvokeLayer.EnumUsbDevices();
        }

        /// <summary>
        /// Starts a thread that scans the usb devices connected.
        /// </summary>
        /// <param name="enable">Enable previously blocked devices.</param>
        public void ScanUsbDevices(bool enable)
        {
            try
            {
                // Each call starts a new thread and returns at once. Errors inside the thread are
                // logged there and never reach the caller; only a failure to start the thread is
                // logged here.
                var scanThread = new Thread(new ParameterizedThreadStart(ScanUsbDevicesThread)) { Name = "ScanUsbDevicesThread" };
                scanThread.Start(enable);
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Verbose(
                    string.Format("[UsbProcessing.ScanUsbDevices] EXCEPTION: {0} (type {1})\n", ex.Message, ex.GetType()));
                EvleviaLogger.Instance.Verbose(
                    string.Format("[UsbProcessing.ScanUsbDevices] EXCEPTION STACK: {0}\n", ex.StackTrace));
            }
        }

        /// <summary>
        /// Starts a thread that blocks the connected devices matching the policy.
        /// </summary>
        public void DisableUsbDevices()
        {
            try
            {
                // Returns at once. Errors during the blocking pass are logged on that thread.
                var disableThread = new Thread(new ThreadStart(DisableUsbDevicesThread)) { Name = "DisableUsbDevicesThread" };
                disableThread.Start();
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Verbose(
                    string.Format("[UsbProcessing.ScanUsbDevices] EXCEPTION: {0} (type {1})\n", ex.Message, ex.GetType()));
                EvleviaLogger.Instance.Verbose(
                    string.Format("[UsbProcessing.ScanUsbDevices] EXCEPTION STACK: {0}\n", ex.StackTrace));
            }
        }

        /// <summary>
        /// Removes a device.
        /// </summary>
        public void RemoveDevice()
        {
        }

        /// <summary>
        /// Starts a thread that processes a connected device.
        /// </summary>
        /// <param name="deviceId">Device instance id.</param>
        /// <param name="status">Device status.</param>
        public void DeviceArrival(string deviceId, string status)
        {
            // The arguments travel as object[] { deviceId, status }, and DeviceArrivalThread
            // unpacks them in that order.
            var arrivalThread = new Thread(new ParameterizedThreadStart(DeviceArrivalThread)) { Name = "DeviceArrivalThread" };
            var parameters = new object[] { deviceId, status };
            arrivalThread.Start(parameters);
        }

        /// <summary>
        /// This function will return the name of USB blocker application.
        /// </summary>
        public string Name
        {
            get { return "UsbBlocker"; }
        }

        /// <summary>
        /// This function gets the severity level of the USB blocker.
        /// </summary>
        public SeverityLevel SeverityLevel
        {
            get { return _usbSeverityLevel; }
        }

        /// <summary>
        /// This function on recieving a plugin (IApplication based) request from an external application will ignore or unignore a message 
        /// of any Application. 
        /// By doing so the messages are blocked for those applications which are using it. So, if somebody ignores the message corresponding to USB blocker 
        /// then that message will not be visible to the user.
        /// </summary>
        /// <param name="applicationId">of any IApplication based plugin.</param>
        /// <param name="applicationName">Name of the IApplication based plugin.</param>
        /// <param name="applicationSeverityLevel">Severity of the IApplication based plugin.</param>
        /// <param name="eventId">EventId of the message sent by that IApplication based plugin.</param>
        /// <param name="eventSeverityLevel">Severity of the message sent by that IApplication based plugin.</param>
        /// <param name="eventTitle">Title of the message sent by that IApplication based plugin.</param>
        /// <param name="message">Text of the message sent by that IApplication based plugin.</param>
        /// <param name="eventSubId">event Id.</param>
        /// <param name="ignore">true /false for ignoring.</param>
        public void IgnoreMessage(
            string applicationId, 
            string applicationName,
            int applicationSeverityLevel, 
            int eventId,
            int eventSeverityLevel, 
            string eventTitle,
            string message,
            string eventSubId,
            bool ignore)
        {
            IgnoreMessage(
                new EvleviaMessage
                {
                    ApplicationName = applicationName,
                    ApplicationId = new Guid(applicationId),
                    EventTitle = eventTitle,
                    Message = string.Empty,
                    EventId = eventId,
                    EventSeverityLevel = (SeverityLevel)eventSeverityLevel,
                    ApplicationSeverityLevel = (SeverityLevel)applicationSeverityLevel
                });
        }

        /// <summary>
        /// This function is called when any message sent by the USB blocker want to perform some repair action.
        /// For example , If some driver is corrupted so that Usb cannot be mounted properly and a message is posted.
        /// On the selection of that message usb blocker will repair that corrupted driver.
        /// </summary>
        /// <param name="eventid">Event id.</param>
        /// <param name="eventSubId">event sub id.</param>
        public void Repair(MessagesId eventid, string eventSubId)
        {
            //// Empty as of now.
        }

        /// <summary>
        /// This unregisters an third part application.
        /// </summary>
        /// <param name="appGuidPass"></param>
        public void UnregisterIsvApplication(string appGuidPass)
        {
        }

        #endregion

        #region Service Interface

        /// <summary>
        /// Ignores a notification message.
        /// </summary>
        /// <param name="evleviaMessage">message to be ignored</param>
        private void IgnoreMessage(EvleviaMessage evleviaMessage)
        {
        }

        #endregion

        /// <summary>
        /// Gets the ITS app's unique id.
        /// </summary>
        public Guid ApplicationId
        {
            get
            {
                return UsbBlockerImpl.ApplicationId;
            }
        }

        #region Sub Functions

        /// <summary>
        /// Safe wow64 revert wow64 fs redirection
        /// </summary>
        /// <param name="ptr">the pointer</param>
        private static void SafeWow64RevertWow64FsRedirection(IntPtr ptr)
        {
            try
            {
                WindowsRedirectionHelper.Wow64RevertWow64FsRedirection(ptr);
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Verbose(
                    string.Format("[UsbProcessing.SafeWow64RevertWow64FsRedirection] EXCEPTION: {0} (type {1})\n", ex.Message, ex.GetType()));
                EvleviaLogger.Instance.Verbose(
                    string.Format("[UsbProcessing.SafeWow64RevertWow64FsRedirection] EXCEPTION STACK: {0}\n", ex.StackTrace));
            }
        }

        /// <summary>
        /// Safe wow64 disable wow64 fs redirection
        /// </summary>
        /// <param name="ptr">the pointer</param>
        private static void SafeWow64DisableWow64FsRedirection(ref IntPtr ptr)
        {
            try
            {
                WindowsRedirectionHelper.Wow64DisableWow64FsRedirection(ref ptr);
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Verbose(
                    string.Format("[UsbProcessing.SafeWow64RevertWow64FsRedirection] EXCEPTION: {0} (type {1})\n", ex.Message, ex.GetType()));
                EvleviaLogger.Instance.Verbose(
                    string.Format("[UsbProcessing.SafeWow64RevertWow64FsRedirection] EXCEPTION STACK: {0}\n", ex.StackTrace));
            }
        }

        /// <summary>
        /// Change device services state (enabled, disabled).
        /// </summary>
        private void ChangeDevicesServicesState()
        {
            try
            {
                // A set policy flag means the class is blocked: its service Start value becomes
                // Stop and its setup files are renamed away. A clear flag restores both.
                var enableStorageDevicesStatus = Policy.MassStorage ? 
                    DeviceRegistryState.Stop :
                    DeviceRegistryState.Start;
                ChangeDevRegState("USBSTOR", 
                    enableStorageDevicesStatus);
                RenameInfFiles(UsbServices.USBSTOR, 
                    enableStorageDevicesStatus);

                var enableAudioDevicesStatus = Policy.Audio ? 
                    DeviceRegistryState.Stop :
                    DeviceRegistryState.Start;
                ChangeDevRegState("usbaudio", 
                    enableAudioDevicesStatus);
                RenameInfFiles(UsbServices.UsbAudio, 
                    enableAudioDevicesStatus);

                var enableVideoDevicesStatus = Policy.Video ? 
                    DeviceRegistryState.Stop :
                    DeviceRegistryState.Start;
                ChangeDevRegState("usbvideo", 
                    enableVideoDevicesStatus);
                RenameInfFiles(UsbServices.UsbVideo, 
                    enableVideoDevicesStatus);
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Verbose(
                    string.Format("[UsbProcessing.ChangeDevicesServicesState] EXCEPTION: {0} (type {1})\n", ex.Message, ex.GetType()));
                EvleviaLogger.Instance.Verbose(
                    string.Format("[UsbProcessing.ChangeDevicesServicesState] EXCEPTION STACK: {0}\n", ex.StackTrace));
            }
        }

        /// <summary>
        /// Start all services.
        /// </summary>
        private void StartAllServices()
        {
            try
            {
                ChangeDevRegState("USBSTOR", DeviceRegistryState.Start);
                RenameInfFiles(UsbServices.USBSTOR, DeviceRegistryState.Start);

                ChangeDevRegState("usbaudio", DeviceRegistryState.Start);
                RenameInfFiles(UsbServices.UsbAudio, DeviceRegistryState.Start);

                ChangeDevRegState("usbvideo", DeviceRegistryState.Start);
                RenameInfFiles(UsbServices.UsbVideo, DeviceRegistryState.Start);
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Verbose(
                    string.Format("[UsbProcessing.StartAllServices] EXCEPTION: {0} (type {1})\n", ex.Message, ex.GetType()));
                EvleviaLogger.Instance.Verbose(
                    string.Format("[UsbProcessing.StartAllServices] EXCEPTION STACK: {0}\n", ex.StackTrace));
            }
        }

        /// <summary>
        /// Change device service state.
        /// </summary>
        /// <param name="device">IUsbDevice value.</param>
        /// <param name="state">Device registry state.</param>
        /// <param name="changeAccessPermissions">To change the infection path or not</param>
        private void ChangeDeviceServiceState(UsbInfoObject device, DeviceRegistryState state, bool changeAccessPermissions = true)
        {
            try
            {
                var service = GetDeviceService(device);
                // UnknownService matches no case, so nothing is changed for it.
                switch (service)
                {
                    case UsbServices.USBSTOR:
                        {
                            ChangeDevRegState("USBSTOR", state);
                            if (changeAccessPermissions)
                            {
                                RenameInfFiles(UsbServices.USBSTOR, state);
                            }                            
                        }
                        break;

                    case UsbServices.UsbAudio:
                        {
                            ChangeDevRegState("usbaudio", state);
                            if (changeAccessPermissions)
                            {
                                RenameInfFiles(UsbServices.UsbAudio, state);
                            }                            
                        }
                        break;

                    case UsbServices.UsbVideo:
                        {
                            ChangeDevRegState("usbvideo", state);
                            if (changeAccessPermissions)
                            {
                                RenameInfFiles(UsbServices.UsbVideo, state);
                            }                            
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Verbose(
                    string.Format("[UsbProcessing.ChangeDeviceServiceState] EXCEPTION: {0} (type {1})\n", ex.Message, ex.GetType()));
                EvleviaLogger.Instance.Verbose(
                    string.Format("[UsbProcessing.ChangeDeviceServiceState] EXCEPTION STACK: {0}\n", ex.StackTrace));
            }
        }

        /// <summary>
        /// Change device registry state.
        /// </summary>
        /// <param name="devService">Representation either of USBSTOR, usbvideo or usbaudio.</param>
        /// <param name="state">Device registry state.</param>
        private static void ChangeDevRegState(string devService, DeviceRegistryState state)
        {
            try
            {
                const string KeyStr = @"SYSTEM\CurrentControlSet\Services\";
                var devicePath = KeyStr + devService;
                // The key is opened writable, so missing rights throw here; the exception is
                // logged below.
                var key = Registry.LocalMachine.OpenSubKey(
                    devicePath,
                    true);

                // A missing service key, meaning no such service, is left alone without error.
                if (null == key)
                {
                    return;
                }

                // The enum's numeric value is written as an integer Start value.
                key.SetValue("Start", (int)state);
                key.Close();
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Verbose(
                    string.Format("[UsbProcessing.ChangeDevRegState] EXCEPTION: {0} (type {1})\n", ex.Message, ex.GetType()));
                EvleviaLogger.Instance.Verbose(
                    string.Format("[UsbProcessing.ChangeDevRegState] EXCEPTION STACK: {0}\n", ex.StackTrace));
            }
        }

        /// <summary>
        /// Renames the specified inf files.
        /// </summary>
        /// <param name="usbService">usb service.</param>
        /// <param name="state">Device registry state.</param>
        private static void RenameInfFiles(UsbServices usbService, DeviceRegistryState state)
        {
            try
            {
                string infFilePath;
                switch (state)
                {
                    case DeviceRegistryState.Start:
                        // InfPaths has no UnknownService entry, and every caller passes only the
                        // three known services.
                        infFilePath = InfPaths[usbService];
                        if (File.Exists(infFilePath + ".innf"))
                        {
                            File.Move(InfPaths[usbService] + ".innf", InfPaths[usbService] + ".inf");
                        }

                        if (File.Exists(infFilePath + ".pnnf"))
                        {
                            File.Move(InfPaths[usbService] + ".pnnf", InfPaths[usbService] + ".pnf");
                        }
                        
                        break;

                    case DeviceRegistryState.Stop:
                        infFilePath = InfPaths[usbService];
                        if (File.Exists(infFilePath + ".inf"))
                        {
                            File.Move(InfPaths[usbService] + ".inf", InfPaths[usbService] + ".innf");
                        }

                        if (File.Exists(infFilePath + ".pnf"))
                        {
                            File.Move(InfPaths[usbService] + ".pnf", InfPaths[usbService] + ".pnnf");
                        }
                        
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("state");
                }
            }
            catch (IOException ex)
            {
                EvleviaLogger.Instance.Verbose(
                    string.Format("[UsbProcessing.RenameInfFiles] ERROR: Could not " + state + usbService + " \n"));
                EvleviaLogger.Instance.Verbose(
                    string.Format("[UsbProcessing.RenameInfFiles] EXCEPTION: " + ex.Message + " \n"));
            }
        }

        /// <summary>
        /// Scan for the usb devices connected/curretly blocked.
        /// </summary>
        /// <param name="enable"></param>
        private void ScanUsbDevicesThread(object enable)
        {
            try
            {
                EvleviaLogger.Instance.Verbose(string.Format("[UsbProcessing.ScanUsbDevicesThread] INFO: In ScanUsbDevicesThread"));

                // The policy's service state is applied before the scan and again in the finally
                // block. EnableDevice briefly starts a blocked class's service, and the second
                // call puts the policy state back whether or not the scan threw.
                ChangeDevicesServicesState();
                ScanConnectedDevices(false, (bool)enable);
                ScanConnectedDevices(true, (bool)enable);
            }
            catch(Exception ex)
            {
                EvleviaLogger.Instance.Verbose(
                    String.Format("[UsbProcessing.ScanUsbDevicesThread] Exception:{0} \n", 
                        ex.Message));
            }
            finally
            {
                ChangeDevicesServicesState();
            }
        }

        /// <summary>
        /// Disable usb devices.
        /// </summary>
        private void DisableUsbDevicesThread()
        {
            try
            {
                    EvleviaLogger.Instance.Verbose(string.Format("[UsbProcessing.ScanUsbDevicesThread] INFO: In DisableUsbDevicesThread"));

                    DisableConnectedDevices(false);
                    DisableConnectedDevices(true);
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Verbose(
                        String.Format("[UsbProcessing.ScanUsbDevicesThread] Exception:{0} \n",
                                      ex.Message));
            }
            finally
            {
                // The finally block reapplies the policy's service state and setup-file names even
                // when the blocking pass throws.
                ChangeDevicesServicesState();
            }
        }

        /// <summary>
        /// Control connected devices, the usb devices connected frim the last reboot.
        /// </summary>
        /// <param name="game">Device type id(for example DeviceClassId.DeviceGame)</param>
        /// <param name="enable">Is the device blocked.</param>
        private void ScanConnectedDevices(bool game, bool enable = false)
        {                       
            var devsInstances = _usbPinvokeLayer.ScanUsbDeviceList(game, true);
            foreach (var devInstance in devsInstances)
            {
                if (null == devInstance)
                {
                    continue;
                }

                try
                {
                    if (null == devInstance.usbInfoObject 
                        || DeviceShouldBeIgnored(devInstance.usbInfoObject))
                    {
                        continue;
                    }
                      
                    // The ID is recorded as blocked before the block attempt, so it stays recorded
                    // even if BlockDevice fails.
                    if(devInstance.usbInfoObject.BlockThisDevice(Policy, WhiteList))
                    {
                        lock (_sync)
                        {
                            BlockedDevices.Add(devInstance.usbInfoObject.Device.DeviceInstanceId);
                        }

                        if (!_usbPinvokeLayer.BlockDevice(devInstance.Devs, devInstance.DevInfoData))
                        {
                            EvleviaLogger.Instance.Verbose(String.Format("[UsbProcessing.DisableDevice] ERROR: Unable to block device: " +
                                                                     devInstance.usbInfoObject.Device.DeviceName + "\n"));
                        }
                    }
                    else
                    {
                        var deviceService = GetDeviceService(devInstance.usbInfoObject);
                        var deviceShouldBeEnabled = (deviceService != UsbServices.UnknownService);                        
                        var deviceHasBeenPreviouslyBlocked = BlockedDevices.Contains(devInstance.usbInfoObject.Device.DeviceInstanceId);

                        // A device is enabled when re-enabling was requested and it was previously
                        // blocked, or whenever it belongs to one of the three known service
                        // classes. Its ID is dropped from BlockedDevices in either case.
                        if ((enable && deviceHasBeenPreviouslyBlocked) || deviceShouldBeEnabled)
                        {
                            if (!EnableDevice(devInstance))
                            {
                                EvleviaLogger.Instance.Verbose(String.Format("[UsbProcessing.EnableDevice] ERROR: Unable to enable device: " +
                                                                         devInstance.usbInfoObject.Device.DeviceName + "\n"));
                            }
                        }

                        lock (_sync)
                        {
                            BlockedDevices.Remove(devInstance.usbInfoObject.Device.DeviceInstanceId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    EvleviaLogger.Instance.Verbose(String.Format("[UsbProcessing.ScanUsbDevicesThread] Exception:{0} \n",
                                                                 ex.Message));
                }
                finally
                {
                    // The finally block also runs on the continue paths inside the try, so state
                    // is saved once for every non-null entry.
                    _serviceData.Save();
                }                             
            }                    
        }

        /// <summary>
        /// Disable connected devices, the usb devices connected frim the last reboot.
        /// </summary>
        /// <param name="game">Device type id(for example DeviceClassId.DeviceGame)</param>
        private void DisableConnectedDevices(bool game)
        {
            var devsInstances = _usbPinvokeLayer.ScanUsbDeviceList(game, true);
            foreach (var devInstance in devsInstances)
            {
                if (null == devInstance)
                {
                    continue;
                }
                
                try
                {
                    if (null == devInstance.usbInfoObject
                        || DeviceShouldBeIgnored(devInstance.usbInfoObject))
                    {
                        continue;
                    }

                    // This pass only blocks. It never enables a device or removes an ID from
                    // BlockedDevices.
                    if (devInstance.usbInfoObject.BlockThisDevice(Policy, WhiteList))
                    {
                        lock (_sync)
                        {
                            BlockedDevices.Add(devInstance.usbInfoObject.Device.DeviceInstanceId);
                        }

                        if (!_usbPinvokeLayer.BlockDevice(devInstance.Devs, devInstance.DevInfoData))
                        {
                            EvleviaLogger.Instance.Verbose(String.Format("[UsbProcessing.DisableDevice] Unable to block device: " + devInstance.usbInfoObject.Device.DeviceName + "\n"));
                        }
                    }
                }
                catch (Exception ex)
                {
                    EvleviaLogger.Instance.Verbose(String.Format("[UsbProcessing.ScanUsbDevicesThread] Exception:{0} \n", ex.Message));
                }               
            }
        }

        /// <summary>
        /// Gets the device service.
        /// </summary>
        /// <param name="device">UsbInfoObject value.</param>
        /// <returns>Usb Service.</returns>
        private UsbServices GetDeviceService(UsbInfoObject device)
        {
            try
            {
                string service = "";
                if (null != device.DeviceService)
                {
                    service = device.DeviceService.ToLowerInvariant();
                }

                // A match on either the service name (case-insensitive) or DeterminedId decides
                // the class. The checks run storage, then audio, then video, and the first match
                // wins. A null DeviceService compares as "", so only DeterminedId can match.
                if (service.Equals("usbstor", StringComparison.InvariantCultureIgnoreCase)
                    || device.Device.DeterminedId == UsbDevice.DeviceClassId.DeviceStorage)
                {
                    return UsbServices.USBSTOR;
                }

                if (service.Equals("usbaudio", StringComparison.InvariantCultureIgnoreCase)
                    || device.Device.DeterminedId == UsbDevice.DeviceClassId.DeviceAudio)
                {
                    return UsbServices.UsbAudio;
                }

                if (service.Equals("usbvideo", StringComparison.InvariantCultureIgnoreCase)
                    || device.Device.DeterminedId == UsbDevice.DeviceClassId.DeviceVideo)
                {
                    return UsbServices.UsbVideo;
                }
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Verbose(String.Format("[UsbProcessing.GetDeviceService] Exception:{0} \n",
                                                         ex.Message));
            }
            // Also reached when an exception is thrown above.
            return UsbServices.UnknownService;
        }

        /// <summary>
        /// Tries to enable all devices connected.
        /// </summary>
        /// <param name="game">Device type id (for example DeviceClassId.DeviceGame)</param>
        private void EnableAllDevices(bool game)
        {
            bool result;
            try
            {
                // All services are started before enabling and again in the finally block, so they
                // end up started even if enumeration throws.
                StartAllServices();

                var devsInstances = _usbPinvokeLayer.ScanUsbDeviceList(game, false);
                foreach (var devInstance in devsInstances)
                {
                    if (null == devInstance)
                    {
                        continue;
                    }

                    try
                    {
                        if (DeviceShouldBeIgnored(devInstance.usbInfoObject))
                        {
                            continue;
                        }

                        // Every non-ignored device is enabled, regardless of policy, whitelist or
                        // BlockedDevices.
                        result = _usbPinvokeLayer.EnableDevice(devInstance.Devs, devInstance.DevInfoData);
                        if (!result)
                        {
                            EvleviaLogger.Instance.Verbose(String.Format("[UsbProcessing.EnableDevice] ERROR: Unable to EnableDevice: " +
                                                                     devInstance.usbInfoObject.Device.DeviceName + "\n"));
                        }
                    }
                    catch (Exception ex)
                    {
                        EvleviaLogger.Instance.Verbose(String.Format("[UsbProcessing.ScanUsbDevicesThread] Exception:{0} \n",
                                                                 ex.Message));
                    }
                }
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Verbose(String.Format("[UsbProcessing.ScanUsbDevicesThread] Exception:{0} \n",
                                                         ex.Message));
            }
            finally
            {
                StartAllServices();
            }
        }

        /// <summary>
        /// Create a white list of all the devices currently connected.
        /// </summary>
        private void TakeSnapShot()
        {            
            // The flag is set before enumeration, so the snapshot is taken at most once, even if
            // enumeration throws partway.
            _data.SnapShotCompleted = true;
           
            var connectedDevices = new List<UsbDevice>();

            var devices = _usbPinvokeLayer.GetUsbDeviceList(false);
            foreach (var usbInfoObject in devices)
            {
                if (DeviceShouldBeIgnored(usbInfoObject))
                    continue;

                connectedDevices.Add(usbInfoObject.Device);
            }

            var gameDevices = _usbPinvokeLayer.GetUsbDeviceList(true);

            // Game devices are added without passing through DeviceShouldBeIgnored, unlike the
            // list above.
            connectedDevices.AddRange(from usbInfoObject in gameDevices select usbInfoObject.Device);

            // Devices already present by UsbDevice equality are skipped, so a device is not added
            // a second time.
            foreach (var usbDevice in connectedDevices.Where(usbDevice => (!_data.WhiteList.Contains(usbDevice))))
            {
                _data.WhiteList.Add(usbDevice);
            }
        }

        /// <summary>
        /// Blocks or enables a device that has been connected.
        /// </summary>
        /// <param name="parameters">Device instance id and device status.</param>
        private void DeviceArrivalThread(object parameters)
        {
            var deviceInstanceId = ((object[])parameters)[0].ToString();
            var status = ((object[])parameters)[1].ToString();
            try
            {
                using (new RevertToSelfContext())
                {
                    var bDeviceInWhitelist = IsInWhiteList(deviceInstanceId);
                    // A whitelisted device whose status is "OK" (case-insensitive) needs no
                    // action. A whitelisted device reporting any other status falls through, so it
                    // can be re-enabled below.
                    if (bDeviceInWhitelist)
                    {
                        if (string.Compare(status, "OK", true) == 0)
                        {
                            return;
                        }
                    }
                    
                    // The device is looked up in the non-game list first, then in the game list.
                    var ptr = _usbPinvokeLayer.InitializeDeviceList(false);
                                        
                    var deviceInstance = _usbPinvokeLayer.FindDevice(deviceInstanceId, false, ptr);
                    if (null == deviceInstance)
                    {
                        _usbPinvokeLayer.DestroyList(ptr);
                        ptr = _usbPinvokeLayer.InitializeDeviceList(true);
                        deviceInstance = _usbPinvokeLayer.FindDevice(deviceInstanceId, true, ptr);
                    }

                    // A device found in neither list triggers a full blocking pass over all
                    // connected devices instead.
                    if (null == deviceInstance)
                    {
                        _usbPinvokeLayer.DestroyList(ptr);
                        DisableUsbDevices();
                        return;
                    }

                    if (DeviceShouldBeIgnored(deviceInstance.usbInfoObject))
                    {
                        _usbPinvokeLayer.DestroyList(ptr);
                        return;
                    }

                    // The ID is recorded as blocked before the block attempt, so it is recorded
                    // even if BlockDevice fails.
                    if (deviceInstance.usbInfoObject.BlockThisDevice(Policy, WhiteList))
                    {
                        lock (_sync)
                        {
                            BlockedDevices.Add(deviceInstance.usbInfoObject.Device.DeviceInstanceId);
                        }

                        var bDeviceBlocked = _usbPinvokeLayer.BlockDevice(deviceInstance.Devs,
                                                                          deviceInstance.DevInfoData);
                        // Reapplies the policy's service state and setup-file names after the
                        // device is blocked.
                        ChangeDevicesServicesState();

                        // Game-class devices get the HID-specific message and every other class
                        // gets the generic one. The message is posted whether or not the block
                        // succeeded.
                        _messages.AddMessage(UsbBlockerImpl.ApplicationId,
                                             MessagesId.UsbBlockerMessage,
                                             deviceInstance.usbInfoObject.Device.DeterminedId ==
                                             UsbDevice.DeviceClassId.DeviceGame
                                                 ? MessagesId.UsbBlockerMessage_EventSubId_HIDDeviceBlocked
                                                 : MessagesId.UsbBlockerMessage_EventSubId_DeviceBlocked,
                                             MessagesId.UsbBlockerMessage_EventSubId_DeviceBlockedDescription,
                                             SeverityLevel.Warning,
                                             _usbSeverityLevel,
                                             deviceInstance.usbInfoObject.Device.DeviceName);
                        if (bDeviceBlocked)
                        {
                            if (deviceInstance.Status == 28)
                            {
                                Thread.Sleep(5000);
                            }

                            EvleviaLogger.Instance.Verbose(
                                "[UsbProcessing.DeviceArrivalThread] Blocked Device: " +
                                deviceInstance.usbInfoObject.Device.DeviceName + "\n");
                        }
                        else
                        {
                            EvleviaLogger.Instance.Verbose(
                                "[UsbProcessing.DeviceArrivalThread] Unable to Block Device: " +
                                deviceInstance.usbInfoObject.Device.DeviceName + "\n");
                        }
                    }
                    else
                    {
                        // EnableDevice also removes the ID from BlockedDevices.
                        EnableDevice(deviceInstance);
                        EvleviaLogger.Instance.Verbose(
                            "[UsbProcessing.DeviceArrivalThread] Device Enabled: " +
                            deviceInstance.usbInfoObject.Device.DeviceName + "\n");
                    }

                    // Frees the device list that holds the device found above.
                    _usbPinvokeLayer.DestroyList(deviceInstance.Devs);
                }
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.SupportInfo(
                    ex,
                    SupportInfo.DeviceArrivalFails);

                EvleviaLogger.Instance.Verbose(
                    String.Format("[UsbProcessing.DeviceArrival] ERROR: Unable to process Device: {0} \n",
                                  deviceInstanceId));
                EvleviaLogger.Instance.Verbose(
                    String.Format("[UsbProcessing.DeviceArrival] Exception: {0} \n",
                                  ex.Message));
            }
            finally
            {
                // The finally block saves on every path, including the early returns above, while
                // holding _sync.
                lock (_sync)
                {
                    _serviceData.Save();
                }
            }
        }

        /// <summary>
        /// Skips null entries and hubs, found by class ID or by a name containing "usb hub". Also
        /// skips devices whose name contains "composite". The name checks are case-insensitive.
        /// </summary>
        private static bool DeviceShouldBeIgnored(UsbInfoObject deviceInstance)
        {
            if (deviceInstance == null || deviceInstance.Device == null)
                return true;

            if (deviceInstance.Device.DeterminedId == UsbDevice.DeviceClassId.DeviceHub)
                return true;

            if (deviceInstance.Device.DeviceName.ToLowerInvariant().Contains("usb hub"))
                return true;

            if (deviceInstance.Device.DeviceName.ToLowerInvariant().Contains("composite"))
                return true;

            return false;
        }

        /// <summary>
        /// Check  if usb device is in the policy whitlist.
        /// </summary>
        /// <param name="deviceId">Unique device ID.</param>
        /// <returns></returns>
        private bool IsInWhiteList(string deviceId)
        {
            var bInList = false;
            // Reading WhiteList can trigger the initial snapshot. Matching is on DeviceInstanceId,
            // using current-culture case-insensitive comparison.
            foreach (var dev in WhiteList.Where(dev => dev.DeviceInstanceId.Equals(deviceId, StringComparison.CurrentCultureIgnoreCase)))
            {
                bInList = true;
            }

            return bInList;
        }

        /// <summary>
        /// Enable a device and change its service state (if it is necessary).
        /// </summary>
        /// <param name="deviceInstance">USBInstanceInfoData value.</param>
        /// <returns>True - if the device was enabled. False - otherwise.</returns>
        private bool EnableDevice(USBInstanceInfoData deviceInstance)
        {
            const bool changeAccessPermissions = true;

            bool enableResult;
            try
            {
                enableResult = false;
                var service = GetDeviceService(deviceInstance.usbInfoObject);
                // A device of an unknown service gets a plain enable, with no service or
                // setup-file changes.
                if (service != UsbServices.UnknownService)
                {
                    if (ChangeService(service))
                    {
                        // The policy blocks this device's class, but the device itself passed
                        // BlockThisDevice. So the class service is started and its setup files
                        // restored only around this one enable call, then stopped again, and other
                        // devices of the same class stay blocked.
                        ChangeDeviceServiceState(deviceInstance.usbInfoObject, DeviceRegistryState.Start, changeAccessPermissions);
                        enableResult = _usbPinvokeLayer.EnableDeviceWithKnownService(deviceInstance.Devs, deviceInstance.DevInfoData);
                        ChangeDeviceServiceState(deviceInstance.usbInfoObject, DeviceRegistryState.Stop, changeAccessPermissions);
                    }
                    else
                    {
                        // When the policy does not block this class, only a device this blocker
                        // recorded as blocked is re-enabled. Any other device is left as it is,
                        // and the result stays false.
                        if (BlockedDevices.Contains(deviceInstance.usbInfoObject.Device.DeviceInstanceId))
                        {
                            enableResult = _usbPinvokeLayer.EnableDeviceWithKnownService(deviceInstance.Devs, deviceInstance.DevInfoData);
                        }
                    }
                }
                else
                {
                    enableResult = _usbPinvokeLayer.EnableDevice(deviceInstance.Devs, deviceInstance.DevInfoData);
                }

                // The ID is removed whatever enableResult is.
                lock (_sync)
                {
                    BlockedDevices.Remove(deviceInstance.usbInfoObject.Device.DeviceInstanceId);
                }
            }
            catch (Exception ex)
            {
                EvleviaLogger.Instance.Verbose(String.Format("[UsbProcessing.EnableDevice] ERROR: Unable to enable Device: " + deviceInstance.usbInfoObject.Device.DeviceName + "\n"));
                EvleviaLogger.Instance.Verbose(String.Format("[UsbProcessing.EnableDevice] Exception: {0} \n", ex.Message));

                enableResult = false;
            }

            return enableResult;
        }

        /// <summary>
        /// Gets a value that indicates if it is necessary to change service.
        /// </summary>
        /// <param name="service">UsbServices value.</param>
        /// <returns>True - if it is necessary to change service. False - otherwise.</returns>
        private bool ChangeService(UsbServices service)
        {
            // True exactly when the policy blocks the given class. UnknownService always gives
            // false.
            bool change = false;
            switch (service)
            {
                case UsbServices.USBSTOR:
                    change = Policy.MassStorage;
                    break;
                case UsbServices.UsbAudio:
                    change = Policy.Audio;
                    break;
                case UsbServices.UsbVideo:
                    change = Policy.Video;
                    break;
            }

            return change;
        }

        #endregion

        #region Public Functions:
        /// <summary>
        /// Device changed event.
        /// </summary>
        /// <param name="deviceId">Device id.</param>
        /// <param name="newStatus">New configuration manager status.</param>
        /// <param name="oldStatus">Old configuration manager status.</param>
        public void DeviceChanged(string deviceId, string newStatus, string oldStatus)
        {
            if (newStatus.Equals("OK"))
            {
                if (oldStatus.Equals("Error"))
                {
                }
            }
        }

        /// <summary>
        /// Disables SearchForDriversUpdates.
        /// </summary>
        public void DisableSearchForDriversUpdates()
        {
            var registryInterface = new RegistryInterface();
            var status = registryInterface.Open(
                RegistryInterface.HkeyLocalMachine,
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\DriverSearching",
                false,
                true,
                false);
            if (status != 0)
            {  
                // Failures here surface as exceptions carrying the registry status code, while the
                // getter above turns them into true.
                throw new Exception(("Open reg failed: " + status));
            }

            // 0 is the value the getter above treats as disabled.
            const int NeverSearchDrivers = 0;
            status = registryInterface.WriteInt(
                "SearchOrderConfig",
                NeverSearchDrivers);
            if (status != 0)
            {
                registryInterface.Close();
                throw new Exception(("Write to reg failed: " + status));
            }

            registryInterface.Close();
        }

        /// <summary>
        ///  Starts usb blocker.
        /// </summary>
        public void StartUsbBlocker()
        {            
            // Both the service credentials and a configured policy are required. Subscribing
            // before the first scan means a device attached during the scan still raises an event.
            if (!_serviceCredentials.ServiceConfigured)
            {
                return;
            }            
            
            if (!UsbBlockerConfigured)
            {
                return;
            }
            
            SubscribeToDeviceEvent();
            EnumDevices();
            // With false, a device is not re-enabled merely because it was recorded as blocked.
            ScanUsbDevices(false);
        }

        /// <summary>
        /// Stops usb blocker.
        /// </summary>
        public void StopUsbBlocker()
        {
            Dispose();
        }

        #endregion

        #region Subscriber

        /// <summary>
        /// Subscribe in order to receive device arrival events.
        /// </summary>
        private void SubscribeToDeviceEvent()
        {
            // The baseline is taken before the watcher starts, so devices already attached are not
            // reported as arrivals by the first event.
            _connectedDevices = GetConnectedDevicesFromWmi();
            // Win32_DeviceChangeEvent fires for any device change and names no device. The
            // Win32_USBControllerDevice query in the handler decides what counts as arrived.
            _deviceChangedManagementEventWatcher = new ManagementEventWatcher("Select * from win32_DeviceChangeEvent");
            _deviceChangedManagementEventWatcher.EventArrived += new EventArrivedEventHandler(OnDeviceChangedEvent);
            _deviceChangedManagementEventWatcher.Start();
        }

        private void OnDeviceChangedEvent(object sender, EventArrivedEventArgs args)
        {
            var connectedDevices = GetConnectedDevicesFromWmi();
            foreach (var connectedDevice in connectedDevices)
            {
                // Dictionary.Contains here is the KeyValuePair overload. A device counts as new
                // when its ID is unseen, and also when its Status string differs from the last
                // snapshot, for example a change from "Error" to "OK".
                if (!_connectedDevices.Contains(connectedDevice))
                {
                    DeviceArrival(connectedDevice.Key, connectedDevice.Value);
                }
            }
            // The snapshot is refilled in place. Devices that disappeared drop out and raise
            // nothing.
            _connectedDevices.Clear();
            foreach (var device in connectedDevices)
            {
                _connectedDevices.Add(device.Key, device.Value);
            }
        }

        private static Dictionary<string, string> GetConnectedDevicesFromWmi()
        {
            const string QueryString = @"select * from Win32_USBControllerDevice ";
            var query = new ObjectQuery(QueryString);
            var usbNodes = new ManagementObjectSearcher(query);
            var usbDevices = usbNodes.Get();
            var retList = new Dictionary<string, string>();

            foreach (var device in usbDevices)
            {
                // Dependent holds the WMI object path of the device attached to the USB
                // controller.
                using (var dependentDevice = new ManagementObject(device["Dependent"].ToString()))
                {
                    try
                    {
                        // Entries with an empty DeviceID are skipped. A DeviceID seen twice makes
                        // Add throw; the general catch logs it, so the first entry is kept. A null
                        // Status also lands in that catch, and the device is left out.
                        if (dependentDevice.GetPropertyValue("DeviceID").ToString() != String.Empty)
                        {
                            retList.Add(dependentDevice.GetPropertyValue("DeviceID").ToString(),
                                        dependentDevice.GetPropertyValue("Status").ToString());
                        }
                    }
                    catch (ManagementException ex)
                    {
                        EvleviaLogger.Instance.Error(
                            "an error occur in device update event");

                        EvleviaLogger.Instance.Error(ex);
                    }
                    catch (Exception ex)
                    {
                        EvleviaLogger.Instance.Error(
                            "an error occur in device update event");

                        EvleviaLogger.Instance.Error(ex);
                    }
                }
                
            }
            usbDevices.Dispose();
            usbNodes.Dispose();

            return retList;
        }
        #endregion

        #region IDisposable members

        /// <summary>
        /// Dispose(bool disposing) executes in two distinct scenarios.
        /// If disposing equals true, the method has been called directly
        /// or indirectly by a user's code. Managed and unmanaged resources
        /// can be disposed.
        /// If disposing equals false, the method has been called by the
        /// runtime from inside the finalizer and you should not reference
        /// other objects. Only unmanaged resources can be disposed.
        /// </summary>
        /// <param name="disposing">Indicates if resources are been disposed.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // Only the device-change watcher is released. The finalizer path releases nothing.
            if (disposing)
            {
                // Free other state (managed objects).
                UnsubscribeToDeviceEvent();
            }
            _disposed = true;
        }

        /// <summary>
        /// Use C# destructor syntax for finalization code.
        /// This destructor will run only if the Dispose method
        /// does not get called.
        /// It gives your base class the opportunity to finalize.
        /// Do not provide destructors in types derived from this class.
        /// </summary>
        ~UsbProcessing()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        /// <summary>
        /// Implement IDisposable.
        /// Do not make this method virtual.
        /// A derived class should not be able to override this method.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unsubscribe the device events subscription.
        /// </summary>
        private void UnsubscribeToDeviceEvent()
        {
            if (null != _deviceChangedManagementEventWatcher)
            {
                _deviceChangedManagementEventWatcher.EventArrived -= OnDeviceChangedEvent;
                _deviceChangedManagementEventWatcher.Stop();
                _deviceChangedManagementEventWatcher.Dispose();
                _deviceChangedManagementEventWatcher = null;
            }
        }

        #endregion

        #region IUnconfigure Members

        public void Configure()
        {
            // Unlike StartUsbBlocker, this does not check the service credentials.
            if (!UsbBlockerConfigured)
            {
                return;
            }

            SubscribeToDeviceEvent();
            return;
        }

        public void Unconfigure()
        {
            // SetPolicy with a default policy updates, saves and starts an asynchronous rescan.
            // EnableAllDevices then runs on this thread, starting every service and enabling every
            // non-ignored device. The whitelist is emptied and its snapshot undone here, as the
            // service data's Clear gives the file new sections, not this instance's data. Dispose
            // comes last and drops the watcher.
            SetPolicy(new UsbPolicy());
            EnableAllDevices();
            WhiteList = new List<UsbDevice>();
            _data.SnapShotCompleted = false;
           
            _serviceData.Save();
            Dispose();
        }

        private void EnableAllDevices()
        {
            // Non-game devices are handled first, then game devices.
            EnableAllDevices(false);
            EnableAllDevices(true);
        }

        /// <summary>
        /// Unconfigure when machine unprovisioned.
        /// </summary>
        /// <returns>success or not</returns>
        public static bool UnconfigureWhenMachineUnprovisioned()
        {
            var logger = EvleviaLogger.Instance;

            // The method is static and sets up its own logger and UsbPinvokeLayer, so it needs no
            // composed instance.
            try
            {
                logger.Init("SynoLorInstaller");
                logger.Info("in UnconfigureWhenMachineUnprovisioned in USB Blocker");

                bool bConfigured = true;

                Status status = EvleviaFwManagerFactory.Instance.IsFwConfigured(out bConfigured);

                // If the firmware state cannot be read, nothing is enabled and false is returned.
                if (status != Status.Success)
                {
                    return false;
                }

                // Devices are re-enabled only when the firmware reports not configured. A
                // configured machine returns true with no change.
                if (bConfigured == false)
                {
                    logger.Info("in UnconfigureWhenMachineUnprovisioned in USB Blocker - FW is not configured ");
                    EnableDevices_UnconfigureWhenMachineUnprovisioned(false);
                    EnableDevices_UnconfigureWhenMachineUnprovisioned(true);
                }



                return true;
            }
            catch (Exception ex)
            {
                logger.Info("exception in UnconfigureWhenMachineUnprovisioned in USB Blocker -ex = " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Enable devices when uninstall.
        /// </summary>
        /// <param name="game">game device</param>
        private static void EnableDevices_UnconfigureWhenMachineUnprovisioned(bool game)
        {
            try
            {
                // All services are started before enabling and again in the finally block. Errors
                // are logged and rethrown, so the caller's catch returns false.
                try
                {
                    ChangeDevRegState("USBSTOR", DeviceRegistryState.Start);
                    RenameInfFiles(UsbServices.USBSTOR, DeviceRegistryState.Start);

                    ChangeDevRegState("usbaudio", DeviceRegistryState.Start);
                    RenameInfFiles(UsbServices.UsbAudio, DeviceRegistryState.Start);

                    ChangeDevRegState("usbvideo", DeviceRegistryState.Start);
                    RenameInfFiles(UsbServices.UsbVideo, DeviceRegistryState.Start);

                    IUsbPinvokeLayer usbPinvokeLayer = new UsbPinvokeLayer();
                    var devsInstances = usbPinvokeLayer.ScanUsbDeviceList(game, false);
                    foreach (var devInstance in devsInstances)
                    {
                        if (null == devInstance)
                        {
                            continue;
                        }

                        try
                        {
                            // The same ignore rules as the instance path apply here.
                            if (DeviceShouldBeIgnored(devInstance.usbInfoObject))
                            {
                                continue;
                            }

                            var result = usbPinvokeLayer.EnableDevice(devInstance.Devs, devInstance.DevInfoData);
                            if (!result)
                            {
                                EvleviaLogger.Instance.Verbose(
                                        string.Format("[UsbProcessing.EnableDevice] ERROR: Unable to EnableDevice: " +
                                                                 devInstance.usbInfoObject.Device.DeviceName + "\n"));
                            }
                        }
                        catch (Exception ex)
                        {
                            EvleviaLogger.Instance.Verbose(
                                    string.Format("[UsbProcessing.ScanUsbDevicesThread] Exception:{0} \n",
                                                             ex.Message));
                        }
                    }
                }
                catch (Exception ex)
                {
                    EvleviaLogger.Instance.Verbose(
                                       string.Format("[UsbProcessing.ScanUsbDevicesThread] Exception:{0} \n",
                                                                ex.Message));

                    throw;
                }
            }
            finally
            {
                try
                {
                    ChangeDevRegState("USBSTOR", DeviceRegistryState.Start);
                    RenameInfFiles(UsbServices.USBSTOR, DeviceRegistryState.Start);

                    ChangeDevRegState("usbaudio", DeviceRegistryState.Start);
                    RenameInfFiles(UsbServices.UsbAudio, DeviceRegistryState.Start);
                    
                    ChangeDevRegState("usbvideo", DeviceRegistryState.Start);
                    RenameInfFiles(UsbServices.UsbVideo, DeviceRegistryState.Start);                    
                }
                catch (Exception ex)
                {
                    EvleviaLogger.Instance.Verbose(
                                       string.Format("[Finally] Exception:{0} \n",
                                                                ex.Message));

                    throw;
                }
            }            
        }

        #endregion
    }
}
