namespace App
{
    partial class DownloadForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox pathTextBox;
        private System.Windows.Forms.Button downloadButton;
        private System.Windows.Forms.Button InstallButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label StatusLabel;
        private System.Windows.Forms.ProgressBar ProgressIndicator;
        private CaptionLabel InfoPanel;
        private System.ComponentModel.BackgroundWorker ScanWorker;
        private System.ComponentModel.BackgroundWorker jobWorker;
        private System.Net.WebClient webClient;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            pathTextBox = new System.Windows.Forms.TextBox();
            downloadButton = new System.Windows.Forms.Button();
            InstallButton = new System.Windows.Forms.Button();
            cancelButton = new System.Windows.Forms.Button();
            StatusLabel = new System.Windows.Forms.Label();
            ProgressIndicator = new System.Windows.Forms.ProgressBar();
            InfoPanel = new App.CaptionLabel();
            ScanWorker = new System.ComponentModel.BackgroundWorker();
            jobWorker = new System.ComponentModel.BackgroundWorker();
            webClient = new System.Net.WebClient();
            SuspendLayout();
            // 
            // pathTextBox
            // 
            pathTextBox.Location = new System.Drawing.Point(12, 12);
            pathTextBox.Name = "pathTextBox";
            pathTextBox.Size = new System.Drawing.Size(375, 20);
            // 
            // downloadButton
            // 
            downloadButton.Location = new System.Drawing.Point(397, 10);
            downloadButton.Name = "downloadButton";
            downloadButton.Size = new System.Drawing.Size(75, 23);
            downloadButton.Text = "OK";
            downloadButton.Click += new System.EventHandler(downloadButton_Click);
            // 
            // StatusLabel
            // 
            StatusLabel.Location = new System.Drawing.Point(12, 44);
            StatusLabel.Name = "StatusLabel";
            StatusLabel.Size = new System.Drawing.Size(460, 40);
            // 
            // ProgressIndicator
            // 
            ProgressIndicator.Location = new System.Drawing.Point(12, 90);
            ProgressIndicator.Name = "ProgressIndicator";
            ProgressIndicator.Size = new System.Drawing.Size(460, 20);
            ProgressIndicator.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            ProgressIndicator.Visible = false;
            // 
            // InfoPanel
            // 
            InfoPanel.Location = new System.Drawing.Point(12, 118);
            InfoPanel.Name = "InfoPanel";
            InfoPanel.Size = new System.Drawing.Size(460, 20);
            InfoPanel.Visible = false;
            InfoPanel.Click += new System.EventHandler(InfoPanel_Click);
            // 
            // InstallButton
            // 
            InstallButton.Enabled = false;
            InstallButton.Location = new System.Drawing.Point(316, 146);
            InstallButton.Name = "InstallButton";
            InstallButton.Size = new System.Drawing.Size(75, 23);
            InstallButton.Click += new System.EventHandler(InstallButton_Click);
            // 
            // cancelButton
            // 
            cancelButton.Location = new System.Drawing.Point(397, 146);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.Click += new System.EventHandler(cancelButton_Click);
            // 
            // jobWorker
            // 
            jobWorker.WorkerReportsProgress = true;
            jobWorker.WorkerSupportsCancellation = true;
            jobWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(RunJobs);
            jobWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(UpdateStatus);
            jobWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(jobWorker_RunWorkerCompleted);
            // 
            // webClient
            // 
            webClient.Encoding = System.Text.Encoding.UTF8;
            webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
            webClient.DownloadStringCompleted += new System.Net.DownloadStringCompletedEventHandler(webClient_DownloadStringCompleted);
            // 
            // DownloadForm
            // 
            ClientSize = new System.Drawing.Size(484, 181);
            Controls.Add(pathTextBox);
            Controls.Add(downloadButton);
            Controls.Add(StatusLabel);
            Controls.Add(ProgressIndicator);
            Controls.Add(InfoPanel);
            Controls.Add(InstallButton);
            Controls.Add(cancelButton);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = "DownloadForm";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
