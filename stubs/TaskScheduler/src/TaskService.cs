// Stands in for the Task Scheduler 2.0 COM interop (Interop.TaskScheduler, from taskschd.dll), a
// host: the Windows Task Scheduler service. Folders and tasks are kept on disk under the folder
// named by the appSettings key "TaskSchedulerFolder" of the process's configuration file: a task's
// definition in Tasks\<folder>\<name> (as Windows keeps them in System32\Tasks), its run state
// in TaskCache\<folder>\<name>. Running a task starts its program; nothing fires on a trigger.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace TaskScheduler
{
    public enum _TASK_STATE
    {
        TASK_STATE_UNKNOWN = 0,
        TASK_STATE_DISABLED = 1,
        TASK_STATE_QUEUED = 2,
        TASK_STATE_READY = 3,
        TASK_STATE_RUNNING = 4
    }

    public enum _TASK_CREATION
    {
        TASK_CREATE = 2,
        TASK_UPDATE = 4,
        TASK_CREATE_OR_UPDATE = 6
    }

    public enum _TASK_LOGON_TYPE
    {
        TASK_LOGON_NONE = 0,
        TASK_LOGON_SERVICE_ACCOUNT = 5
    }

    public interface ITaskService
    {
        void Connect(object serverName, object user, object domain, object password);
        ITaskFolder GetFolder(string path);
        ITaskDefinition NewTask(uint flags);
    }

    public interface ITaskFolder
    {
        void DeleteFolder(string subFolderName, int flags);
        IRegisteredTask GetTask(string path);
        IRegisteredTaskCollection GetTasks(int flags);
        void DeleteTask(string name, int flags);
        IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition pDefinition, int flags, object userId, object password,
                                               _TASK_LOGON_TYPE logonType, object sddl);
    }

    public interface IRegisteredTaskCollection : IEnumerable
    {
    }

    public interface IRegisteredTask
    {
        string Name { get; }
        _TASK_STATE State { get; }
        bool Enabled { get; set; }
        DateTime LastRunTime { get; }
        int LastTaskResult { get; }
        DateTime NextRunTime { get; }
        ITaskDefinition Definition { get; }
        IRunningTask Run(object parameters);
    }

    public interface IRunningTask
    {
        string Name { get; }
    }

    /// <summary>The scheduler (the coclass): <c>new TaskScheduler()</c>, then Connect.</summary>
    public class TaskScheduler : ITaskService
    {
        private string _root;

        public void Connect(object serverName, object user, object domain, object password)
        {
            // All four arguments are ignored and the store is always the local configured folder.
            // The real Connect uses them to reach a named computer as a given user.
            _root = Store.Root;
        }

        public ITaskFolder GetFolder(string path)
        {
            var folder = new TaskFolder(ConnectedRoot(), path);
            if (!Directory.Exists(folder.Directory))
            {
                throw new FileNotFoundException("The system cannot find the file specified.", path);
            }
            return folder;
        }

        public ITaskDefinition NewTask(uint flags)
        {
            ConnectedRoot();
            return new TaskDefinition();
        }

        private string ConnectedRoot()
        {
            if (_root == null)
            {
                throw new COMException("The Task Scheduler service is not connected.", unchecked((int)0x80041315));
            }
            return _root;
        }
    }

    internal sealed class TaskFolder : ITaskFolder
    {
        private readonly string _root;
        private readonly string _path;

        internal TaskFolder(string root, string path)
        {
            _root = root;
            _path = Store.Normalize(path);
        }

        internal string Directory => Store.Definitions(_root, _path);

        public void DeleteFolder(string subFolderName, int flags)
        {
            string path = Store.Combine(_path, subFolderName);
            string definitions = Store.Definitions(_root, path);
            if (!System.IO.Directory.Exists(definitions))
            {
                throw new FileNotFoundException("The system cannot find the file specified.", path);
            }
            if (System.IO.Directory.EnumerateFileSystemEntries(definitions).Any())
            {
                throw new IOException("The folder " + path + " is not empty.");
            }
            System.IO.Directory.Delete(definitions);
            if (System.IO.Directory.Exists(Store.States(_root, path)))
            {
                System.IO.Directory.Delete(Store.States(_root, path), true);
            }
        }

        public IRegisteredTask GetTask(string path)
        {
            var task = new RegisteredTask(_root, Store.Combine(_path, path));
            if (!File.Exists(task.DefinitionFile))
            {
                throw new FileNotFoundException("The system cannot find the file specified.", path);
            }
            return task;
        }

        public IRegisteredTaskCollection GetTasks(int flags)
        {
            // The flags are ignored and every task file is listed. The real GetTasks lists hidden
            // tasks only when the flags include TASK_ENUM_HIDDEN.
            return new RegisteredTaskCollection(System.IO.Directory.GetFiles(Directory).Select(Path.GetFileName)
                .Where(name => !name.StartsWith(".")).OrderBy(name => name, StringComparer.Ordinal)
                .Select(name => (IRegisteredTask)new RegisteredTask(_root, Store.Combine(_path, name))).ToList());
        }

        public void DeleteTask(string name, int flags)
        {
            var task = (RegisteredTask)GetTask(name);
            File.Delete(task.DefinitionFile);
            File.Delete(task.StateFile);
        }

        /// <summary>Creates the task, or replaces its definition (run state kept); folders in the path are created.</summary>
        public IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition pDefinition, int flags, object userId, object password,
                                                      _TASK_LOGON_TYPE logonType, object sddl)
        {
            var task = new RegisteredTask(_root, Store.Combine(_path, path));
            bool exists = File.Exists(task.DefinitionFile);
            if (exists ? (flags & (int)_TASK_CREATION.TASK_UPDATE) == 0 : (flags & (int)_TASK_CREATION.TASK_CREATE) == 0)
            {
                throw new COMException(exists ? "Cannot create a file when that file already exists." : "The system cannot find the file specified.",
                                       unchecked(exists ? (int)0x800700B7 : (int)0x80070002));
            }
            // userId, password, logonType and sddl are ignored, so no principal, stored credential
            // or security descriptor is kept. The real registration applies them to the task.
            task.Write((TaskDefinition)pDefinition);
            return task;
        }
    }

    internal sealed class RegisteredTaskCollection : List<IRegisteredTask>, IRegisteredTaskCollection
    {
        internal RegisteredTaskCollection(IEnumerable<IRegisteredTask> tasks) : base(tasks)
        {
        }
    }

    internal sealed class RegisteredTask : IRegisteredTask, IRunningTask
    {
        /// <summary>The date (OLE date 0) the scheduler reports for no run.</summary>
        private static readonly DateTime None = new DateTime(1899, 12, 30);
        /// <summary>Last results while the task runs (SCHED_S_TASK_RUNNING) and before its first run (SCHED_S_TASK_HAS_NOT_RUN).</summary>
        private const int Running = 0x41301, NotRun = 0x41303;

        private readonly string _root;
        private readonly string _path;

        internal RegisteredTask(string root, string path)
        {
            _root = root;
            _path = path;
        }

        internal string DefinitionFile => Store.Definitions(_root, _path);
        internal string StateFile => Store.States(_root, _path);

        public string Name => _path.Substring(_path.LastIndexOf('\\') + 1);

        public ITaskDefinition Definition => TaskDefinition.FromXml(XElement.Parse(File.ReadAllText(DefinitionFile)));

        public bool Enabled
        {
            get { return Definition.Settings.Enabled; }
            set
            {
                var definition = (TaskDefinition)Definition;
                definition.Enabled = value;
                Write(definition);
            }
        }

        /// <summary>
        /// Only disabled, running and ready are ever reported. The real service can also report
        /// queued and unknown.
        /// </summary>
        public _TASK_STATE State => !Enabled ? _TASK_STATE.TASK_STATE_DISABLED
                                    : RunState.Item3 ? _TASK_STATE.TASK_STATE_RUNNING : _TASK_STATE.TASK_STATE_READY;

        public DateTime LastRunTime => RunState.Item1;

        public int LastTaskResult => RunState.Item2;

        public DateTime NextRunTime
        {
            get
            {
                var definition = (TaskDefinition)Definition;
                return definition.Enabled ? definition.NextRun(DateTime.Now) ?? None : None;
            }
        }

        /// <summary>Starts the program of the task's first action now; its exit code becomes the last result.</summary>
        public IRunningTask Run(object parameters)
        {
            var definition = (TaskDefinition)Definition;
            if (!definition.Enabled)
            {
                throw new COMException("The task is disabled.", unchecked((int)0x80041326));
            }
            // Only the first action is started, and parameters is ignored. The real Run starts
            // every action in turn and substitutes the parameters for $(Arg0) and the like. Here
            // the program also runs as a child of the calling process rather than under the
            // scheduler service.
            ExecAction action = definition.ExecActions.First();
            try
            {
                var process = new Process { StartInfo = new ProcessStartInfo(action.Path, action.Arguments ?? string.Empty) { UseShellExecute = false }, EnableRaisingEvents = true };
                process.Exited += (sender, args) => WriteRunState(null, process.ExitCode, 0);
                lock (this)
                {
                    process.Start();
                    WriteRunState(DateTime.Now, Running, process.Id);
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                WriteRunState(DateTime.Now, unchecked((int)0x80070002), 0);
            }
            return this;
        }

        internal void Write(TaskDefinition definition)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DefinitionFile));
            Store.Replace(DefinitionFile, definition.ToXml().ToString());
        }

        /// <summary>
        /// Last run time, last result, running: the program runs, or the process that started it
        /// (which records the result at its end) still lives.
        /// </summary>
        private Tuple<DateTime, int, bool> RunState
        {
            get
            {
                if (!File.Exists(StateFile))
                {
                    return Tuple.Create(None, NotRun, false);
                }
                XElement state = XElement.Parse(File.ReadAllText(StateFile));
                int pid = (int)state.Attribute("Pid");
                return Tuple.Create(DateTime.Parse((string)state.Attribute("LastRunTime"), CultureInfo.InvariantCulture),
                                    (int)state.Attribute("LastTaskResult"), pid != 0 && (Alive(pid) || Alive((int)state.Attribute("Host"))));
            }
        }

        /// <param name="lastRun">the run's start; null keeps the recorded one (the run ended)</param>
        private void WriteRunState(DateTime? lastRun, int result, int pid)
        {
            lock (this)
            {
                // A task deleted while it ran keeps no state.
                if (!File.Exists(DefinitionFile))
                {
                    return;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(StateFile));
                Store.Replace(StateFile, new XElement("State", new XAttribute("LastRunTime", (lastRun ?? LastRunTime).ToString("s", CultureInfo.InvariantCulture)),
                                                      new XAttribute("LastTaskResult", result), new XAttribute("Pid", pid),
                                                      new XAttribute("Host", Process.GetCurrentProcess().Id)).ToString());
            }
        }

        private static bool Alive(int pid)
        {
            return Directory.Exists("/proc/" + pid);
        }
    }

    /// <summary>Where folders and tasks are kept.</summary>
    internal static class Store
    {
        private const string SettingKey = "TaskSchedulerFolder";

        /// <summary>appSettings "TaskSchedulerFolder" of this process's configuration file: the only place it is read.</summary>
        internal static string Root
        {
            get
            {
                string value = ConfigurationManager.AppSettings[SettingKey];
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new COMException(string.Format("The Task Scheduler stand-in has no folder: add <add key=\"{0}\" value=\"<folder>\"/> to appSettings in {1}.",
                        SettingKey, AppDomain.CurrentDomain.SetupInformation.ConfigurationFile), unchecked((int)0x80070422));
                }
                Directory.CreateDirectory(Path.Combine(value, "Tasks"));
                return value;
            }
        }

        internal static string Normalize(string path) => "\\" + (path ?? string.Empty).Trim('\\');

        internal static string Combine(string folder, string path) => path.StartsWith("\\") ? Normalize(path) : Normalize(folder.TrimEnd('\\') + "\\" + path);

        internal static string Definitions(string root, string path) => Local(Path.Combine(root, "Tasks"), path);

        internal static string States(string root, string path) => Local(Path.Combine(root, "TaskCache"), path);

        private static string Local(string baseFolder, string path) => Path.Combine(new[] { baseFolder }.Concat(path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries)).ToArray());

        /// <summary>Writes the file whole, so a reader in another process never sees it half written.</summary>
        internal static void Replace(string file, string text)
        {
            // A name starting with a dot is no task (GetTasks skips it).
            string temporary = Path.Combine(Path.GetDirectoryName(file), "." + Guid.NewGuid().ToString("N"));
            File.WriteAllText(temporary, text);
            if (File.Exists(file))
            {
                File.Replace(temporary, file, null);
            }
            else
            {
                File.Move(temporary, file);
            }
        }
    }
}
