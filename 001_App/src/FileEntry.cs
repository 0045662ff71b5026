using System;

namespace App
{
    /// <summary>State of a file to download; FileEntry.Size holds it.</summary>
    public enum FileAction
    {
        Pending,
        Downloading,
        Completed,
        Failed
    }

    /// <summary>
    /// A component folder in the selection dialog and history, or a file to download: then Name
    /// is its address and Description the local path it is saved to.
    /// </summary>
    public class FileEntry
    {
        public FileEntry()
        {
            Name = "";
            Title = "";
            Version = "";
            Description = "";
        }

        public FileEntry(string name, string title, string version) : this()
        {
            Name = name;
            Title = title;
            Version = version;
        }

        public string Name { get; set; }
        public string Title { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
        public FileAction Size { get; set; }
    }

    public static class EntryHelper
    {
        /// <summary>Two entries are equal when Name, Title and Version all are.</summary>
        public static bool AreEqual(FileEntry a, FileEntry b)
        {
            return a.Name == b.Name && a.Title == b.Title && a.Version == b.Version;
        }
    }
}
