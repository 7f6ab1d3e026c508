/*
 * Provides the hardware probes the firmware managers build on: the processor name and signature
 * read through WMI, a core tier taken from the name, a chipset class found in Plug and Play device
 * ids, a vPro signature looked for in the raw SMBIOS tables, and whether the LMS service is
 * registered. The two IsVpro overloads and GetSmbiosFlags form one chain: IsVpro() fetches each
 * raw table, GetSmbiosFlags walks its structures, and each structure of the requested type goes to
 * IsVpro(byte[]). All other members are static and keep no state between calls beyond the shared
 * logger and constants.
 */
namespace SynoLor
{
    using System;
    using System.Linq;
    using System.ServiceProcess;
    using System.Text;
    using Intel.EVLEVIA.Utils;
    using System.Management;

    public static partial class EvleviaFwManagerFactory
    {
        /// <summary>
        /// Derived managers call these protected helpers directly; this class implements no manager
        /// interface itself.
        /// </summary>
        private class BaseFwManager
        {
            protected const int SMBIOS_INTEL_OEM_TYPE_130 = 130;
            protected const int SMBIOS_INTEL_OEM_TYPE_131 = 131;
            /// <summary>
            /// Structure type numbers in the raw SMBIOS data; 127 is the end marker that stops the
            /// walk in GetSmbiosFlags.
            /// </summary>
            protected const int SMBIOS_END_OF_TABLE_TYPE = 127;
            /// <summary>
            /// The signature fills bytes 56 to 59 of a copied structure, so 60 bytes is the
            /// shortest structure IsVpro(byte[]) will read.
            /// </summary>
            protected const int VPRO_SIG_LOCATION = 56;
            protected const int IntelVproTableSize = 60;
            /// <summary>
            /// Alarm ids 0 to 4 pass CreateOrUpdateAlarmClockSettings, and a firmware list holding
            /// exactly 5 alarms blocks any new id.
            /// </summary>
            protected const int MaxAlarmClockSettings = 5;
            /// <summary>
            /// Once the firmware holds exactly 16 agents, only an existing agent name can be
            /// written.
            /// </summary>
            protected const int MaxAgents = 16;
            /// <summary>
            /// Passed as the idle timeout when enrollment sets the power package.
            /// </summary>
            protected const int MaxIdleTimeout = 65535;
            /// <summary>
            /// With the 15-second CheckForLmsTimeout, LmsIsRunning polls up to 10 times and sleeps
            /// only between polls, so it sleeps at most 9 × 15 = 135 seconds before giving up.
            /// </summary>
            protected const int CheckForLmsRetries = 10;
            /// <summary>
            /// Longest agent application name, in characters, that the agent methods accept.
            /// </summary>
            protected const int MaxAgentApplicationName = 16;
            /// <summary>
            /// Compared exactly by IsLmsInstalled and opened by name in LmsIsRunning.
            /// </summary>
            protected const string LmServiceName = "LMS";

            /// <summary>
            /// Filled by GetCpuInfo: ID is the WMI ProcessorId hex text that GetEax parses, Name is
            /// the brand string, and core is derived from Name.
            /// </summary>
            public struct CPUInfo
            {
                public string ID;
                public string Name;
                public Core core;
            }

            /// <summary>
            /// i3, i5 and i7 are matched by their own member names inside the lowercased processor
            /// name; PreProduction and LessThani3 are the fallbacks chosen by GetCoreType.
            /// </summary>
            public enum Core
            {
                i3,
                i5,
                i7,
                LessThani3,
                PreProduction
            }

            /// <summary>
            /// NotSupported means no Plug and Play entity matched any known device fragment.
            /// </summary>
            protected enum ChipsetSKU
            {
                Q77,
                B75,
                QM77,
                HM77,
                UM77,
                QS77,
                NotSupported,
                CougarPoint
            }

            /// <summary>
            /// Shared by every manager instance; IsVpro and the derived managers log caught
            /// exceptions here instead of rethrowing.
            /// </summary>
            protected static readonly EvleviaLogger Logger = EvleviaLogger.Instance;
            protected static readonly TimeSpan CheckForLmsTimeout = TimeSpan.FromSeconds(15);


