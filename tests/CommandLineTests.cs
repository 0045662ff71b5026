using System.Collections.Generic;
using System.IO;
using App;
using Xunit;

namespace Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void TakesActionsRequestAndFoldersInAnyOrderAndCase()
        {
            Language before = AppConfig.CurrentLanguage;
            try
            {
                DownloadForm form = FormRunner.Create("silent", "Install", "pkg=/tmp/a.zip", "CUSTOM", "ShowHidden", "dir=/tmp/d", "English", "get=http://127.0.0.1/x.txt", "Restart", "pkg=b.zip", "7", "Bogus");
                Assert.Equal(new[] { DownloadForm.ActionCode.Install, DownloadForm.ActionCode.Restart }, FormRunner.Field<List<DownloadForm.ActionCode>>(form, "ActionCodes").ToArray());
                DownloadForm.InstallRequest request = FormRunner.Field<DownloadForm.InstallRequest>(form, "request");
                Assert.Equal(DownloadForm.InstallMode.Custom, request.Order);
                Assert.Equal(DownloadForm.Orientation.Silent, request.Orientation);
                Assert.True(request.ShowHidden);
                Assert.False(request.ShowExtensions);
                Assert.Equal(new[] { "/tmp/a.zip", "b.zip" }, FormRunner.Field<List<string>>(form, "FolderNames").ToArray());
                Assert.Equal("/tmp/d", FormRunner.Field<string>(form, "installDirectory"));
                Assert.Equal("http://127.0.0.1/x.txt", FormRunner.Field<List<FileEntry>>(form, "FileEntries")[0].Name);
                Assert.Equal(Language.English, AppConfig.CurrentLanguage);
                Assert.Equal(Directory.GetCurrentDirectory(), FormRunner.Field<System.Windows.Forms.TextBox>(form, "pathTextBox").Text);
                form.Dispose();

                DownloadForm defaults = FormRunner.Create();
                Assert.Equal(Path.Combine(Path.GetTempPath(), "App"), FormRunner.Field<string>(defaults, "installDirectory"));
                Assert.Equal(DownloadForm.InstallMode.Express, FormRunner.Field<DownloadForm.InstallRequest>(defaults, "request").Order);
                defaults.Dispose();
            }
            finally
            {
                AppConfig.CurrentLanguage = before;
            }
        }

        [Fact]
        public void SettingsAreSavedBesideTheProgramAndLoadedBack()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(AppConfig).Assembly.Location), "settings.xml");
            int delay = AppConfig.RestartDelay;
            List<List<FileEntry>> history = AppConfig.SelectionHistory;
            try
            {
                AppConfig.RestartDelay = 3;
                AppConfig.SelectionHistory = new List<List<FileEntry>> { new List<FileEntry> { new FileEntry("a", "b", "1.0") } };
                AppConfig.Save();
                AppConfig.RestartDelay = 10;
                AppConfig.SelectionHistory = new List<List<FileEntry>>();

                AppConfig.Load();

                Assert.Equal(3, AppConfig.RestartDelay);
                Assert.True(EntryHelper.AreEqual(new FileEntry("a", "b", "1.0"), AppConfig.SelectionHistory[0][0]));
            }
            finally
            {
                File.Delete(file);
                AppConfig.RestartDelay = delay;
                AppConfig.SelectionHistory = history;
            }
        }
    }
}
