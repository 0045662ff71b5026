using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;

namespace App
{
    public partial class DownloadForm
    {
        /// <summary>
        /// Used unless a dir= word on the command line replaces it.
        /// </summary>
        private string installDirectory = Path.Combine(Path.GetTempPath(), "App");
        private List<ActionCode> ActionCodes = new List<ActionCode>();
        private List<FileEntry> FileEntries = new List<FileEntry>();
        private List<string> FolderNames = new List<string>();
        private InstallRequest request = new InstallRequest();
        private bool stopRequested;
        private int WaitState;
        private bool IsUpdateApproved;
        private bool IsDownloading;

        /// <summary>
        /// Reads the command line, one word each in any order: an action, an install mode, an
        /// orientation, ShowExtensions, ShowHidden, a language, dir=PATH, get=NAME or pkg=PATH.
        /// </summary>
        public DownloadForm(string[] args)
        {
            // The tests run in this order, so a word naming an action is never read as a mode,
            // orientation or language. A later word of the same kind overrides an earlier one,
            // actions, get= and pkg= words add up in order, and unknown words are ignored.
            foreach (string arg in args)
            {
                ActionCode action;
                InstallMode order;
                Orientation orientation;
                Language language;
                if (TryParseName(arg, out action))
                {
                    ActionCodes.Add(action);
                }
                else if (TryParseName(arg, out order))
                {
                    request.Order = order;
                }
                else if (TryParseName(arg, out orientation))
                {
                    request.Orientation = orientation;
                }
                else if (TryParseName(arg, out language))
                {
                    // Set on AppConfig rather than the request, so Save at exit keeps it for the
                    // next run.
                    AppConfig.CurrentLanguage = language;
                }
                else if (string.Equals(arg, "ShowExtensions", StringComparison.OrdinalIgnoreCase))
                {
                    request.ShowExtensions = true;
                }
                else if (string.Equals(arg, "ShowHidden", StringComparison.OrdinalIgnoreCase))
                {
                    request.ShowHidden = true;
                }
                else if (arg.StartsWith("dir=", StringComparison.OrdinalIgnoreCase))
                {
                    installDirectory = arg.Substring(4);
                }
                else if (arg.StartsWith("get=", StringComparison.OrdinalIgnoreCase))
                {
                    // Title and version stay empty; the local path goes into Description when the
                    // download starts.
                    FileEntries.Add(new FileEntry(arg.Substring(4), "", ""));
                }
                else if (arg.StartsWith("pkg=", StringComparison.OrdinalIgnoreCase))
                {
                    FolderNames.Add(arg.Substring(4));
                }
            }
            // Runs after the arguments are read, because the captions set below depend on the
            // chosen language.
            InitializeComponent();
            pathTextBox.Text = Directory.GetCurrentDirectory();
            InstallButton.Text = WaitCaption();
            cancelButton.Text = AppConfig.CurrentLanguage == Language.Local ? TextDecoder.Decode(new byte[] { 41, 44, 39, 37, 94, 38, 94, 39, 13, 37 }) : TextDecoder.Decode(new byte[] { 9, 59, 35, 95, 44, 41, 40, 94, 10 });
        }

        /// <summary>True only for one of the enum's names, whatever its case; numbers are no names.</summary>
        private static bool TryParseName<T>(string word, out T value) where T : struct
        {
            value = default(T);
            foreach (string name in Enum.GetNames(typeof(T)))
            {
                // Matching names ourselves keeps Enum.TryParse from accepting numbers such as "1"
                // or comma lists as names.
                if (string.Equals(name, word, StringComparison.OrdinalIgnoreCase))
                {
                    // Only an exact enum name reaches TryParse here, so this succeeds.
                    return Enum.TryParse(name, out value);
                }
            }
            return false;
        }

