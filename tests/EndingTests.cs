using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using App;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class EndingTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "end-" + Guid.NewGuid().ToString("N"));
        private readonly string shutdownLog;
        private readonly string path = Environment.GetEnvironmentVariable("PATH");
        private readonly int delay = AppConfig.RestartDelay;

        /// <summary>Puts a shutdown command first on PATH that records what it was asked.</summary>
        public EndingTests()
        {
            Directory.CreateDirectory(root);
            shutdownLog = Path.Combine(root, "shutdown.log");
            InstallTests.WriteScript(Path.Combine(root, "shutdown"), shutdownLog);
            Environment.SetEnvironmentVariable("PATH", root + ":" + path);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", path);
            AppConfig.RestartDelay = delay;
            Directory.Delete(root, true);
        }

        private string ShutdownRequest()
        {
            for (int wait = 0; wait < 50 && !File.Exists(shutdownLog); wait++)
            {
                Thread.Sleep(100);
            }
            return File.Exists(shutdownLog) ? File.ReadAllText(shutdownLog).Trim() : null;
        }

        [Fact]
        public void ApprovingTheCountdownRestartsAtOnceThroughShutdown()
        {
            AppConfig.RestartDelay = 30;
            Stopwatch clock = Stopwatch.StartNew();

            FormRunner run = FormRunner.Run(new[] { "Restart", "English" }, onProgress: (runner, code) =>
            {
                if (code == -29)
                {
                    runner.Click("cancelButton");
                }
            });

            Assert.Equal(1, run.Result);
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10));
            Assert.Equal(new[] { -101, -30, -29, -102, -100 }, run.Codes.ToArray());
            Assert.Equal("/r /t 0", ShutdownRequest());
        }

        [Fact]
        public void InstallButtonStopsTheCountdownAndNothingAfterItRuns()
        {
            AppConfig.RestartDelay = 30;

            FormRunner run = FormRunner.Run(new[] { "Restart", "Other" }, onProgress: (runner, code) =>
            {
                if (code == -30)
                {
                    runner.Click("InstallButton");
                }
            });

            Assert.Equal(0, run.Result);
            Assert.DoesNotContain(114, run.Codes);
            Assert.Null(ShutdownRequest());
        }

        [Fact]
        public void SilentUninstallReportsEachRemovedEntryAndGoesOn()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            string dir = Path.Combine(root, "D");
            InstallTests.Prepare(dir, "one-" + tag, "two-" + tag);
            ProcessStartInfo setup = new ProcessStartInfo("mono", "Setup.exe") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(setup))
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }
            File.Move(Path.Combine(dir, "Setup.exe"), Path.Combine(dir, "Uninstall.exe"));

            FormRunner run = FormRunner.Run(new[] { "Uninstall", "Silent", "dir=" + dir, "Other" });

            Assert.Equal(6, run.Result);
            Assert.Equal(new[] { 102, 105, 113, 113, 106, 114 }, run.Codes.ToArray());
            Assert.Contains(run.Statuses, s => s.EndsWith("one-" + tag));
            Assert.Contains(run.Statuses, s => s.EndsWith("two-" + tag));
            Assert.Equal("/s /t 0", ShutdownRequest());
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
            {
                Assert.DoesNotContain(key.GetSubKeyNames(), n => n.Contains(tag));
            }
        }
    }
}