            /// <summary>
            /// True as soon as a service with exactly this name is registered, whatever its state;
            /// whether it runs is checked separately by LmsIsRunning.
            /// </summary>
            public static bool IsLmsInstalled()
            {
                var svc = ServiceController.GetServices().Where(s => s.ServiceName == LmServiceName).FirstOrDefault();
                if (svc == null)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Tests run in a fixed order and the first match wins: a name containing genuine is
            /// PreProduction even if it also names a tier, and one containing both i3 and i7 counts
            /// as i3. ToString of these members gives their lowercase names, so they can be
            /// searched in the lowercased name; e.g. a name containing Core i5 becomes core i5 and
            /// matches i5. Anything else is LessThani3, and a null Name throws.
            /// </summary>
            protected static Core GetCoreType(CPUInfo cpuInfo)
            {
                if (cpuInfo.Name.ToLower().Contains("genuine"))
                {
                    return Core.PreProduction;
                }
                if (cpuInfo.Name.ToLower().Contains(Core.i3.ToString()))
                {
                    return Core.i3;
                }
                if (cpuInfo.Name.ToLower().Contains(Core.i5.ToString()))
                {
                    return Core.i5;
                }
                if (cpuInfo.Name.ToLower().Contains(Core.i7.ToString()))
                {
                    return Core.i7;
                }

                return Core.LessThani3;
            }

            /// <summary>
            /// Gets The specific sku
            /// </summary>
            /// <returns>the chipset sku matching the device id</returns>
            protected static ChipsetSKU GetSpecificSKU(string id)
            {
                // The upper-invariant copy makes the match case-insensitive, and the ampersands on
                // both sides tie each fragment to a whole device field of the id.
                if (id.ToUpperInvariant().Contains("&DEV_1E47&"))
                {
                    return ChipsetSKU.Q77;
                }
                if (id.ToUpperInvariant().Contains("&DEV_1E49&"))
                {
                    return ChipsetSKU.B75;
                }
                if (id.ToUpperInvariant().Contains("&DEV_1E55&"))
                {
                    return ChipsetSKU.QM77;
                }
                if (id.ToUpperInvariant().Contains("&DEV_1E56&"))
                {
                    return ChipsetSKU.QS77;
                }
                if (id.ToUpperInvariant().Contains("&DEV_1E57&"))
                {
                    return ChipsetSKU.HM77;
                }
                if (id.ToUpperInvariant().Contains("&DEV_1E58&"))
                {
                    return ChipsetSKU.UM77;
                }
                // Only a prefix: any device field beginning with 1C maps to CougarPoint, unlike
                // the exact fields above.
                if (id.ToUpperInvariant().Contains("&DEV_1C"))
                {
                    return ChipsetSKU.CougarPoint;
                }
                // A null id would throw here; GetChipset skips null ids before calling.
                return ChipsetSKU.NotSupported;
            }
            
            /// <summary>
            /// Scans every Plug and Play entity and returns the first one whose device id maps to a
            /// known SKU, so when several match, WMI enumeration order decides; entities lacking
            /// either a caption or an id are skipped. Returns NotSupported when none match.
            /// </summary>
            protected static ChipsetSKU GetChipset()
            {
                var searcher = new ManagementObjectSearcher("Select * from Win32_PnPEntity");
                var list = searcher.Get().Cast<ManagementObject>();

                // The list is containing the names of our chipset ES1/ES2 QM77/Q77
                // each co list of the chipset varies by time, so must go through the entire list
                var chipsetRole = ChipsetSKU.NotSupported;
                foreach (ManagementObject m in list)
                {
                    String caption = (string)m["Caption"];
                    String id = (string)m["PNPDeviceID"];
                    if ((caption == null) || (id == null))
                    {
                        continue;
                    }

                    chipsetRole = GetSpecificSKU(id);
                    if (chipsetRole != ChipsetSKU.NotSupported)
                    {
                        return chipsetRole;
                    }
                }

                return ChipsetSKU.NotSupported;
            }

            /// <summary>
            /// Reads each raw SMBIOS table that WMI exposes and returns true as soon as one holds a
            /// type 131 structure carrying the signature. Any exception is logged and yields false,
            /// whether from the query or from a walk that indexes past the end of a truncated
            /// table.
            /// </summary>
            protected bool IsVpro()
            {
                try
                {
                    var searcher =
                        new ManagementObjectSearcher("root\\WMI", "SELECT * FROM MSSMBios_RawSMBiosTables");

                    foreach (ManagementObject data in searcher.Get())
                    {
                        Byte[] smbiosData = (Byte[])(data["SMBiosData"]);
                        if (GetSmbiosFlags(SMBIOS_INTEL_OEM_TYPE_131, smbiosData))
                        {
                            return true;
                        }
                    }
                    return false;
                }
                catch(Exception ex)
                {
                    Logger.Error(ex);
                    return false;
                }
            }

            /// <summary>
            /// Only the first Win32_Processor instance is used, and First throws when the query
            /// returns none. core is set after the initializer because GetCoreType reads Name from
            /// the struct.
            /// </summary>
            public static CPUInfo GetCpuInfo()
            {
                var result = new ManagementObjectSearcher("select * from Win32_Processor").Get().Cast<ManagementObject>().First();
                var cpuInfo = new CPUInfo
                {
                    ID = (string)result["ProcessorId"],
                    Name = (string)result["Name"],
                };
                cpuInfo.core = GetCoreType(cpuInfo);
                return cpuInfo;
            }
            /// <summary>
            /// Parses the hex ProcessorId as a 64-bit value and keeps its low 32 bits in the
            /// default unchecked context; e.g. an ID ending in 000306A9 yields 0x000306A9. A null
            /// or non-hex ID, or one with more than 16 hex digits, throws.
            /// </summary>
            protected static int GetEax(CPUInfo cpuInfo)
            {
                long parsedCpuId = Int64.Parse(cpuInfo.ID, System.Globalization.NumberStyles.AllowHexSpecifier);

                return (int)parsedCpuId;
            }

            /// <summary>
            /// Takes three 4-bit fields of that word and requires all to equal the arguments; e.g.
            /// 0x000306A9 gives model (0x306A9 &gt;&gt; 4) &amp; 15 = 10, family (&gt;&gt; 8) &amp;
            /// 15 = 6 and extended model (&gt;&gt; 16) &amp; 15 = 3. Other bits of the word are
            /// ignored.
            /// </summary>
            protected static bool IsCpu(CPUInfo cpuInfo, int otherModelNumber, int otherFamilyCode, int otherExtendedModel)
            {
                var eax = GetEax(cpuInfo);

                var modelNumber = (eax >> 4) & 15;
                var family = (eax >> 8) & 15;
                var extendedModel = (eax >> 16) & 15;

                return ((modelNumber == otherModelNumber) &&
                        (family == otherFamilyCode) &&
                        (extendedModel == otherExtendedModel));
            }

            /// <summary>
            /// Accepts a copied structure only when it has at least 60 bytes and bytes 56 to 59
            /// read as the ASCII text vPro, compared case-sensitively; null or shorter input gives
            /// false.
            /// </summary>
            private bool IsVpro(byte[] smbiosFlags)
            {
                try
                {
                    Boolean isVpro = false;
                    if ((smbiosFlags != null) && (smbiosFlags.Length >= IntelVproTableSize))
                    {
                        string vproTAG = Encoding.ASCII.GetString(new byte[] { smbiosFlags[VPRO_SIG_LOCATION], smbiosFlags[VPRO_SIG_LOCATION + 1], smbiosFlags[VPRO_SIG_LOCATION + 2], smbiosFlags[VPRO_SIG_LOCATION + 3] });
                        if (vproTAG.Equals("vPro"))
                        {
                            isVpro = true;
                        }
                    }
                    return isVpro;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);

                    return false;
                }
            }
            /// <summary>
            /// Walks the packed SMBIOS structures: byte 0 is the type, byte 1 the length of the
            /// formatted part, and a string area ending in two zero bytes follows. The walk stops
            /// at the end of the array or at the type 127 marker, and each structure of the
            /// requested type is copied and handed to IsVpro(byte[]), the first match ending the
            /// walk with true.
            /// </summary>
            private bool GetSmbiosFlags(int type, byte[] smbiosTableData)
            {
                int offset = 0;
                int curLen = 0;

                while (curLen < smbiosTableData.Length)
                {
                    Byte len = smbiosTableData[offset + 1];
                    Int32 j;
                    // Finds j, the distance past the formatted part at which two zero bytes meet;
                    // e.g. len 64 with no strings gives j 0 and a structure size of 66, while one
                    // string ab gives j 2 and a size of 68.
                    for (j = 0; smbiosTableData[offset + len + j] != 0 || smbiosTableData[offset + len + j + 1] != 0; j++) ;
                    curLen += len + j + 2;

                    if (smbiosTableData[offset] == SMBIOS_END_OF_TABLE_TYPE)
                    {
                        break;
                    }
                    if (smbiosTableData[offset] == type)
                    {
                        // The copy holds the formatted part, the strings and the first terminating
                        // zero, len + j + 1 bytes, so offset 56 in the copy is offset 56 in the
                        // structure.
                        byte[] flags = new byte[len + j + 1];
                        Array.Copy(smbiosTableData, offset, flags, 0, len + j + 1);
                        if (IsVpro(flags))
                        {
                            return true;
                        }
                    }
                    // Advances by the same len + j + 2 that curLen gained, so both counters are
                    // equal at the top of every pass.
                    offset += (len + j + 1 + 1);
                }
                return false;
            }
        }
    }
}
