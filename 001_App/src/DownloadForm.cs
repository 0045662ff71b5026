/*
 * Runs a setup executable against the form's install directory and tidies the install around it.
 * RunSetup first calls ExtractFile, reads the setup's product version and checks for a marker
 * file. In Custom mode it then lets the user pick entries, or reuses a saved choice, deletes the
 * folders of unchecked entries and rewrites config files so they no longer list them; the other
 * modes can instead clear subfolders and strip config entries by a fixed rule. It then starts the
 * setup with arguments built from the request, either waiting on a visible process or polling a
 * hidden one and reporting newly seen progress items through the BackgroundWorker. Config
 * rewriting is shared by two brace-block text filters and an XML filter, which decide what to keep
 * through MatchesAnyEntry, MatchesAnyPath or a fixed decoded token, while AppConfig holds the
 * selection state that persists between runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Management;
using System.Xml;

namespace App
{
    public partial class DownloadForm : Form
    {
        /// <summary>
        /// Returns true once the setup process has been started and waited on, with RunLauncher run
        /// afterwards where that applies. It returns false when the user cancels the selection
        /// dialog, when the dialog ends with no entries, or when any step throws. Failures from
        /// ExtractFile, the version lookup, folder deletion, config rewriting, Process.Start and
        /// RunLauncher all land in the catch at the end, so callers see only the bool. It blocks
        /// until the setup exits, so calling it from the UI thread would freeze the form.
        /// </summary>
        private bool RunSetup(DownloadForm.InstallRequest request, string setupPath, DownloadForm.ActionCode actionCode, System.ComponentModel.BackgroundWorker worker)
        {
            // Declared outside the try so the finally block can close whichever process was
            // started, on success and on failure alike.
            System.Diagnostics.Process process = null;
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            // Interactive runs and the non-Custom silent run assemble their arguments here; the
            // Custom silent run sets startInfo.Arguments directly instead, leaving this builder
            // empty.
            System.Text.StringBuilder arguments = new System.Text.StringBuilder();
            // Set when a checked entry's name contains a decoded text (Custom mode) or by a
            // non-Clean silent run. It leads to RunLauncher only when the setup version is below
            // 21 and the run is silent.
            bool launchAfter = false;
            // Both flags are computed once, before any branching. hasRequiredVersion gates the
            // version-dependent arguments and suppresses RunLauncher, and hasSetupMarker
            // suppresses every folder deletion further down.
            bool hasRequiredVersion = false;
            bool hasSetupMarker = false;
            try
            {
                // This extraction into the temp folder happens first in every mode, before any
                // user interaction. The -1 passed last is the same value used for the two later
                // extractions into installDirectory.
                this.ExtractFile(worker, System.IO.Path.Combine(System.IO.Path.GetTempPath(), TextDecoder.Decode(new byte[]
                   {
                        9,
                        94,
                        95,
                        33,
                        9,
                        33,
                        63,
                        32,
                        124,
                        94,
                        36,
                        123,
                        95,
                        42,
                        92,
                        96,
                        59,
                        62,
                        35,
                        95,
                        125,
                        41,
                        13
                   })), -1);
                // A ProductMajorPart of 21 or more counts as the required version. GetVersionInfo
                // throws if setupPath does not exist, and the catch turns that into a false result
                // before anything else runs.
                hasRequiredVersion = this.HasRequiredVersion(setupPath);
                // Read before the config files are rewritten, so the answer reflects the install
                // as it was when the run began.
                hasSetupMarker = this.HasSetupMarker();
                startInfo.FileName = setupPath;
                // The setup runs with its own folder as the working directory, so relative paths
                // it uses resolve next to the executable.
                startInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(setupPath);
                // Only Custom mode involves the user's entry selection; every other Order value,
                // Clean included, goes through the else branch further down.
                if (request.Order == DownloadForm.InstallMode.Custom)
                {
                    // Names of entries left unchecked. They are later turned into full paths under
                    // installDirectory, deleted from disk and stripped from config files.
                    System.Collections.Generic.List<string> removedEntries = new System.Collections.Generic.List<string>();
                    SelectionDialog dialog = new SelectionDialog(this.installDirectory);
                    // LoadEntries fills dialog.Entries before the dialog is shown, so
                    // IsSelectionNew compares the set of available entries, not what the user
                    // later ticks.
                    dialog.LoadEntries();
                    // IsSelectionNew also moves a matching history record to the end of
                    // SelectionHistory, so this call reorders the history even when the dialog is
                    // then shown anyway.
                    bool isNewSelection = this.IsSelectionNew(dialog.Entries);
                    // The dialog is shown when this entry list has not been seen before or when
                    // AppConfig.ReuseSelection is off; otherwise the saved choice is applied
                    // without asking the user.
                    if (isNewSelection || !AppConfig.ReuseSelection)
                    {
                        // Invoke runs ShowSelectionDialog on the thread that owns the form and
                        // blocks until it returns, so DialogResult and the entry lists read next
                        // reflect what happened in the dialog.
                        base.Invoke(new DownloadForm.SettingsCallback(this.ShowSelectionDialog), new object[]
                        {
                            dialog
                        });
                        // Cancel ends the run before anything is deleted, rewritten or started;
                        // the finally block finds no process to close at this point.
                        if (dialog.DialogResult == System.Windows.Forms.DialogResult.Cancel)
                        {
                            return false;
                        }
                        // An empty entry list also returns false, even when the dialog was
                        // confirmed.
                        if (dialog.Entries.Count == 0)
                        {
                            return false;
                        }
                        // A copy of every entry in the dialog, checked or not. It becomes the
                        // history record for this entry list when the list was new.
                        System.Collections.Generic.List<App.FileEntry> selection = new System.Collections.Generic.List<App.FileEntry>();
                        for (int index = 0; index < dialog.Entries.Count; index++)
                        {
                            // New FileEntry objects are built from Name, Title and Version, so the
                            // history record does not hold the dialog's own objects.
                            selection.Add(new App.FileEntry(dialog.Entries[index].Name, dialog.Entries[index].Title, dialog.Entries[index].Version));
                            bool isChecked = false;
                            for (int j = 0; j < dialog.CheckedEntries.Count; j++)
                            {
                                // Membership in CheckedEntries is decided by EntryHelper.AreEqual
                                // rather than by reference, so equal entries built separately
                                // still count as checked.
                                if (EntryHelper.AreEqual(dialog.CheckedEntries[j], dialog.Entries[index]))
                                {
                                    isChecked = true;
                                    break;
                                }
                            }
                            // Checked entries join the persisted AppConfig.SelectedEntries only
                            // when no equal entry is there yet, so repeated runs do not duplicate
                            // them.
                            if (isChecked)
                            {
                                bool isMissing = true;
                                for (int k = 0; k < AppConfig.SelectedEntries.Count; k++)
                                {
                                    if (EntryHelper.AreEqual(AppConfig.SelectedEntries[k], dialog.Entries[index]))
                                    {
                                        isMissing = false;
                                        break;
                                    }
                                }
                                if (isMissing)
                                {
                                    // A fresh FileEntry is stored rather than the dialog's object,
                                    // so AppConfig does not share objects with the dialog.
                                    AppConfig.SelectedEntries.Add(new App.FileEntry(dialog.Entries[index].Name, dialog.Entries[index].Title, dialog.Entries[index].Version));
                                }
                                // Any checked entry whose name contains this decoded text marks
                                // the run for RunLauncher after the setup finishes.
                                if (dialog.Entries[index].Name.Contains(TextDecoder.Decode(new byte[]
                                {
                                    126,
                                    62,
                                    13,
                                    35,
                                    39,
                                    38,
                                    92,
                                    93,
                                    60,
                                    38,
                                    38,
                                    94,
                                    37
                                })))
                                {
                                    launchAfter = true;
                                }
                            }
                            else
                            {
                                // Only the first matching copy in SelectedEntries is removed for
                                // an unchecked entry.
                                for (int k = 0; k < AppConfig.SelectedEntries.Count; k++)
                                {
                                    if (EntryHelper.AreEqual(AppConfig.SelectedEntries[k], dialog.Entries[index]))
                                    {
                                        AppConfig.SelectedEntries.RemoveAt(k);
                                        break;
                                    }
                                }
                                // The name is queued for deletion and config stripping whether or
                                // not the entry was selected before.
                                removedEntries.Add(dialog.Entries[index].Name);
                            }
                        }
                        // The history gains the new record only when the entry list was unseen;
                        // when ReuseSelection being off alone forced the dialog, the existing
                        // record was already moved to the end by IsSelectionNew.
                        if (isNewSelection)
                        {
                            AppConfig.SelectionHistory.Add(selection);
                        }
                    }
                    else
                    {
                        // After ApplySavedSelection, the loop below classifies entries by
                        // CheckedEntries exactly as the dialog path does, but leaves
                        // AppConfig.SelectedEntries and SelectionHistory untouched.
                        dialog.ApplySavedSelection();
                        for (int index = 0; index < dialog.Entries.Count; index++)
                        {
                            bool isChecked = false;
                            for (int j = 0; j < dialog.CheckedEntries.Count; j++)
                            {
                                if (EntryHelper.AreEqual(dialog.CheckedEntries[j], dialog.Entries[index]))
                                {
                                    isChecked = true;
                                    break;
                                }
                            }
                            if (isChecked)
                            {
                                // Same decoded text and the same launcher rule as in the dialog
                                // path.
                                if (dialog.Entries[index].Name.Contains(TextDecoder.Decode(new byte[]
                                    {
                                        126,
                                        62,
                                        13,
                                        35,
                                        39,
                                        38,
                                        92,
                                        93,
                                        60,
                                        38,
                                        38,
                                        94,
                                        37
                                    })))
                                {
                                    launchAfter = true;
                                }
                            }
                            else
                            {
                                // Unchecked entries are queued for removal just as in the dialog
                                // path.
                                removedEntries.Add(dialog.Entries[index].Name);
                            }
                        }
                    }
                    // The dialog path and the reuse path meet here. Each removed name is replaced
                    // in place by its full path under installDirectory, because
                    // StripExcludedEntries and the matchers below strip installDirectory back off
                    // full paths.
                    for (int index = 0; index < removedEntries.Count; index++)
                    {
                        removedEntries[index] = System.IO.Path.Combine(this.installDirectory, removedEntries[index]);
                        // A folder is deleted only when the marker file is absent and
                        // IsFolderLocked reports it free; otherwise the folder stays, but its
                        // config references are still stripped below.
                        if (!hasSetupMarker && !this.IsFolderLocked(removedEntries[index]))
                        {
                            // Retries every 250 ms while Delete throws IOException. The loop ends
                            // once the folder is gone, and any other exception type leaves the
                            // method through the outer catch.
                            while (System.IO.Directory.Exists(removedEntries[index]))
                            {
                                try
                                {
                                    // The true argument deletes the folder with all its files and
                                    // subfolders.
                                    System.IO.Directory.Delete(removedEntries[index], true);
                                    break;
                                }
                                catch (System.IO.IOException)
                                {
                                    System.Threading.Thread.Sleep(250);
                                }
                            }
                        }
                    }
                    // Config files are rewritten after the deletions, using the full paths built
                    // above.
                    this.StripExcludedEntries(removedEntries);
                    // A second extraction of the same decoded name, this time into
                    // installDirectory, done after the unwanted folders are gone.
                    this.ExtractFile(worker, System.IO.Path.Combine(this.installDirectory, TextDecoder.Decode(new byte[]
                    {
                        9,
                        94,
                        95,
                        33,
                        9,
                        33,
                        63,
                        32,
                        124,
                        94,
                        36,
                        123,
                        95,
                        42,
                        92,
                        96,
                        59,
                        62,
                        35,
                        95,
                        125,
                        41,
                        13
                    })), -1);
                    // The interactive run shows the setup's own window. Arguments are appended in
                    // a fixed order: the base switch, then optional ones for ShowExtensions, for
                    // more than one ActionCodes item, and for the required version together with
                    // ShowHidden.
                    if (request.Orientation == DownloadForm.Orientation.Interactive)
                    {
                        arguments.Append(TextDecoder.Decode(new byte[]
                        {
                            94,
                            42,
                            93,
                            33,
                            41,
                            33,
                            39,
                            33,
                            9,
                            94,
                            95,
                            93,
                            37
                        }));
                        if (request.ShowExtensions)
                        {
                            arguments.Append(TextDecoder.Decode(new byte[]
                            {
                                93,
                                10,
                                36,
                                33,
                                13,
                                63,
                                125,
                                93,
                                9,
                                34,
                                92,
                                93,
                                63,
                                32,
                                63,
                                124,
                                125,
                                59,
                                93,
                                94,
                                95,
                                13,
                                39,
                                63,
                                9,
                                34,
                                91,
                                33,
                                41
                            }));
                        }
                        // Added only when ActionCodes holds two or more items.
                        if (this.ActionCodes.Count > 1)
                        {
                            arguments.Append(TextDecoder.Decode(new byte[]
                            {
                                93,
                                10,
                                36,
                            33,
                            44,
                            32,
                            63,
                            46,
                            125,
                            124,
                            91,
                            33,
                            93,
                            32,
                            39,
                            61,
                            125,
                            62,
                            61,
                            33,
                            39,
                            62,
                            125,
                            32,
                            125,
                            59,
                            10,
                            33,
                            60,
                            62,
                            124,
                            39,
                            124,
                            38,
                            123,
                            13
                            }));
                        }
                        // This argument depends on both the setup version (21 or later) and the
                        // request's ShowHidden flag.
                        if (hasRequiredVersion && request.ShowHidden)
                        {
                            arguments.Append(TextDecoder.Decode(new byte[]
                            {
                                93,
                                10,
                                35,
                            33,
                            9,
                            38,
                            126,
                            95,
                            125,
                            38,
                            33,
                            35,
                            125,
                            42,
                            38,
                            42,
                            95,
                            9
                            }));
                        }
                        startInfo.Arguments = arguments.ToString();
                        // WaitForInputIdle returns once the setup's UI waits for input, and 103 is
                        // reported after that. It throws for a process without a graphical
                        // interface, which would end in the outer catch.
                        process = System.Diagnostics.Process.Start(startInfo);
                        process.WaitForInputIdle();
                        worker.ReportProgress(103);
                        // Blocks the worker thread until the setup exits.
                        process.WaitForExit();
                    }
                    else
                    {
                        // Baseline taken before the setup starts, so only items that appear during
                        // the run are reported.
                        System.Collections.Generic.List<string> knownItems = this.GetProgressItems();
                        // The silent run hides the window and asks for no console window.
                        startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                        startInfo.CreateNoWindow = true;
                        worker.ReportProgress(104);
                        // Assigned directly rather than through the builder, which stays empty on
                        // this path.
                        startInfo.Arguments = TextDecoder.Decode(new byte[]
                        {
                            94,
                            34,
                            93,
                            33,
                            41,
                            33,
                            39,
                            33,
                            9,
                            94,
                            95,
                            93,
                            37
                        });
                        // Same version and ShowHidden condition as the interactive argument, but
                        // with a different decoded argument appended.
                        if (hasRequiredVersion && request.ShowHidden)
                        {
                            startInfo.Arguments += TextDecoder.Decode(new byte[]
                            {
                                93,
                                10,
                                35,
                            36,
                            58,
                            39,
                            126,
                            94,
                            60,
                            41,
                            42,
                            92,
                            93
                            });
                        }
                        // Polls every 100 ms until the process exits. Each poll reports at most
                        // one new item, with 112 as progress value and the item as user state,
                        // then adds it to knownItems. If three items appear at once, they are
                        // reported over three polls, unless the process exits first and ends the
                        // loop.
                        process = System.Diagnostics.Process.Start(startInfo);
                        do
                        {
                            // The sleep comes before the first poll, so the loop body runs at
                            // least once even when the setup exits immediately.
                            System.Threading.Thread.Sleep(100);
                            System.Collections.Generic.List<string> currentItems = this.GetProgressItems();
                            for (int j = 0; j < currentItems.Count; j++)
                            {
                                if (!knownItems.Contains(currentItems[j]))
                                {
                                    worker.ReportProgress(112, currentItems[j]);
                                    knownItems.Add(currentItems[j]);
                                    break;
                                }
                            }

                        }
                        while (!process.HasExited);
                    }
                }
                else
                {
                    // Non-Custom modes extract into installDirectory before any cleanup, whereas
                    // Custom mode does so only after deleting unchecked folders.
                    this.ExtractFile(worker, System.IO.Path.Combine(this.installDirectory, TextDecoder.Decode(new byte[]
                    {
                        9,
                        94,
                        95,
                        33,
                        9,
                        33,
                        63,
                        32,
                        124,
                        94,
                        36,
                        123,
                        95,
                        42,
                        92,
                        96,
                        59,
                        62,
                        35,
                        95,
                        125,
                        41,
                        13
                    })), -1);
                    // Clean mode removes matching subfolders and strips config entries before the
                    // setup runs; the other non-Custom modes leave the install as it is.
                    if (request.Order == DownloadForm.InstallMode.Clean)
                    {
                        if (!hasSetupMarker)
                        {
                            // Only the top level of a decoded subfolder of installDirectory is
                            // scanned, with a decoded search pattern. If that subfolder is
                            // missing, GetDirectories throws DirectoryNotFoundException and the
                            // run returns false through the catch.
                            string[] directories = System.IO.Directory.GetDirectories(System.IO.Path.Combine(this.installDirectory, TextDecoder.Decode(new byte[]
                            {
                                125,
                                96,
                                13,
                                35,
                                95,
                                39,
                                40,
                                96,
                                58,
                                42,
                                63,
                                36,
                                95,
                                36,
                                91,
                                96,
                                60,
                                96,
                                37,
                                123,
                                95
                            })), TextDecoder.Decode(new byte[]
                            {
                                94,
                                9
                            }), System.IO.SearchOption.TopDirectoryOnly);
                            for (int index = 0; index < directories.Length; index++)
                            {
                                // Locked folders are skipped; unlocked ones use the same
                                // retry-on-IOException loop as the Custom path.
                                if (!this.IsFolderLocked(directories[index]))
                                {
                                    while (System.IO.Directory.Exists(directories[index]))
                                    {
                                        try
                                        {
                                            System.IO.Directory.Delete(directories[index], true);
                                            break;
                                        }
                                        catch (System.IO.IOException)
                                        {
                                            System.Threading.Thread.Sleep(250);
                                        }
                                    }
                                }
                            }
                        }
                        // Runs even when the marker file prevented the folder deletion above.
                        this.StripLegacyEntries();
                    }
                    // Same argument order as the Custom interactive run, except for the
                    // version-dependent argument chosen below.
                    if (request.Orientation == DownloadForm.Orientation.Interactive)
                    {
                        arguments.Append(TextDecoder.Decode(new byte[]
                        {
                            94,
                            42,
                            93,
                            33,
                            41,
                            33,
                            39,
                            33,
                            9,
                            94,
                            95,
                            93,
                            37
                        }));
                        if (request.ShowExtensions)
                        {
                            arguments.Append(TextDecoder.Decode(new byte[]
                            {
                                93,
                                10,
                                36,
                                33,
                                13,
                                63,
                                125,
                                93,
                                9,
                                34,
                                92,
                                93,
                                63,
                                32,
                                63,
                                124,
                                125,
                                59,
                                93,
                                94,
                                95,
                                13,
                                39,
                                63,
                                9,
                                34,
                                91,
                                33,
                                41
                            }));
                        }
                        if (this.ActionCodes.Count > 1)
                        {
                            arguments.Append(TextDecoder.Decode(new byte[]
                            {
                                93,
                                10,
                                36,
                            33,
                            44,
                            32,
                            63,
                            46,
                            125,
                            124,
                            91,
                            33,
                            93,
                            32,
                            39,
                            61,
                            125,
                            62,
                            61,
                            33,
                            39,
                            62,
                            125,
                            32,
                            125,
                            59,
                            10,
                            33,
                            60,
                            62,
                            124,
                            39,
                            124,
                            38,
                            123,
                            13
                            }));
                        }
                        // With the required version, Clean adds one decoded argument
                        // unconditionally and the other modes add a different one only when
                        // ShowHidden is set; below version 21 neither is added.
                        if (hasRequiredVersion)
                        {
                            if (request.Order == DownloadForm.InstallMode.Clean)
                            {
                                arguments.Append(TextDecoder.Decode(new byte[]
                                {
                                    93,
                                    10,
                                    35,
                                33,
                                9,
                                38,
                                126,
                                95,
                                125,
                                38,
                                33,
                                35,
                                125,
                                42,
                                38,
                                42,
                                95,
                                13
                                }));
                            }
                            else
                            {
                                if (request.ShowHidden)
                                {
                                    arguments.Append(TextDecoder.Decode(new byte[]
                                    {
                                        93,
                                        10,
                                        35,
                                    33,
                                    9,
                                    38,
                                    126,
                                    95,
                                    125,
                                    38,
                                    33,
                                    35,
                                    125,
                                    42,
                                    38,
                                    42,
                                    95,
                                    9
                                    }));
                                }
                            }
                        }
                    }
                    else
                    {
                        // The silent non-Custom run uses a hidden window, the base switch and the
                        // optional version argument, and every mode except Clean asks for
                        // RunLauncher afterwards.
                        startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                        startInfo.CreateNoWindow = true;
                        arguments.Append(TextDecoder.Decode(new byte[]
                        {
                            94,
                            34,
                            93,
                            33,
                            41,
                            33,
                            39,
                            33,
                            9,
                            94,
                            95,
                            93,
                            37
                        }));
                        if (hasRequiredVersion && request.ShowHidden)
                        {
                            arguments.Append(TextDecoder.Decode(new byte[]
                            {
                                93,
                                10,
                                35,
                            36,
                            58,
                            39,
                            126,
                            94,
                            60,
                            41,
                            42,
                            92,
                            93
                            }));
                        }
                        if (request.Order != DownloadForm.InstallMode.Clean)
                        {
                            launchAfter = true;
                        }
                    }
                    // Both orientations start the process here; the branch below decides how to
                    // wait for it.
                    startInfo.Arguments = arguments.ToString();
                    process = System.Diagnostics.Process.Start(startInfo);
                    if (request.Orientation == DownloadForm.Orientation.Silent)
                    {
                        // Unlike the Custom silent path, the baseline is taken after the process
                        // has started, so items created in that first moment count as already
                        // known and are not reported.
                        worker.ReportProgress(104);
                        System.Collections.Generic.List<string> knownItems = this.GetProgressItems();
                        do
                        {
                            System.Threading.Thread.Sleep(100);
                            System.Collections.Generic.List<string> currentItems = this.GetProgressItems();
                            // Only the first unseen item of a poll is reported; the break leaves
                            // the others for later polls.
                            for (int j = 0; j < currentItems.Count; j++)
                            {
                                if (!knownItems.Contains(currentItems[j]))
                                {
                                    worker.ReportProgress(112, currentItems[j]);
                                    knownItems.Add(currentItems[j]);
                                    break;
                                }
                            }

                        }
                        while (!process.HasExited);
                    }
                    else
                    {
                        // Interactive: wait for the setup's UI, report 103, then wait for it to
                        // exit.
                        process.WaitForInputIdle();
                        worker.ReportProgress(103);
                        process.WaitForExit();
                    }
                }
                // RunLauncher runs only for silent runs with a setup below version 21 that
                // requested it. An exception inside it still makes this method return false, even
                // though the setup has already finished.
                if (launchAfter && !hasRequiredVersion && request.Orientation == DownloadForm.Orientation.Silent)
                {
                    this.RunLauncher();
                }
                // Reached after the setup has exited in every branch that starts it.
                return true;
            }
            catch
            {
                // Any exception from any step becomes a false result, and no detail of it is kept.
                return false;
            }
            finally
            {
                if (process != null)
                {
                    // Close releases the Process object's resources without stopping the setup.
                    process.Close();
                }
            }
        }

        /// <summary>
        /// Returns false when SelectionHistory already holds a record with the same entries in the
        /// same order, compared pairwise with EntryHelper.AreEqual, and true otherwise, including
        /// for an empty history. A found record that is not last is replaced by a fresh copy
        /// appended at the end, so the history stays ordered by most recent use. Example: history
        /// [X, Y, Z] and a selection equal to X gives [Y, Z, copy of X] and false.
        /// </summary>
        private bool IsSelectionNew(System.Collections.Generic.List<App.FileEntry> selection)
        {
            for (int index = 0; index < AppConfig.SelectionHistory.Count; index++)
            {
                // Lengths are compared first, so lists of different size do not match and the
                // pairwise loop stays within both lists.
                if (selection.Count == AppConfig.SelectionHistory[index].Count)
                {
                    bool matches = true;
                    for (int j = 0; j < selection.Count; j++)
                    {
                        // Order matters: the same entries in another order count as a different
                        // record.
                        if (!EntryHelper.AreEqual(selection[j], AppConfig.SelectionHistory[index][j]))
                        {
                            matches = false;
                            break;
                        }
                    }
                    if (matches)
                    {
                        // A record already at the end is left in place; removing and then
                        // appending keeps exactly one record for this list.
                        if (index != AppConfig.SelectionHistory.Count - 1)
                        {
                            AppConfig.SelectionHistory.RemoveAt(index);
                            // The copy holds new FileEntry objects, so the stored record does not
                            // share objects with the selection passed in.
                            System.Collections.Generic.List<App.FileEntry> copy = new System.Collections.Generic.List<App.FileEntry>();
                            for (int k = 0; k < selection.Count; k++)
                            {
                                copy.Add(new App.FileEntry(selection[k].Name, selection[k].Title, selection[k].Version));
                            }
                            AppConfig.SelectionHistory.Add(copy);
                        }
                        return false;
                    }
                }
            }
            // No record matched, so the caller treats the list as new and will append it after the
            // dialog.
            return true;
        }
        /// <summary>
        /// Looks for a launcher first under the temp folder and then under installDirectory, with
        /// file names picked by process bitness. If the chosen file exists, it starts a decoded
        /// program with the launcher path wrapped between a decoded prefix and suffix and waits for
        /// it to exit; when neither file exists, nothing happens.
        /// </summary>
        private void RunLauncher()
        {
            string launcherPath = "";
            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so the first name is
            // chosen only for a 32-bit process, even on a 64-bit system.
            if (System.IntPtr.Size == 4)
            {
                launcherPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), TextDecoder.Decode(new byte[]
                {
                    9,
                    94,
                    95,
                    33,
                    9,
                    33,
                    63,
                    32,
                    124,
                    94,
                    36,
                    123,
                    95,
                    42,
                    92,
                    96,
                    59,
                    62,
                    35,
                    95,
                    125,
                    41,
                    63,
                    41,
                    9,
                    59,
                    123,
                    94,
                    37,
                    37,
                    126,
                    59,
                    58,
                    62,
                    63,
                    123,
                    58,
                    41,
                    63,
                    41,
                    58,
                    94,
                    35,
                    35,
                    9,
                    38,
                    92,
                    35,
                    60,
                    124,
                    60,
                    95,
                    91,
                    40,
                    126,
                    93,
                    58,
                    62,
                    40,
                    123,
                    93,
                    126,
                    32,
                    59,
                    60,
                    59,
                    33,
                    13
                }));
            }
            else
            {
                launcherPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), TextDecoder.Decode(new byte[]
                {
                    9,
                    94,
                    95,
                    33,
                    9,
                    33,
                    63,
                    32,
                    124,
                    94,
                    36,
                    123,
                    95,
                    42,
                    92,
                    96,
                    59,
                    62,
                    35,
                    95,
                    125,
                    41,
                    63,
                    41,
                    9,
                    59,
                    123,
                    94,
                    37,
                    37,
                    126,
                    59,
                    58,
                    62,
                    63,
                    123,
                    58,
                    41,
                    63,
                    41,
                    58,
                    94,
                    35,
                    35,
                    9,
                    38,
                    92,
                    35,
                    60,
                    9,
                    40,
                    92,
                    9,
                    36,
                    92,
                    96,
                    59,
                    34,
                    63,
                    95,
                    9,
                    42,
                    32,
                    63,
                    95,
                    37,
                    39,
                    91,
                    41,
                    40,
                    126,
                    32,
                    59,
                    93
                }));
            }
            // The installDirectory candidate is tried only when the temp candidate is missing, and
            // its existence is tested by the check below.
            if (!System.IO.File.Exists(launcherPath))
            {
                if (System.IntPtr.Size == 4)
                {
                    launcherPath = System.IO.Path.Combine(this.installDirectory, TextDecoder.Decode(new byte[]
                    {
                        125,
                        96,
                        13,
                        35,
                        95,
                        39,
                        40,
                        96,
                        58,
                        42,
                        63,
                        36,
                        95,
                        36,
                        91,
                        96,
                        60,
                        96,
                        37,
                        123,
                        95,
                        36,
                        91,
                        92,
                        124,
                        38,
                        60,
                        95,
                        91,
                        40,
                        126,
                        93,
                        58,
                        62,
                        40,
                        123,
                        93,
                        36,
                        92,
                        96,
                        59,
                        34,
                        63,
                        95,
                        9,
                        42,
                        32,
                        63,
                        126,
                        62,
                        13,
                        35,
                        39,
                        38,
                        92,
                        93,
                        60,
                        38,
                        38,
                        91,
                        41,
                        40,
                        126,
                        32,
                        59,
                        93
                    }));
                }
                else
                {
                    launcherPath = System.IO.Path.Combine(this.installDirectory, TextDecoder.Decode(new byte[]
                    {
                        125,
                        96,
                        13,
                        35,
                        95,
                        39,
                        40,
                        96,
                        58,
                        42,
                        63,
                        36,
                        95,
                        36,
                        91,
                        96,
                        60,
                        96,
                        37,
                        123,
                        95,
                        36,
                        91,
                        92,
                        124,
                        38,
                        60,
                        95,
                        91,
                        40,
                        126,
                        93,
                        58,
                        62,
                        40,
                        123,
                        93,
                        36,
                        92,
                        96,
                        59,
                        34,
                        63,
                        95,
                        9,
                        42,
                        32,
                        63,
                        95,
                        37,
                        39,
                        94,
                        37,
                        37,
                        126,
                        59,
                        58,
                        62,
                        63,
                        123,
                        58,
                        41,
                        62,
                        35,
                        95,
                        13,
                        36,
                        95,
                        39,
                        41,
                        40,
                        124,
                        10
                    }));
                }
            }
            if (System.IO.File.Exists(launcherPath))
            {
                // The launcher path is not run directly but passed inside the argument string of
                // another program; the using block disposes the Process object once WaitForExit
                // returns.
                using (System.Diagnostics.Process launcher = System.Diagnostics.Process.Start(TextDecoder.Decode(new byte[]
                {
                    59,
                    34,
                    38,
                    35,
                    63,
                    38,
                    126,
                    37,
                    58,
                    34,
                    62,
                    13
                }), TextDecoder.Decode(new byte[]
                {
                    94,
                    42,
                    33,
                    63,
                    10
                }) + launcherPath + TextDecoder.Decode(new byte[]
                {
                    93,
                    10,
                    36,
                    36,
                    91,
                    40,
                    13
                })))
                {
                    // Blocks RunSetup until that program exits, so RunSetup returns only after the
                    // launcher step is done.
                    launcher.WaitForExit();
                }
            }
        }
        /// <summary>
        /// Removes references to the removed entries' full paths from config files under
        /// installDirectory. If the file that HasSetupMarker checks exists, it is filtered as brace
        /// blocks, followed by a bitness-specific second file when present; otherwise a differently
        /// named bitness-specific file is treated as XML. Missing files are skipped silently.
        /// </summary>
        private void StripExcludedEntries(System.Collections.Generic.List<string> removedEntries)
        {
            // Same decoded name that HasSetupMarker and StripLegacyEntries use, so the marker file
            // is itself a config file that gets rewritten here.
            string configPath = System.IO.Path.Combine(this.installDirectory, TextDecoder.Decode(new byte[]
            {
                9,
                59,
                36,
                35,
                41,
                38,
                32,
                124,
                58,
                42,
                60,
                93,
                63,
                40,
                32,
                32,
                60,
                62,
                13,
                35,
                37,
                40,
                91,
                59,
                58,
                94,
                36,
                95,
                63,
                38,
                32,
                94,
                60,
                59,
                39,
                91,
                41,
                39,
                32,
                32,
                59,
                42,
                36,
                10
            }));
            if (System.IO.File.Exists(configPath))
            {
                this.FilterConfigFile(removedEntries, configPath);
                // Second file in the brace-block format, chosen by process bitness like
                // RunLauncher's paths.
                if (System.IntPtr.Size == 4)
                {
                    configPath = System.IO.Path.Combine(this.installDirectory, TextDecoder.Decode(new byte[]
                    {
                        9,
                        124,
                        33,
                        35,
                        41,
                        36,
                        92,
                        92,
                        58,
                        59,
                        62,
                        35,
                        39,
                        37,
                        126,
                        60,
                        59,
                        94,
                        32,
                        95,
                        125,
                        41,
                        40,
                        33,
                        94,
                        38,
                        34,
                        123,
                        95,
                        40,
                        40,
                        60,
                        10
                    }));
                }
                else
                {
                    configPath = System.IO.Path.Combine(this.installDirectory, TextDecoder.Decode(new byte[]
                    {
                        9,
                        124,
                        33,
                        35,
                        41,
                        59,
                        62,
                        33,
                        126,
                        62,
                        62,
                        35,
                        95,
                        37,
                        40,
                        59,
                        58,
                        94,
                        36,
                        95,
                        63,
                        38,
                        32,
                        94,
                        60,
                        59,
                        39,
                        94,
                        44,
                        59,
                        62,
                        33,
                        94,
                        38,
                        34,
                        123,
                        95,
                        40,
                        40,
                        60,
                        10
                    }));
                }
                // The second file is filtered with the same removed list as the first.
                if (System.IO.File.Exists(configPath))
                {
                    this.FilterConfigFile(removedEntries, configPath);
                    return;
                }
            }
            else
            {
                // Without the first file, the XML variant is looked up instead, again named by
                // bitness.
                if (System.IntPtr.Size == 4)
                {
                    configPath = System.IO.Path.Combine(this.installDirectory, TextDecoder.Decode(new byte[]
                    {
                        9,
                        124,
                        33,
                        35,
                        41,
                        36,
                        92,
                        92,
                        58,
                        59,
                        62,
                        35,
                        39,
                        37,
                        126,
                        60,
                        59,
                        94,
                        32,
                        95,
                        125,
                        41,
                        40,
                        33,
                        126,
                        41,
                        40,
                        92,
                        9,
                        126,
                        32,
                        37,
                        59,
                        34,
                        35,
                        10
                    }));
                }
                else
                {
                    configPath = System.IO.Path.Combine(this.installDirectory, TextDecoder.Decode(new byte[]
                    {
                        9,
                        124,
                        33,
                        35,
                        41,
                        59,
                        62,
                        33,
                        126,
                        62,
                        62,
                        35,
                        95,
                        37,
                        40,
                        59,
                        58,
                        94,
                        36,
                        95,
                        63,
                        38,
                        32,
                        94,
                        60,
                        59,
                        39,
                        94,
                        44,
                        59,
                        62,
                        33,
                        94,
                        38,
                        41,
                        95,
                        39,
                        40,
                        10
                    }));
                }
                if (System.IO.File.Exists(configPath))
                {
                    // The XML file goes through FilterXmlConfig and MatchesAnyPath instead of the
                    // brace-block filter.
                    this.FilterXmlConfig(removedEntries, configPath);
                    return;
                }
            }
        }

        /// <summary>
        /// ProductMajorPart is the first number of the file's product version: 21.0.3 gives true
        /// and 20.9 gives false. A file without version information reports 0 and so gives false.
        /// </summary>
        private bool HasRequiredVersion(string path)
        {
            if (FileVersionInfo.GetVersionInfo(path).ProductMajorPart >= 21)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the decoded config file exists in installDirectory. RunSetup reads it once
        /// before any rewriting; its presence blocks every folder deletion while still letting the
        /// config filtering run.
        /// </summary>
        private bool HasSetupMarker()
        {
            return File.Exists(Path.Combine(installDirectory, TextDecoder.Decode(new byte[]
            {
                9,
                59,
                36,
                35,
                41,
                38,
                32,
                124,
                58,
                42,
                60,
                93,
                63,
                40,
                32,
                32,
                60,
                62,
                13,
                35,
                37,
                40,
                91,
                59,
                58,
                94,
                36,
                95,
                63,
                38,
                32,
                94,
                60,
                59,
                39,
                91,
                41,
                39,
                32,
                32,
                59,
                42,
                36,
                10
            })));
        }

        /// <summary>
        /// Clean-mode counterpart of StripExcludedEntries: the same files are looked up in the same
        /// order, but the brace-block files go through FilterSimpleConfig, which keeps blocks by a
        /// fixed token rather than by a removed list, and the XML file goes through
        /// StripLegacyXmlEntries.
        /// </summary>
        private void StripLegacyEntries()
        {
            string configPath = Path.Combine(installDirectory, TextDecoder.Decode(new byte[]
            {
                9,
                59,
                36,
                35,
                41,
                38,
                32,
                124,
                58,
                42,
                60,
                93,
                63,
                40,
                32,
                32,
                60,
                62,
                13,
                35,
                37,
                40,
                91,
                59,
                58,
                94,
                36,
                95,
                63,
                38,
                32,
                94,
                60,
                59,
                39,
                91,
                41,
                39,
                32,
                32,
                59,
                42,
                36,
                10
            }));
            if (File.Exists(configPath))
            {
                // The first file is filtered before the bitness-specific one is looked up, as in
                // StripExcludedEntries.
                FilterSimpleConfig(configPath);
                if (IntPtr.Size == 4)
                {
                    configPath = Path.Combine(installDirectory, TextDecoder.Decode(new byte[]
                    {
                        9,
                        124,
                        33,
                        35,
                        41,
                        36,
                        92,
                        92,
                        58,
                        59,
                        62,
                        35,
                        39,
                        37,
                        126,
                        60,
                        59,
                        94,
                        32,
                        95,
                        125,
                        41,
                        40,
                        33,
                        94,
                        38,
                        34,
                        123,
                        95,
                        40,
                        40,
                        60,
                        10
                    }));
                }
                else
                {
                    configPath = Path.Combine(installDirectory, TextDecoder.Decode(new byte[]
                    {
                        9,
                        124,
                        33,
                        35,
                        41,
                        59,
                        62,
                        33,
                        126,
                        62,
                        62,
                        35,
                        95,
                        37,
                        40,
                        59,
                        58,
                        94,
                        36,
                        95,
                        63,
                        38,
                        32,
                        94,
                        60,
                        59,
                        39,
                        94,
                        44,
                        59,
                        62,
                        33,
                        94,
                        38,
                        34,
                        123,
                        95,
                        40,
                        40,
                        60,
                        10
                    }));
                }
                if (File.Exists(configPath))
                {
                    FilterSimpleConfig(configPath);
                    return;
                }
            }
            else
            {
                if (IntPtr.Size == 4)
                {
                    configPath = Path.Combine(installDirectory, TextDecoder.Decode(new byte[]
                    {
                        9,
                        124,
                        33,
                        35,
                        41,
                        36,
                        92,
                        92,
                        58,
                        59,
                        62,
                        35,
                        39,
                        37,
                        126,
                        60,
                        59,
                        94,
                        32,
                        95,
                        125,
                        41,
                        40,
                        33,
                        126,
                        41,
                        40,
                        92,
                        9,
                        126,
                        32,
                        37,
                        59,
                        34,
                        35,
                        10
                    }));
                }
                else
                {
                    configPath = Path.Combine(installDirectory, TextDecoder.Decode(new byte[]
                    {
                        9,
                        124,
                        33,
                        35,
                        41,
                        59,
                        62,
                        33,
                        126,
                        62,
                        62,
                        35,
                        95,
                        37,
                        40,
                        59,
                        58,
                        94,
                        36,
                        95,
                        63,
                        38,
                        32,
                        94,
                        60,
                        59,
                        39,
                        94,
                        44,
                        59,
                        62,
                        33,
                        94,
                        38,
                        41,
                        95,
                        39,
                        40,
                        10
                    }));
                }
                // Only reached when the first brace-block file is missing.
                if (File.Exists(configPath))
                {
                    StripLegacyXmlEntries(configPath);
                }
            }
        }

        /// <summary>
        /// Rewrites a brace-structured text config in place. Each line containing a decoded key
        /// marks an entry, whose block is found by searching back for a second decoded marker and
        /// then counting braces forward. Blocks whose key line matches a removed entry are blanked;
        /// kept blocks lose a decoded token from their closing line, and after compacting, every
        /// kept block except the last gets a decoded replacement on its closing line, so the last
        /// kept block ends differently from the rest.
        /// </summary>
        private void FilterConfigFile(List<string> removedEntries, string configPath)
        {
            // The whole file is held in memory; blanked lines are dropped when the array is
            // compacted below.
            string[] lines = File.ReadAllLines(configPath);
            int keptCount = 0;
            for (int index = 0; index < lines.Length; index++)
            {
                if (lines[index].Contains(TextDecoder.Decode(new byte[]
                {
                    93,
                    124,
                    39,
                    36,
                    93,
                    40,
                    96,
                    91,
                    10
                })))
                {
                    // blockStart and blockEnd stay -1 when no block is found, which skips the key
                    // line without changing it.
                    int blockStart = -1;
                    int blockEnd = -1;
                    int depth = 0;
                    // The backward search starts at the key line itself and takes the nearest line
                    // at or above it that contains the second marker.
                    for (int back = index; back >= 0; back--)
                    {
                        if (lines[back].Contains(TextDecoder.Decode(new byte[]
                        {
                            93,
                            124,
                            93,
                            35,
                            41,
                            38,
                            32,
                            61,
                            93,
                            9
                        })))
                        {
                            blockStart = back - 1;
                            break;
                        }
                    }
                    if (blockStart != -1)
                    {
                        // Brace counting: each line adds its '{' count and subtracts its '}'
                        // count. Example: lines "{", "marker", "key", "}" give running depths 1,
                        // 1, 1, 0, so blockEnd is the "}" line. A start line with no braces leaves
                        // depth at 0 and ends the block on itself.
                        for (int line = blockStart; line < lines.Length; line++)
                        {
                            string[] parts = lines[line].Split(new char[]
                            {
                                '{'
                            });
                            // Split yields one more part than there are separators, so "a{b{"
                            // splits into 3 parts and adds 2 to depth.
                            depth += parts.Length - 1;
                            parts = lines[line].Split(new char[]
                            {
                                '}'
                            });
                            depth -= parts.Length - 1;
                            if (depth == 0)
                            {
                                blockEnd = line;
                                break;
                            }
                        }
                        // A block that never returns to depth 0 leaves blockEnd at -1, and the
                        // entry stays unchanged.
                        if (blockEnd != -1)
                        {
                            // MatchesAnyEntry tests the key line against the removed entries'
                            // paths made relative to installDirectory.
                            if (!MatchesAnyEntry(lines[index], removedEntries))
                            {
                                lines[blockEnd] = lines[blockEnd].Replace(TextDecoder.Decode(new byte[]
                                {
                                    94,
                                    13
                                }), "");
                                // Counts kept blocks so the second pass can tell which one is
                                // last.
                                keptCount++;
                            }
                            else
                            {
                                // Lines are blanked rather than removed so indices stay valid
                                // during this pass; the outer loop then continues after blockEnd.
                                for (int clear = blockStart; clear <= blockEnd; clear++)
                                {
                                    lines[clear] = "";
                                }
                                index = blockEnd;
                            }
                        }
                    }
                }
            }
            // Compacting drops every empty line, including lines that were already empty in the
            // original file, not only the blanked blocks.
            List<string> list = new List<string>();
            for (int n = 0; n < lines.Length; n++)
            {
                if (lines[n] != "")
                {
                    list.Add(lines[n]);
                }
            }
            // Copied into a fixed array because the second pass reads and edits lines by position.
            string[] array = new string[list.Count];
            for (int n = 0; n < array.Length; n++)
            {
                array[n] = list[n];
            }
            // With one kept block or none, the second pass has nothing to change.
            if (keptCount > 1)
            {
                int seen = 0;
                // The second pass finds the same blocks again in file order in the compacted
                // lines; since removed blocks are gone, seen counts kept blocks only.
                for (int index = 0; index < array.Length; index++)
                {
                    if (array[index].Contains(TextDecoder.Decode(new byte[]
                    {
                        93,
                        124,
                        39,
                        36,
                        93,
                        40,
                        96,
                        91,
                        10
                    })))
                    {
                        int blockStart = -1;
                        int blockEnd = -1;
                        int depth = 0;
                        for (int back = index; back >= 0; back--)
                        {
                            if (array[back].Contains(TextDecoder.Decode(new byte[]
                            {
                                93,
                                124,
                                93,
                                35,
                                41,
                                38,
                                32,
                                61,
                                93,
                                9
                            })))
                            {
                                blockStart = back - 1;
                                break;
                            }
                        }
                        if (blockStart != -1)
                        {
                            for (int line = blockStart; line < array.Length; line++)
                            {
                                string[] parts = array[line].Split(new char[]
                                {
                                    '{'
                                });
                                depth += parts.Length - 1;
                                parts = array[line].Split(new char[]
                                {
                                    '}'
                                });
                                depth -= parts.Length - 1;
                                if (depth == 0)
                                {
                                    blockEnd = line;
                                    break;
                                }
                            }
                            if (blockEnd != -1)
                            {
                                seen++;
                                // With keptCount 3, the first two blocks found get the replacement
                                // on their closing line and the third does not.
                                if (seen < keptCount)
                                {
                                    array[blockEnd] = array[blockEnd].Replace(TextDecoder.Decode(new byte[]
                                    {
                                        61,
                                        33
                                    }), TextDecoder.Decode(new byte[]
                                    {
                                        61,
                                        33,
                                        35,
                                        10
                                    }));
                                }
                            }
                        }
                    }
                }
            }
            // WriteAllLines replaces the whole file, ending every line, the last included, with
            // the platform newline.
            File.WriteAllLines(configPath, array);
        }

        /// <summary>
        /// True when the line contains any entry's path after it is made relative to
        /// installDirectory, and false for an empty list. Entries are expected to be full paths
        /// built from installDirectory, as RunSetup builds them.
        /// </summary>
        private bool MatchesAnyEntry(string line, List<string> entries)
        {
            for (int index = 0; index < entries.Count; index++)
            {
                string text;
                // Entries containing one decoded name have installDirectory plus a decoded prefix
                // removed; all others have a different decoded prefix removed. If the prefix does
                // not occur in the entry, Replace leaves it unchanged and the full path is
                // searched for instead.
                if (entries[index].Contains(TextDecoder.Decode(new byte[]
                {
                    9,
                    94,
                    95,
                    33,
                    9,
                    33,
                    63,
                    32,
                    124,
                    94,
                    36,
                    123,
                    95,
                    42,
                    92,
                    96,
                    59,
                    62,
                    35,
                    95,
                    125,
                    41,
                    13
                })))
                {
                    text = entries[index].Replace(Path.Combine(installDirectory, TextDecoder.Decode(new byte[]
                    {
                        9,
                        94,
                        95,
                        33,
                        9,
                        33,
                        63,
                        32,
                        124,
                        94,
                        36,
                        123,
                        95,
                        42,
                        92,
                        96,
                        59,
                        62,
                        35,
                        95,
                        125,
                        41,
                        63,
                        41,
                        10
                    })), "");
                }
                else
                {
                    text = entries[index].Replace(Path.Combine(installDirectory, TextDecoder.Decode(new byte[]
                    {
                        125,
                        96,
                        13,
                        35,
                        95,
                        39,
                        40,
                        96,
                        58,
                        42,
                        63,
                        36,
                        95,
                        36,
                        10
                    })), "");
                }
                // A decoded text in the relative path is replaced by another before matching, so
                // the comparison uses the replaced form rather than the raw path.
                text = text.Replace(TextDecoder.Decode(new byte[]
                {
                    126,
                    13
                }), TextDecoder.Decode(new byte[]
                {
                    126,
                    62,
                    60,
                    10
                }));
                // A substring test, so a relative path that forms part of a longer path in the
                // line also counts as a match.
                if (line.Contains(text))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same two-pass brace-block rewrite as FilterConfigFile, but the keep rule uses no removed
        /// list: a block is kept only when its key line contains a fixed decoded token, and every
        /// other block found is blanked and dropped.
        /// </summary>
        private void FilterSimpleConfig(string configPath)
        {
            string[] array = File.ReadAllLines(configPath);
            int keptCount = 0;
            for (int index = 0; index < array.Length; index++)
            {
                if (array[index].Contains(TextDecoder.Decode(new byte[]
                {
                    93,
                    124,
                    39,
                    36,
                    93,
                    40,
                    96,
                    91,
                    10
                })))
                {
                    int blockStart = -1;
                    int blockEnd = -1;
                    int depth = 0;
                    for (int back = index; back >= 0; back--)
                    {
                        if (array[back].Contains(TextDecoder.Decode(new byte[]
                        {
                            93,
                            124,
                            93,
                            35,
                            41,
                            38,
                            32,
                            61,
                            93,
                            9
                        })))
                        {
                            blockStart = back - 1;
                            break;
                        }
                    }
                    if (blockStart != -1)
                    {
                        for (int line = blockStart; line < array.Length; line++)
                        {
                            string[] parts = array[line].Split(new char[]
                            {
                                '{'
                            });
                            depth += parts.Length - 1;
                            parts = array[line].Split(new char[]
                            {
                                '}'
                            });
                            depth -= parts.Length - 1;
                            if (depth == 0)
                            {
                                blockEnd = line;
                                break;
                            }
                        }
                        if (blockEnd != -1)
                        {
                            // This token test takes the place of the MatchesAnyEntry call in
                            // FilterConfigFile, with the sense reversed: here a match keeps the
                            // block.
                            if (array[index].Contains(TextDecoder.Decode(new byte[]
                            {
                                9,
                                62,
                                38,
                                95,
                                63,
                                42,
                                32,
                                94,
                                60,
                                124,
                                38,
                                34,
                                37
                            })))
                            {
                                array[blockEnd] = array[blockEnd].Replace(TextDecoder.Decode(new byte[]
                                {
                                    94,
                                    13
                                }), "");
                                keptCount++;
                            }
                            else
                            {
                                for (int clear = blockStart; clear <= blockEnd; clear++)
                                {
                                    array[clear] = "";
                                }
                                // Skips past the blanked block so its inner lines are not examined
                                // again.
                                index = blockEnd;
                            }
                        }
                    }
                }
            }
            // As in FilterConfigFile, empty lines anywhere in the file are removed along with the
            // blanked blocks.
            List<string> list = new List<string>();
            for (int n = 0; n < array.Length; n++)
            {
                if (array[n] != "")
                {
                    list.Add(array[n]);
                }
            }
            string[] array2 = new string[list.Count];
            for (int n = 0; n < array2.Length; n++)
            {
                array2[n] = list[n];
            }
            // Kept blocks except the last get the decoded replacement on their closing line,
            // exactly as in FilterConfigFile.
            if (keptCount > 1)
            {
                int seen = 0;
                for (int index = 0; index < array2.Length; index++)
                {
                    if (array2[index].Contains(TextDecoder.Decode(new byte[]
                    {
                        93,
                        124,
                        39,
                        36,
                        93,
                        40,
                        96,
                        91,
                        10
                    })))
                    {
                        int blockStart = -1;
                        int blockEnd = -1;
                        int depth = 0;
                        for (int back = index; back >= 0; back--)
                        {
                            if (array2[back].Contains(TextDecoder.Decode(new byte[]
                            {
                                93,
                                124,
                                93,
                                35,
                                41,
                                38,
                                32,
                                61,
                                93,
                                9
                            })))
                            {
                                blockStart = back - 1;
                                break;
                            }
                        }
                        if (blockStart != -1)
                        {
                            for (int line = blockStart; line < array2.Length; line++)
                            {
                                string[] parts = array2[line].Split(new char[]
                                {
                                    '{'
                                });
                                depth += parts.Length - 1;
                                parts = array2[line].Split(new char[]
                                {
                                    '}'
                                });
                                depth -= parts.Length - 1;
                                if (depth == 0)
                                {
                                    blockEnd = line;
                                    break;
                                }
                            }
                            if (blockEnd != -1)
                            {
                                seen++;
                                if (seen < keptCount)
                                {
                                    array2[blockEnd] = array2[blockEnd].Replace(TextDecoder.Decode(new byte[]
                                    {
                                        61,
                                        33
                                    }), TextDecoder.Decode(new byte[]
                                    {
                                        61,
                                        33,
                                        35,
                                        10
                                    }));
                                }
                            }
                        }
                    }
                }
            }
            // The file is rewritten even when no block was removed.
            File.WriteAllLines(configPath, array2);
        }

		/// <summary>
		/// Loads an XML config, removes every node selected by a decoded XPath whose decoded
		/// attribute matches a removed path according to MatchesAnyPath, and saves the document
		/// back to the same file.
		/// </summary>
		private void FilterXmlConfig(List<string> paths, string filepath)
        {
            XmlDocument doc = new XmlDocument();
            XmlNodeList nodes = null;
            // A null XmlResolver stops XmlDocument from fetching external resources, such as DTDs,
            // that the file refers to.
            doc.XmlResolver = null;
            doc.Load(filepath);
            nodes = doc.SelectNodes(TextDecoder.Decode(new byte[]
            {
                125,
                96,
                13,
                35,
                95,
                39,
                40,
                96,
                58,
                42,
                63,
                36,
                95,
                126,
                39,
                13,
                58,
                94,
                62,
                35,
                35,
                37,
                126,
                123,
                58,
                33
            }));
            for (int i = 0; i < nodes.Count; i++)
            {
                // Attributes returns null for a node that lacks this attribute, and reading
                // InnerText from null throws, which ends in RunSetup's catch.
                string text = nodes[i].Attributes[TextDecoder.Decode(new byte[]
                {
                    60,
                    34,
                    38,
                    95,
                    37
                })].InnerText;
                // MatchesAnyPath makes each removed path relative to installDirectory and tests
                // whether the attribute text contains it.
                if (this.MatchesAnyPath(text, paths))
                {
                    // Each matching node is removed from the single node that a second decoded
                    // XPath selects; RemoveChild throws ArgumentException when the node is not a
                    // direct child of it.
                    doc.SelectSingleNode(TextDecoder.Decode(new byte[]
                    {
                        125,
                        96,
                        13,
                        35,
                        95,
                        39,
                        40,
                        96,
                        58,
                        42,
                        63,
                        36,
                        95
                    })).RemoveChild(nodes[i]);
                }
            }
            // Save overwrites the file even when no node was removed.
            doc.Save(filepath);
        }
        /// <summary>
        /// Like MatchesAnyEntry but without the second text replacement: each full path is made
        /// relative by removing installDirectory plus one of two decoded prefixes, and the value is
        /// tested for containing the result. Returns false for an empty list.
        /// </summary>
        private bool MatchesAnyPath(string value, System.Collections.Generic.List<string> paths)
        {
            for (int index = 0; index < paths.Count; index++)
            {
                string relative;
                if (paths[index].Contains(TextDecoder.Decode(new byte[]
                {
                    9,
                    94,
                    95,
                    33,
                    9,
                    33,
                    63,
                    32,
                    124,
                    94,
                    36,
                    123,
                    95,
                    42,
                    92,
                    96,
                    59,
                    62,
                    35,
                    95,
                    125,
                    41,
                    13
                })))
                {
                    relative = paths[index].Replace(System.IO.Path.Combine(this.installDirectory, TextDecoder.Decode(new byte[]
                    {
                        9,
                        94,
                        95,
                        33,
                        9,
                        33,
                        63,
                        32,
                        124,
                        94,
                        36,
                        123,
                        95,
                        42,
                        92,
                        96,
                        59,
                        62,
                        35,
                        95,
                        125,
                        41,
                        63,
                        41,
                        10
                    })), "");
                }
                else
                {
                    relative = paths[index].Replace(System.IO.Path.Combine(this.installDirectory, TextDecoder.Decode(new byte[]
                    {
                        125,
                        96,
                        13,
                        35,
                        95,
                        39,
                        40,
                        96,
                        58,
                        42,
                        63,
                        36,
                        95,
                        36,
                        10
                    })), "");
                }
                // If a path equals its prefix exactly, relative becomes empty, and Contains with
                // an empty string is true for any value, so that path matches every node.
                if (value.Contains(relative))
                {
                    return true;
                }
            }
            return false;
        }
	}
}
