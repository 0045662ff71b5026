using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace App
{
    /// <summary>
    /// Lists the component folders of the install directory, all checked, and lets the user
    /// uncheck the ones to remove.
    /// </summary>
    public class SelectionDialog : Form
    {
        private readonly string installDirectory;
        private CheckedListBox entryList;
        private Button okButton;
        private Button cancelButton;

        public SelectionDialog(string installDirectory)
        {
            this.installDirectory = installDirectory;
            Entries = new List<FileEntry>();
            CheckedEntries = new List<FileEntry>();
            entryList = new CheckedListBox();
            okButton = new Button();
            cancelButton = new Button();
            entryList.SetBounds(12, 12, 360, 200);
            entryList.CheckOnClick = true;
            // Title holds the folder name, set in LoadEntries.
            entryList.DisplayMember = "Title";
            okButton.SetBounds(216, 224, 75, 25);
            okButton.Text = "OK";
            okButton.Click += new EventHandler(okButton_Click);
            cancelButton.SetBounds(297, 224, 75, 25);
            cancelButton.Text = "Cancel";
            cancelButton.Click += new EventHandler(cancelButton_Click);
            ClientSize = new System.Drawing.Size(384, 261);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            AcceptButton = okButton;
            CancelButton = cancelButton;
            Controls.Add(entryList);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
        }

        /// <summary>One entry a folder directly under the install directory, in name order.</summary>
        public List<FileEntry> Entries { get; private set; }

        public List<FileEntry> CheckedEntries { get; private set; }

        public void LoadEntries()
        {
            Entries.Clear();
            entryList.Items.Clear();
            // Throws when the install directory does not exist.
            string[] folders = Directory.GetDirectories(installDirectory);
            // Ordinal order is the same under every culture, e.g. "B" comes before "a".
            Array.Sort(folders, StringComparer.Ordinal);
            for (int index = 0; index < folders.Length; index++)
            {
                string name = Path.GetFileName(folders[index]);
                string[] files = Directory.GetFiles(folders[index]);
                // The version comes from the first file by ordinal name, in the folder itself
                // only; a folder without files gets "".
                Array.Sort(files, StringComparer.Ordinal);
                string version = "";
                if (files.Length > 0)
                {
                    // Files without a version resource give a null ProductVersion, stored as "".
                    version = FileVersionInfo.GetVersionInfo(files[0]).ProductVersion ?? "";
                }
                FileEntry entry = new FileEntry(name, name, version);
                Entries.Add(entry);
                // Every folder starts checked.
                entryList.Items.Add(entry, true);
            }
        }

        /// <summary>Checks the entries that the saved selection holds, without asking.</summary>
        public void ApplySavedSelection()
        {
            // A new list rather than Clear, so a list handed out earlier keeps its items.
            CheckedEntries = new List<FileEntry>();
            for (int index = 0; index < Entries.Count; index++)
            {
                bool isSaved = false;
                for (int j = 0; j < AppConfig.SelectedEntries.Count; j++)
                {
                    // Version is compared too, so a folder whose first file has a new version no
                    // longer matches the saved entry and is left unchecked.
                    if (EntryHelper.AreEqual(AppConfig.SelectedEntries[j], Entries[index]))
                    {
                        isSaved = true;
                        break;
                    }
                }
                // index addresses both Entries and entryList because LoadEntries adds to them in
                // the same order.
                entryList.SetItemChecked(index, isSaved);
                if (isSaved)
                {
                    CheckedEntries.Add(Entries[index]);
                }
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            CheckedEntries = new List<FileEntry>();
            foreach (object item in entryList.CheckedItems)
            {
                // CheckedItems follows list order, so the result stays in folder-name order.
                CheckedEntries.Add((FileEntry)item);
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // CheckedEntries keeps its earlier value on Cancel.
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
