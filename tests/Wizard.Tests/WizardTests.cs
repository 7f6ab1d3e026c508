/*
 * Saves wizard tiles through ApplicationsSettings and reads them back the way the main window
 * does, checking both their order and their fields. Both data files are saved beforehand and put
 * back afterwards, so running the test leaves the machine's settings as they were.
 */
using System;
using System.IO;
using System.Linq;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Common.Contracts;
using Intel.EVLEVIA.Tests;
using Intel.EVLEVIA.UI.ConfigurationWizard.Models;
using Xunit;

namespace Intel.EVLEVIA.UI.ConfigurationWizard.Tests
{
    /// <summary>
    /// The tiles the wizard saves, read back as the main window reads them at start.
    /// </summary>
    public class WizardTests
    {
        [Fact]
        public void SavedTilesReadBackInTheirOrder()
        {
            // The files lie in the service's data folder, which a test starting the service clears.
            using (RunningService.Exclusive())
            {
                // The tile file and the order file are handled together, because saving writes
                // both of them.
                var files = new[] { UiAllApplicationsData.Filename, UiAllApplicationsData.OrderFilename };
                // A null entry marks a file that did not exist, so the finally block deletes it
                // instead of restoring it.
                var kept = files.Select(file => File.Exists(file) ? File.ReadAllBytes(file) : null).ToArray();
                try
                {
                    foreach (var file in files)
                        File.Delete(file);
                    // Nothing saved: the wizard starts from the main window's own applets.
                    Assert.Contains(ApplicationsSettings.Load(), app => app.Guid == GlobalApplicationInfo.EnergySaverGuid);

                    var applet = new ApplicationModelBase { Guid = Guid.NewGuid(), ApplicationName = "Applet" };
                    var custom = new ApplicationModelBase
                    {
                        Guid = Guid.NewGuid(),
                        ApplicationName = "Tool",
                        LaunchCommand = "/opt/tool/tool.exe",
                        LaunchCommandArguments = "-run",
                        LargeImage = "/opt/tool/tool.png",
                        DescriptionLinkUri = new Uri("http://localhost/tool")
                    };
                    // The order given here, custom then applet, is the priority order expected
                    // back.
                    ApplicationsSettings.Save(new[] { custom, applet });

                    var data = UiAllApplicationsData.LoadOrder();
                    // Priority entries keep the order in which the tiles were saved.
                    Assert.Equal(new[] { custom.Guid, applet.Guid }, data.ApplicationsPriority.Select(order => order.ApplicationGUID));
                    var read = data.AllApplications.Single(app => app.Guid == custom.Guid);
                    // Every field set on the custom tile, including the launch command, image and
                    // link, must survive the round trip.
                    Assert.Equal(new object[] { "Tool", "/opt/tool/tool.exe", "-run", "/opt/tool/tool.png", new Uri("http://localhost/tool") },
                                 new object[] { read.ApplicationName, read.LaunchCommand, read.LaunchCommandArguments, read.LargeImage, read.DescriptionLinkUri });
                    Assert.Equal(new[] { custom.Guid, applet.Guid }, ApplicationsSettings.Load().Select(app => app.Guid));
                }
                finally
                {
                    // Restores each file by index to its saved bytes, or removes it if it had not
                    // existed.
                    for (var i = 0; i < files.Length; i++)
                    {
                        if (kept[i] == null)
                            File.Delete(files[i]);
                        else
                            File.WriteAllBytes(files[i], kept[i]);
                    }
                }
            }
        }
    }
}
