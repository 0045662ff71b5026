using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class SystemInfoLogTests
    {
        [Fact]
        public void WritesTheThreeSectionsWithThisMachinesValues()
        {
            string folder = Path.Combine(Path.GetTempPath(), "log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test.exe") + "\"");
                // The log is read from this folder.
                start.WorkingDirectory = folder;
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                start.RedirectStandardError = true;
                using (Process process = Process.Start(start))
                {
                    // Drain both pipes before WaitForExit so the child never blocks on a full
                    // output buffer.
                    process.StandardError.ReadToEnd();
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }
                string[] log = File.ReadAllLines(Path.Combine(folder, "chant_noir_log.txt"));
                int graphics = Array.IndexOf(log, "** GRAPHICS ADAPTER(S) **");
                int processor = Array.IndexOf(log, "** PROCESSOR, NOTEBOOK AND BIOS INFO **");
                // The header is matched as a whole line, so its trailing space must stay.
                int os = Array.IndexOf(log, "** OS INFO ** ");
                Assert.True(graphics >= 0 && graphics < processor && processor < os, string.Join("\n", log));

                string release = File.ReadAllText("/proc/sys/kernel/osrelease").Trim();
                // 12 is the length of "PRETTY_NAME=".
                string pretty = File.ReadAllLines("/etc/os-release").First(l => l.StartsWith("PRETTY_NAME=")).Substring(12).Trim('"');
                Assert.Contains("OS: " + pretty, log);
                Assert.Contains("Version: " + release, log);
                Assert.Contains("Architecture: " + (Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit"), log);
                string model = File.ReadAllLines("/proc/cpuinfo").Where(l => l.StartsWith("model name")).Select(l => l.Substring(l.IndexOf(':') + 1).Trim()).FirstOrDefault();
                // Falls back to the kernel arch when cpuinfo has no model name line.
                Assert.Contains("Processor name: " + (model ?? File.ReadAllText("/proc/sys/kernel/arch").Trim()), log);
                // Only cardN entries count; connector entries such as card0-HDMI-A-1 fail the
                // pattern. Each card should yield one Status line.
                int cards = Directory.Exists("/sys/class/drm") ? Directory.GetDirectories("/sys/class/drm").Count(d => System.Text.RegularExpressions.Regex.IsMatch(Path.GetFileName(d), @"^card\d+$")) : 0;
                Assert.Equal(cards, log.Count(l => l.StartsWith("Status: ")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
