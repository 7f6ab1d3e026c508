/*
 * Runs the browser cleanup tool as a child mono process against a throwaway Unix account whose
 * home is a fresh temporary folder. The constructor recreates the account, derives its SID from
 * its UID and writes the cache and cookies shell folders under that SID in the registry, so the
 * tool resolves them inside the temporary home. Dispose removes the registry key, the account and
 * the folder. The test plants files in cache, cookie and unrelated locations, runs each switch and
 * checks which files are gone.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Intel.EVLEVIA.Tests;
using Microsoft.Win32;
using Xunit;

namespace Intel.EVLEVIA.PCHealthCenter.Tests
{
    /// <summary>
    /// The browser cleanup tool, run as the README says, on a made-up user profile (an account
    /// whose home is a temporary folder) with browser caches and cookies.
    /// </summary>
    public sealed class CleanupToolTests : IDisposable
    {
        private const string User = "evlevia-cleanup";
        private const string ShellFolders = @"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders";
        /// <summary>
        /// A new GUID per instance keeps each run's home folder separate.
        /// </summary>
        private readonly string _home = Path.Combine(Path.GetTempPath(), "evlevia-profile-" + Guid.NewGuid().ToString("N"));
        private readonly string _sid;

        public CleanupToolTests()
        {
            // Removes an account left from an earlier run. The exit code is ignored because the
            // account may not exist.
            Exec("userdel", User);
            Directory.CreateDirectory(_home);
            // -M creates no home, since the folder was just made here, and UID_MIN=1000 keeps the
            // UID in the ordinary user range.
            Assert.Equal(0, Exec("useradd", "-M -K UID_MIN=1000 -d " + _home + " " + User));
            // The third colon-separated field of the account's /etc/passwd line is its UID, which
            // is appended to the fixed prefix to form the registry SID for this user. Single fails
            // if the account is missing or listed twice.
            _sid = "S-1-22-1-" + System.IO.File.ReadAllLines("/etc/passwd").Select(line => line.Split(':')).Single(f => f[0] == User)[2];
            using (var key = Registry.Users.CreateSubKey(_sid + @"\" + ShellFolders))
            {
                // The values use %USERPROFILE%, so they expand to the account's home only when the
                // tool reads them.
                key.SetValue("Cache", @"%USERPROFILE%\AppData\Local\Microsoft\Windows\INetCache");
                key.SetValue("Cookies", @"%USERPROFILE%\AppData\Roaming\Microsoft\Windows\Cookies");
            }
        }

        public void Dispose()
        {
            // Passing false means no error is raised if the key is already gone.
            Registry.Users.DeleteSubKeyTree(_sid, false);
            Exec("userdel", User);
            Directory.Delete(_home, true);
        }

        private static int Exec(string program, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                // Standard error is read to the end before waiting, so a child that fills the pipe
                // cannot block WaitForExit.
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private string Make(string relative)
        {
            // The relative paths use forward slashes, so they combine into valid paths under the
            // home on this system.
            var path = Path.Combine(_home, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, "data");
            return path;
        }

        private int Clean(string cleanupSwitch)
        {
            // Runs the built tool under mono with one switch argument and returns its exit code.
            var start = new ProcessStartInfo("mono", Path.Combine(RunningService.Bin, "HealthCenter.CleanupTool.exe") + " " + cleanupSwitch) { UseShellExecute = false };
            // MONO_IOMAP=all lets the tool's backslash and mixed-case Windows paths resolve on a
            // case-sensitive file system.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // HOME points at the temporary profile. XDG_DATA_HOME is removed so the default under
            // HOME applies, which is where the .local/share cookie file is planted.
            start.EnvironmentVariables["HOME"] = _home;
            start.EnvironmentVariables.Remove("XDG_DATA_HOME");
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void EachSwitchEmptiesExactlyItsFolders()
        {
            var ieCache = Make(@"AppData/Local/Microsoft/Windows/INetCache/Content/page.htm");
            var firefoxCache = Make(@"AppData/Local/Mozilla/Firefox/Profiles/abc.default/cache2/entries/1");
            var firefoxCacheFolder = Make(@"AppData/Local/Mozilla/Firefox/Profiles/abc.default/Cache/entry");
            var ieCookies = Make(@"AppData/Roaming/Microsoft/Windows/Cookies/site.txt");
            var firefoxCookies = Make(@"AppData/Roaming/Mozilla/Firefox/Profiles/abc.default/cookies.sqlite");
            var metroCookies = Make(@".local/share/Packages/windows_ie_ac_001/AC/INetCookies/metro.txt");
            var bookmarks = Make(@"AppData/Roaming/Mozilla/Firefox/Profiles/abc.default/places.sqlite");
            var document = Make(@"Documents/letter.txt");

            // Switch T empties only the cache folders. The Cache folder stays but loses its entry,
            // while the cache2 entries, cookies, bookmarks and the document remain.
            Assert.Equal(0, Clean("T"));
            Assert.False(System.IO.File.Exists(ieCache));
            Assert.False(System.IO.File.Exists(firefoxCacheFolder));
            Assert.True(Directory.Exists(Path.GetDirectoryName(firefoxCacheFolder)));
            Assert.All(new[] { firefoxCache, ieCookies, firefoxCookies, metroCookies, bookmarks, document }, path => Assert.True(System.IO.File.Exists(path), path));

            // Switch C deletes the three cookie files, including the one under .local/share, and
            // keeps everything else.
            Assert.Equal(0, Clean("C"));
            Assert.All(new[] { ieCookies, firefoxCookies, metroCookies }, path => Assert.False(System.IO.File.Exists(path), path));
            Assert.All(new[] { firefoxCache, bookmarks, document }, path => Assert.True(System.IO.File.Exists(path), path));

            // An empty switch is rejected with exit code 1.
            Assert.Equal(1, Clean(""));
        }
    }
}
