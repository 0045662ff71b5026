namespace App
{
    public partial class DownloadForm
    {
        /// <summary>What the command line asks of an install or uninstall.</summary>
        public class InstallRequest
        {
            public InstallMode Order { get; set; }
            public Orientation Orientation { get; set; }
            public bool ShowExtensions { get; set; }
            public bool ShowHidden { get; set; }
        }

        public enum InstallMode
        {
            Express,
            Custom,
            Clean
        }

        public enum Orientation
        {
            Interactive,
            Silent
        }

        /// <summary>The jobs that RunJobs takes in order; a finished one becomes Done.</summary>
        public enum ActionCode
        {
            Download,
            Extract,
            ExtractAndOpen,
            Install,
            InstallExisting,
            Uninstall,
            Restart,
            Finish,
            Close,
            Other,
            Done
        }

        public delegate void SettingsCallback(SelectionDialog dialog);
    }
}
