// Stand-in for the Windows WMI OS providers (root\cimv2 Win32_* classes, root\WMI SMBIOS tables):
// each class is computed from this machine (/proc, /sys, /etc/passwd) when it is queried.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Mono.Unix;

namespace System.Management
{
    internal static class OsClasses
    {
        private const string Cimv2 = @"root\cimv2";

        // Bits 0..31 of CPUID(1).EDX, by the names Linux gives them in /proc/cpuinfo.
        private static readonly string[] EdxFlags =
        {
            "fpu", "vme", "de", "pse", "tsc", "msr", "pae", "mce", "cx8", "apic", null, "sep", "mtrr", "pge", "mca", "cmov",
            "pat", "pse36", "pn", "clflush", null, "dts", "acpi", "mmx", "fxsr", "sse", "sse2", "ss", "ht", "tm", "ia64", "pbe"
        };

        internal static bool Owns(string ns) => Is(ns, Cimv2) || Is(ns, @"root\wmi");

        private static bool Is(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        internal static List<WmiRow> Enumerate(string ns, string className)
        {
            // Only these eight classes exist in this stub, and any other class, such as
            // Win32_OperatingSystem or Win32_LogicalDisk, throws InvalidClass, whereas Windows
            // provides those in root\cimv2.
            var classes = new Dictionary<string, Func<IEnumerable<WmiRow>>>(StringComparer.OrdinalIgnoreCase)
            {
                { "Win32_Processor", Processors },
                { "Win32_UserProfile", UserProfiles },
                { "Win32_Process", Processes },
                { "Win32_Service", Services },
                { "Win32_PnPEntity", () => PciDevices().Concat(UsbDevices().Select(d => d.Item1)) },
                { "Win32_USBControllerDevice", UsbControllerDevices },
                { "Win32_DeviceChangeEvent", () => new WmiRow[0] },
                { "MSSMBios_RawSMBiosTables", SmbiosTables }
            };
            Func<IEnumerable<WmiRow>> source;
            if (!classes.TryGetValue(className, out source) || Is(ns, Cimv2) == Is(className, "MSSMBios_RawSMBiosTables"))
            {
                throw new ManagementException(ManagementStatus.InvalidClass, "Class " + className + " is not provided in " + ns + " on this machine.");
            }
            return source().ToList();
        }

        /// <summary>Win32_DeviceChangeEvent: polls the USB device list every 2 s; EventType 2 = arrival, 3 = removal.</summary>
        internal static IDisposable Subscribe(string ns, WqlQuery query, Action<WmiRow> onEvent)
        {
            if (!Is(ns, Cimv2) || !Is(query.ClassName, "Win32_DeviceChangeEvent"))
            {
                throw new ManagementException(ManagementStatus.InvalidClass, "Event class " + query.ClassName + " is not provided in " + ns + " on this machine.");
            }
            HashSet<string> known = UsbDeviceNames();
            return new Timer(state =>
            {
                lock (known)
                {
                    HashSet<string> now = UsbDeviceNames();
                    // Only USB device lists are compared, so each 2 s poll gives at most one
                    // arrival and one removal event. EventType 1 (configuration changed) and 4
                    // (docking), which Windows also reports, never arise here.
                    foreach (ushort eventType in new[] { now.Except(known).Any() ? 2 : 0, known.Except(now).Any() ? 3 : 0 }.Where(t => t != 0))
                    {
                        WmiRow row = Row("Win32_DeviceChangeEvent", "EventType", eventType, "TIME_CREATED", (ulong)DateTime.UtcNow.ToFileTimeUtc());
                        if (query.Matches(row.Values))
                        {
                            onEvent(row);
                        }
                    }
                    known.Clear();
                    known.UnionWith(now);
                }
            }, null, 2000, 2000);
        }

        /// <summary>A row; its first property is the key.</summary>
        private static WmiRow Row(string className, params object[] namesAndValues)
        {
            var row = new WmiRow { Namespace = className.StartsWith("MSSMBios") ? @"root\wmi" : Cimv2, ClassName = className, Values = Wire.NewRecord() };
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                row.Values[(string)namesAndValues[i]] = namesAndValues[i + 1];
            }
            row.KeyNames = className.EndsWith("Event") ? new string[0] : new[] { (string)namesAndValues[0] };
            return row;
        }

