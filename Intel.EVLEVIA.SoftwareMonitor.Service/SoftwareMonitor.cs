/*
 * Watches a persisted list of Windows processes and services on a timer, turns each into a
 * SoftwareState, and reports changes as messages and as presence agents kept through
 * EvleviaFwManager. LoadMonitoredSoftwares rebuilds the in-memory list from SoftwareMonitorData,
 * deletes every agent except "SelfMonitoring" and creates one agent per entry.
 * UpdateMonitoringState then runs one check at once and enables the timer. Each tick,
 * CheckSoftwaresStatus sorts entries into disabled, transitional, error or running, hides early
 * failures during a startup grace period, and stops or restarts the entry's presence. A static
 * lock orders the timer callback against the public entry points, and persisted changes are
 * written through IServiceData.Save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.ConfigurationData;
using Intel.EVLEVIA.IsvSdk.Common;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.ServiceManager.Common.Contracts;
using Intel.EVLEVIA.Security.Authenticode;
using Intel.EVLEVIA.SoftwareMonitor.Common;
using Intel.EVLEVIA.SoftwareMonitor.Service.WMI;
using Intel.EVLEVIA.Utils;
using SynoLor;
using System.Management;
using System.Timers;
using System.IO;
using System.Xml;
namespace Intel.EVLEVIA.SoftwareMonitor.Service
{
    [Export(typeof(IIsvApplication))]
    [Export(typeof(IApplication))]
    [Export(typeof(ISoftwareMonitor))]
    [Export(typeof(IUnconfigure))]
    internal sealed class SoftwareMonitor : ISoftwareMonitor, IApplication, IApplicationBase, IUnconfigure, IDisposable, IIsvApplication
    {
        /// <summary>
        /// Agent names are StringUtils.GetHashString(ExecutableName, 16). Creation, shutdown and
        /// restart of presence all derive the name the same way, so changing this length would
        /// orphan agents already registered under the old names.
        /// </summary>
        private const int MaxAgentNameLength = 16;
        /// <summary>
        /// One static manager is shared by all instances and used for every agent call below.
        /// </summary>
        private static readonly IEvleviaFwManager EvleviaFwManager = EvleviaFwManagerFactory.Instance;

        /// <summary>
        /// Startup grace period in seconds, compared with the time each entry has spent in
        /// _softwareTimeSinceStartup. It is set to 0 whenever the list is replaced, and no code
        /// sets it back, so afterwards every failure is reported on its first reading.
        /// </summary>
        private int _startupTimeout;
        /// <summary>
        /// Set when an entry newly reaches Running. It makes UpdateMonitoredSwRunningState post the
        /// all-clear once, even when the status is already Success, and that method resets it.
        /// </summary>
        private bool _clearUpdateRequired;
        private readonly SoftwareMonitorData _softwareMonitorData;
        /// <summary>
        /// Interval is Timeout seconds in milliseconds. Elapsed is wired to CheckSoftwaresStatus,
        /// and the timer only runs once UpdateMonitoringState enables it.
        /// </summary>
        private readonly System.Timers.Timer _timer;
        /// <summary>
        /// Working copy built from SoftwareData. It carries the runtime State, Pid and Ignore flags
        /// that the persisted entries do not get on every pass.
        /// </summary>
        private readonly List<EVLEVIA_MonitoredSoftware> _softwaresToMonitor;
        /// <summary>
        /// Seconds each entry has spent hidden by the grace period, keyed by the entries of
        /// _softwaresToMonitor. The value grows by Timeout on each hidden reading, and
        /// LoadMonitoredSoftwares resets every value to 0.
        /// </summary>
        private readonly Dictionary<EVLEVIA_MonitoredSoftware, int> _softwareTimeSinceStartup;
        private readonly IServiceData _serviceData;
        private readonly IMessages _messages;
        private readonly IServiceCredentials _credentials;
        private readonly ILogger _logger;
        private readonly IsvSwMonitorData _isvSwMonitorData;
        /// <summary>
        /// Static, so all instances share this lock. The timer callback and the public mutators
        /// serialize on it. Monitor locks are reentrant, which lets nested calls such as
        /// SetObjectsToMonitor from AddSoftwaresTotheMonitoredSoftwares take it again.
        /// </summary>
        private readonly static object SynchRoot = new object();
        /// <summary>
        /// Overall severity reported through the SeverityLevel property and sent along with every
        /// message. Any failure sets it to Error, and the all-clear paths set it back to Success.
        /// </summary>
        private SeverityLevel _swMonitoringStatus;
        /// <summary>
        /// Gets/Sets timeout between checks in seconds
        /// </summary>
        public ushort Timeout
        {
            get
            {
                // Read straight from the persisted settings, so the constructor must assign
                // _softwareMonitorData before it builds the timer.
                return this._softwareMonitorData.Timeout;
            }

            set
            {
                this._softwareMonitorData.Timeout = value;
                try
                {
                    // A failed save is only logged. The new interval still takes effect below, so
                    // memory and storage can disagree until the next successful save.
                    this._serviceData.Save();
                }
                catch (Exception ex)
                {
                    this._logger.Error(ex, SupportInfo.SavingServiceDataFails);
                }
                // Converts seconds to milliseconds, e.g. 30 gives 30000. A ushort value times 1000
                // is at most 65535000, which fits in an int.
                this._timer.Interval = value * 1000;
            }
        }

        [ImportingConstructor]
        public SoftwareMonitor(
            IMessages messages,
            SoftwareMonitorData softwareMonitorData,
            IServiceData serviceData,
            IServiceCredentials serviceCredentials,
            ILogger logger,
            IsvSwMonitorData isvSwMonitorData
            )
        {
            this._messages = messages;
            this._softwareMonitorData = softwareMonitorData;
            this._serviceData = serviceData;
            this._softwaresToMonitor = new List<EVLEVIA_MonitoredSoftware>();
            this._softwareTimeSinceStartup = new Dictionary<EVLEVIA_MonitoredSoftware, int>();
            this._swMonitoringStatus = SeverityLevel.Success;
            this._timer = new System.Timers.Timer(this.Timeout * 1000);
            this._timer.Elapsed += CheckSoftwaresStatus;
            this._credentials = serviceCredentials;
            this._logger = logger;
            this._isvSwMonitorData = isvSwMonitorData;
            // At startup an entry may spend 180 seconds in a transition or error state before it
            // is reported.
            this._startupTimeout = 180; //  applied this timer just in startup
        }

        /// <summary>
        /// Does nothing until the service credentials are configured. It loads with
        /// applicationLoading true, which resets every State to Unknown so the grace period
        /// applies. Exceptions are logged, not rethrown.
        /// </summary>
        public void StartMonitorService()
        {
            lock (SynchRoot)
            {
                try
                {
                    if (!this._credentials.ServiceConfigured)
                    {
                        return;
                    }

                    // On failure the timer stays disabled, because LoadMonitoredSoftwares turns it
                    // off first, and no check runs.
                    if (this.LoadMonitoredSoftwares(applicationLoading: true))
                    {
                        this.UpdateMonitoringState();
                    }
                }

                catch (Exception ex)
                {
                    this._logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Resets the process monitoring list to the new list of processes
        /// </summary>
        private void SaveSoftwaresToMonitor(IEnumerable<EVLEVIA_MonitoredSoftware> softwaresToMonitor)
        {
            // convert the list in perfect format to save
            var evleviaMonitoredSoftware = ConvertEvleviaSwMonitoredToSoftwareData(softwaresToMonitor);

            evleviaMonitoredSoftware.ForEach(sw =>
                {
                    // restore old info
                    var oldSoftware = this._softwareMonitorData.SoftwareData.Find(oldSw => oldSw.ExecutableName == sw.ExecutableName);

                    if (null == oldSoftware)
                    {
                        sw.FileCertInfoObject = new FileCertInfo();
                        sw.Pid = -1;
                    }
                    else
                    {
                        sw.FileCertInfoObject = oldSoftware.FileCertInfoObject;
                        sw.Pid = oldSoftware.Pid;
                    }
                });

            // After any explicit save, the automatic File History probing in UpdateMonitoringState
            // and CheckSoftwaresStatus is switched off.
            this._softwareMonitorData.FileHistoryConfigured = true;

            // Must run before the Clear below, because it walks the old list to find entries
            // missing from the new one. An entry is matched by ExecutableName, but its messages
            // are deleted by ApplicationName.
            this._softwareMonitorData.SoftwareData.ForEach(sw =>
                {
                    var newSoftware = evleviaMonitoredSoftware.Find(oldSw => oldSw.ExecutableName == sw.ExecutableName);
                    if (newSoftware == null)
                    {
                        this.ClearSoftwareRepairOption(sw.ApplicationName);
                    }
                });

            this._softwareMonitorData.SoftwareData.Clear();
            this._softwareMonitorData.SoftwareData.AddRange(evleviaMonitoredSoftware);

            this._serviceData.Save();
        }

        /// <summary>
        /// Null input gives an empty list. An entry is kept when its Type is a defined
        /// SoftwareState value, and the value is then cast to SoftwareType. new Guid throws on a
        /// null or malformed Guid string, which aborts the whole conversion and so the save.
        /// </summary>
        private static List<SoftwareData> ConvertEvleviaSwMonitoredToSoftwareData(IEnumerable<EVLEVIA_MonitoredSoftware> softwaresToMonitor)
        {
            var softwareData = new List<SoftwareData>();
            if (softwaresToMonitor != null)
            {
                softwareData.AddRange(
                    softwaresToMonitor.Where(
                        softwareToMonitor => Enum.IsDefined(typeof(SoftwareState), softwareToMonitor.Type))
                        .Select(softwareToMonitor => new SoftwareData
                            {
                                ExecutableName
                                    =
                                    softwareToMonitor
                                    .ExecutableName,
                                ApplicationName
                                    =
                                    softwareToMonitor
                                    .ApplicationName,
                                ExecutableType
                                    =
                                    (SoftwareType)
                                    softwareToMonitor
                                    .Type,
                                Guid
                                    =
                                    new Guid(
                                    softwareToMonitor
                                    .Guid),
                            }));
            }
            return softwareData;
        }

        /// <summary>
        /// Persists the list, posts Success, drops the grace period and reloads. With
        /// applicationLoading false the freshly built entries are not forced to Unknown, and agents
        /// are recreated for the new list.
        /// </summary>
        public void SetObjectsToMonitor(List<EVLEVIA_MonitoredSoftware> softwaresToMonitor)
        {
            lock (SynchRoot)
            {
                this.SaveSoftwaresToMonitor(softwaresToMonitor);

                this._swMonitoringStatus = SeverityLevel.Success;
                this._messages.AddMessage(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_ModuleName, MessagesId.Success, SeverityLevel.Success, this._swMonitoringStatus);

                // With a grace of 0 the test "time < _startupTimeout" can never hold, so
                // transition and error readings are reported on the first check after this call.
                this._startupTimeout = 0; //  stopped all applications waitings to startup.

                if (this.LoadMonitoredSoftwares(applicationLoading: false))
                {
                    this.UpdateMonitoringState();
                }
            }
        }

        /// <summary>
        /// On Windows 8.1 or later, while File History is not configured, adds an in-memory-only
        /// "fhsvc" placeholder. CheckSoftwaresStatus probes it instead of rating it. A non-empty
        /// list then gets one synchronous check and the timer. An empty list posts an Unknown
        /// status and leaves the timer off.
        /// </summary>
        private void UpdateMonitoringState()
        {
            if (!this._softwareMonitorData.FileHistoryConfigured && WindowsVersion.Version >= Utils.Version.Windows81)
            {
                if (this._softwaresToMonitor.Find(sw => sw.ExecutableName == "fhsvc") == null)
                {
                    this._softwaresToMonitor.Add(
                        new EVLEVIA_MonitoredSoftware("fhsvc")
                        {
                            Type = (int)SoftwareType.Service,
                            ApplicationName = LocalizedMessages.GetMessage(MessagesId.SoftwareMonitor_FileHistoryServiceName),
                            Ignore = false,
                            FileCertInfoObject = new FileCertInfo(),
                            Pid = -1,
                            State = (int) SoftwareState.Unknown
                        });
                }
            }

            if (this._softwaresToMonitor.Count > 0)
            {
                // Called directly with null arguments under the caller's lock. The callback's own
                // lock re-enters it, so the first check finishes before the timer starts.
                CheckSoftwaresStatus(null, null);
                this._timer.Enabled = true;
            }
            else
            {
                this._messages.AddMessage(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_ModuleName, MessagesId.Unknown, SeverityLevel.Unknown, this._swMonitoringStatus);
                this._timer.Enabled = false;
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers see the same objects the timer mutates.
        /// </summary>
        public List<EVLEVIA_MonitoredSoftware> EnumerateSoftwaresToMonitor()
        {
            return this._softwaresToMonitor ?? null;
        }

        /// <summary>
        /// Rebuilds the working list and the agents. The timer is stopped first and is never
        /// restarted here, so only UpdateMonitoringState turns it back on. At startup with an empty
        /// list it returns true without touching agents. Otherwise every agent except
        /// "SelfMonitoring" is deleted and one is created per entry, and the first failure returns
        /// false. An empty list outside startup still deletes the agents, which is how a cleared
        /// list removes them.
        /// </summary>
        private bool LoadMonitoredSoftwares(bool applicationLoading)
        {
            this._timer.Enabled = false;
            this._softwaresToMonitor.Clear();
            this._softwareTimeSinceStartup.Clear();
            if (this._softwareMonitorData.SoftwareData != null)
            {
                foreach (var software in this._softwareMonitorData.SoftwareData.Select(software => new EVLEVIA_MonitoredSoftware(software.ExecutableName)
                     {
                         Type = (int)software.ExecutableType,
                         ApplicationName = software.ApplicationName,
                         Guid = software.Guid.ToString(),
                         Ignore = software.Ignore, 
                         FileCertInfoObject = software.FileCertInfoObject,
                         Pid = software.Pid
                     }))
                {
                    if (applicationLoading)
                    {
                        // Forcing Unknown makes oldState Unknown on the first check, which is the
                        // condition for the grace period.
                        software.State = (int)SoftwareState.Unknown;
                    }
                    this._softwaresToMonitor.Add(software);
                    // Each entry starts with 0 seconds of hidden time.
                    this._softwareTimeSinceStartup.Add(software, 0);
                }
            }

            // Do nothing if there is no software to monitor at application startup.
            if (applicationLoading && this._softwaresToMonitor.Count == 0)
            {
                return true;
            }

            List<Agent> agents;

            // The FwUserPassword from the service credentials goes with every manager call.
            var status = EvleviaFwManager.GetAllAgents(this._credentials.Credentials.FwUserPassword, out agents);
            if (status != Status.Success)
            {
                // Failure marks the module Error and posts an update-presence error. IgnoreMessage
                // later accepts that error only while the timer is off.
                this._swMonitoringStatus = SeverityLevel.Error;
                this._messages.AddMessage(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_ModuleName, MessagesId.SoftwareMonitor_UpdatePresenceError, SeverityLevel.Error, this._swMonitoringStatus);
                return false;
            }

            foreach (var agent in agents.Where(agent => agent.ApplicationName != "SelfMonitoring"))
            {
                status = EvleviaFwManager.DeleteAgent(this._credentials.Credentials.FwUserPassword, agent.ApplicationName);
                if (status == Status.Success)
                {
                    // Each deletion waits one second while SynchRoot is held, so deleting 5 agents
                    // blocks the timer and the public calls for about 5 seconds.
                    Thread.Sleep(1000);
                    continue;
                }
                this._swMonitoringStatus = SeverityLevel.Error;
                this._messages.AddMessage(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_ModuleName, MessagesId.SoftwareMonitor_UpdatePresenceError, SeverityLevel.Error, this._swMonitoringStatus);
                return false;
            }
            // Any stops at the first entry whose agent could not be created or started, so later
            // entries get no agent. The result is true only if every entry succeeded, or the list
            // is empty.
            return !this._softwaresToMonitor.Any(evleviaMonitoredSoftware =>
            !this.CreateAndRegisterAndHeartbeatAgentPresence(evleviaMonitoredSoftware.ExecutableName));
        }

        /// <summary>
        /// Builds an agent named by the 16-character hash, with both timing arguments set to
        /// Timeout. It creates or updates the definition, waits one second, then starts presence.
        /// Either failure sets Error, posts the presence error and returns false.
        /// </summary>
        private bool CreateAndRegisterAndHeartbeatAgentPresence(string name)
        {
            var agent = new Agent(StringUtils.GetHashString(name, MaxAgentNameLength), this.Timeout, this.Timeout);
            var status = EvleviaFwManager.CreateOrUpdateAgentDefinition(this._credentials.Credentials.FwUserPassword, agent);
            if (status != Status.Success)
            {
                this._swMonitoringStatus = SeverityLevel.Error;
                this._messages.AddMessage(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_ModuleName, MessagesId.SoftwareMonitor_UpdatePresenceError, SeverityLevel.Error, this._swMonitoringStatus);
                return false;
            }
            Thread.Sleep(1000);
            status = EvleviaFwManager.StartPresence(this._credentials.Credentials.FwUserPassword, agent.ApplicationName);
            if (status == Status.Success)
            {
                return true;
            }
            this._swMonitoringStatus = SeverityLevel.Error;
            this._messages.AddMessage(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_ModuleName, MessagesId.SoftwareMonitor_UpdatePresenceError, SeverityLevel.Error, this._swMonitoringStatus);
            return false;
        }

        /// <summary>
        /// Rates every entry once per tick and decides which messages and presence changes follow.
        /// softwaresRunningCount counts entries judged fine in this pass. A count equal to the list
        /// size can only occur at the last counted entry and only if every entry counted. With
        /// three running entries the third gets allRunning true; if the second is stopped, the
        /// third sees 2 of 3. Exceptions are logged and end the pass.
        /// </summary>
        private void CheckSoftwaresStatus(object source, ElapsedEventArgs e)
        {
            lock (SynchRoot)
            {
                try
                {
                    var softwaresRunningCount = 0;
                    // Set when a persisted Ignore flag is cleared, so the pass ends with one Save
                    // instead of one per entry.
                    var processChanged = false;

                    foreach (var softwareToMonitor in this._softwaresToMonitor)
                    {
                        // The previous reading decides below whether a new reading is a first
                        // occurrence, a repeat or a recovery.
                        var oldState = (SoftwareState)softwareToMonitor.State;

                        // While File History is unconfigured, the placeholder is probed and left
                        // Unknown. It counts as fine, so it never blocks the all-clear.
                        if (!this._softwareMonitorData.FileHistoryConfigured && softwareToMonitor.ExecutableName == "fhsvc")
                        {
                            CheckAndSetFileHistory();
                            softwareToMonitor.State = (int)SoftwareState.Unknown;
                            softwaresRunningCount++;
                            continue;
                        }

                        switch (softwareToMonitor.Type)
                        {
                            case (int)SoftwareType.Process:
                                softwareToMonitor.State = (int)this.GetProcessState(softwareToMonitor);
                                break;
                            case (int)SoftwareType.Service:
                                softwareToMonitor.State = (int)this.GetServiceState(softwareToMonitor);
                                break;
                            default:
                                // Types other than Process and Service are skipped without
                                // counting, so no all-clear can be posted in that pass.
                                continue;
                        }

                        // Disabled comes from a failed signature comparison. It is sticky, because
                        // both state getters return Disabled at once when State is already
                        // Disabled.
                        if ((int)SoftwareState.Disabled == softwareToMonitor.State)
                        {
                            if (SoftwareState.Disabled != oldState)
                            {
                                // On entering Disabled, Ignore is cleared in memory and in
                                // storage, so the disabled message is shown even if the user had
                                // ignored earlier errors.
                                softwareToMonitor.Ignore = false;
                                this._softwareMonitorData.SoftwareData.ForEach(sw =>
                                    {
                                        if (sw.ExecutableName == softwareToMonitor.ExecutableName)
                                        {
                                            sw.Ignore = false;
                                            processChanged = true;
                                        }
                                    });
                                this._swMonitoringStatus = SeverityLevel.Error;
                                this._messages.AddMessageWithSubEvent(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_ModuleName, MessagesId.SoftwareMonitor_DisabledState, MessagesId.Unknown, SeverityLevel.Error, this._swMonitoringStatus, softwareToMonitor.ApplicationName, new object[] { softwareToMonitor.ApplicationName });
                            }
                            else
                            {
                                // After the first report, a disabled entry stays silent and
                                // uncounted unless the user ignored the message. An ignored one
                                // counts as fine.
                                if (!softwareToMonitor.Ignore)
                                {
                                    continue;
                                }

                                softwaresRunningCount++;
                                if (softwaresRunningCount != this._softwaresToMonitor.Count)
                                {
                                    continue;
                                }

                                this._swMonitoringStatus = SeverityLevel.Success;
                                this._messages.AddMessage(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_ModuleName, MessagesId.Unknown, SeverityLevel.Unknown, this._swMonitoringStatus);
                            }
                        }
                        else
                        {
                            //  in startup the softwares did not have run yet.
                            if (InTransitionState((SoftwareState)softwareToMonitor.State))
                            {
                                //  is in transition & oldState was unknown & still on startup timeout = 
                                // do not send the info to update yet
                                if (SoftwareState.Unknown == oldState && this._softwareTimeSinceStartup[softwareToMonitor] < this._startupTimeout)
                                {
                                    softwaresRunningCount++;
                                    UpdateMonitoredSwRunningState(allRunning: softwaresRunningCount == this._softwaresToMonitor.Count, oldState: oldState, monitoredSw: softwareToMonitor);
                                    softwareToMonitor.State = (int)SoftwareState.Unknown;
                                    this._softwareTimeSinceStartup[softwareToMonitor] += this.Timeout;
                                }
                                else if (InTransitionState(oldState))
                                {
                                    this._swMonitoringStatus = SeverityLevel.Error;

                                    // Only services get the repair option. Repair later looks the
                                    // entry up by the ApplicationName passed as sub-id.
                                    this._messages.AddMessageWithRepairOption(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_ModuleName, MessagesId.SoftwareMonitor_TransitionState,
                                                                             MessagesId.Unknown, SeverityLevel.Error, this._swMonitoringStatus, softwareToMonitor.ApplicationName, softwareToMonitor.Type == (int)SoftwareType.Service ? MessagesId.ServiceRepairOption : MessagesId.Unknown, new object[] { softwareToMonitor.ApplicationName });

                                    //  if an application got in transition state, we will stop the application presence heartbeat agent
                                    softwareToMonitor.State = (int)SoftwareState.NotResponding;
                                    // Presence is shut down under the same hashed name it was
                                    // started with. A failure only posts a message, and State
                                    // stays NotResponding.
                                    var status = EvleviaFwManager.ShutdownPresence(this._credentials.Credentials.FwUserPassword, StringUtils.GetHashString(softwareToMonitor.ExecutableName, MaxAgentNameLength));
                                    if (status != Status.Success)
                                    {
                                        this._messages.AddMessage(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_ModuleName, MessagesId.SoftwareMonitor_UpdatePresenceError, SeverityLevel.Error, this._swMonitoringStatus);
                                    }
                                }
                                else
                                {
                                    softwaresRunningCount++;
                                    UpdateMonitoredSwRunningState((softwaresRunningCount == this._softwaresToMonitor.Count), oldState: oldState, monitoredSw: softwareToMonitor);
                                }
                            }
                            else
                            {
                                if (InErrorState((SoftwareState)softwareToMonitor.State))
                                {
                                    // An ignored error counts as fine and skips the grace
                                    // accounting, so ignoring every failing entry can still
                                    // produce the all-clear.
                                    if (softwareToMonitor.Ignore)
                                    {
                                        softwaresRunningCount++;
                                        if (softwaresRunningCount != this._softwaresToMonitor.Count)
                                        {
                                            continue;
                                        }

                                        this._swMonitoringStatus = SeverityLevel.Success;
                                        this._messages.AddMessage(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_ModuleName, MessagesId.Unknown, SeverityLevel.Unknown, this._swMonitoringStatus);
                                        continue;
                                    }

                                    //  if the application is in an error state but the old state was unknown 
                                    // it will wait until reach the timeout to show this error.
                                    if (SoftwareState.Unknown == oldState && this._softwareTimeSinceStartup[softwareToMonitor] < this._startupTimeout)
                                    {
                                        softwaresRunningCount++;
                                        UpdateMonitoredSwRunningState(allRunning: softwaresRunningCount == this._softwaresToMonitor.Count, oldState: oldState, monitoredSw: softwareToMonitor);
                                        softwareToMonitor.State = (int)SoftwareState.Unknown;
                                        this._softwareTimeSinceStartup[softwareToMonitor] += this.Timeout;
                                    }
                                    else
                                    {
                                        this._swMonitoringStatus = SeverityLevel.Error;

                                        // A message is posted only on entering an error: coming
                                        // from Unknown it is ErrorState, from any non-error state
                                        // it is TransitionState, e.g. Running to Stopped. A
                                        // repeated error reading posts nothing, so each episode
                                        // gets one message and one shutdown.
                                        var showRepairOption = oldState == SoftwareState.Unknown || !InErrorState(oldState);

                                        if (showRepairOption)
                                        {
                                            this._messages.AddMessageWithRepairOption(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_ModuleName,
                                                oldState == SoftwareState.Unknown ? MessagesId.ErrorState : MessagesId.SoftwareMonitor_TransitionState,
                                                MessagesId.Unknown, SeverityLevel.Error, this._swMonitoringStatus,
                                                softwareToMonitor
                                                    .
                                                    ApplicationName,
                                                softwareToMonitor.Type == (int)SoftwareType.Service ? MessagesId.ServiceRepairOption : MessagesId.Unknown,
                                                new object[] { softwareToMonitor.ApplicationName });

                                            var status = EvleviaFwManager.ShutdownPresence(this._credentials.Credentials.FwUserPassword, StringUtils.GetHashString(softwareToMonitor.ExecutableName, MaxAgentNameLength));
                                            if (status != Status.Success)
                                            {
                                                this._messages.AddMessage(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_ModuleName, MessagesId.SoftwareMonitor_UpdatePresenceError, SeverityLevel.Error, this._swMonitoringStatus);
                                            }
                                        }
                                    }

                                    continue;
                                }

                                // States that are neither error, transition, Disabled nor Running,
                                // such as Unknown, are skipped and not counted.
                                if ((int)SoftwareState.Running != softwareToMonitor.State)
                                {
                                    continue;
                                }

                                // A running entry loses its Ignore flag in memory and storage, so
                                // its next failure is reported again.
                                softwareToMonitor.Ignore = false;
                                this._softwareMonitorData.SoftwareData.ForEach(sw =>
                                    {
                                        if (sw.ExecutableName == softwareToMonitor.ExecutableName)
                                        {
                                            sw.Ignore = false;
                                            processChanged = true;
                                        }
                                    });

                                // A move into Running from any other state forces the all-clear
                                // message.
                                if (oldState != SoftwareState.Running)
                                {
                                    this._clearUpdateRequired = true;
                                }

                                softwaresRunningCount++;
                                this.UpdateMonitoredSwRunningState((softwaresRunningCount == this._softwaresToMonitor.Count), oldState: oldState, monitoredSw: softwareToMonitor);
                                // Running removes both repair messages for this application name,
                                // whichever one was posted.
                                this.ClearSoftwareRepairOption(softwareToMonitor.ApplicationName);
                            }
                        }
                    }
                    if (processChanged)
                    {
                        this._serviceData.Save();
                    }
                }
                catch (Exception ex)
                {
                    this._logger.Error(ex);
                }
            }

        }

        //  we need to check filehistory in a different way because conditions to know whether the software storage supports it
        // need to be checked before fhsvc starts to run.
        private void CheckAndSetFileHistory()
        {
            // Once File History is configured, the probe does nothing; the saved entry is then
            // rated as an ordinary service.
            if (this._softwareMonitorData.FileHistoryConfigured)
            {
                return;
            }

            // ServiceController.Status throws if the service cannot be queried. The exception ends
            // the whole pass in CheckSoftwaresStatus's catch.
            var sc = new ServiceController("fhsvc");
            var currentState = sc.Status;
            sc.Dispose();
            var currentEvleviaState = SoftwareMonitorUtils.ConvertServiceStatusToSoftwareToMonitorState(currentState);

            // Only a running service is adopted. Until then the placeholder stays Unknown and is
            // probed again every tick.
            if (currentEvleviaState == SoftwareState.Running)
            {
                // The entry goes into persisted data only. The in-memory placeholder with the same
                // ExecutableName is then rated normally from the next pass on.
                this._softwareMonitorData.SoftwareData.Add(
                    new SoftwareData
                    {
                        ExecutableName = "fhsvc",
                        ApplicationName = LocalizedMessages.GetMessage(MessagesId.SoftwareMonitor_FileHistoryServiceName),
                        ExecutableType = SoftwareType.Service,
                        Ignore = false,
                        FileCertInfoObject = new FileCertInfo(),
                        Pid = -1,
                        IsIntelApp = true
                    });

                this.CreateAndRegisterAndHeartbeatAgentPresence("fhsvc");
                this._softwareMonitorData.FileHistoryConfigured = true;
                this._serviceData.Save();
            }
        }

        /// <summary>
        /// Update the running state.
        /// </summary>
        /// <param name="allRunning">all monitored applications are running.</param>
        /// <param name="oldState">Old state of app.</param>
        private void UpdateMonitoredSwRunningState(bool allRunning, SoftwareState oldState, EVLEVIA_MonitoredSoftware monitoredSw)
        {
            if (allRunning)
            {
                if (this._swMonitoringStatus != SeverityLevel.Success ||
                    this._clearUpdateRequired)
                {
                    this._swMonitoringStatus = SeverityLevel.Success;
                    this._messages.AddMessage(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_ModuleName, MessagesId.Unknown, SeverityLevel.Unknown, this._swMonitoringStatus);
                    this._clearUpdateRequired = false;
                }
            }

            if (InErrorState(oldState))
            {
                this._messages.AddMessage(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_ModuleName,
                                         MessagesId.SystemRecovered, SeverityLevel.Success, this._swMonitoringStatus,
                                         new object[] { monitoredSw.ApplicationName });

                var status = EvleviaFwManager.StartPresence(this._credentials.Credentials.FwUserPassword, StringUtils.GetHashString(monitoredSw.ExecutableName, MaxAgentNameLength));
                if (status != Status.Success)
                {
                    this._swMonitoringStatus = SeverityLevel.Error;
                    this._messages.AddMessage(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_ModuleName, MessagesId.SoftwareMonitor_UpdatePresenceError, SeverityLevel.Error, this._swMonitoringStatus);
                }
            }
        }

        private void ClearSoftwareRepairOption(string applicationName)
        {
            // Both message kinds are keyed by application name, so an entry's ErrorState and
            // TransitionState messages are removed together.
            this._messages.DeleteMessage(SoftwareMonitorImpl.ApplicationId, MessagesId.ErrorState, applicationName);
            this._messages.DeleteMessage(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_TransitionState, applicationName);
        }

        /// <summary>
        /// These eight states are failures. Disabled, Running and Unknown are in neither this set
        /// nor the transition set.
        /// </summary>
        private static bool InErrorState(SoftwareState softwareState)
        {
            return softwareState == SoftwareState.Blocked ||
                   softwareState == SoftwareState.Removed ||
                   softwareState == SoftwareState.NotResponding ||
                   softwareState == SoftwareState.PendingDisable ||
                   softwareState == SoftwareState.PendingEnable ||
                   softwareState == SoftwareState.Stopped ||
                   softwareState == SoftwareState.Kill ||
                   softwareState == SoftwareState.NotFound;

        }

        /// <summary>
        /// Paused, Waiting and Suspended are treated like pending states here: tolerated once,
        /// reported when seen twice in a row.
        /// </summary>
        private static bool InTransitionState(SoftwareState softwareState)
        {
            return softwareState == SoftwareState.StartPending ||
                   softwareState == SoftwareState.StopPending ||
                   softwareState == SoftwareState.PausePending ||
                   softwareState == SoftwareState.ContinuePending ||
                   softwareState == SoftwareState.PartiallyRunning ||
                   softwareState == SoftwareState.Paused ||
                   softwareState == SoftwareState.Waiting ||
                   softwareState == SoftwareState.Suspended;
        }
        /// <summary>
        /// Process names are matched without ".exe". The instance whose Id equals the stored Pid is
        /// preferred, otherwise the first found, and none found is Kill. Pid -1 records a baseline
        /// signature. A different Pid triggers a signature comparison: a full match passes, a
        /// partial match is logged, no match returns Disabled. The in-memory Pid changes only when
        /// the persisted entry exists, so without one the comparison repeats every tick.
        /// </summary>
        private SoftwareState GetProcessState(EVLEVIA_MonitoredSoftware softwareData)
        {
            if ((int)SoftwareState.Disabled == softwareData.State)
            {
                return SoftwareState.Disabled;
            }
            var processes = Process.GetProcessesByName(softwareData.ExecutableName);

            var process = processes.Length > 0 ? processes[0] : null;
            foreach (var processElem in processes)
            {
                if (processElem != null && processElem.Id == softwareData.Pid)
                {
                    process = processElem;
                    break;
                }
            }

            if (process == null)
            {
                return SoftwareState.Kill;
            }

            try
            {
                if (softwareData.Pid == -1)
                {
                    var path = GetProcessPath(softwareData.ExecutableName);

                    softwareData.Pid = process.Id;
                    softwareData.FileCertInfoObject = Authenticode.GetFileSignature(path);
                    var oldSwMonitorData = this._softwareMonitorData.SoftwareData.Find(sw => sw.ExecutableName == softwareData.ExecutableName);
                    if (oldSwMonitorData != null)
                    {
                        oldSwMonitorData.FileCertInfoObject = softwareData.FileCertInfoObject;
                        oldSwMonitorData.Pid = softwareData.Pid;
                        this._serviceData.Save();
                    }
                }
                else if (softwareData.Pid != process.Id)
                {
                    var path = GetProcessPath(softwareData.ExecutableName);
                    var sig = Authenticode.GetFileSignature(path);
                    if (!sig.IsSignatureEqual(softwareData.FileCertInfoObject))
                    {
                        if (!sig.IsSignaturePartiallyEqualAndUpdate(softwareData.FileCertInfoObject))
                        {
                            return SoftwareState.Disabled;
                        }

                        // partial equal
                        this._logger.SupportInfo(string.Format(SupportInfo.MonitoredSoftwareInvalidSignature, softwareData.ApplicationName));
                    }

                    var oldSwMonitorData = this._softwareMonitorData.SoftwareData.Find(sw => sw.ExecutableName == softwareData.ExecutableName);
                    if (oldSwMonitorData != null)
                    {
                        softwareData.Pid = process.Id;
                        oldSwMonitorData.Pid = process.Id;
                        this._serviceData.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception during the signature work is logged, and the state is still rated
                // from the chosen process below.
                this._logger.Error(ex);
            }

            // The state is taken from the process matched by Pid above, the instance whose
            // signature was checked.
            return SoftwareMonitorUtils.AnalyzeProcessStateAccordingToItsThreads(process);
        }

        /// <summary>
        /// Escapes a value for a single-quoted WQL literal. Backslashes are doubled before quotes
        /// are escaped, so the backslash added for a quote is not doubled too. For example a'b
        /// becomes a\'b. Null passes through.
        /// </summary>
        private static string EscapeWqlValue(string value)
        {
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Returns the ProcessId of the matching Win32_Service row, the last row if several match,
        /// or 0 when none does.
        /// </summary>
        private static uint GetServiceProcessId(string serviceName)
        {
            var query = string.Format("SELECT ProcessId FROM Win32_Service WHERE Name='{0}'", EscapeWqlValue(serviceName));
            var searcher = new ManagementObjectSearcher(query);
            var processes = searcher.Get();
            uint value = 0;
            foreach (ManagementObject process in processes)
            {
                value = (uint)process["ProcessId"];
                process.Dispose();
            }
            processes.Dispose();
            searcher.Dispose();
            return value;
        }

        /// <summary>
        /// Returns the PathName of the matching Win32_Service row as stored, or null when none
        /// matches. It is used only as the file whose signature is read.
        /// </summary>
        private static string GetServicePathId(string serviceName)
        {
            var query = string.Format("SELECT PathName FROM Win32_Service WHERE Name='{0}'", EscapeWqlValue(serviceName));
            var searcher = new ManagementObjectSearcher(query);
            var processes = searcher.Get();
            string value = null;
            foreach (ManagementObject process in processes)
            {
                value = (string)process["PathName"];
                process.Dispose();
            }
            processes.Dispose();
            searcher.Dispose();
            return value;
        }

        /// <summary>
        /// Looks the process up by image name, so "notepad" queries Name='notepad.exe'. With
        /// several instances the last row's path wins, and with none the result is null.
        /// </summary>
        private static string GetProcessPath(string processName)
        {
            var query = string.Format("SELECT ExecutablePath FROM Win32_Process WHERE Name='{0}'", EscapeWqlValue(processName + ".exe"));
            var searcher = new ManagementObjectSearcher(query);
            var processes = searcher.Get();
            string value = null;
            foreach (ManagementObject process in processes)
            {
                value = (string)process["ExecutablePath"];
                process.Dispose();
            }
            processes.Dispose();
            searcher.Dispose();
            return value;
        }

        /// <summary>
        /// Follows the same baseline and signature rules as GetProcessState, but uses the WMI
        /// process id and the service path. The int Pid and uint processId are compared after
        /// widening, so -1 is handled by the first branch and never compared as unsigned. Any
        /// exception, such as a service that is not installed, yields Kill.
        /// </summary>
        private SoftwareState GetServiceState(EVLEVIA_MonitoredSoftware softwareData)
        {

            if ((int)SoftwareState.Disabled == softwareData.State)
            {
                return SoftwareState.Disabled;
            }

            SoftwareState result;
            try
            {
                var processId = GetServiceProcessId(softwareData.ExecutableName);
                var path = GetServicePathId(softwareData.ExecutableName);

                if (softwareData.Pid == -1)
                {
                    softwareData.Pid = (int)processId;
                    softwareData.FileCertInfoObject = Authenticode.GetFileSignature(path);
                    var oldSwMonitorData = this._softwareMonitorData.SoftwareData.Find(sw => sw.ExecutableName == softwareData.ExecutableName);
                    if (oldSwMonitorData != null)
                    {
                        oldSwMonitorData.FileCertInfoObject = softwareData.FileCertInfoObject;
                        oldSwMonitorData.Pid = softwareData.Pid;
                        this._serviceData.Save();
                    }
                }
                else if (softwareData.Pid != processId)
                {
                    var sig = Authenticode.GetFileSignature(path);
                    if (!sig.IsSignatureEqual(softwareData.FileCertInfoObject))
                    {
                        if (!sig.IsSignaturePartiallyEqualAndUpdate(softwareData.FileCertInfoObject))
                        {
                            return SoftwareState.Disabled;
                        }

                        this._logger.SupportInfo(string.Format(SupportInfo.MonitoredSoftwareInvalidSignature, softwareData.ApplicationName));
                    }
                    var oldSwMonitorData = this._softwareMonitorData.SoftwareData.Find(sw => sw.ExecutableName == softwareData.ExecutableName);
                    if (oldSwMonitorData != null)
                    {
                        softwareData.Pid = (int)processId;
                        oldSwMonitorData.Pid = (int)processId;
                        this._serviceData.Save();
                    }
                }

                using (var sc = new ServiceController(softwareData.ExecutableName))
                {
                    var currentState = sc.Status;

                    // The ServiceControllerStatus is mapped to a SoftwareState. The mapped value
                    // is then sorted by InTransitionState and InErrorState in the caller.
                    result = SoftwareMonitorUtils.ConvertServiceStatusToSoftwareToMonitorState(currentState);
                }
            }
            catch
            {
                result = SoftwareState.Kill;
            }
            return result;
        }

        public void Dispose()
        {
            if (this._timer != null)
            {
                // Stopping the timer is all the cleanup; the other fields need none here.
                this._timer.Dispose();
            }
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Reloads like StartMonitorService with applicationLoading true, but without the
        /// credentials check. Errors are logged.
        /// </summary>
        public void Configure()
        {
            try
            {
                lock (SynchRoot)
                {
                    if (this.LoadMonitoredSoftwares(applicationLoading: true))
                    {
                        this.UpdateMonitoringState();
                    }
                }
            }
            catch (Exception ex)
            {
                this._logger.Error(ex);
            }
        }

        /// <summary>
        /// Deletes every agent except "SelfMonitoring", without the pauses used while loading, and
        /// stops at the first failure. Then it saves an empty list, which deletes the repair
        /// messages of every persisted entry and marks File History configured. It takes no lock,
        /// and the in-memory list and timer are left as they are.
        /// </summary>
        public void Unconfigure()
        {
            List<Agent> agents;
            var status = EvleviaFwManager.GetAllAgents(this._credentials.Credentials.FwUserPassword, out agents);
            if (status != Status.Success)
            {
                this._swMonitoringStatus = SeverityLevel.Error;
                this._messages.AddMessage(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_ModuleName, MessagesId.SoftwareMonitor_UpdatePresenceError, SeverityLevel.Error, this._swMonitoringStatus);
                return;
            }

            foreach (var agent in agents.Where(agent => agent.ApplicationName != "SelfMonitoring"))
            {
                status = EvleviaFwManager.DeleteAgent(this._credentials.Credentials.FwUserPassword, agent.ApplicationName);

                if (status != Status.Success)
                {
                    this._swMonitoringStatus = SeverityLevel.Error;
                    this._messages.AddMessage(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_ModuleName, MessagesId.SoftwareMonitor_UpdatePresenceError, SeverityLevel.Error, this._swMonitoringStatus);
                    return;
                }
            }

            this.SaveSoftwaresToMonitor(new List<EVLEVIA_MonitoredSoftware>());
        }

        # region IApplication members implementation
        public string Name
        {
            get
            {
                return LocalizedMessages.GetMessage(MessagesId.SoftwareMonitor_ModuleName);
            }
        }

        public Guid ApplicationId
        {
            get
            {
                return SoftwareMonitorImpl.ApplicationId;
            }
        }
        /// <summary>
        /// Reports the last status set by a check, a failure or an ignore.
        /// </summary>
        public SeverityLevel SeverityLevel
        {
            get
            {
                return this._swMonitoringStatus;
            }
        }

        /// <summary>
        /// Acts only on this module's Error or Warning events. new Guid throws FormatException on a
        /// malformed id. eventSubId is the application name that was posted as the sub-id. Event
        /// ids not listed in the switch are ignored.
        /// </summary>
        public void IgnoreMessage(string applicationId, string applicationName, int applicationSeverityLevel, int eventId,
                                  int eventSeverityLevel, string eventTitle, string message, string eventSubId, bool ignore)
        {
            if (ApplicationId != new Guid(applicationId))
            {
                return;
            }

            if (eventSeverityLevel != (int)SeverityLevel.Error &&
                eventSeverityLevel != (int)SeverityLevel.Warning)
            {
                return;
            }

            switch ((MessagesId)eventId)
            {
                case MessagesId.SoftwareMonitor_UpdatePresenceError:
                    // Accepted only while the timer is off and the list is not empty, which is the
                    // state after a failed load. Ignoring sets Success, un-ignoring sets Error.
                    if (this._timer.Enabled || this._softwaresToMonitor.Count <= 0)
                    {
                        return;
                    }

                    this._swMonitoringStatus = ignore ? SeverityLevel.Success : SeverityLevel.Error;
                    this._messages.AddMessage(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_ModuleName, MessagesId.Unknown, SeverityLevel.Unknown, this._swMonitoringStatus);
                    break;
                case MessagesId.SoftwareMonitor_TransitionState:
                case MessagesId.ErrorState:
                case MessagesId.SoftwareMonitor_DisabledState:
                    try
                    {
                        lock (SynchRoot)
                        {
                            this.SetApplicationIgnoreAndState((MessagesId)eventId, eventSubId, ignore);
                        }
                    }
                    catch (Exception ex)
                    {
                        this._logger.Error(ex);
                    }
                    break;
            }
        }

        /// <summary>
        /// Only for TransitionState and ErrorState events. The entry is found by ApplicationName,
        /// and only a service is restarted, on a separate thread, so this call returns without
        /// waiting. A File History repair also warns with enabling steps when the user
        /// configuration does not report ENABLED.
        /// </summary>
        public void Repair(MessagesId eventid, string serviceToStart)
        {
            if (eventid != MessagesId.SoftwareMonitor_TransitionState &&
                eventid != MessagesId.ErrorState)
            {
                return;
            }

            try
            {
                this._logger.Verbose("Start repairing");

                var monitoredSoftware = this._softwaresToMonitor.FirstOrDefault(sw => sw.ApplicationName.Equals(serviceToStart));
                if (monitoredSoftware != null && monitoredSoftware.Type == (int)SoftwareType.Service)
                {
                    var startService = new Thread(RepairService)
                    {
                        Name = "RepairService"
                    };
                    startService.Start(monitoredSoftware.ExecutableName);

                    if (serviceToStart.Equals(LocalizedMessages.GetMessage(MessagesId.SoftwareMonitor_FileHistoryServiceName), StringComparison.InvariantCultureIgnoreCase)
                        && !SoftwareMonitor.FileHistoryIsOn())
                    {
                        this._messages.AddMessage(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_ModuleName,
                            MessagesId.EnableFileHistory, MessagesId.HowToEnableFileHistory,
                            SeverityLevel.Warning, SeverityLevel.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                this._logger.Error("Failed to start service " + serviceToStart);
                this._logger.Error(ex);
            }

        }

        # endregion

        # region IIsvApplication Members
        /// <summary>
        /// Guid strings are compared with Guid.ToString(), which is lowercase and hyphenated, so an
        /// uppercase argument matches nothing. If nothing matched, only a no-UI alert is posted.
        /// Otherwise the entries are removed, Success is posted, the grace is dropped and the list
        /// reloaded.
        /// </summary>
        public void UnregisterIsvApplication(string appGuidPass)
        {
            lock (SynchRoot)
            {
                try
                {
                    var isSwMonitored = this._softwareMonitorData.SoftwareData.Any(sw => sw.Guid.ToString() == appGuidPass);
                    this._softwareMonitorData.SoftwareData.RemoveAll(sw => sw.Guid.ToString() == appGuidPass);

                    this._swMonitoringStatus = SeverityLevel.Success;
                    if (!isSwMonitored)
                    {
                        this._messages.AddMessageWithNoUiAlert(SoftwareMonitorImpl.ApplicationId, string.Format(LocalizedMessages.GetMessage(MessagesId.SoftwareMonitor_ModuleName)), 
                            MessagesId.SoftwareMonitor_ModuleName, SeverityLevel.Unknown);
                    }
                    else
                    {
                        this._messages.AddMessage(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_ModuleName, MessagesId.Success,
                            SeverityLevel.Success, this._swMonitoringStatus);

                        this._startupTimeout = 0; //  stopped all applications waitings to startup.

                        if (this.LoadMonitoredSoftwares(applicationLoading: false))
                        {
                            this.UpdateMonitoringState();
                        }
                    }
                }
                catch (Exception ex)
                {
                    this._logger.Error("Failed to unregister isv sw to monitor");
                    this._logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Adds the entries and then posts the current status. The post happens even when nothing
        /// was added because the monitor counted as unconfigured.
        /// </summary>
        public void RegisterIsvApplication(Guid guid)
        {
            this.AddIsvSoftwaresTotheMonitoredSoftwares(guid);
            this._messages.AddMessage(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_ModuleName, MessagesId.Unknown, SeverityLevel.Unknown, this._swMonitoringStatus);
        }
        /// <summary>
        /// Unregisters first, so a malformed appGuid makes new Guid throw only after the old
        /// entries are gone.
        /// </summary>
        public void UpdateIsvRegistration(string appGuid)
        {
            this.UnregisterIsvApplication(appGuid);
            this.RegisterIsvApplication(new Guid(appGuid));
        }
        /// <summary>
        /// Registration is ignored while the monitor counts as unconfigured. IsvSoftwareData
        /// entries match when their Guid string equals guid.ToString(), which is lowercase.
        /// Failures are logged.
        /// </summary>
        private void AddIsvSoftwaresTotheMonitoredSoftwares(Guid guid)
        {
            lock (SynchRoot)
            {
                try
                {
                    if (this.SoftwareMonitorIsnotConfigured)
                    {
                        return;
                    }
                    var softwares = this._isvSwMonitorData.IsvSoftwareData.Cast<IsvSoftwareData>().Where(softwareToMonitor => (softwareToMonitor.Guid == guid.ToString())).Select(softwareToMonitor => new EVLEVIA_MonitoredSoftware(softwareToMonitor.ExecutableName)
                        {
                            ExecutableName = softwareToMonitor.ExecutableName, ApplicationName = softwareToMonitor.ApplicationName, Type = (int)softwareToMonitor.ExcecutableType, Guid = softwareToMonitor.Guid
                        }).ToList();
                    this.AddSoftwaresTotheMonitoredSoftwares(softwares);

                }
                catch (Exception ex)
                {
                    this._logger.Error("an error occur while trying to set isv software to be monitored.");
                    this._logger.Error(ex);
                }
            }

        }

        /// <summary>
        /// Only names not yet monitored are added. The existing entries are appended after them and
        /// the whole list goes through SetObjectsToMonitor, which re-enters SynchRoot. With no new
        /// names nothing is saved or reloaded.
        /// </summary>
        private void AddSoftwaresTotheMonitoredSoftwares(List<EVLEVIA_MonitoredSoftware> softwares)
        {
            lock (SynchRoot)
            {
                try
                {
                    //Updating list already monitored if exist
                    var filteredSoftwares = this.GetUniqueSoftwares(softwares);
                    if (filteredSoftwares.Count == 0)
                    {
                        return;
                    }

                    filteredSoftwares.AddRange(this._softwaresToMonitor);
                    this.SetObjectsToMonitor(filteredSoftwares);

                }
                catch (Exception ex)
                {
                    this._logger.Error("an error occur while trying to set isv software to be monitored.");
                    this._logger.Error(ex);
                }
            }

        }

        /// <summary>
        /// Duplicates are removed only against the current list, not within the batch. With "A"
        /// monitored, the batch A, B, B yields B, B.
        /// </summary>
        private List<EVLEVIA_MonitoredSoftware> GetUniqueSoftwares(List<EVLEVIA_MonitoredSoftware> softwares)
        {
            var filteredSoftwares = new List<EVLEVIA_MonitoredSoftware>();

            foreach (var newSw in softwares)
            {
                if (!this._softwaresToMonitor.Exists(sw => sw.ApplicationName.Equals(newSw.ApplicationName)))
                {
                    filteredSoftwares.Add(newSw);
                }
            }

            return filteredSoftwares;
        }
        /// <summary>
        /// Empty counts as unconfigured. So does exactly one entry while File History is
        /// unconfigured, the state where UpdateMonitoringState has added only the fhsvc
        /// placeholder.
        /// </summary>
        private bool SoftwareMonitorIsnotConfigured
        {
            get
            {
                return this._softwaresToMonitor.Count == 0 ||
                     (this._softwaresToMonitor.Count == 1 && !this._softwareMonitorData.FileHistoryConfigured);
            }
        }
        # endregion

        # region FileHistory
        // get if filehistory is on
        private static bool FileHistoryIsOn()
        {
            //fhsvc service is always running on windows 8.1
            bool isOn = false;
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                                "\\Microsoft\\Windows\\FileHistory\\Configuration\\Config1.xml";
            if (File.Exists(path))
            {
                var xmlDoc = new XmlDocument();
                // A null XmlResolver stops the document from fetching external resources while
                // loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(path);

                var node = xmlDoc.SelectSingleNode("DataProtectionUserConfig");
                if (node != null)
                {
                    var subNode = node.SelectSingleNode("DPStatus");
                    if (subNode != null)
                    {
                        var statusData = subNode.InnerText.Trim();
                        // The comparison is exact and case-sensitive after trimming.
                        isOn = "ENABLED".Equals(statusData);
                    }
                }
            }
            return isOn;
        }
        #endregion

        #region Start Service
        /// <summary>
        /// Runs on the thread started by Repair, inside RevertToSelfContext. A failed start posts a
        /// warning carrying the service name, and the current status is left unchanged.
        /// </summary>
        private void RepairService(object serviceName)
        {
            string service;
            using (new RevertToSelfContext())
            {
                service = serviceName.ToString();
                this._logger.Verbose(string.Format("Restarting service {0}", service));
                if (!WindowsServiceAPIs.StartService(service, 1))
                {
                    this._messages.AddMessage(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_ModuleName,
                        MessagesId.SoftwareMonitor_RestartService_Error, MessagesId.SoftwareMonitor_RestartService_Error_Description,
                        SeverityLevel.Warning, this._swMonitoringStatus, service);
                }
            }
        }
        #endregion

        /// <summary>
        /// Sets Ignore on entries whose ApplicationName equals eventSubId, in memory and in
        /// storage, then saves. Un-ignoring an entry still in an error state posts its repair
        /// message again. The event keeps TransitionState, and any other id becomes ErrorState. A
        /// Disabled entry is not in an error state, so un-ignoring it posts nothing.
        /// </summary>
        private void SetApplicationIgnoreAndState(MessagesId eventId, string eventSubId, bool ignore)
        {
            this._softwaresToMonitor.ForEach(app =>
            {
                app.Ignore = app.ApplicationName.Equals(eventSubId) ? ignore : app.Ignore;
                if (app.ApplicationName.Equals(eventSubId) && !ignore && InErrorState((SoftwareState)app.State))
                {
                    this._messages.AddMessageWithRepairOption(SoftwareMonitorImpl.ApplicationId, MessagesId.SoftwareMonitor_ModuleName,
                        eventId == MessagesId.SoftwareMonitor_TransitionState ? MessagesId.SoftwareMonitor_TransitionState : MessagesId.ErrorState,
                        MessagesId.Unknown, SeverityLevel.Error, this._swMonitoringStatus,
                        eventSubId, app.Type == (int)SoftwareType.Service ? MessagesId.ServiceRepairOption : MessagesId.Unknown,
                        new object[] { eventSubId });
                }
            });

            this._softwareMonitorData.SoftwareData.ForEach(app =>
            {
                app.Ignore = app.ApplicationName.Equals(eventSubId) ? ignore : app.Ignore;
            });
            this._serviceData.Save();
        }
    }
}
