// Stand-in for the framework's System.Management: Mono throws NotImplementedException for WMI
// queries. It answers "Select * From <Class>" for the five classes that 002_test asks for, from
// this machine's /proc, /sys and /etc/os-release. Only the members that 002_test calls are here.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get
            {
                object value;
                values.TryGetValue(propertyName, out value);
                return value;
            }
            internal set { values[propertyName] = value; }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly string className;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            Match match = Regex.Match(queryString, @"^\s*select\s+\*\s+from\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new ArgumentException("Unsupported query: " + queryString);
            }
            className = match.Groups[1].Value;
        }

        public ManagementObjectCollection Get()
        {
            List<ManagementObject> result = new List<ManagementObject>();
            switch (className.ToLowerInvariant())
            {
                case "win32_videocontroller":
                    if (Directory.Exists("/sys/class/drm"))
                    {
                        string[] cards = Directory.GetDirectories("/sys/class/drm", "card*");
                        Array.Sort(cards, StringComparer.Ordinal);
                        foreach (string card in cards)
                        {
                            if (Regex.IsMatch(Path.GetFileName(card), @"^card\d+$"))
                            {
                                result.Add(VideoController(card));
                            }
                        }
                    }
                    break;
                case "win32_computersystemproduct":
                    ManagementObject product = new ManagementObject();
                    product["Name"] = ReadFile("/sys/class/dmi/id/product_name");
                    result.Add(product);
                    break;
                case "win32_processor":
                    result.Add(Processor());
                    break;
                case "win32_bios":
                    ManagementObject bios = new ManagementObject();
                    bios["Name"] = ReadFile("/sys/class/dmi/id/bios_version");
                    bios["Manufacturer"] = ReadFile("/sys/class/dmi/id/bios_vendor");
                    bios["SMBIOSBIOSVersion"] = ReadFile("/sys/class/dmi/id/bios_version");
                    result.Add(bios);
                    break;
                case "win32_operatingsystem":
                    ManagementObject os = new ManagementObject();
                    os["Name"] = OsReleaseValue("PRETTY_NAME") + "|" + Path.GetPathRoot(Environment.CurrentDirectory);
                    os["Version"] = ReadFile("/proc/sys/kernel/osrelease");
                    os["OSArchitecture"] = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
                    result.Add(os);
                    break;
                default:
                    throw new NotSupportedException("Unsupported class: " + className);
            }
            return new ManagementObjectCollection(result);
        }

        private static ManagementObject VideoController(string card)
        {
            string device = Path.Combine(card, "device");
            ManagementObject controller = new ManagementObject();
            string vendor = ReadFile(Path.Combine(device, "vendor"));
            string id = ReadFile(Path.Combine(device, "device"));
            controller["Name"] = ReadFile(Path.Combine(device, "label")) ?? Path.GetFileName(card);
            controller["AdapterCompatibility"] = vendor;
            controller["AdapterRAM"] = ReadFile(Path.Combine(device, "mem_info_vram_total"));
            controller["DriverVersion"] = ReadFile(Path.Combine(device, "driver/module/version"));
            if (vendor != null && id != null)
            {
                controller["PNPDeviceID"] = "PCI\\VEN_" + vendor.Replace("0x", "").ToUpperInvariant() + "&DEV_" + id.Replace("0x", "").ToUpperInvariant();
            }
            controller["Status"] = ReadFile(Path.Combine(device, "power/runtime_status"));
            return controller;
        }

        private static ManagementObject Processor()
        {
            ManagementObject processor = new ManagementObject();
            string name = null;
            if (File.Exists("/proc/cpuinfo"))
            {
                foreach (string line in File.ReadAllLines("/proc/cpuinfo"))
                {
                    if (line.StartsWith("model name", StringComparison.Ordinal) && line.Contains(":"))
                    {
                        name = line.Substring(line.IndexOf(':') + 1).Trim();
                        break;
                    }
                }
            }
            processor["Name"] = name ?? ReadFile("/proc/sys/kernel/arch") ?? RuntimeInformation.OSArchitecture.ToString();
            return processor;
        }

        private static string OsReleaseValue(string key)
        {
            string path = File.Exists("/etc/os-release") ? "/etc/os-release" : "/usr/lib/os-release";
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    if (line.StartsWith(key + "=", StringComparison.Ordinal))
                    {
                        return line.Substring(key.Length + 1).Trim('"');
                    }
                }
            }
            return Environment.OSVersion.ToString();
        }

        private static string ReadFile(string path)
        {
            try
            {
                return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