        private static string Read(string path)
        {
            try
            {
                return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string ReadLink(string path)
        {
            try
            {
                return new UnixSymbolicLinkInfo(path).ContentsPath;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>One per physical CPU of /proc/cpuinfo.</summary>
        private static IEnumerable<WmiRow> Processors()
        {
            List<Dictionary<string, string>> logical = File.ReadAllText("/proc/cpuinfo").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(block => block.Split('\n').Where(l => l.Contains(':')).GroupBy(l => l.Substring(0, l.IndexOf(':')).Trim())
                    .ToDictionary(g => g.Key, g => g.First().Substring(g.First().IndexOf(':') + 1).Trim()))
                .ToList();
            // Only these six properties are filled. The Windows Win32_Processor class also reports
            // clock speeds, architecture, caches and more, which these rows lack.
            return logical.GroupBy(b => Field(b, "physical id") ?? "0").Select((cpu, socket) => Row("Win32_Processor",
                "DeviceID", "CPU" + socket,
                "Name", Field(cpu.First(), "model name"),
                "Manufacturer", Field(cpu.First(), "vendor_id"),
                "ProcessorId", ProcessorId(cpu.First()),
                "NumberOfCores", uint.Parse(Field(cpu.First(), "cpu cores") ?? cpu.Count().ToString(CultureInfo.InvariantCulture)),
                "NumberOfLogicalProcessors", (uint)cpu.Count()));
        }

        private static string Field(Dictionary<string, string> block, string name)
        {
            string value;
            return block.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>As Windows: CPUID(1) EDX then EAX as 16 hex digits, rebuilt from family/model/stepping and the flags.</summary>
        private static string ProcessorId(Dictionary<string, string> cpu)
        {
            int family, model, stepping;
            if (!int.TryParse(Field(cpu, "cpu family"), out family) || !int.TryParse(Field(cpu, "model"), out model) || !int.TryParse(Field(cpu, "stepping"), out stepping))
            {
                return null;
            }
            uint eax = (uint)(stepping & 0xF) | (uint)(model & 0xF) << 4 | (uint)Math.Min(family, 15) << 8
                | (uint)((model >> 4) & 0xF) << 16 | (uint)(Math.Max(family - 15, 0) & 0xFF) << 20;
            var flags = new HashSet<string>((Field(cpu, "flags") ?? string.Empty).Split(' '));
            uint edx = (uint)Enumerable.Range(0, 32).Where(bit => EdxFlags[bit] != null && flags.Contains(EdxFlags[bit])).Sum(bit => 1L << bit);
            return edx.ToString("X8") + eax.ToString("X8");
        }

        /// <summary>root (Special) and the regular accounts (uid 1000 and up) whose home folder exists; SID S-1-22-1-uid.</summary>
        private static IEnumerable<WmiRow> UserProfiles()
        {
            int uid = 0;
            return File.ReadAllLines("/etc/passwd").Select(line => line.Split(':'))
                .Where(f => f.Length >= 7 && int.TryParse(f[2], out uid) && (uid == 0 || (uid >= 1000 && uid < 65534)) && f[5].Length > 0 && Directory.Exists(f[5]))
                .Select(f => Row("Win32_UserProfile", "SID", "S-1-22-1-" + f[2], "LocalPath", f[5], "Special", f[2] == "0"));
        }

        /// <summary>
        /// Processes of /proc. A program run by mono counts as its .exe, and for mono-service as the
        /// service's .exe (Item3 = index of that argument, else -1).
        /// </summary>
        private static IEnumerable<Tuple<uint, string, int, string[]>> ProcessInfos()
        {
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                uint pid;
                string[] args = (Read(dir + "/cmdline") ?? string.Empty).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                string image = ReadLink(dir + "/exe") ?? args.FirstOrDefault();
                if (!uint.TryParse(Path.GetFileName(dir), out pid) || image == null)
                {
                    continue;
                }
                int exe = Path.GetFileName(image).StartsWith("mono") ? Array.FindIndex(args, 1, a => a.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) : -1;
                int service = exe > 0 && Path.GetFileName(args[exe]) == "mono-service.exe" ? Array.FindIndex(args, exe + 1, a => !a.StartsWith("-")) : -1;
                exe = service > 0 || exe < 0 ? service : exe;
                if (exe > 0)
                {
                    image = Path.GetFullPath(Path.Combine(ReadLink(dir + "/cwd") ?? "/", args[exe]));
                }
                yield return Tuple.Create(pid, image, service, args);
            }
        }

        private static IEnumerable<WmiRow> Processes()
        {
            // Only Handle, ProcessId, Name, ExecutablePath and CommandLine are given. The Windows
            // Win32_Process class also carries ParentProcessId and memory and time counters, which
            // these rows lack.
            return ProcessInfos().Select(p => Row("Win32_Process",
                "Handle", p.Item1.ToString(CultureInfo.InvariantCulture),
                "ProcessId", p.Item1,
                "Name", Path.GetFileName(p.Item2),
                "ExecutablePath", p.Item2,
                "CommandLine", string.Join(" ", p.Item4.Select(a => a.Contains(" ") ? "\"" + a + "\"" : a))));
        }

        /// <summary>The services this machine runs the Windows way: mono-service hosts (name from -m:, else -n:, else the .exe).</summary>
        private static IEnumerable<WmiRow> Services()
        {
            // Stopped or merely installed services never appear, and every row is Running and OK,
            // unlike Windows, where Win32_Service lists every installed service with its real
            // state.
            return ProcessInfos().Where(p => p.Item3 > 0).Select(p =>
            {
                string option = p.Item4.FirstOrDefault(a => a.StartsWith("-m:")) ?? p.Item4.FirstOrDefault(a => a.StartsWith("-n:"));
                string name = option != null ? option.Substring(3) : Path.GetFileNameWithoutExtension(p.Item2);
                return Row("Win32_Service", "Name", name, "DisplayName", name, "ProcessId", p.Item1, "PathName", p.Item2,
                    "State", "Running", "Started", true, "Status", "OK");
            });
        }

        private static string PciDeviceId(string slot)
        {
            Func<string, string> hex = name => (Read("/sys/bus/pci/devices/" + slot + "/" + name) ?? "0x0").Replace("0x", string.Empty).ToUpperInvariant();
            return string.Format(@"PCI\VEN_{0}&DEV_{1}&SUBSYS_{2}{3}&REV_{4}\{5}", hex("vendor"), hex("device"), hex("subsystem_device"),
                hex("subsystem_vendor"), hex("revision").PadLeft(2, '0'), slot.Replace(':', '&').Replace('.', '&'));
        }

        private static IEnumerable<WmiRow> PciDevices()
        {
            string[] slots = Directory.Exists("/sys/bus/pci/devices") ? Directory.GetFileSystemEntries("/sys/bus/pci/devices") : new string[0];
            return slots.Select(Path.GetFileName).OrderBy(s => s).Select(PciDeviceId).Select(id => PnPEntity(id, "PCI device " + id.Substring(4, 17), null));
        }

        private static WmiRow PnPEntity(string id, string caption, string manufacturer)
        {
            // Status is always OK and ConfigManagerErrorCode always 0, and only PCI and USB
            // devices appear. Windows reports every Plug and Play device with its actual status.
            return Row("Win32_PnPEntity", "DeviceID", id, "PNPDeviceID", id, "Caption", caption, "Name", caption, "Description", caption,
                "Manufacturer", manufacturer, "Status", "OK", "ConfigManagerErrorCode", 0u);
        }

        private static HashSet<string> UsbDeviceNames()
        {
            string[] entries = Directory.Exists("/sys/bus/usb/devices") ? Directory.GetFileSystemEntries("/sys/bus/usb/devices") : new string[0];
            return new HashSet<string>(entries.Select(Path.GetFileName).Where(n => !n.Contains(":")));
        }

        /// <summary>USB devices (not interfaces) of /sys/bus/usb/devices, each with the DeviceID of the PCI controller it hangs off.</summary>
        private static IEnumerable<Tuple<WmiRow, string>> UsbDevices()
        {
            foreach (string name in UsbDeviceNames().OrderBy(n => n))
            {
                string dir = "/sys/bus/usb/devices/" + name + "/";
                string vendor = Read(dir + "idVendor"), product = Read(dir + "idProduct");
                if (vendor == null || product == null)
                {
                    continue;
                }
                bool hub = name.StartsWith("usb");
                string id = hub ? @"USB\ROOT_HUB\" + name.Substring(3)
                    : string.Format(@"USB\VID_{0}&PID_{1}\{2}", vendor.ToUpperInvariant(), product.ToUpperInvariant(), Read(dir + "serial") ?? name.Replace('-', '&').Replace('.', '&'));
                string slot = (ReadLink("/sys/bus/usb/devices/" + name) ?? string.Empty).Split('/')
                    .LastOrDefault(s => s.Length == 12 && s[4] == ':' && s[7] == ':' && s[10] == '.');
                WmiRow entity = PnPEntity(id, hub ? "USB Root Hub" : Read(dir + "product") ?? "USB Device", Read(dir + "manufacturer"));
                yield return Tuple.Create(entity, slot != null ? PciDeviceId(slot) : @"USB\CONTROLLER\" + name);
            }
        }

        /// <summary>Antecedent (controller) and Dependent (device) as WMI object paths, as Windows gives them.</summary>
        private static IEnumerable<WmiRow> UsbControllerDevices()
        {
            string host = @"\\" + Environment.MachineName + @"\root\cimv2:";
            Func<string, string> quote = s => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            // Row makes only the first property the key, so Dependent is the sole key here, while
            // on Windows both Antecedent and Dependent are keys of this association.
            return UsbDevices().Select(d => Row("Win32_USBControllerDevice",
                "Dependent", host + "Win32_PnPEntity.DeviceID=" + quote((string)d.Item1.Values["DeviceID"]),
                "Antecedent", host + "Win32_USBController.DeviceID=" + quote(d.Item2)));
        }

        /// <summary>The raw SMBIOS structure table of /sys/firmware/dmi/tables/DMI, when readable.</summary>
        private static IEnumerable<WmiRow> SmbiosTables()
        {
            byte[] data, entry;
            try
            {
                data = File.ReadAllBytes("/sys/firmware/dmi/tables/DMI");
                entry = File.ReadAllBytes("/sys/firmware/dmi/tables/smbios_entry_point");
            }
            catch (Exception)
            {
                return new WmiRow[0];
            }
            int version = entry.Length > 8 && entry[4] == (byte)'3' ? 7 : 6;
            return new[]
            {
                Row("MSSMBios_RawSMBiosTables", "InstanceName", "SMBiosTables", "Active", true, "SMBiosData", data, "Size", (uint)data.Length,
                    "SmbiosMajorVersion", entry.Length > 8 ? entry[version] : (byte)0, "SmbiosMinorVersion", entry.Length > 8 ? entry[version + 1] : (byte)0)
            };
        }
    }
}
