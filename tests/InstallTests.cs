using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using App;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class InstallTests : IDisposable
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private readonly string root = Path.Combine(Path.GetTempPath(), "in-" + Guid.NewGuid().ToString("N"));
        private readonly string dir;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8);

        public InstallTests()
        {
            dir = Path.Combine(root, "D");
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // The setup stand-in adds an entry for each folder in its folder.
            string[] folders = Directory.Exists(dir) ? Directory.GetDirectories(dir).Select(Path.GetFileName).ToArray() : new string[0];
            foreach (string name in Registry.LocalMachine.CreateSubKey(UninstallKey).GetSubKeyNames().Where(n => n.Contains(tag) || folders.Contains(n, StringComparer.OrdinalIgnoreCase)))
            {
                Registry.LocalMachine.DeleteSubKeyTree(UninstallKey + "\\" + name);
            }
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
        }

        public static string Hidden(params byte[] data)
        {
            return TextDecoder.Decode(data);
        }

        /// <summary>Fills a folder with the setup stand-in and one component folder per name.</summary>
        public static void Prepare(string folder, params string[] components)
        {
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Setup.exe"), Path.Combine(folder, "Setup.exe"), true);
            foreach (string component in components)
            {
                Directory.CreateDirectory(Path.Combine(folder, component));
                File.WriteAllText(Path.Combine(folder, component, "data.txt"), component);
            }
        }

        /// <summary>Writes an executable shell script that appends its arguments to log.</summary>
        public static void WriteScript(string path, string log)
        {
            File.WriteAllText(path, "#!/bin/sh\necho \"$*\" >> \"" + log + "\"\n");
            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start("chmod", "+x \"" + path + "\""))
            {
                process.WaitForExit();
            }
        }

        private bool RunSetup(DownloadForm form, DownloadForm.InstallMode order, DownloadForm.Orientation orientation, bool showHidden = false)
        {
            DownloadForm.InstallRequest request = new DownloadForm.InstallRequest { Order = order, Orientation = orientation, ShowHidden = showHidden };
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
            return (bool)FormRunner.Call(form, "RunSetup", request, Path.Combine(dir, "Setup.exe"), DownloadForm.ActionCode.Install, worker);
        }

        private string SetupLog()
        {
            return File.ReadAllText(Path.Combine(dir, "setup.log")).Trim();
        }

        [Fact]
        public void ExpressSilentInstallExtractsRunsTheSetupReportsEachNewEntryAndCleansUp()
        {
            string source = Path.Combine(root, "package");
            Prepare(source, "one-" + tag, "two-" + tag);
            string package = Path.Combine(root, "p.zip");
            ZipFile.CreateFromDirectory(source, package);

            FormRunner run = FormRunner.Run(new[] { "Install", "Express", "Silent", "pkg=" + package, "dir=" + dir });

            Assert.Equal(0, run.Result);
            Assert.Contains(run.Statuses, s => s.EndsWith("one-" + tag));
            Assert.Contains(run.Statuses, s => s.EndsWith("two-" + tag));
            Assert.Equal(new[] { 0, 102, 104, 106, 107 }, run.Codes.Where(c => c != 112).ToArray());
            Assert.False(Directory.Exists(dir));
        }

        [Fact]
        public void VersionThresholdDecidesTheHiddenArgumentAndTheLauncher()
        {
            DownloadForm form = FormRunner.Create("dir=" + dir);
            Prepare(dir);
            Assert.True(RunSetup(form, DownloadForm.InstallMode.Express, DownloadForm.Orientation.Interactive, true));
            Assert.Equal("Setup.exe " + Hidden(94, 42, 93, 33, 41, 33, 39, 33, 9, 94, 95, 93, 37) + Hidden(93, 10, 35, 33, 9, 38, 126, 95, 125, 38, 33, 35, 125, 42, 38, 42, 95, 9), SetupLog());
            File.Delete(Path.Combine(dir, "setup.log"));

            // Below version 21: no hidden argument, and after a silent run the launcher starts.
            // A setup without version resources.
            WriteScript(Path.Combine(dir, "Setup.exe"), "setup.log");
            string bin = Path.Combine(root, "bin");
            Directory.CreateDirectory(bin);
            string launcherLog = Path.Combine(root, "launcher.log");
            string launcher = Path.Combine(bin, Hidden(59, 34, 38, 35, 63, 38, 126, 37, 58, 34, 62, 13));
            WriteScript(launcher, launcherLog);
            string launcherFile = Path.Combine(dir, Hidden(125, 96, 13, 35, 95, 39, 40, 96, 58, 42, 63, 36, 95, 36, 91, 96, 60, 96, 37, 123, 95, 36, 91, 92, 124, 38, 60, 95, 91, 40, 126, 93, 58, 62, 40, 123, 93, 36, 92, 96, 59, 34, 63, 95, 9, 42, 32, 63, 95, 37, 39, 94, 37, 37, 126, 59, 58, 62, 63, 123, 58, 41, 62, 35, 95, 13, 36, 95, 39, 41, 40, 124, 10));
            File.WriteAllText(launcherFile, "");
            string path = Environment.GetEnvironmentVariable("PATH");
            try
            {
                Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
                Assert.True(RunSetup(form, DownloadForm.InstallMode.Express, DownloadForm.Orientation.Silent, true));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
            Assert.Equal(Hidden(94, 34, 93, 33, 41, 33, 39, 33, 9, 94, 95, 93, 37), SetupLog());
            Assert.Contains(launcherFile, File.ReadAllText(launcherLog));
            form.Dispose();
        }

        [Fact]
        public void CustomReuseRemovesUncheckedEntriesFromTheConfigAndRewritesSeparators()
        {
            Prepare(dir, "a", "b", "c");
            string header = Hidden(93, 124, 93, 35, 41, 38, 32, 61, 93, 9);
            string key = Hidden(93, 124, 39, 36, 93, 40, 96, 91, 10);
            string config = Path.Combine(dir, Hidden(9, 59, 36, 35, 41, 38, 32, 124, 58, 42, 60, 93, 63, 40, 32, 32, 60, 62, 13, 35, 37, 40, 91, 59, 58, 94, 36, 95, 63, 38, 32, 94, 60, 59, 39, 91, 41, 39, 32, 32, 59, 42, 36, 10));
            List<string> lines = new List<string> { "top" };
            foreach (string name in new[] { "a", "b", "c" })
            {
                lines.AddRange(new[] { "{", header, key + " " + Path.Combine(dir, name), "}3D215E0D" });
            }
            lines.Add("");
            File.WriteAllLines(config, lines);
            SelectionDialog dialog = new SelectionDialog(dir);
            dialog.LoadEntries();
            List<List<FileEntry>> history = AppConfig.SelectionHistory;
            List<FileEntry> selected = AppConfig.SelectedEntries;
            try
            {
                AppConfig.SelectionHistory = new List<List<FileEntry>> { dialog.Entries };
                AppConfig.SelectedEntries = new List<FileEntry> { dialog.Entries[0], dialog.Entries[2] };
                DownloadForm form = FormRunner.Create("dir=" + dir);

                Assert.True(RunSetup(form, DownloadForm.InstallMode.Custom, DownloadForm.Orientation.Interactive));

                string[] expected = { "top", "{", header, key + " " + Path.Combine(dir, "a"), "}3D21230A", "{", header, key + " " + Path.Combine(dir, "c"), "}3D21" };
                Assert.Equal(expected, File.ReadAllLines(config));
                // The config file is also the marker that keeps every folder.
                Assert.True(Directory.Exists(Path.Combine(dir, "b")));
                form.Dispose();
            }
            finally
            {
                AppConfig.SelectionHistory = history;
                AppConfig.SelectedEntries = selected;
            }
        }

        [Fact]
        public void CleanDeletesTheOldFoldersOnlyWithoutTheMarkerAndKeepsTokenBlocks()
        {
            Prepare(dir);
            string old = Path.Combine(dir, Hidden(125, 96, 13, 35, 95, 39, 40, 96, 58, 42, 63, 36, 95, 36, 91, 96, 60, 96, 37, 123, 95), Hidden(94, 9));
            Directory.CreateDirectory(old);
            DownloadForm form = FormRunner.Create("dir=" + dir);

            Assert.True(RunSetup(form, DownloadForm.InstallMode.Clean, DownloadForm.Orientation.Silent));
            Assert.False(Directory.Exists(old));

            Directory.CreateDirectory(old);
            string header = Hidden(93, 124, 93, 35, 41, 38, 32, 61, 93, 9);
            string key = Hidden(93, 124, 39, 36, 93, 40, 96, 91, 10);
            string token = Hidden(9, 62, 38, 95, 63, 42, 32, 94, 60, 124, 38, 34, 37);
            string config = Path.Combine(dir, Hidden(9, 59, 36, 35, 41, 38, 32, 124, 58, 42, 60, 93, 63, 40, 32, 32, 60, 62, 13, 35, 37, 40, 91, 59, 58, 94, 36, 95, 63, 38, 32, 94, 60, 59, 39, 91, 41, 39, 32, 32, 59, 42, 36, 10));
            File.WriteAllLines(config, new[] { "{", header, key + " x" + token, "}3D215E0D", "{", header, key + " y", "}3D215E0D", "{", header, key + " z" + token, "}3D21" });

            Assert.True(RunSetup(form, DownloadForm.InstallMode.Clean, DownloadForm.Orientation.Silent));
            Assert.True(Directory.Exists(old));
            Assert.Equal(new[] { "{", header, key + " x" + token, "}3D21230A", "{", header, key + " z" + token, "}3D21" }, File.ReadAllLines(config));
            form.Dispose();
        }

        [Fact]
        public void SelectionHistoryMovesAKnownListToTheEndAndKeepsNewOnesOut()
        {
            List<List<FileEntry>> history = AppConfig.SelectionHistory;
            try
            {
                AppConfig.SelectionHistory = new List<List<FileEntry>>();
                foreach (string name in new[] { "a", "b", "c" })
                {
                    AppConfig.SelectionHistory.Add(new List<FileEntry> { new FileEntry(name, name, "1") });
                }
                DownloadForm form = FormRunner.Create();

                Assert.False((bool)FormRunner.Call(form, "IsSelectionNew", new List<FileEntry> { new FileEntry("a", "a", "1") }));
                Assert.Equal(new[] { "b", "c", "a" }, AppConfig.SelectionHistory.Select(l => l[0].Name).ToArray());
                Assert.True((bool)FormRunner.Call(form, "IsSelectionNew", new List<FileEntry> { new FileEntry("a", "a", "2") }));
                Assert.True((bool)FormRunner.Call(form, "IsSelectionNew", new List<FileEntry> { new FileEntry("b", "b", "1"), new FileEntry("c", "c", "1") }));
                Assert.Equal(new[] { "b", "c", "a" }, AppConfig.SelectionHistory.Select(l => l[0].Name).ToArray());
                form.Dispose();
            }
            finally
            {
                AppConfig.SelectionHistory = history;
            }
        }
    }
}
