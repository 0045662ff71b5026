using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace App
{
    public enum Language
    {
        Local,
        English
    }

    /// <summary>
    /// The program's settings, kept in settings.xml beside the program. A missing file means the
    /// defaults below.
    /// </summary>
    public static class AppConfig
    {
        /// <summary>
        /// Applying a fresh Settings gives every property its default before Load, so the lists are
        /// never null and a missing file changes nothing.
        /// </summary>
        static AppConfig()
        {
            Apply(new Settings());
        }

        public static Language CurrentLanguage { get; set; }

        /// <summary>Seconds of the restart countdown; 0 restarts at once.</summary>
        public static int RestartDelay { get; set; }

        public static bool ReuseSelection { get; set; }

        public static List<FileEntry> SelectedEntries { get; set; }

        public static List<List<FileEntry>> SelectionHistory { get; set; }

        /// <summary>Base address that ResolveDownloadUrl resolves names against.</summary>
        public static string DownloadUrl { get; set; }

        private static string SettingsPath
        {
            // Resolved beside the assembly, not the working directory, so the program finds the
            // same file wherever it is started from.
            get { return Path.Combine(Path.GetDirectoryName(typeof(AppConfig).Assembly.Location), "settings.xml"); }
        }

        public static void Load()
        {
            if (!File.Exists(SettingsPath))
            {
                return;
            }
            Settings settings;
            using (FileStream stream = File.OpenRead(SettingsPath))
            {
                // XmlSerializer builds the Settings through its constructor first, so an element
                // absent from the file keeps the default set there.
                settings = (Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream);
            }
            Apply(settings);
        }

        private static void Apply(Settings settings)
        {
            CurrentLanguage = settings.CurrentLanguage;
            RestartDelay = settings.RestartDelay;
            ReuseSelection = settings.ReuseSelection;
            // The lists are taken by reference; the Settings object is dropped afterwards.
            SelectedEntries = settings.SelectedEntries;
            SelectionHistory = settings.SelectionHistory;
            DownloadUrl = settings.DownloadUrl;
        }

        public static void Save()
        {
            Settings settings = new Settings();
            settings.CurrentLanguage = CurrentLanguage;
            settings.RestartDelay = RestartDelay;
            settings.ReuseSelection = ReuseSelection;
            settings.SelectedEntries = SelectedEntries;
            settings.SelectionHistory = SelectionHistory;
            settings.DownloadUrl = DownloadUrl;
            // File.Create empties an existing file before the new content is written.
            using (FileStream stream = File.Create(SettingsPath))
            {
                new XmlSerializer(typeof(Settings)).Serialize(stream, settings);
            }
        }

        /// <summary>The file's layout; XmlSerializer needs a public type.</summary>
        public class Settings
        {
            public Settings()
            {
                CurrentLanguage = Language.Local;
                // Ten seconds of countdown before a restart.
                RestartDelay = 10;
                ReuseSelection = true;
                SelectedEntries = new List<FileEntry>();
                SelectionHistory = new List<List<FileEntry>>();
                DownloadUrl = "http://localhost/";
            }

            public Language CurrentLanguage { get; set; }
            public int RestartDelay { get; set; }
            public bool ReuseSelection { get; set; }
            public List<FileEntry> SelectedEntries { get; set; }
            public List<List<FileEntry>> SelectionHistory { get; set; }
            public string DownloadUrl { get; set; }
        }
    }
}
