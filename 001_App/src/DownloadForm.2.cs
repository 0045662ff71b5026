/*
 * Runs a queue of action codes on a BackgroundWorker and turns the worker's progress reports into
 * changes on the form. RunJobs walks ActionCodes in order: download, extract, install, uninstall,
 * restart countdown and finish steps. It marks each step Done and stops at the first step that
 * raises its stop flag, or on cancellation, leaving an int code in e.Result. The worker never
 * touches controls itself; it sends ReportProgress codes that UpdateStatus, which has the
 * ProgressChanged signature, maps to label texts, button states and window state. Downloads are
 * split between the two: the worker marks a FileEntries item Downloading and reports 101, and
 * UpdateStatus starts the webClient transfer.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace App
{
    public partial class DownloadForm : Form
    {
        /// <summary>
        /// b is the worker and e.Argument an InstallRequest that is only passed on to the path and
        /// setup helpers. The result code is set per branch: 3 when downloads end with an entry not
        /// Completed, 4 from an install extraction failure or WaitState 2, 5 from an extraction
        /// failure, 1 from Restart, 2 from Finish or Close, and 6 from Other; otherwise it stays 0.
        /// </summary>
        private void RunJobs(object b, DoWorkEventArgs e)
        {
            BackgroundWorker g = (BackgroundWorker)b;
            InstallRequest i = (InstallRequest)e.Argument;
            int l = 0;
            // Stop flag; once set, the current step still finishes its own bookkeeping, then the
            // outer loop breaks after marking the step Done.
            bool s = false;
            // Walks by index because the Uninstall branch can rewrite a later entry from Install
            // to InstallExisting before that entry is reached.
            for (int j = 0; j < ActionCodes.Count; j++)
            {
                ActionCode k = ActionCodes[j];
                switch (k)
                {
                    case ActionCode.Download:
                        // Code 100 makes UpdateStatus disable the path box and download button and
                        // hide the progress indicator.
                        g.ReportProgress(100);
                        int m;
                        int n;
                        int o;
                        // Each pass recounts every entry. n counts Downloading entries, o is the
                        // index of the first Pending entry, and m counts entries in any other
                        // state.
                        while (true)
                        {
                            m = 0;
                            n = 0;
                            o = -1;
                            for (int p = 0; p < FileEntries.Count; p++)
                            {
                                switch (FileEntries[p].Size)
                                {
                                    case FileAction.Pending:
                                        // The continue applies to the for loop, so later Pending
                                        // entries are skipped and o keeps the lowest Pending
                                        // index.
                                        if (o != -1) { continue; }
                                        o = p;
                                        break;
                                    case FileAction.Downloading:
                                        n++;
                                        break;
                                    default:
                                        m++;
                                        break;
                                }
                            }
                            // Checked after counting; leaving here still reaches the outer
                            // cancellation check, which ends the whole run.
                            if (g.CancellationPending) { break; }
                            // Starts at most one transfer at a time, and only when none is
                            // running. Example: states [Completed, Pending, Pending] give m=1,
                            // n=0, o=1, so entry 1 is handled this pass.
                            if (n == 0 && o != -1)
                            {
                                // A non-empty target path that already exists on disk counts as
                                // finished without any transfer; the next pass then moves on to
                                // the next Pending entry.
                                if (FileEntries[o].Description != "" && File.Exists(FileEntries[o].Description)) { FileEntries[o].Size = FileAction.Completed; }
                                else
                                {
                                    // Marked Downloading before reporting, so the next pass counts
                                    // it in n and does not start it again. Code 101 carries the
                                    // index to UpdateStatus, which starts the transfer.
                                    FileEntries[o].Size = FileAction.Downloading;
                                    g.ReportProgress(101, o);
                                    // Counting the new transfer makes this pass sleep before
                                    // recounting.
                                    n++;
                                }
                            }
                            else if (m == FileEntries.Count)
                            {
                                // Reached when no entry is Pending or Downloading, including an
                                // empty FileEntries (m=0 equals Count 0). Any entry not Completed
                                // stops the run with code 3; either way the polling loop ends.
                                for (int q = 0; q < FileEntries.Count; q++)
                                {
                                    if (FileEntries[q].Size != FileAction.Completed)
                                    {
                                        s = true;
                                        l = 3;
                                        break;
                                    }
                                }
                                break;
                            }
                            // Nothing in this method moves an entry out of Downloading, so the
                            // loop waits here until that state changes elsewhere. When an entry
                            // was skipped as already present, n is 0 and the loop recounts at
                            // once.
                            if (n > 0) { System.Threading.Thread.Sleep(100); }
                        }
                        break;
                    case ActionCode.Extract:
                        // The index q reaches UpdateStatus's default branch, which shows the file
                        // name of FolderNames[q].
                        for (int q = 0; q < FolderNames.Count; q++)
                        {
                            if (g.CancellationPending) { break; }
                            g.ReportProgress(q);
                            // The first failing package stops the remaining ones and the whole run
                            // with code 5.
                            if (!ExtractPackage(FolderNames[q]))
                            {
                                s = true;
                                l = 5;
                                break;
                            }
                        }
                        break;
                    case ActionCode.ExtractAndOpen:
                        // Same as Extract but uses UnpackArchive; the opening step below runs even
                        // after a failure or cancellation.
                        for (int q = 0; q < FolderNames.Count; q++)
                        {
                            if (g.CancellationPending) { break; }
                            g.ReportProgress(q);
                            if (!UnpackArchive(FolderNames[q]))
                            {
                                s = true;
                                l = 5;
                                break;
                            }
                        }
                        // With one package, starts the path with the extension removed in the same
                        // folder. Example: dir\pkg.zip starts dir\pkg. Errors from Process.Start
                        // are swallowed.
                        if (FolderNames.Count == 1)
                        {
                            try
                            {
                                System.Diagnostics.Process.Start(Path.Combine(Path.GetDirectoryName(FolderNames[0]), Path.GetFileNameWithoutExtension(FolderNames[0])));
                            }
                            catch { }
                        }
                        else
                        {
                            // With several packages, tries each package's folder in turn. A
                            // failure continues to the next one, and the first successful start
                            // ends the loop.
                            for (int q = 0; q < FolderNames.Count; q++)
                            {
                                try
                                {
                                    System.Diagnostics.Process.Start(Path.GetDirectoryName(FolderNames[q]));
                                }
                                catch { continue; }
                                break;
                            }
                        }
                        break;
                    case ActionCode.Install:
                    case ActionCode.InstallExisting:
                        // When stopRequested is set, extraction is skipped entirely.
                        if (!stopRequested)
                        {
                            // Install always extracts. InstallExisting extracts only when
                            // installDirectory is missing, which is how the Uninstall branch's
                            // rewrite lets a later install reuse existing files.
                            if (ActionCodes[j] == ActionCode.Install || !Directory.Exists(installDirectory))
                            {
                                for (int q = 0; q < FolderNames.Count; q++)
                                {
                                    if (g.CancellationPending) { break; }
                                    g.ReportProgress(q);
                                    if (!ExtractPackage(FolderNames[q]))
                                    {
                                        s = true;
                                        // Extraction failure during install uses code 4, not the 5
                                        // used by the plain extract steps.
                                        l = 4;
                                        break;
                                    }
                                }
                            }
                        }
                        // Setup runs only if the run was not cancelled and nothing has failed; the
                        // else branch still cleans up unless stopRequested.
                        if (!g.CancellationPending && !s)
                        {
                            // A missing setup file is not an error; the step goes straight to
                            // cleanup.
                            string r = GetSetupPath(i);
                            if (File.Exists(r))
                            {
                                // 102 disables InfoPanel and InstallButton around the setup run,
                                // and 106 re-enables them afterwards. A false result from RunSetup
                                // stops the run but leaves the result code unchanged.
                                g.ReportProgress(102);
                                if (!RunSetup(i, r, ActionCodes[j], g)) { s = true; }
                                g.ReportProgress(106);
                            }
                            if (!stopRequested)
                            {
                                // 107 shows the cleanup status before CleanupDirectory runs on
                                // installDirectory.
                                g.ReportProgress(107);
                                CleanupDirectory(g, installDirectory, -1);
                            }
                        }
                        else if (!stopRequested)
                        {
                            g.ReportProgress(107);
                            CleanupDirectory(g, installDirectory, -1);
                        }
                        break;
                    case ActionCode.Uninstall:
                        // The uninstaller runs only if its file exists. RunUninstall sets u
                        // through ref when the step must wait for a later decision.
                        string t = GetUninstallPath(i);
                        bool u;
                        if (File.Exists(t))
                        {
                            u = false;
                            g.ReportProgress(102);
                            if (!RunUninstall(i, t, g, ref u)) { s = true; }
                            g.ReportProgress(106);
                            if (u)
                            {
                                // Polls every 30 ms. Nothing here changes WaitState, so only
                                // cancellation or a WaitState change made elsewhere ends the loop.
                                g.ReportProgress(111);
                                while (true)
                                {
                                    // On cancellation, cleanup runs unless stopRequested; the
                                    // outer loop then stops because cancellation is pending.
                                    if (g.CancellationPending)
                                    {
                                        g.ReportProgress(107);
                                        if (stopRequested) { break; }
                                        CleanupDirectory(g, installDirectory, -1);
                                        break;
                                    }
                                    else if (WaitState == 1)
                                    {
                                        // WaitState 1 switches only the first later Install to
                                        // InstallExisting, so that step skips extraction when
                                        // installDirectory still exists.
                                        for (int v = j + 1; v < ActionCodes.Count; v++)
                                        {
                                            if (ActionCodes[v] == ActionCode.Install)
                                            {
                                                ActionCodes[v] = ActionCode.InstallExisting;
                                                break;
                                            }
                                        }
                                        break;
                                    }
                                    else if (WaitState == 2)
                                    {
                                        // WaitState 2 stops the run with code 4 after cleanup
                                        // (skipped if stopRequested).
                                        s = true;
                                        g.ReportProgress(107);
                                        if (!stopRequested)
                                        {
                                            CleanupDirectory(g, installDirectory, -1);
                                        }
                                        l = 4;
                                        break;
                                    }
                                    System.Threading.Thread.Sleep(30);
                                }
                            }
                        }
                        break;
                    case ActionCode.Restart:
                        {
                            // A zero delay reports -100 and stops at once with code 1, without a
                            // countdown.
                            if (AppConfig.RestartDelay == 0)
                            {
                                g.ReportProgress(-100);
                                s = true;
                                l = 1;
                            }
                            else
                            {
                                // Cleared before counting, so an approval left over from earlier
                                // cannot cut the countdown short.
                                IsUpdateApproved = false;
                                g.ReportProgress(-101);
                                // Counts up from the negated delay, reporting each value as a
                                // negative progress code. Example: delay 3 reports -3, -2 and -1 a
                                // second apart; v then reaches 0 and the run stops with code 1. An
                                // IsUpdateApproved set during the countdown stops it early.
                                int v = -AppConfig.RestartDelay;
                                while (!g.CancellationPending)
                                {
                                    g.ReportProgress(v);
                                    System.Threading.Thread.Sleep(1000);
                                    v++;
                                    if (v == 0 || IsUpdateApproved)
                                    {
                                        s = true;
                                        l = 1;
                                        break;
                                    }
                                }
                                // -102 restores the button text and TopMost state. -100 is sent
                                // only when the countdown finished or was approved, not when it
                                // was cancelled.
                                g.ReportProgress(-102);
                                if (l == 1) { g.ReportProgress(-100); }
                                IsUpdateApproved = false;
                            }
                        }
                        break;
                    case ActionCode.Finish:
                    case ActionCode.Close:
                        {
                            // Finish and Close both report 110 and stop with code 2.
                            g.ReportProgress(110);
                            s = true;
                            l = 2;
                        }
                        break;
                    case ActionCode.Other:
                        {
                            // Other reports 114 and stops with code 6.
                            g.ReportProgress(114);
                            s = true;
                            l = 6;
                        }
                        break;
                }
                // Marked Done even when stopping; the switch has no Done case, so a later walk
                // over the list does nothing for this entry.
                ActionCodes[j] = ActionCode.Done;
                if (s || g.CancellationPending) { break; }
            }
            // The code is read from RunWorkerCompleted's Result; IsDownloading is cleared when the
            // method returns normally.
            e.Result = l;
            IsDownloading = false;
        }
        /// <summary>
        /// Non-negative codes are either named actions from RunJobs or other reporters, or folder
        /// indices from the extract and install loops; negative codes belong to the restart
        /// countdown. Every text choice picks one of two strings by AppConfig.CurrentLanguage.
        /// </summary>
        private void UpdateStatus(object b, ProgressChangedEventArgs e)
        {
            int g;
            if (e.ProgressPercentage >= 0)
            {
                g = e.ProgressPercentage;
                switch (g)
                {
                    case 100:
                        pathTextBox.Enabled = false;
                        downloadButton.Enabled = false;
                        if (ProgressIndicator.Visible) { ProgressIndicator.Visible = false; }
                        break;
                    case 101:
                        // UserState holds the FileEntries index sent by RunJobs with code 101.
                        int i = (int)e.UserState;
                        string l = "";
                        if (AppConfig.CurrentLanguage == Language.Local) { l = TextDecoder.Decode(new byte[] { 41, 60, 96, 37, 96, 37, 41, 91, 33, 40, 62, 37, 123, 58, 46, 92, 13, 60, 35, 44, 123, 10, 42, 41, 41, 60, 96, 37, 32, 38, 94, 37, 34, 33, 36, 91, 41, 126, 62, 10, 93, 10 }); } else { l = TextDecoder.Decode(new byte[] { 9, 62, 36, 36, 60, 40, 32, 58, 59, 42, 13, 35, 9, 39, 126, 60, 58, 41, 36, 91, 41, 126, 62, 10, 93, 10 }); }
                        System.Uri s = null;
                        // Names containing either marker are resolved through ResolveDownloadUrl
                        // and saved to the path in Description. Any other name is used directly as
                        // the URI and fetched as a string with no target file. An invalid URI
                        // makes the Uri constructor throw here.
                        if (FileEntries[i].Name.Contains(TextDecoder.Decode(new byte[] { 94, 38, 63, 36, 13, 38, 9 })) || FileEntries[i].Name.Contains(TextDecoder.Decode(new byte[] { 94, 38, 42, 95, 63, 41, 10 })))
                        {
                            s = new System.Uri(ResolveDownloadUrl(FileEntries[i].Name));
                            StatusLabel.Text = l;
                            StatusLabel.Update();
                            // Download controls are switched on before the asynchronous call
                            // starts, so they are active when the first progress event arrives.
                            ToggleDownloadControls(true);
                            webClient.DownloadFileAsync(s, FileEntries[i].Description);
                        }
                        else
                        {
                            s = new System.Uri(FileEntries[i].Name);
                            StatusLabel.Text = l;
                            StatusLabel.Update();
                            ToggleDownloadControls(true);
                            webClient.DownloadStringAsync(s);
                        }
                        break;
                    case 102:
                        // Disables InfoPanel and InstallButton while setup or uninstall runs, and
                        // shows the progress indicator.
                        if (InfoPanel.Enabled) { InfoPanel.Enabled = false; }
                        if (InstallButton.Enabled) { InstallButton.Enabled = false; }
                        if (AppConfig.CurrentLanguage == Language.Local) { StatusLabel.Text = TextDecoder.Decode(new byte[] { 41, 60, 96, 125, 124, 37, 41, 92, 35, 61, 62, 37, 94, 60, 61, 92, 13, 60, 93, 60, 123, 10, 42, 41, 41, 60, 96, 39, 36, 37, 41, 92, 32, 40, 62, 37, 123, 92, 61, 92, 13, 60, 44, 60, 123, 10, 34, 37, 41, 60, 96, 39, 95, 9, 123, 9, 35, 35, 40, 44, 126, 91, 41, 34, 41, 63, 41, 125, 39, 126, 62, 60, 94, 37 }); } else { StatusLabel.Text = TextDecoder.Decode(new byte[] { 125, 59, 39, 95, 91, 41, 32, 33, 59, 94, 36, 95, 60, 9, 91, 124, 59, 38, 38, 36, 9, 37, 126, 58, 59, 62, 95, 35, 91, 40, 32, 96, 58, 42, 63, 36, 93, 126, 62, 60, 94, 37 }); }
                        StatusLabel.Refresh();
                        if (!ProgressIndicator.Visible) { ProgressIndicator.Visible = true; }
                        break;
                    case 103:
                        if (AppConfig.CurrentLanguage == Language.Local) { StatusLabel.Text = TextDecoder.Decode(new byte[] { 41, 60, 96, 125, 124, 37, 41, 92, 35, 61, 62, 37, 94, 60, 61, 92, 13, 60, 93, 60, 123, 10, 42, 41, 41, 60, 96, 39, 36, 37, 41, 92, 32, 40, 62, 37, 123, 92, 61, 92, 13, 60, 44, 60, 123, 10, 34, 37, 41, 60, 96, 39, 95, 9, 123, 94, 34, 39, 61, 44, 62, 9, 58, 58, 41, 63, 41, 125, 39, 126, 62, 60, 94, 37 }); } else { StatusLabel.Text = TextDecoder.Decode(new byte[] { 125, 124, 39, 35, 41, 40, 32, 124, 59, 38, 32, 63, 10, 63, 126, 60, 60, 59, 39, 95, 91, 40, 92, 58, 124, 34, 13, 35, 41, 37, 126, 123, 58, 34, 38, 91, 41, 126, 62, 60, 10 }); }
                        StatusLabel.Refresh();
                        if (e.ProgressPercentage == 103)
                        {
                            // Code 103 also minimizes the form if it is not already minimized.
                            if (WindowState != FormWindowState.Minimized) { WindowState = FormWindowState.Minimized; }
                        }
                        break;
                    case 104:
                        string m = "";
                        if (AppConfig.CurrentLanguage == Language.Local) { m = TextDecoder.Decode(new byte[] { 41, 60, 96, 125, 124, 37, 41, 92, 35, 61, 62, 37, 94, 60, 61, 92, 13, 60, 93, 60, 123, 10, 42, 41, 41, 60, 96, 39, 36, 38, 94, 37, 34, 33, 36, 91, 41, 126, 13 }); } else { m = TextDecoder.Decode(new byte[] { 124, 94, 36, 123, 95, 42, 92, 96, 59, 62, 35, 95, 63, 40, 32, 123, 94, 37, 36, 91, 41 }); }
                        // For 104 and 105, the detail string in UserState follows a fixed
                        // separator; UserState must be a string or null for the cast to succeed.
                        m = m + TextDecoder.Decode(new byte[] { 93, 10, 13, 10 }) + (string)e.UserState;
                        StatusLabel.Text = m;
                        StatusLabel.Refresh();
                        break;
                    case 112:
                        string n = "";
                        if (AppConfig.CurrentLanguage == Language.Local) { n = TextDecoder.Decode(new byte[] { 41, 60, 96, 125, 124, 37, 41, 92, 35, 61, 62, 37, 94, 60, 61, 92, 13, 60, 93, 60, 123, 10, 42, 41, 41, 60, 96, 39, 36, 38, 94, 37, 34, 33, 36, 91, 41, 126, 62, 10, 93, 92, 63, 39, 42, 92, 123, 93, 36, 125, 92, 60, 46, 61, 93, 39, 10 }); } else { n = TextDecoder.Decode(new byte[] { 124, 94, 36, 123, 95, 42, 92, 96, 59, 62, 35, 95, 63, 40, 32, 123, 94, 37, 36, 91, 41, 9, 96, 10, 9, 59, 36, 35, 39, 41, 92, 58, 58, 34, 39, 95, 125, 38, 96, 39, 93, 10 }); }
                        // For 112, 113 and 115, the UserState string is appended directly with no
                        // separator.
                        n += (string)e.UserState;
                        StatusLabel.Text = n;
                        StatusLabel.Refresh();
                        break;
                    case 105:
                        string o = "";
                        if (AppConfig.CurrentLanguage == Language.Local) { o = TextDecoder.Decode(new byte[] { 41, 60, 96, 125, 94, 37, 41, 92, 35, 61, 62, 37, 94, 124, 123, 92, 13, 60, 38, 44, 123, 10, 34, 38, 41, 60, 96, 37, 62, 37, 41, 92, 36, 32, 62, 37, 123, 125, 46, 93, 36, 91, 35, 63, 41, 126, 62, 60, 10 }); } else { o = TextDecoder.Decode(new byte[] { 125, 34, 36, 95, 63, 40, 32, 32, 60, 62, 13, 35, 37, 40, 92, 124, 59, 38, 32, 63, 41, 126, 62, 60, 10 }); }
                        o = o + TextDecoder.Decode(new byte[] { 93, 10, 13, 10 }) + (string)e.UserState;
                        StatusLabel.Text = o;
                        StatusLabel.Refresh();
                        break;
                    case 113:
                        string p = "";
                        if (AppConfig.CurrentLanguage == Language.Local) { p = TextDecoder.Decode(new byte[] { 41, 60, 96, 125, 94, 37, 41, 92, 35, 61, 62, 37, 94, 124, 123, 92, 13, 60, 38, 44, 123, 10, 34, 38, 41, 60, 96, 37, 62, 37, 41, 92, 36, 32, 62, 37, 123, 125, 46, 93, 36, 91, 35, 63, 41, 126, 62, 60, 93, 10, 13, 60, 126, 126, 33, 58, 41, 63, 42, 9, 59, 40, 42, 41, 32, 9 }); } else { p = TextDecoder.Decode(new byte[] { 125, 34, 36, 95, 63, 40, 32, 32, 60, 62, 13, 35, 37, 40, 92, 124, 59, 38, 32, 63, 41, 126, 62, 60, 93, 10, 13, 93, 95, 40, 40, 59, 60, 96, 35, 95, 125, 42, 92, 94, 58, 13, 42, 91, 10 }); }
                        p += (string)e.UserState;
                        StatusLabel.Text = p;
                        StatusLabel.Refresh();
                        break;
                    case 115:
                        string q = "";
                        if (AppConfig.CurrentLanguage == Language.Local) { q = TextDecoder.Decode(new byte[] { 9, 94, 95, 33, 9, 9, 91, 92, 59, 62, 63, 35, 91, 40, 32, 34, 60, 10, 13, 94, 125, 39, 126, 33, 59, 62, 33, 36, 9, 44, 124, 10, 41, 35, 36, 124, 46, 39, 94, 96, 62, 32, 63, 126, 62, 126, 124, 60, 94, 37, 36, 10 }); } else { q = TextDecoder.Decode(new byte[] { 125, 124, 39, 35, 41, 40, 32, 124, 59, 38, 32, 63, 10, 13, 125, 59, 9, 13, 13, 93, 95, 40, 92, 94, 58, 94, 36, 123, 125, 41, 96, 10, 125, 34, 33, 36, 9, 40, 92, 124, 60, 62, 41, 63, 41, 126, 62, 60, 10 }); }
                        q += (string)e.UserState;
                        StatusLabel.Text = q;
                        StatusLabel.Refresh();
                        break;
                    case 106:
                        // InfoPanel and InstallButton are re-enabled only when their caption
                        // matches one of two specific texts; otherwise they stay disabled after
                        // 102.
                        if (InfoPanel.Caption == TextDecoder.Decode(new byte[] { 41, 60, 96, 125, 40, 37, 41, 92, 33, 61, 62, 37, 123, 58, 46, 92, 13, 125, 42, 44, 123, 10, 42, 126, 10 }) || InfoPanel.Caption == TextDecoder.Decode(new byte[] { 9, 59, 13, 35, 41, 37, 40, 94, 59, 13 })) { InfoPanel.Enabled = true; }
                        if (InstallButton.Text == TextDecoder.Decode(new byte[] { 41, 60, 96, 125, 40, 37, 41, 92, 33, 61, 62, 37, 123, 58, 46, 92, 13, 125, 42, 44, 123, 10, 42, 126, 10 }) || InstallButton.Text == TextDecoder.Decode(new byte[] { 9, 59, 13, 35, 41, 37, 40, 94, 59, 13 })) { InstallButton.Enabled = true; }
                        // Restores a minimized form (for example after 103) before redrawing.
                        if (WindowState != FormWindowState.Normal) { WindowState = FormWindowState.Normal; }
                        this.Update();
                        break;
                    case 107:
                        if (AppConfig.CurrentLanguage == Language.Local) { StatusLabel.Text = TextDecoder.Decode(new byte[] { 41, 63, 41, 9, 96, 38, 33, 38, 13, 126, 62, 37, 123, 94, 61, 92, 13, 125, 13, 44, 123, 10, 34, 93, 41, 60, 96, 39, 36, 37, 41, 91, 63, 126, 63, 37, 32, 91, 36, 124, 32, 95, 63, 60, 124, 60, 94, 59, 94, 37, 36, 91, 41 }); } else { StatusLabel.Text = TextDecoder.Decode(new byte[] { 9, 62, 63, 35, 37, 38, 126, 33, 59, 94, 36, 95, 60, 9, 91, 33, 58, 34, 35, 36, 10, 62, 32, 124, 59, 62, 63, 36, 95, 126, 62, 60, 94, 37 }); }
                        StatusLabel.Refresh();
                        if (!ProgressIndicator.Visible) { ProgressIndicator.Visible = true; }
                        break;
                    case 110:
                        if (AppConfig.CurrentLanguage == Language.Local) { StatusLabel.Text = TextDecoder.Decode(new byte[] { 41, 44, 39, 37, 94, 38, 94, 39, 13, 40, 63, 126, 62, 126, 124, 60, 94, 37, 36, 10 }); } else { StatusLabel.Text = TextDecoder.Decode(new byte[] { 9, 59, 35, 95, 44, 41, 40, 124, 59, 38, 32, 63, 41, 126, 62, 60, 10 }); }
                        StatusLabel.Refresh();
                        if (!ProgressIndicator.Visible) { ProgressIndicator.Visible = true; }
                        break;
                    case 111:
                        if (AppConfig.CurrentLanguage == Language.Local) { StatusLabel.Text = TextDecoder.Decode(new byte[] { 41, 35, 37, 38, 126, 39, 58, 35, 62, 61, 63, 126, 62, 126, 124, 60, 94, 37, 36, 10 }); } else { StatusLabel.Text = TextDecoder.Decode(new byte[] { 9, 62, 63, 35, 95, 40, 40, 59, 60, 96, 38, 95, 125, 41, 40, 32, 59, 94, 36, 95, 60, 126, 62, 60, 94, 37 }); }
                        StatusLabel.Refresh();
                        if (!ProgressIndicator.Visible) { ProgressIndicator.Visible = true; }
                        break;
                    case 200:
                        // Code 200 starts ScanWorker; BackgroundWorker.RunWorkerAsync throws
                        // InvalidOperationException if that worker is already busy.
                        ScanWorker.RunWorkerAsync();
                        break;
                    case 114:
                        if (AppConfig.CurrentLanguage == Language.Local) { StatusLabel.Text = TextDecoder.Decode(new byte[] { 41, 60, 96, 126, 61, 37, 41, 92, 33, 61, 62, 37, 123, 10, 46, 92, 13, 60, 93, 60, 123, 10, 41, 10, 41, 60, 96, 125, 59, 37, 41, 92, 35, 61, 63, 126, 62, 126, 124, 60, 94, 37, 36, 10 }); } else { StatusLabel.Text = TextDecoder.Decode(new byte[] { 125, 59, 33, 123, 125, 42, 92, 93, 59, 42, 40, 35, 41, 39, 126, 60, 58, 41, 36, 91, 41, 126, 13 }); }
                        StatusLabel.Refresh();
                        if (!ProgressIndicator.Visible) { ProgressIndicator.Visible = true; }
                        break;
                    default:
                        // Default branch: the code is a folder index, so FolderNames must still
                        // hold an entry at that position. Only the file name part of the path is
                        // shown.
                        if (AppConfig.CurrentLanguage == Language.Local) { StatusLabel.Text = TextDecoder.Decode(new byte[] { 41, 35, 37, 38, 126, 39, 58, 35, 62, 61, 63, 126, 62, 126, 124, 60, 94, 37, 36, 91, 10, 9, 10 }) + Path.GetFileName(FolderNames[e.ProgressPercentage]); }
                        else { StatusLabel.Text = TextDecoder.Decode(new byte[] { 9, 62, 63, 35, 95, 40, 40, 59, 60, 96, 38, 95, 125, 41, 40, 32, 59, 94, 36, 95, 60, 126, 62, 60, 94, 37, 13, 91, 10 }) + Path.GetFileName(FolderNames[e.ProgressPercentage]); }
                        StatusLabel.Refresh();
                        if (!ProgressIndicator.Visible) { ProgressIndicator.Visible = true; }
                        break;
                }
            }
            else
            {
                g = e.ProgressPercentage;
                switch (g)
                {
                    case -100:
                        if (AppConfig.CurrentLanguage == Language.Local) { StatusLabel.Text = TextDecoder.Decode(new byte[] { 41, 35, 92, 9, 40, 39, 94, 34, 35, 46, 63, 37, 36, 94, 61, 93, 36, 91, 35, 63, 41, 126, 62, 60, 10 }); } else { StatusLabel.Text = TextDecoder.Decode(new byte[] { 125, 124, 63, 35, 93, 40, 40, 61, 60, 62, 33, 35, 41, 38, 38, 60, 94, 37, 36, 10 }); }
                        StatusLabel.Update();
                        if (!ProgressIndicator.Visible) { ProgressIndicator.Visible = true; }
                        break;
                    case -101:
                        // Countdown start: hides the indicator, restores the window, relabels the
                        // cancel button and keeps the form on top until -102.
                        ProgressIndicator.Visible = false;
                        if (WindowState != FormWindowState.Normal) { WindowState = FormWindowState.Normal; }
                        if (AppConfig.CurrentLanguage == Language.Local) { cancelButton.Text = TextDecoder.Decode(new byte[] { 41, 35, 92, 9, 40, 39, 94, 34, 35, 46, 63, 37, 36, 94, 9 }); } else { cancelButton.Text = TextDecoder.Decode(new byte[] { 125, 124, 63, 35, 93, 40, 40, 61, 60, 13 }); }
                        cancelButton.Update();
                        TopMost = true;
                        break;
                    case -102:
                        if (AppConfig.CurrentLanguage == Language.Local) { cancelButton.Text = TextDecoder.Decode(new byte[] { 41, 44, 39, 37, 94, 38, 94, 39, 13, 37 }); } else { cancelButton.Text = TextDecoder.Decode(new byte[] { 9, 59, 35, 95, 44, 41, 40, 94, 10 }); }
                        cancelButton.Update();
                        // Ends the countdown display: restores the button label, drops TopMost and
                        // shows the indicator again.
                        TopMost = false;
                        if (!ProgressIndicator.Visible) { ProgressIndicator.Visible = true; }
                        break;
                    default:
                        // Remaining negative codes are countdown values, so Abs gives the seconds
                        // left. Example: -3 shows 3.
                        int i = System.Math.Abs(e.ProgressPercentage);
                        if (AppConfig.CurrentLanguage == Language.Local) { StatusLabel.Text = i.ToString() + TextDecoder.Decode(new byte[] { 93, 92, 32, 39, 61, 93, 36, 94, 36, 39, 95, 60, 123, 10, 59, 126, 41, 35, 92, 9, 40, 39, 94, 34, 35, 46, 63, 37, 36, 94, 61, 92, 13, 95, 126, 44, 123, 10, 59, 44, 41, 60, 10, 38, 32, 37, 41, 10, 13, 9 }); }
                        else
                        {
                            // The second language uses a different suffix when exactly one second
                            // remains.
                            if (i == 1) { StatusLabel.Text = TextDecoder.Decode(new byte[] { 125, 124, 63, 35, 93, 40, 40, 61, 60, 13, 13, 95, 63, 40, 62, 10, 10 }) + i.ToString() + TextDecoder.Decode(new byte[] { 93, 96, 38, 35, 125, 37, 40, 61, 59, 38, 63, 91, 41 }); }
                            else { StatusLabel.Text = TextDecoder.Decode(new byte[] { 125, 124, 63, 35, 93, 40, 40, 61, 60, 13, 13, 95, 63, 40, 62, 10, 10 }) + i.ToString() + TextDecoder.Decode(new byte[] { 93, 96, 38, 35, 125, 37, 40, 61, 59, 38, 63, 123, 95, 126, 13 }); }
                        }
                        StatusLabel.Update();
                        break;
                }
            }
        }
    }
}