        /// <summary>The caption that UpdateStatus compares with at 106, in the current language.</summary>
        private static string WaitCaption()
        {
            if (AppConfig.CurrentLanguage == Language.Local)
            {
                return TextDecoder.Decode(new byte[] { 41, 60, 96, 125, 40, 37, 41, 92, 33, 61, 62, 37, 123, 58, 46, 92, 13, 125, 42, 44, 123, 10, 42, 126, 10 });
            }
            return TextDecoder.Decode(new byte[] { 9, 59, 13, 35, 41, 37, 40, 94, 59, 13 });
        }

        private void downloadButton_Click(object sender, EventArgs e)
        {
            for (int index = 0; index < FileEntries.Count; index++)
            {
                FileEntries[index].Description = Path.Combine(pathTextBox.Text, Path.GetFileName(FileEntries[index].Name));
            }
            IsDownloading = true;
            downloadButton.Enabled = false;
            InstallButton.Enabled = true;
            jobWorker.RunWorkerAsync(request);
        }

        private void InstallButton_Click(object sender, EventArgs e)
        {
            // CancelAsync only sets CancellationPending; the job has to check for it and stop by
            // itself.
            stopRequested = true;
            jobWorker.CancelAsync();
        }

        private void InfoPanel_Click(object sender, EventArgs e)
        {
            // A cancelled download completes as Cancelled, which FinishDownload records as Failed
            // and whose file it deletes.
            webClient.CancelAsync();
        }

        /// <summary>
        /// While the restart countdown shows (UpdateStatus -101) the button approves the restart;
        /// otherwise it closes the window.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            if (cancelButton.Text == TextDecoder.Decode(new byte[] { 41, 35, 92, 9, 40, 39, 94, 34, 35, 46, 63, 37, 36, 94, 9 }) || cancelButton.Text == TextDecoder.Decode(new byte[] { 125, 124, 63, 35, 93, 40, 40, 61, 60, 13 }))
            {
                IsUpdateApproved = true;
            }
            else
            {
                Close();
            }
        }

