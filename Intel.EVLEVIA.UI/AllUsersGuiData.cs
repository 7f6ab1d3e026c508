/*
 * Stores UI flags shared by every user in one XML file, loaded once through a lazily created
 * shared instance. Instance loads the file under a lock, Load() returns that same object, and Save
 * writes the XML and then calls FileSystemAccessControl.ClearFileAcls on the file.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Intel.EVLEVIA.Common;
using Intel.EVLEVIA.Common.Configuration;
using Intel.EVLEVIA.Utils;


namespace Intel.EVLEVIA.UI
{
    [XmlRootAttribute("AllUsersGuiData")]
    public class AllUsersGuiData : XmlFile<AllUsersGuiData>
    {
        public static readonly string Filename = Path.Combine(GlobalApplicationInfo.ApplicationGuiDataPath, "AllUsersGuiData.xml");

        /// <summary>
        /// Thread safety singleton pattern implementation variables
        /// </summary>
        private static readonly object SyncRoot = new Object();
        private static volatile AllUsersGuiData _instance;

        /// <summary>
        /// Instance variable of the singleton pattern based on volatile type
        /// </summary>
        public static AllUsersGuiData Instance
        {
            get
            {
                try
                {
                    // Double-checked locking: the volatile field lets most reads skip the lock,
                    // and the second check stops two threads from both loading.
                    if (_instance == null)
                    {
                        lock (SyncRoot)
                        {
                            if (_instance == null)
                            {
                                _instance = Load(Filename);
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    // A failed load is logged, and Instance returns null; the field stays null, so
                    // the next access tries loading again.
                    EvleviaLogger.Instance.Error(exp);
                }
                
                return _instance;
            }
        }

        public void Save()
        {
            base.Save();
            // The ACL call runs only after base.Save returns.
            FileSystemAccessControl.ClearFileAcls(Filename,false);
        }

        public AllUsersGuiData()
        {
            InitAllElements();
        }

        private void InitAllElements()
        {
        }
        
        public static AllUsersGuiData Load()
        {
            // Returns the shared instance rather than reading the file again.
            return Instance;
        }

        public bool LicenseAccepted { get; set; }
        /// <summary>
        /// Nullable, so a stored null can differ from an explicit false.
        /// </summary>
        public bool? TangoCreekLicenseAccepted { get; set; }
        public bool NeverRemindEvleviaUnconfigured { get; set; }
        public bool NeverRemindUpdate { get; set; }
    }
}
