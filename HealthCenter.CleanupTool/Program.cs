/*
 * Empties either the browser cache or the cookie folders of every user profile on the machine,
 * chosen by the first command-line argument. Main includes Firefox folders only when no Firefox
 * process runs, then calls CleanInternetTemporaryFiles. That method pairs each WMI
 * Win32_UserProfile entry with its hive under HKEY_USERS by SID, reads the Cache or Cookies shell
 * folder value and passes it to DeleteAction. DeleteAction expands %USERPROFILE% against the
 * profile's LocalPath, resolves folders case-insensitively through Folder, and empties them with
 * DeleteFolderContent or FindFolderAndDelete. On Windows 8 and later a cookie run also clears each
 * profile's app-container cookie folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Management;
using Intel.EVLEVIA.Utils;
using Microsoft.Win32;

namespace HealthCenter.CleanupTool
{
    class Program
    {
        /// <summary>
        /// Suffixes joined to a profile's LocalPath: the Local tree is searched for cache folders,
        /// the Roaming tree for cookies folders and cookies.sqlite files.
        /// </summary>
        private const string TempFilesFireFoxFolder = @"\AppData\Local\mozilla\fireFox\profiles";
        private const string CookiesFireFoxFolder = @"\AppData\Roaming\mozilla\fireFox\profiles";
        /// <summary>
        /// Relative to a user's local AppData folder; DeleteMetroCookies joins it to each path from
        /// GetAppDataFolderForAllUsers.
        /// </summary>
        private const string AppContainerPath = @"Packages\windows_ie_ac_001\AC\INetCookies";

        /// <summary>
        /// Deletes the files and subfolders inside temporaryFolder but keeps the folder itself.
        /// Files go first, then each subfolder is emptied recursively and removed with
        /// Delete(true), which can also remove anything left below the depth guard. Failures are
        /// caught per entry, so one locked file does not stop the rest.
        /// </summary>
        private static void DeleteFolderContent(System.IO.DirectoryInfo temporaryFolder, uint step = 0)
        {
            if (temporaryFolder == null)
            {
                return;
            }
            // Recursion guard: below a depth of 100 folders nothing more is deleted.
            if (step > 100)
            {
                return;
            }
            try
            {
                System.IO.FileInfo[] files = temporaryFolder.GetFiles();
                foreach (System.IO.FileInfo fileInfo in files)
                {
                    try
                    {
                        // Only ReadOnly and Archive are cleared, other attributes stay; a
                        // read-only file would make Delete throw.
                        if ((fileInfo.Attributes & (System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Archive)) != 0)
                            fileInfo.Attributes &= ~(System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Archive);
                        fileInfo.Delete();
                    }
                    catch (Exception)
                    {}
                }
            }
            catch (Exception)
            {}
            try
            {
                System.IO.DirectoryInfo[] subFolders = temporaryFolder.GetDirectories();
                foreach (System.IO.DirectoryInfo directoryInfo in subFolders)
                {
                    try
                    {
                        // Each subfolder is one level deeper, whatever the number of its siblings.
                        DeleteFolderContent(directoryInfo, step + 1);
                    }
                    catch (Exception)
                    {}               
                    try
                    {
                        if ((directoryInfo.Attributes & (System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Archive)) != 0)
                            directoryInfo.Attributes &= ~(System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Archive);                        
                        directoryInfo.Delete(true);                        
                    }
                    catch (Exception)
                    {}
                }
            }
            catch (Exception)
            {}
        }

        /// <summary>
        /// Walks down from temporaryFolder looking for subfolders named folderName, ignoring case.
        /// Each match is emptied by DeleteFolderContent and not searched further; other subfolders
        /// are searched recursively. Example: under profiles\x.default\cache the cache folder is
        /// emptied but kept.
        /// </summary>
        private static void FindFolderAndDelete(System.IO.DirectoryInfo temporaryFolder, string folderName, uint step = 0)
        {
            if ((string.IsNullOrEmpty(folderName)) || (temporaryFolder == null))
            {
                return;
            }
            if (step > 100)
            {
                return;
            }
            try
            {
                System.IO.DirectoryInfo[] subFolders = temporaryFolder.GetDirectories();
                foreach (System.IO.DirectoryInfo directoryInfo in subFolders)
                {
                    if (directoryInfo.Name.Equals(folderName,StringComparison.InvariantCultureIgnoreCase))
                    {
                        // DeleteFolderContent starts its own depth count from zero here.
                        DeleteFolderContent(directoryInfo);
                    }
                    else
                    {
                        // As in DeleteFolderContent, the counter grows with depth only.
                        FindFolderAndDelete(directoryInfo, folderName, step + 1);
                    }
                }
            }
            catch (Exception)
            {}
               // Runs for each folder this method visits, even when listing its subfolders failed;
               // a folder named cookies that matched above is emptied instead of being visited.
               // Example: profiles\x.default\cookies.sqlite is deleted in the call for x.default.
               if (folderName.Equals("cookies", StringComparison.OrdinalIgnoreCase))
                {
                try
                {
                    //Cookies: delete cookies.sqlite file
                    System.IO.FileInfo[] files = temporaryFolder.GetFiles();
                    foreach (System.IO.FileInfo fileInfo in files)
                    {
                        try
                        {
                            if (fileInfo.Name.Equals("cookies.sqlite", StringComparison.OrdinalIgnoreCase))
                            {
                                if ((fileInfo.Attributes & (System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Archive)) != 0)
                                    fileInfo.Attributes &= ~(System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Archive);
                                fileInfo.Delete();
                                // Stops at the first match; other files in this folder are left
                                // alone.
                                break;
                            }
                        }
                        catch (Exception)
                        {}
                    }
                }
                catch (Exception)
                {}                
            }
        }
        
        /// <summary>
        /// Empties the IE cache folder (cookies false) or cookie folder of each WMI user profile,
        /// plus its Firefox folders when alsoFireFox is set.
        /// </summary>
        private static void CleanInternetTemporaryFiles(bool alsoFireFox, bool cookies)
        {
    
            //Enumerate Users
            SelectQuery query = new SelectQuery("Win32_UserProfile");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            ManagementObjectCollection moc = searcher.Get();                        
                        
            //Get Subkeys
            String[] names = Registry.Users.GetSubKeyNames();

            string ieFolder = string.Empty;
            string defaultIeFolder = string.Empty;
            
            //Open Registry
            RegistryInterface ri = new RegistryInterface();
            // S-1-5-18 is the LocalSystem SID; its value is kept in defaultIeFolder as the path
            // for profiles that get no folder of their own.
            long result = ri.Open(RegistryInterface.HkeyUsers, @"S-1-5-18\Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders", false, false, false);  
            
            result = cookies? ri.Read("Cookies", ref defaultIeFolder) : ri.Read("Cache", ref defaultIeFolder);
            bool matchingSidFound;
            foreach (ManagementObject profile in moc)
            {
                matchingSidFound = false;
                
                // Each key under HKEY_USERS is tried for every profile. A key name is compared to
                // the SID only after its open succeeds (zero) and a non-empty value is read, so a
                // hive without the value never matches and leads to the fallback below.
                foreach (String keyName in names)
                {
                    result = ri.Open(RegistryInterface.HkeyUsers, keyName + @"\Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders", false, false, false);
                    if (result == 0)
                    {
                        result = cookies? ri.Read("Cookies", ref ieFolder) : ri.Read("Cache", ref ieFolder);
                        if (result == 0)
                        {
                            if (!string.IsNullOrEmpty(ieFolder))
                            {
                                ri.Close();                                 

                                if (keyName.Equals((String)profile["SID"], StringComparison.InvariantCultureIgnoreCase) == true)
                                {                            
                                    DeleteAction(alsoFireFox,cookies,ieFolder,profile);
                                    matchingSidFound = true;                            
                                    break;
                                }
                            }
                        }
                    }
                }                 
                
                //No matching SID found: clean the Default User shell folder
                if (!matchingSidFound)
                {
                  // The fallback is the S-1-5-18 value read before the loop.
                  ieFolder = defaultIeFolder;
                  DeleteAction(alsoFireFox,cookies,ieFolder,profile);
                }                
            }

            //Delete metro cookies for all user profiles
            // It is not safe to use ieFolder assuming it will have some value from the foreach loop above!
            // So clean the appcontainer specific folder for metro cookies.
            if (cookies && WindowsVersion.Version >= Intel.EVLEVIA.Utils.Version.Windows8)
            {
              DeleteMetroCookies();
            }
        }

        private static IEnumerable<string> GetAppDataFolderForAllUsers()
        {
            SelectQuery query = new SelectQuery("Win32_UserProfile");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            ManagementObjectCollection moc = searcher.Get();                        

            string loggedInUsersAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).ToLowerInvariant();

            // This path will be included in the return
            if (!string.IsNullOrEmpty(loggedInUsersAppDataFolder))
            {
                // find the userid of the logged in user
                bool userFound = false;
                foreach (ManagementObject profile in moc)
                {
                    string userId = ((String)profile["LocalPath"]).ToLower();
                    // The profile folder must lead the path as a whole folder, so a LocalPath that
                    // is only a prefix of another user's folder name does not match.
                    if (loggedInUsersAppDataFolder.StartsWith(userId + System.IO.Path.DirectorySeparatorChar))
                    {
                        // Keeps the leading separator, so plain concatenation below forms a valid
                        // path.
                        loggedInUsersAppDataFolder = loggedInUsersAppDataFolder.Substring(userId.Length);
                        userFound = true;
                        break;
                    }
                }
                // Without the current user's profile there is no AppData part to join to the others.
                if (!userFound)
                {
                    yield break;
                }

                // The current user's own profile is yielded too, along with any other profile WMI
                // lists; paths that do not exist become null in Folder, which DeleteFolderContent
                // ignores.
                foreach (ManagementObject profile in moc)
                {
                    string path = ((String) profile["LocalPath"]).ToLower() + loggedInUsersAppDataFolder;
                    yield return path;
                }
            }
        }

        /// <summary>
        /// Missing folders are skipped, since Folder returns null for them.
        /// </summary>
        private static void DeleteMetroCookies()
        {
            foreach (string appDataFolder in GetAppDataFolderForAllUsers())
            {
                string ieCookiesFolder = System.IO.Path.Combine(appDataFolder, AppContainerPath);
                DeleteFolderContent(Folder(ieCookiesFolder));
            }
        }

        /// <summary>
        /// The folder at the path, its names matched regardless of case as on Windows (the paths
        /// here are lowercased or cased at will, and a file system may tell case apart); null when
        /// there is none.
        /// </summary>
        private static System.IO.DirectoryInfo Folder(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return null;
                }
                // Backslashes become the platform separator so the parent can be split off. If the
                // exact path is missing, the parent is resolved the same way and the last name
                // matched ignoring case; recursion ends at the root, where GetDirectoryName
                // returns null. Example: a lowercased ...\packages\windows_ie_ac_001 finds a real
                // Packages folder through its parent.
                string full = System.IO.Path.GetFullPath(path.Replace('\\', System.IO.Path.DirectorySeparatorChar));
                if (System.IO.Directory.Exists(full))
                {
                    return new System.IO.DirectoryInfo(full);
                }
                string parent = System.IO.Path.GetDirectoryName(full);
                System.IO.DirectoryInfo folder = parent == null ? null : Folder(parent);
                string name = System.IO.Path.GetFileName(full);
                // Array.Find returns null when no child name matches, so one missing component
                // makes the whole result null.
                return folder == null ? null : Array.Find(folder.GetDirectories(), d => d.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the profile's IE folder from the shell folder value and empties it, then, when
        /// allowed, searches the profile's Firefox profiles tree for cache or cookies folders.
        /// </summary>
        private static void DeleteAction(bool alsoFireFox, bool cookies, string ieFolder,ManagementBaseObject profile)
        {
            if (ieFolder.Contains("%USERPROFILE%"))
            {
                ieFolder = ieFolder.Substring(ieFolder.IndexOf("\\")).ToLower(CultureInfo.InvariantCulture);
                ieFolder = ((String)profile["LocalPath"]).ToLower(CultureInfo.InvariantCulture) + ieFolder;
            }
                                                                               
            // A profile without a shell folder value (and no LocalSystem default) has no IE folder
            // to empty; its Firefox folders are still cleaned.
            DeleteFolderContent(Folder(ieFolder));
            //Firefox
            string ffFolder = "";
            if (alsoFireFox)
            {
                // cookies selects the Roaming tree, where FindFolderAndDelete also removes
                // cookies.sqlite files.
                ffFolder = ((String)profile["LocalPath"]).ToLower(CultureInfo.InvariantCulture) + (cookies? CookiesFireFoxFolder: TempFilesFireFoxFolder);
                FindFolderAndDelete(Folder(ffFolder), cookies? "cookies" :"cache");
            }
        }

        /// <summary>
        /// Exit codes: 1 without arguments, the large constant below when Firefox was skipped, 0
        /// otherwise.
        /// </summary>
        private static int Main(string[] args)
        {
         
          bool alsoFireFox = false;
          //The process should terminate silently.
          //But every time there is an incorrect input we should emit an error code
            if (args != null && args.Length > 0)
            {
                // Firefox folders are included only when no process named FireFox is found.
                Process[] firefoxProcesses = Process.GetProcessesByName("FireFox");
                alsoFireFox = firefoxProcesses.Length == 0;
                switch (args[0])
                {
                    case "T":
                        CleanInternetTemporaryFiles(alsoFireFox, false);
                        break;
                    case "C":
                        CleanInternetTemporaryFiles(alsoFireFox, true);
                        break;
                    // Any first argument other than "C", including a lowercase "c", cleans
                    // temporary files just like "T"; later arguments are ignored.
                    default:
                        CleanInternetTemporaryFiles(alsoFireFox, false);
                        break;
                }
            }
            else
            {
                //Incorrect Usage
                return 1;
                
            }
            
            
            // Reached only when arguments were given, so false here means a FireFox process was
            // found and only IE folders were cleaned.
            if (!alsoFireFox)
            {
                //There are Firefox instances, so all we could do was to delete IE temporary files.
                //This is to inform the caller about that.
                return 253292296;               
            }
            return 0;           
        }
    }
}