        /// <summary>Result 1 restarts the computer, 6 shuts it down and 2 closes the window.</summary>
        private void jobWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            pathTextBox.Enabled = true;
            downloadButton.Enabled = true;
            InstallButton.Enabled = false;
            // The result is not acted on after an error, and reading e.Result then would throw.
            if (e.Error != null)
            {
                return;
            }
            // Any other value leaves the window open.
            switch ((int)e.Result)
            {
                case 1:
                    // "/t 0" gives the shutdown command no delay of its own.
                    Process.Start("shutdown", "/r /t 0");
                    break;
                case 6:
                    Process.Start("shutdown", "/s /t 0");
                    break;
                case 2:
                    Close();
                    break;
            }
        }

        private void ToggleDownloadControls(bool downloading)
        {
            // The caption is cleared whenever the panel is hidden.
            InfoPanel.Caption = downloading ? WaitCaption() : "";
            InfoPanel.Visible = downloading;
        }

        private void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            FinishDownload(e.Error == null && !e.Cancelled, null);
        }

        private void webClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            bool succeeded = e.Error == null && !e.Cancelled;
            // e.Result is read only on success, since it throws after an error or a cancel.
            FinishDownload(succeeded, succeeded ? e.Result : null);
        }

        /// <summary>
        /// Marks the entry being downloaded Completed, or Failed on an error or a cancel. A
        /// downloaded string is saved to the entry's path first; a failed download leaves no file.
        /// </summary>
        private void FinishDownload(bool succeeded, string text)
        {
            // Only the first entry in Downloading state is finished; one download is expected at a
            // time.
            for (int index = 0; index < FileEntries.Count; index++)
            {
                if (FileEntries[index].Size == FileAction.Downloading)
                {
                    // Without a local path the string is not saved, but the entry still counts as
                    // Completed.
                    if (succeeded && text != null && FileEntries[index].Description != "")
                    {
                        try
                        {
                            File.WriteAllText(FileEntries[index].Description, text);
                        }
                        catch (IOException)
                        {
                            // A write that fails turns the entry into Failed, and the partial file
                            // is deleted below.
                            succeeded = false;
                        }
                    }
                    if (!succeeded && FileEntries[index].Description != "")
                    {
                        // A failed file download leaves an empty file behind, which the next run
                        // would take for a finished one.
                        File.Delete(FileEntries[index].Description);
                    }
                    FileEntries[index].Size = succeeded ? FileAction.Completed : FileAction.Failed;
                    break;
                }
            }
            // Hidden even when no entry was Downloading.
            ToggleDownloadControls(false);
        }

        private string ResolveDownloadUrl(string name)
        {
            return new Uri(new Uri(AppConfig.DownloadUrl), name).AbsoluteUri;
        }

        private void ShowSelectionDialog(SelectionDialog dialog)
        {
            dialog.ShowDialog(this);
        }

        /// <summary>Writes the embedded resource named after the file to path.</summary>
        private void ExtractFile(BackgroundWorker worker, string path, int index)
        {
            // A negative index extracts without reporting progress.
            if (index >= 0)
            {
                worker.ReportProgress(index);
            }
            // The folder must exist before File.Create can write into it.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The resource is looked up by the file name alone, so the folders in path do not
            // affect which resource is written.
            using (Stream resource = typeof(DownloadForm).Assembly.GetManifestResourceStream(Path.GetFileName(path)))
            using (FileStream file = File.Create(path))
            {
                resource.CopyTo(file);
            }
        }

        /// <summary>Extracts the zip archive into the install directory, overwriting.</summary>
        private bool ExtractPackage(string archive)
        {
            return ExtractArchive(archive, installDirectory);
        }

        /// <summary>Extracts the zip archive into a folder beside it named after it.</summary>
        private bool UnpackArchive(string archive)
        {
            // C:\d\pkg.zip is extracted into C:\d\pkg.
            return ExtractArchive(archive, Path.Combine(Path.GetDirectoryName(archive), Path.GetFileNameWithoutExtension(archive)));
        }

        private static bool ExtractArchive(string archive, string folder)
        {
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(archive))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        // FullName can hold subfolders, e.g. a/b.txt ends up as folder\a\b.txt.
                        string target = Path.Combine(folder, entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        // An entry with an empty Name is a folder entry; creating its folder above
                        // is all it needs.
                        if (entry.Name != "")
                        {
                            entry.ExtractToFile(target, true);
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Deletes the folder, retrying every 250 ms while it throws IOException.</summary>
        private void CleanupDirectory(BackgroundWorker worker, string path, int index)
        {
            if (index >= 0)
            {
                worker.ReportProgress(index);
            }
            // Ends once the folder is gone. It keeps retrying while Delete throws IOException; any
            // other exception propagates.
            while (Directory.Exists(path))
            {
                try
                {
                    Directory.Delete(path, true);
                    break;
                }
                catch (IOException)
                {
                    System.Threading.Thread.Sleep(250);
                }
            }
        }

        /// <summary>True when a file under the folder cannot be opened for exclusive use.</summary>
        private bool IsFolderLocked(string path)
        {
            if (!Directory.Exists(path))
            {
                return false;
            }
            // The whole tree is searched, and the first file that cannot be opened ends the scan;
            // an empty or missing folder counts as unlocked.
            foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                try
                {
                    // FileShare.None fails while any other handle to the file is open.
                    using (File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    {
                    }
                }
                catch (IOException)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The display names of the installed products.</summary>
        private List<string> GetProgressItems()
        {
            List<string> items = new List<string>();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
            {
                // A missing Uninstall key gives an empty list.
                if (key == null)
                {
                    return items;
                }
                foreach (string name in key.GetSubKeyNames())
                {
                    using (RegistryKey product = key.OpenSubKey(name))
                    {
                        // A subkey can vanish between listing and opening; such keys and keys
                        // without DisplayName are skipped.
                        object displayName = product == null ? null : product.GetValue("DisplayName");
                        if (displayName != null)
                        {
                            // Duplicate names are all kept.
                            items.Add(displayName.ToString());
                        }
                    }
                }
            }
            return items;
        }

        private string GetSetupPath(InstallRequest request)
        {
            return Path.Combine(installDirectory, "Setup.exe");
        }

        private string GetUninstallPath(InstallRequest request)
        {
            return Path.Combine(installDirectory, "Uninstall.exe");
        }

        /// <summary>
        /// Runs the uninstaller as RunSetup runs a setup. Silently it reports 105, then 113 with
        /// each installed product that goes away while it runs; interactively 103 once it is idle.
        /// True once it has exited, false when a step throws. waitForRestart is set when the
        /// uninstaller exits with 3010 (a restart is needed before the next install).
        /// </summary>
        private bool RunUninstall(InstallRequest request, string path, BackgroundWorker worker, ref bool waitForRestart)
        {
            Process process = null;
            ProcessStartInfo startInfo = new ProcessStartInfo();
            try
            {
                startInfo.FileName = path;
                startInfo.WorkingDirectory = Path.GetDirectoryName(path);
                if (request.Orientation == Orientation.Silent)
                {
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo.CreateNoWindow = true;
                    // Taken before the start, so every product removed during the run is noticed.
                    List<string> knownItems = GetProgressItems();
                    process = Process.Start(startInfo);
                    worker.ReportProgress(105);
                    bool exited;
                    do
                    {
                        System.Threading.Thread.Sleep(100);
                        // Read before the scan, so one last scan always follows the exit and
                        // catches removals made just before it.
                        exited = process.HasExited;
                        List<string> currentItems = GetProgressItems();
                        // Runs backwards so that RemoveAt does not skip the next item; each name
                        // is reported once at most.
                        for (int j = knownItems.Count - 1; j >= 0; j--)
                        {
                            if (!currentItems.Contains(knownItems[j]))
                            {
                                worker.ReportProgress(113, knownItems[j]);
                                knownItems.RemoveAt(j);
                            }
                        }
                    }
                    while (!exited);
                }
                else
                {
                    process = Process.Start(startInfo);
                    // A process without a message loop makes WaitForInputIdle throw, which ends as
                    // false below.
                    process.WaitForInputIdle();
                    worker.ReportProgress(103);
                    process.WaitForExit();
                }
                // Read before the finally block closes the process.
                waitForRestart = process.ExitCode == 3010;
                return true;
            }
            catch
            {
                // waitForRestart stays as it was when a step throws.
                return false;
            }
            finally
            {
                if (process != null)
                {
                    // Close frees the handle; it does not end the process.
                    process.Close();
                }
            }
        }

        /// <summary>
        /// Clean-mode twin of FilterXmlConfig: a selected node is kept only when its attribute
        /// holds the token that FilterSimpleConfig keeps; the others are removed.
        /// </summary>
        private void StripLegacyXmlEntries(string configPath)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, DTDs and external entities are not fetched while loading.
            doc.XmlResolver = null;
            doc.Load(configPath);
            XmlNodeList nodes = doc.SelectNodes(TextDecoder.Decode(new byte[] { 125, 96, 13, 35, 95, 39, 40, 96, 58, 42, 63, 36, 95, 126, 39, 13, 58, 94, 62, 35, 35, 37, 126, 123, 58, 33 }));
            for (int i = 0; i < nodes.Count; i++)
            {
                string text = nodes[i].Attributes[TextDecoder.Decode(new byte[] { 60, 34, 38, 95, 37 })].InnerText;
                if (!text.Contains(TextDecoder.Decode(new byte[] { 9, 62, 38, 95, 63, 42, 32, 94, 60, 124, 38, 34, 37 })))
                {
                    // Each selected node must be a direct child of the node this expression
                    // selects, or RemoveChild throws.
                    doc.SelectSingleNode(TextDecoder.Decode(new byte[] { 125, 96, 13, 35, 95, 39, 40, 96, 58, 42, 63, 36, 95 })).RemoveChild(nodes[i]);
                }
            }
            // The file is rewritten only after every removal, so an exception above leaves it
            // unchanged.
            doc.Save(configPath);
        }
    }
}
