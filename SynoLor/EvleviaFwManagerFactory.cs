/*
 * Chooses and caches the single firmware manager for the process according to the configured
 * platform. Instance uses double-checked locking on SyncObject with a volatile field, so only the
 * first caller builds the manager and later callers read it without locking. The Default and
 * IntelCvt choices also probe the hardware and leave the field null when it does not qualify,
 * which ends in an exception; because nothing is cached then, every later access repeats the probe
 * and throws again.
 */
using System;
using System.Security;

namespace SynoLor
{
    public static partial class EvleviaFwManagerFactory
    {
        public static IEvleviaFwManager Instance
        {
            get
            {
                // The unlocked test serves the common path; the second test inside the lock stops
                // two threads that both saw null from building two managers.
                if (_instance == null)
                {
                    lock (SyncObject)
                    {
                        if (_instance == null)
                        {
                            // ReSharper disable once SwitchStatementMissingSomeCases
                            switch (Intel.EVLEVIA.Common.PlatformFeatureManager.Instance.MyPlatform)
                            {
                                // IsSbt runs the whole IsEvleviaMachine sequence here, including
                                // elevation, library reads, CPU, chipset and LMS checks, while
                                // holding the lock, so other first callers wait for it.
                                case Intel.EVLEVIA.Common.Platform.Default:
                                {
                                    // Published only once IsSbt has verified it, so another
                                    // thread never sees an unverified manager.
                                    var sbtFwManager = new SbtFwManager();
                                    // A check that throws or returns non-Success counts as not
                                    // SBT, and the manager is discarded.
                                    if (IsSbt(sbtFwManager))
                                    {
                                        _instance = sbtFwManager;
                                    }
                                }
                                    break;

                                // IsCloverTrail reads WMI outside any try, so its exceptions
                                // escape from Instance.
                                case Intel.EVLEVIA.Common.Platform.IntelCvt:
                                {
                                    if (CvtFwManager.IsCloverTrail())
                                    {
                                        _instance = new CvtFwManager();
                                    }
                                }
                                    break;

                                // Stubbed and DevSbt are created without any hardware check.
                                case Intel.EVLEVIA.Common.Platform.Stubbed:
                                {
                                    _instance = new StubbedFwManager();
                                }
                                    break;

                                case Intel.EVLEVIA.Common.Platform.DevSbt:
                                {
                                    _instance = new DevSbtFwManager();
                                }
                                    break;
                                // Throws at once, before the null check below is reached.
                                case Intel.EVLEVIA.Common.Platform.Undefined:
                                    {
                                        throw new InvalidOperationException("Platform is undefined");
                                    }
                                default:
                                {
                                    // other platform is not supported
                                    throw new InvalidOperationException("No manager for platform");
                                }
                            }

                            // Null here only when the Default or IntelCvt probe rejected the
                            // hardware; the field stays null, so the next access probes again.
                            if (_instance == null)
                            {
                                throw new InvalidOperationException("Platform is not compliant");
                            }
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Exceptions are swallowed and treated as false.
        /// </summary>
        private static bool IsSbt(IEvleviaFwManager manager)
        {
            // A non-Success status leaves the result false even if the out value was true, so only
            // a finished check that answered yes gives true.
            var isSbt = false;
            try
            {
                var isEvleviaMachine = false;
                var status = manager.IsEvleviaMachine(out isEvleviaMachine);
                if (status == Status.Success)
                {
                    isSbt = isEvleviaMachine;
                }
            }
            catch (Exception)
            {
            }

            return isSbt;
        }
        /// <summary>
        /// Volatile so the unlocked read in Instance sees a fully published manager; written only
        /// while SyncObject is held.
        /// </summary>
        private static volatile IEvleviaFwManager _instance = null;

        private static readonly object SyncObject = new object();


    }
    
}
