/*
 * Exercises the service's ISV calls through its WMI classes, inside a RunningService that is
 * enrolled at construction and disposed after each test. Register sends a fresh RSA public key
 * with the service password and gets back an id plus a password encrypted to that key. Set then
 * uploads a serialized registration request under that id and password. The tests read the effect
 * back as carousel tiles, task and software instances, messages, application states and UI events.
 * The last test checks ValidateIsvInputData alone, against the 8×8 PNG written to the temp folder
 * that every request uses for both images.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.IsvSdk.Common;
using Intel.EVLEVIA.ServiceManager.Common;
using Intel.EVLEVIA.ServiceManager.Common.WMI;
using Intel.EVLEVIA.Tests;
using Intel.EVLEVIA.Utils;
using Xunit;
using static Intel.EVLEVIA.ServiceManager.Tests.Service;

namespace Intel.EVLEVIA.ServiceManager.Tests
{
    /// <summary>
    /// Third-party (ISV) applications: registration, their carousel tile, health-center tasks and
    /// monitored software, their state and their messages, through the service's WMI classes.
    /// </summary>
    public sealed class IsvTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the service is already up when
        /// the constructor calls Enroll.
        /// </summary>
        private readonly RunningService _service = new RunningService();
        private readonly string _icon = Path.Combine(Path.GetTempPath(), "evlevia-isv-icon.png");

        public IsvTests()
        {
            Enroll();
            // A real PNG is needed because, with the image check on, a text file given as an image
            // is rejected.
            using (var icon = new System.Drawing.Bitmap(8, 8))
                icon.Save(_icon, System.Drawing.Imaging.ImageFormat.Png);
        }

        public void Dispose()
        {
            _service.Dispose();
        }

        /// <summary>
        /// Registers an application with a new key pair; answers its id and its decrypted password.
        /// </summary>
        private static KeyValuePair<string, string> Register()
        {
            // The 2048-bit key pair lives only inside this method. Only the public half, from
            // ExportParameters(false), goes to the service; the private half decrypts the returned
            // password with OAEP padding, which is what true selects.
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                var result = Invoke("RegisterIsvApplication", "servicePassword", Password.ToCharArray(),
                                    "applicationRequest", Serializer.SerializeObject(rsa.ExportParameters(false)));
                // ReturnValue 0 means the application was registered.
                Assert.Equal(0, Convert.ToInt32(result["ReturnValue"]));
                var info = (EncryptedApplicationRegistrationInfo)Serializer.DeserializeObject((string)result["registrationInfo"], typeof(EncryptedApplicationRegistrationInfo));
                // The decrypted bytes, read as UTF-8, are the password that later calls send as
                // app.Value.
                return new KeyValuePair<string, string>(info.Guid, Encoding.UTF8.GetString(rsa.Decrypt(info.EncryptedPassword, true)));
            }
        }

        private ApplicationRegistrationRequest Request(string name)
        {
            // Each request holds one tile, one weekly task named after the application plus "
            // scan", and one monitored program whose executable is the lower-cased name plus
            // "-agent"; for example, Alpha gives alpha-agent.
            var request = new ApplicationRegistrationRequest();
            request.UIApp = new IsvUIApplication
            {
                ApplicationName = name, LargeImage = _icon, DescriptionImage = _icon, LaunchCommand = "/bin/true",
                Description = name + " tile", DescriptionLinkUri = "http://localhost/" + name
            };
            request.IsvHealthCenterData.TasksData.Add(new IsvTaskData { Name = name + " scan", ExecutionCommandPath = "/bin/true", TaskFrequency = IsvTaskFrequency.Weekly });
            request.IsvSwMonitorData.IsvSoftwareData.Add(new IsvSoftwareData { ApplicationName = name + " agent", ExecutableName = name.ToLowerInvariant() + "-agent" });
            return request;
        }

        private static Status Set(KeyValuePair<string, string> app, ApplicationRegistrationRequest request, string password = null)
        {
            // With no password given, the application's own password is sent; passwords travel as
            // char arrays.
            return Call("SetIsvApplication", "isvPassword", (password ?? app.Value).ToCharArray(), "applicationId", app.Key,
                        "applicationRequest", Serializer.SerializeObject(request));
        }

        private static IEnumerable<ManagementBaseObject> Instances(string className)
        {
            // The instances are copied into a list before the management class is disposed.
            using (var managementClass = new ManagementClass(@"root\SynoLor:" + className))
                return managementClass.GetInstances().Cast<ManagementBaseObject>().ToList();
        }

        [Fact]
        public void RegisteredApplicationsSetTheirTileTasksAndSoftwareAndAreListed()
        {
            var first = Register();
            var second = Register();
            // Each registration gets its own id.
            Assert.NotEqual(first.Key, second.Key);
            Assert.Equal(Status.Success, Set(first, Request("Alpha")));
            Assert.Equal(Status.Success, Set(second, Request("Beta")));

            var tiles = IsvCarouselApplications.GetInstances().ToList();
            // Tile names are sorted before comparing, so the order the service lists them in
            // doesn't matter.
            Assert.Equal(new[] { "Alpha", "Beta" }, tiles.Select(tile => tile.ApplicationName).OrderBy(name => name));
            Assert.Equal("/bin/true", tiles.Single(tile => tile.Guid == first.Key).LaunchCommand);
            // Task and software instances carry the owning application's id in their Guid
            // property.
            Assert.Contains(Instances("EVLEVIA_IsvHealthCenterTasks"), task => (string)task["Name"] == "Beta scan" && (string)task["Guid"] == second.Key);
            Assert.Contains(Instances("EVLEVIA_IsvSoftwareMonitorTasks"), sw => (string)sw["ExecutableName"] == "alpha-agent" && (string)sw["Guid"] == first.Key);
        }

        [Fact]
        public void AnIsvMessageUpdatesTheApplicationState()
        {
            var app = Register();
            Set(app, Request("Alpha"));
            // An empty message text is accepted. A Warning message is listed under the
            // application's tile name and moves that application's state to Warning.
            Assert.Equal(Status.Success, Call("AddIsvMessage", "isvPassword", app.Value.ToCharArray(), "applicationId", app.Key, "eventId", 3,
                                              "eventTitle", "Agent stopped", "message", "", "eventSeverityLevel", (int)MessageSeverityLevel.Warning));
            Assert.Contains(Common.ServiceManager.GetMessageList(), message => message.EventTitle == "Agent stopped" && message.ApplicationName == "Alpha");
            Assert.Contains(new Common.ServiceManager().ApplicationsState(),
                            state => state.ApplicationId == new Guid(app.Key) && state.ApplicationSeverityLevel == SeverityLevel.Warning);
        }

        [Fact]
        public void AnUnregisteredApplicationIsGone()
        {
            var app = Register();
            Set(app, Request("Alpha"));
            // Unregistering removes the tile and the task instances, and the old id with its
            // password is then refused with AccessDenied.
            Assert.Equal(Status.Success, Call("UnregisterIsvApplication", "isvPassword", app.Value.ToCharArray(), "applicationId", app.Key));
            Assert.Empty(IsvCarouselApplications.GetInstances());
            Assert.Empty(Instances("EVLEVIA_IsvHealthCenterTasks"));
            Assert.Equal(Status.AccessDenied, Set(app, Request("Alpha")));
        }

        [Fact]
        public void SettingAndUnregisteringAnApplicationFireTheEventsTheMainUiHandles()
        {
            var events = new ConcurrentQueue<EvleviaMessage>();
            // Watches messages addressed to the main UI's id; the concurrent queue takes them from
            // the watcher's thread.
            using (var watcher = new MessageEventWatcherImpl(GlobalApplicationInfo.EvleviaUiGuid.ToString()))
            {
                watcher.EventArrived += events.Enqueue;
                watcher.Start();
                var app = Register();
                Set(app, Request("Alpha"));
                Call("UnregisterIsvApplication", "isvPassword", app.Value.ToCharArray(), "applicationId", app.Key);
                // Waits for at least the add and the remove event; the remove event carries the
                // application id as its message.
                WaitFor(() => events.Count, count => count >= 2);
                watcher.Stop();
                Assert.Contains(events, e => e.EventId == (int)MessagesId.IsvAppAddEvent);
                Assert.Contains(events, e => e.EventId == (int)MessagesId.IsvAppRemoveEvent && e.Message == app.Key);
            }
        }

        [Fact]
        public void BadInputGetsTheDocumentedCodes()
        {
            var app = Register();
            // An empty application name gives InvalidArgument. A wrong password, an unknown id
            // with a right password, and registration with a wrong service password all give
            // AccessDenied.
            Assert.Equal(Status.InvalidArgument, Set(app, Request("")));
            Assert.Equal(Status.AccessDenied, Set(app, Request("Alpha"), "wrong"));
            Assert.Equal(Status.AccessDenied, Set(new KeyValuePair<string, string>(Guid.NewGuid().ToString(), app.Value), Request("Alpha")));
            Assert.Equal(Status.AccessDenied, Call("RegisterIsvApplication", "servicePassword", "wrong".ToCharArray(), "applicationRequest", ""));
        }

        [Fact]
        public void RegistrationInputRules()
        {
            var empty = new ApplicationRegistrationRequest();
            // With the second argument true, each of these throws ArgumentException: a request
            // with nothing filled, a task without a name, a large image that isn't an image, and a
            // link that isn't a URI.
            Assert.Throws<ArgumentException>(() => ValidateIsvInputData.ValidateAllFieldsFilled(empty, true));
            var noTaskName = Request("Alpha");
            noTaskName.IsvHealthCenterData.TasksData[0].Name = "";
            Assert.Throws<ArgumentException>(() => ValidateIsvInputData.ValidateAllFieldsFilled(noTaskName, true));
            var notAnImage = Request("Alpha");
            notAnImage.UIApp.LargeImage = "/etc/hostname";
            Assert.Throws<ArgumentException>(() => ValidateIsvInputData.ValidateAllFieldsFilled(notAnImage, true));
            // With false, the same non-image path passes, so that argument alone turns the image
            // check on.
            ValidateIsvInputData.ValidateAllFieldsFilled(notAnImage, false);
            var imageInAVariable = Request("Alpha");
            // A %VAR% in an image path is expanded from the environment before the check; the
            // variable stays set in this process after the test.
            Environment.SetEnvironmentVariable("EVLEVIA_IMAGES", Path.GetDirectoryName(_icon));
            imageInAVariable.UIApp.LargeImage = Path.Combine("%EVLEVIA_IMAGES%", Path.GetFileName(_icon));
            ValidateIsvInputData.ValidateAllFieldsFilled(imageInAVariable, true);
            var badLink = Request("Alpha");
            badLink.UIApp.DescriptionLinkUri = "not a link";
            Assert.Throws<ArgumentException>(() => ValidateIsvInputData.ValidateAllFieldsFilled(badLink, true));
        }
    }
}
