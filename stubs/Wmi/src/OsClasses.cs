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
        private const string Wmi = @"root\wmi";

        // Bits 0..31 of CPUID(1).EDX, by the names Linux gives them in /proc/cpuinfo.
        private static readonly string[] EdxFlags =
        {
            "fpu", "vme", "de", "pse", "tsc", "msr", "pae", "mce", "cx8", "apic", null, "sep", "mtrr", "pge", "mca", "cmov",
            "pat", "pse36", "pn", "clflush", null, "dts", "acpi", "mmx", "fxsr", "sse", "sse2", "ss", "ht", "tm", "ia64", "pbe"
        };

        internal static bool Owns(string ns)
        {
            return string.Equals(ns, Cimv2, StringComparison.OrdinalIgnoreCase) || string.Equals(ns, Wmi, StringComparison.OrdinalIgnoreCase);
        }

        internal static List<WmiRow> Enumerate(string ns, string className)
        {
            Func<IEnumerable<WmiRow>> source = null;
            if (string.Equals(ns, Cimv2, StringComparison.OrdinalIgnoreCase))
            {
                switch (className.ToLowerInvariant())
                {
                    case "win32_processor": source = Processors; break;
                    case "win32_userprofile": source = UserProfiles; break;
                    case "win32_process": source = Processes; break;
                    case "win32_service": source = Services; break;
                    case "win32_pnpentity": source = () => PciDevices().Concat(UsbDevices().Select(d => d.Entity)); break;
                    case "win32_usbcontrollerdevice": source = UsbControllerDevices; break;
                    case "win32_devicechangeevent": source = () => new WmiRow[0]; break;
                }
            }
            else if (string.Equals(className, "MSSMBios_RawSMBiosTables", StringComparison.OrdinalIgnoreCase))
            {
                source = SmbiosTables;
            }
            if (source == null)
            {
                throw new ManagementException(ManagementStatus.InvalidClass, "Class " + className + " is not provided in " + ns + " on this machine.");
            }
            return source().ToList();
        }

        /// <summary>Win32_DeviceChangeEvent: polls the USB device list and reports arrivals (2) and removals (3).</summary>
        internal static IDisposable Subscribe(string ns, WqlQuery query, Action<WmiRow> onEvent)
        {
            if (!string.Equals(ns, Cimv2, StringComparison.OrdinalIgnoreCase) || !string.Equals(query.ClassName, "Win32_DeviceChangeEvent", StringComparison.OrdinalIgnoreCase))
            {
                throw new ManagementException(ManagementStatus.InvalidClass, "Event class " + query.ClassName + " is not provided in " + ns + " on this machine.");
            }
            var stop = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                HashSet<string> known = UsbDeviceNames();
                while (!stop.WaitOne(2000))
                {
                    HashSet<string> now = UsbDeviceNames();
                    Raise(query, onEvent, now.Except(known).Any(), 2);
                    Raise(query, onEvent, known.Except(now).Any(), 3);
                    known = now;
                }
            });
            thread.IsBackground = true;
            thread.Name = "Win32_DeviceChangeEvent poller";
            thread.Start();
            return new Stopper(stop);
        }

        private sealed class Stopper : IDisposable
        {
            private readonly ManualResetEvent _stop;

            internal Stopper(ManualResetEvent stop)
            {
                _stop = stop;
            }

            public void Dispose()
            {
                _stop.Set();
            }
        }

        private static void Raise(WqlQuery query, Action<WmiRow> onEvent, bool changed, ushort eventType)
        {
            WmiRow row = Row("Win32_DeviceChangeEvent", new string[0], "EventType", eventType, "TIME_CREATED", (ulong)DateTime.UtcNow.ToFileTimeUtc());
            if (changed && query.Matches(row.Values))
            {
                onEvent(row);
            }
        }

        private static WmiRow Row(string className, string[] keys, params object[] namesAndValues)
        {
            var row = new WmiRow { Namespace = className.StartsWith("MSSMBios") ? Wmi : Cimv2, ClassName = className, Values = Wire.NewRecord(), KeyNames = keys };
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                row.Values[(string)namesAndValues[i]] = namesAndValues[i + 1];
            }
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

        private static IEnumerable<WmiRow> Processors()
        {
            var blocks = new List<Dictionary<string, string>>();
            var block = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines("/proc/cpuinfo").Concat(new[] { string.Empty }))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    block[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
                else if (block.Count > 0)
                {
                    blocks.Add(block);
                    block = new Dictionary<string, string>();
                }
            }
            Func<Dictionary<string, string>, string, string> field = (b, name) =>
            {
                string value;
                return b.TryGetValue(name, out value) ? value : null;
            };
            int socket = 0;
            foreach (IGrouping<string, Dictionary<string, string>> cpu in blocks.GroupBy(b => field(b, "physical id") ?? "0"))
            {
                Dictionary<string, string> first = cpu.First();
                uint cores;
                uint.TryParse(field(first, "cpu cores"), out cores);
                yield return Row("Win32_Processor", new[] { "DeviceID" },
                    "DeviceID", "CPU" + socket++,
                    "Name", field(first, "model name"),
                    "Manufacturer", field(first, "vendor_id"),
                    "ProcessorId", ProcessorId(first),
                    "NumberOfCores", cores == 0 ? (uint)cpu.Count() : cores,
                    "NumberOfLogicalProcessors", (uint)cpu.Count());
            }
        }

        /// <summary>As Windows: CPUID(1).EDX then EAX, 16 hex digits, rebuilt from family/model/stepping and flags.</summary>
        private static string ProcessorId(Dictionary<string, string> cpu)
        {
            int family, model, stepping;
            string value;
            if (!cpu.TryGetValue("cpu family", out value) || !int.TryParse(value, out family)
                || !cpu.TryGetValue("model", out value) || !int.TryParse(value, out model)
                || !cpu.TryGetValue("stepping", out value) || !int.TryParse(value, out stepping))
            {
                return null;
            }
            uint eax = (uint)(stepping & 0xF) | (uint)(model & 0xF) << 4 | (uint)Math.Min(family, 15) << 8
                | (uint)((model >> 4) & 0xF) << 16 | (uint)(Math.Max(family - 15, 0) & 0xFF) << 20;
            var flags = new HashSet<string>((cpu.TryGetValue("flags", out value) ? value : string.Empty).Split(' '));
            uint edx = 0;
            for (int bit = 0; bit < EdxFlags.Length; bit++)
            {
                if (EdxFlags[bit] != null && flags.Contains(EdxFlags[bit]))
                {
                    edx |= 1u << bit;
                }
            }
            return edx.ToString("X8") + eax.ToString("X8");
        }

        /// <summary>root (Special) and the regular accounts (uid 1000 and up) whose home folder exists.</summary>
        private static IEnumerable<WmiRow> UserProfiles()
        {
            foreach (string line in File.ReadAllLines("/etc/passwd"))
            {
                string[] fields = line.Split(':');
                int uid;
                if (fields.Length < 7 || !int.TryParse(fields[2], out uid) || (uid != 0 && (uid < 1000 || uid >= 65534))
                    || fields[5].Length == 0 || !Directory.Exists(fields[5]))
                {
                    continue;
                }
                yield return Row("Win32_UserProfile", new[] { "SID" },
                    "SID", "S-1-22-1-" + uid,
                    "LocalPath", fields[5],
                    "Special", uid < 1000);
            }
        }

        private sealed class ProcessInfo
        {
            internal uint Id;
            internal string Image;
            internal string[] Args;
            internal int ServiceArg = -1;
        }

        /// <summary>A program run by mono counts as its .exe (for mono-service, the service's .exe).</summary>
        private static IEnumerable<ProcessInfo> ProcessInfos()
        {
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                uint pid;
                if (!uint.TryParse(Path.GetFileName(dir), out pid))
                {
                    continue;
                }
                string cmdline = Read(dir + "/cmdline");
                if (cmdline == null)
                {
                    continue;
                }
                var info = new ProcessInfo { Id = pid, Args = cmdline.Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries) };
                info.Image = ReadLink(dir + "/exe") ?? (info.Args.Length > 0 ? info.Args[0] : Read(dir + "/comm"));
                if (info.Image != null && Path.GetFileName(info.Image).StartsWith("mono", StringComparison.Ordinal))
                {
                    int exe = Array.FindIndex(info.Args, 1, a => a.EndsWith(".exe", StringComparison.OrdinalIgnoreCase));
                    if (exe > 0 && Path.GetFileName(info.Args[exe]) == "mono-service.exe")
                    {
                        info.ServiceArg = Array.FindIndex(info.Args, exe + 1, a => !a.StartsWith("-"));
                        exe = info.ServiceArg;
                    }
                    if (exe > 0)
                    {
                        string cwd = ReadLink(dir + "/cwd") ?? "/";
                        info.Image = Path.GetFullPath(Path.Combine(cwd, info.Args[exe]));
                    }
                }
                if (info.Image != null)
                {
                    yield return info;
                }
            }
        }

        private static IEnumerable<WmiRow> Processes()
        {
            return ProcessInfos().Select(p => Row("Win32_Process", new[] { "Handle" },
                "Handle", p.Id.ToString(CultureInfo.InvariantCulture),
                "ProcessId", p.Id,
                "Name", Path.GetFileName(p.Image),
                "ExecutablePath", p.Image,
                "CommandLine", string.Join(" ", p.Args.Select(a => a.Contains(" ") ? "\"" + a + "\"" : a))));
        }

        /// <summary>The services this machine runs the Windows way: mono-service hosts (name from -m:, -n: or the .exe).</summary>
        private static IEnumerable<WmiRow> Services()
        {
            foreach (ProcessInfo p in ProcessInfos().Where(p => p.ServiceArg > 0))
            {
                string option = p.Args.FirstOrDefault(a => a.StartsWith("-m:")) ?? p.Args.FirstOrDefault(a => a.StartsWith("-n:"));
                string name = option != null ? option.Substring(3) : Path.GetFileNameWithoutExtension(p.Image);
                yield return Row("Win32_Service", new[] { "Name" },
                    "Name", name,
                    "DisplayName", name,
                    "ProcessId", p.Id,
                    "PathName", p.Image,
                    "State", "Running",
                    "Started", true,
                    "Status", "OK");
            }
        }

        private static string PciDeviceId(string slot)
        {
            string dir = "/sys/bus/pci/devices/" + slot + "/";
            Func<string, string> hex = name => (Read(dir + name) ?? "0x0").Replace("0x", string.Empty).ToUpperInvariant();
            return string.Format(@"PCI\VEN_{0}&DEV_{1}&SUBSYS_{2}{3}&REV_{4}\{5}",
                hex("vendor"), hex("device"), hex("subsystem_device"), hex("subsystem_vendor"), hex("revision").PadLeft(2, '0'),
                slot.Replace(':', '&').Replace('.', '&'));
        }

        private static IEnumerable<WmiRow> PciDevices()
        {
            if (!Directory.Exists("/sys/bus/pci/devices"))
            {
                yield break;
            }
            foreach (string slot in Directory.GetDirectories("/sys/bus/pci/devices").Select(Path.GetFileName).OrderBy(s => s))
            {
                string id = PciDeviceId(slot);
                string caption = "PCI device " + id.Substring(4, 17);
                yield return PnPEntity(id, caption, null);
            }
        }

        private static WmiRow PnPEntity(string id, string caption, string manufacturer)
        {
            return Row("Win32_PnPEntity", new[] { "DeviceID" },
                "DeviceID", id, "PNPDeviceID", id, "Caption", caption, "Name", caption, "Description", caption,
                "Manufacturer", manufacturer, "Status", "OK", "ConfigManagerErrorCode", 0u);
        }

        private sealed class UsbDevice
        {
            internal WmiRow Entity;
            internal string ControllerId;
        }

        private static HashSet<string> UsbDeviceNames()
        {
            return Directory.Exists("/sys/bus/usb/devices")
                ? new HashSet<string>(Directory.GetFileSystemEntries("/sys/bus/usb/devices").Select(Path.GetFileName).Where(n => !n.Contains(":")))
                : new HashSet<string>();
        }

        /// <summary>USB devices (not interfaces) of /sys/bus/usb/devices, each with the PCI controller it hangs off.</summary>
        private static IEnumerable<UsbDevice> UsbDevices()
        {
            foreach (string name in UsbDeviceNames().OrderBy(n => n))
            {
                string dir = "/sys/bus/usb/devices/" + name + "/";
                string vendor = Read(dir + "idVendor");
                string product = Read(dir + "idProduct");
                if (vendor == null || product == null)
                {
                    continue;
                }
                bool hub = name.StartsWith("usb");
                string instance = hub ? name.Substring(3) : Read(dir + "serial") ?? name.Replace('-', '&').Replace('.', '&');
                string id = hub
                    ? @"USB\ROOT_HUB\" + instance
                    : string.Format(@"USB\VID_{0}&PID_{1}\{2}", vendor.ToUpperInvariant(), product.ToUpperInvariant(), instance);
                string caption = hub ? "USB Root Hub" : Read(dir + "product") ?? "USB Device";
                string link = ReadLink("/sys/bus/usb/devices/" + name) ?? string.Empty;
                string slot = link.Split('/').LastOrDefault(s => s.Length == 12 && s[4] == ':' && s[7] == ':' && s[10] == '.');
                yield return new UsbDevice
                {
                    Entity = PnPEntity(id, caption, Read(dir + "manufacturer")),
                    ControllerId = slot != null ? PciDeviceId(slot) : @"USB\CONTROLLER\" + name
                };
            }
        }

        private static IEnumerable<WmiRow> UsbControllerDevices()
        {
            string host = @"\\" + Environment.MachineName + @"\root\cimv2:";
            Func<string, string> quote = s => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            return UsbDevices().Select(d => Row("Win32_USBControllerDevice", new[] { "Antecedent", "Dependent" },
                "Antecedent", host + "Win32_USBController.DeviceID=" + quote(d.ControllerId),
                "Dependent", host + "Win32_PnPEntity.DeviceID=" + quote((string)d.Entity.Values["DeviceID"])));
        }

        private static IEnumerable<WmiRow> SmbiosTables()
        {
            byte[] data;
            try
            {
                data = File.ReadAllBytes("/sys/firmware/dmi/tables/DMI");
            }
            catch (Exception)
            {
                yield break;
            }
            byte[] entry = null;
            try
            {
                entry = File.ReadAllBytes("/sys/firmware/dmi/tables/smbios_entry_point");
            }
            catch (Exception)
            {
            }
            bool v3 = entry != null && entry.Length > 8 && entry[4] == (byte)'3';
            int major = entry == null || entry.Length < 9 ? 0 : v3 ? entry[7] : entry[6];
            int minor = entry == null || entry.Length < 9 ? 0 : v3 ? entry[8] : entry[7];
            yield return Row("MSSMBios_RawSMBiosTables", new[] { "InstanceName" },
                "InstanceName", "SMBiosTables",
                "Active", true,
                "SMBiosData", data,
                "Size", (uint)data.Length,
                "SmbiosMajorVersion", (byte)major,
                "SmbiosMinorVersion", (byte)minor);
        }
    }
}
