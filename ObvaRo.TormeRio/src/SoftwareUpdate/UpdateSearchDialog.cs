/*
 * Shows a modal update prompt in one of four modes and carries out the chosen action. The
 * constructor sets the texts, buttons and icon for the given Instruction, then sizes the form
 * around the message. In download mode, Yes runs a BackgroundWorker that fetches the zip and
 * unpacks the installer into the temp folder while a progress dialog blocks. In install mode, Yes
 * starts that installer and exits the application, and No offers to save it elsewhere. On closing,
 * the form stores its location in UpdateSearch for the next dialog and writes the auto-update
 * choice back to the config value.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using ObvaRo.Config;
using Application=System.Windows.Forms.Application;

namespace ObvaRo.TormeRio.SoftwareUpdate
{
    using CustomMessageBox = global::ObvaRo.TormeRio.CustomMessageBox.CustomMessageBox;

    public class UpdateSearchDialog : Form
    {
        public enum Instruction
        {
            ERROR,
            UP_TO_DATE,
            DOWNLOAD_UPDATE,
            INSTALL_UPDATE
        }

        private readonly string appName;
        /// <summary>
        /// Full temp path of the unpacked installer; it stays null when no appName is given.
        /// </summary>
        private readonly string swFileName;
        private readonly Version latestVersion;
        /// <summary>
        /// A bare file name that is appended both to the download address and to the temp folder
        /// path.
        /// </summary>
        private readonly string zipFileFullName;
        private readonly string changeHistoryUrl;
        private readonly ConfigValue updateRegKey;
        private readonly HostAppWrapper parent;
        private ProgressBarDialog pb;
        /// <summary>
        /// Set only once Process.Start has returned a process, so that closing leaves the package
        /// in place for the installer.
        /// </summary>
        private bool installerStarted;

        private IContainer components;
        private Button yesButton;
        private Button noButton;
        private CheckBox autoUpdateCheckBox;
        private Label dialogLabel;
        private Panel panel;
        internal PictureBox dialogLabelIcon;
        private LinkLabel dialogLinkLabel;

        /// <summary>
        /// Set to true only by the worker, after the download and the extraction have both
        /// succeeded.
        /// </summary>
        public bool UpdateDownloaded { get; set; }
        public Instruction UpdateInstruction { get; set; }

        public UpdateSearchDialog(HostAppWrapper parent, Instruction instruction, string assemblyTitle,
            bool disableAutoUpdate, ConfigValue updateRegKey, string appName = null, Version version = null,
            string file = "", string url = "")
        {
            this.parent = parent;
            InitializeComponent();
            UpdateInstruction = instruction;
            this.updateRegKey = updateRegKey;
            this.appName = appName;
            latestVersion = version;
            zipFileFullName = file;
            changeHistoryUrl = url;
            // The download worker extracts into this same temp folder, which is where install mode
            // later looks for the package.
            if (appName != null) swFileName = Path.GetTempPath() + appName + "Installer.msi";

            string msg="";
            CustomMessageBox.Icon msgIcon = CustomMessageBox.Icon.Information;

            try
            {
                switch (UpdateInstruction)
                {
                    case Instruction.DOWNLOAD_UPDATE:
                        msg = "V" + latestVersion + " of " + assemblyTitle + " is now available, " +
                              "would you like to download it?";
                        dialogLinkLabel.Text = "View recent changes.";
                        autoUpdateCheckBox.Visible = updateRegKey != null;
                        autoUpdateCheckBox.Checked = !disableAutoUpdate;
                        msgIcon = CustomMessageBox.Icon.Question;
                        break;
                    case Instruction.INSTALL_UPDATE:
                        msg = "Would you like to install V" + latestVersion + " now or save and install later?";
                        Text = "Install update now?";
                        yesButton.Text = "Install";
                        noButton.Text = "Save";
                        autoUpdateCheckBox.Visible = false;
                        msgIcon = CustomMessageBox.Icon.Question;
                        break;
                    case Instruction.UP_TO_DATE:
                        msg = assemblyTitle + " is up to date.";
                        Text = "No update available";
                        yesButton.Visible = false;
                        noButton.Text = "OK";
                        autoUpdateCheckBox.Visible = updateRegKey != null;
                        autoUpdateCheckBox.Checked = !disableAutoUpdate;
                        msgIcon = CustomMessageBox.Icon.Information;
                        break;
                    case Instruction.ERROR:
                        msg = "Unable to verify if a new version of " + assemblyTitle + " is" + " available.";
                        Text = "Search for software updates failed";
                        yesButton.Visible = false;
                        noButton.Text = "OK";
                        autoUpdateCheckBox.Visible = updateRegKey != null;
                        autoUpdateCheckBox.Checked = !disableAutoUpdate;
                        msgIcon = CustomMessageBox.Icon.Error;
                        break;
                    default:
                        // Control jumps to the catch block, so SetFormProperties below still runs,
                        // with an empty message and the Information icon.
                        throw new ArgumentException();
                }
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("An error has occurred when sending instructions to the " + assemblyTitle +
                                         ".", ex).ShowDialog();
            }

            SetFormProperties( msg, msgIcon);
        }

        /// <summary>
        /// Centres the label horizontally by making the client width twice the label's centre X.
        /// For a label at X 75 that is 300 wide, the centre is 225 and the width becomes 450. The
        /// panel is then stretched to that width.
        /// </summary>
        private void SetFormProperties(string labelMsg, CustomMessageBox.Icon icon)
        {
            dialogLabel.Text = labelMsg;
            dialogLabelIcon.Image = CustomMessageBox.GetIcon(icon);
            int centerX = 2*(dialogLabel.Location.X+dialogLabel.Width/2);
            ClientSize = new System.Drawing.Size(centerX, ClientSize.Height);
            panel.Width = ClientSize.Width;
        }
        
        private void YesButtonClick(object sender, EventArgs e)
        {
            switch(UpdateInstruction)
            {
                case Instruction.DOWNLOAD_UPDATE:
                    // The worker is started before the modal ShowDialog, which blocks until
                    // PbBgWorkCompleted closes the progress dialog.
                    pb = new ProgressBarDialog(this, "Update Download", "Currently downloading update...", true);
                    var worker=new BackgroundWorker();
                    worker.DoWork += PbBgWork;
                    worker.RunWorkerCompleted += PbBgWorkCompleted;
                    worker.RunWorkerAsync();
                    pb.ShowDialog();
                    break;

                case Instruction.INSTALL_UPDATE:
                    try
                    {
                        Process process = Process.Start(swFileName);
                        // A null process leaves installerStarted false, so the package is deleted
                        // when the form closes.
                        if (process == null) break;
                        installerStarted = true;
                        // Waits two seconds before exiting the whole application, with the
                        // installer already running.
                        Thread.Sleep(2000);
                        Application.Exit();
                    }
                    catch (Exception ex)
                    {
                        new ExceptionMessageBox("Software Installation Failed", ex).ShowDialog();
                    }
                    break;

                default:
                    Close();
                    break;
            }
        }

        /// <summary>
        /// Runs on the worker thread. It downloads the zip into the temp folder and removes any
        /// earlier installer there, because extraction fails when a target file already exists. It
        /// then unpacks the zip into that folder. The zip is deleted in finally, whether or not the
        /// steps succeed.
        /// </summary>
        private void PbBgWork(object sender, DoWorkEventArgs e)
        {
            var path = Path.GetTempPath();
            var client = new WebClient();
            var url = "https://www.vendor.example/downloads/" + zipFileFullName;
            try
            {
                client.DownloadFile(url, path + zipFileFullName);
                if (File.Exists(swFileName)) File.Delete(swFileName);
                try
                {
                    ZipFile.ExtractToDirectory(path + zipFileFullName, path);
                }
                catch (IOException ex)
                {
                    // An IOException during unzipping is wrapped in a clearer message and lands in
                    // the outer catch below.
                    throw new Exception("Failed to unzip software", ex);
                }

                UpdateDownloaded = true;
            }
            catch (Exception ex)
            {
                // The box is shown on the dialog's UI thread, not on this worker thread.
                Invoke(new Action(() => new ExceptionMessageBox("Software Download Failed", ex) { Icon = Icon }.ShowDialog()));
            }
            finally
            {
                client.Dispose();
                if (File.Exists(path + zipFileFullName))
                    File.Delete(path + zipFileFullName);
            }
        }

        /// <summary>
        /// Raised after PbBgWork finishes, whether it succeeded or failed; AutoClose is set before
        /// the progress dialog is closed, and then this form closes as well.
        /// </summary>
        private void PbBgWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            pb.AutoClose = true;
            pb.Close();
            Close();
        }

        private void NoButtonClick(object sender, EventArgs e)
        {
            switch(UpdateInstruction)
            {
                case Instruction.DOWNLOAD_UPDATE:
                    Close();
                    break;
                case Instruction.INSTALL_UPDATE:
                    // The suggested name joins appName, "Installer_V" and the version, so version
                    // 2.1.0 gives appName followed by "Installer_V2.1.0".
                    var saveDownloadDialog = new SaveFileDialog
                    {
                        FileName = appName + "Installer_V" + latestVersion,
                        Filter = "msi files (*.msi)|*.msi|All files (*.*)|*.*"
                    };  
                    
                    var saveUpdateResult = DialogResult.Cancel;
                    // The dialog is shown through the parent's Invoke, and its result is captured
                    // in the local variable by the lambda; it stays Cancel unless the dialog
                    // returns otherwise.
                    parent.Invoke(new Action(() => saveUpdateResult=saveDownloadDialog.ShowDialog()));
                    switch (saveUpdateResult)
                    {
                        case DialogResult.OK:
                            try
                            {
                                // File.Move refuses an existing destination, so a file the user
                                // chose to overwrite is deleted first; the temp installer is then
                                // moved, not copied.
                                if (File.Exists(saveDownloadDialog.FileName))
                                    File.Delete(saveDownloadDialog.FileName);
                                File.Move(swFileName, saveDownloadDialog.FileName);
                            }
                            catch (Exception ex)
                            {
                                new ExceptionMessageBox("Failed to save software package", ex).ShowDialog();
                            }
                            break;
                        case DialogResult.Cancel:
                            CustomMessageBox.Show("The latest software version has not been installed or saved "+
                                                        "locally.", "Information", CustomMessageBox.Buttons.OK, 
                                CustomMessageBox.Icon.Information);
                            break;
                    }
                    Close();
                    break;
                default:
                    Close();
                    break;
            }
        }

        /// <summary>
        /// In install mode the form returns early, before storing its location or the config value.
        /// When the package was moved by Save or started, no temp copy is deleted.
        /// </summary>
        private void UpdateSearchDialogClosing(object sender, EventArgs e)
        {
            if (UpdateInstruction.Equals(Instruction.INSTALL_UPDATE))
            {
                // The installer that was started still needs its package.
                if (!installerStarted && File.Exists(swFileName)) File.Delete(swFileName);
                return;
            }

            UpdateSearch.UpdateSearchDialogLoc = Location;
            if (updateRegKey == null) return;
            // The value stored is the inverse of the check box, matching the constructor's Checked
            // = !disableAutoUpdate; a ticked box writes "False".
            updateRegKey.Value = autoUpdateCheckBox.Checked ? "False" : "True";
        }

        private void UpdateSearchDialogLoad(object sender, EventArgs e)
        {
            if(!UpdateInstruction.Equals(Instruction.INSTALL_UPDATE)) return;
            // Reuses the location that an earlier, non-install dialog stored on closing, so the
            // install prompt opens where the download prompt was.
            Location = UpdateSearch.UpdateSearchDialogLoc;
        }

        private void DialogLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (string.IsNullOrEmpty(changeHistoryUrl)) return;
            // The URL is handed to the shell, which opens it in the default browser; a null or
            // empty URL does nothing.
            Process.Start(changeHistoryUrl);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls. The No button is both the AcceptButton and a Cancel DialogResult,
        /// so Enter selects No, and the Closing and Load handlers are attached here.
        /// </summary>
        private void InitializeComponent()
        {
            yesButton = new Button();
            noButton = new Button();
            autoUpdateCheckBox = new CheckBox();
            dialogLabel = new Label();
            panel = new Panel();
            dialogLabelIcon = new PictureBox();
            dialogLinkLabel = new LinkLabel();
            panel.SuspendLayout();
            ((ISupportInitialize)dialogLabelIcon).BeginInit();
            SuspendLayout();
            // 
            // yesButton
            // 
            yesButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            yesButton.Location = new System.Drawing.Point(351, 16);
            yesButton.Name = "yesButton";
            yesButton.Size = new System.Drawing.Size(75, 23);
            yesButton.TabIndex = 1;
            yesButton.Text = "Yes";
            yesButton.UseVisualStyleBackColor = true;
            yesButton.Click += YesButtonClick;
            // 
            // noButton
            // 
            noButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            noButton.DialogResult = DialogResult.Cancel;
            noButton.Location = new System.Drawing.Point(441, 16);
            noButton.Name = "noButton";
            noButton.Size = new System.Drawing.Size(75, 23);
            noButton.TabIndex = 0;
            noButton.Text = "No";
            noButton.UseVisualStyleBackColor = true;
            noButton.Click += NoButtonClick;
            // 
            // autoUpdateCheckBox
            // 
            autoUpdateCheckBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            autoUpdateCheckBox.AutoSize = true;
            autoUpdateCheckBox.BackColor = System.Drawing.SystemColors.ControlLight;
            autoUpdateCheckBox.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            autoUpdateCheckBox.Location = new System.Drawing.Point(18, 162);
            autoUpdateCheckBox.Name = "autoUpdateCheckBox";
            autoUpdateCheckBox.Size = new System.Drawing.Size(275, 19);
            autoUpdateCheckBox.TabIndex = 2;
            autoUpdateCheckBox.Text = "Always check for software updates on start-up?";
            autoUpdateCheckBox.UseVisualStyleBackColor = false;
            // 
            // dialogLabel
            // 
            dialogLabel.AutoSize = true;
            dialogLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            dialogLabel.Location = new System.Drawing.Point(75, 45);
            dialogLabel.Name = "dialogLabel";
            dialogLabel.Size = new System.Drawing.Size(0, 15);
            dialogLabel.TabIndex = 4;
            // 
            // panel
            // 
            panel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panel.BackColor = System.Drawing.SystemColors.ControlLight;
            panel.Controls.Add(noButton);
            panel.Controls.Add(yesButton);
            panel.Location = new System.Drawing.Point(0, 112);
            panel.Name = "panel";
            panel.Size = new System.Drawing.Size(528, 75);
            panel.TabIndex = 5;
            // 
            // dialogLabelIcon
            // 
            dialogLabelIcon.ErrorImage = null;
            dialogLabelIcon.InitialImage = null;
            dialogLabelIcon.Location = new System.Drawing.Point(36, 43);
            dialogLabelIcon.Name = "dialogLabelIcon";
            dialogLabelIcon.Size = new System.Drawing.Size(34, 33);
            dialogLabelIcon.TabIndex = 6;
            dialogLabelIcon.TabStop = false;
            // 
            // dialogLinkLabel
            // 
            dialogLinkLabel.AutoSize = true;
            dialogLinkLabel.Location = new System.Drawing.Point(75, 65);
            dialogLinkLabel.Name = "dialogLinkLabel";
            dialogLinkLabel.Size = new System.Drawing.Size(0, 13);
            dialogLinkLabel.TabIndex = 7;
            dialogLinkLabel.LinkClicked += DialogLinkLabelLinkClicked;
            // 
            // UpdateSearchDialog
            // 
            AcceptButton = noButton;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(528, 187);
            Controls.Add(dialogLinkLabel);
            Controls.Add(dialogLabelIcon);
            Controls.Add(dialogLabel);
            Controls.Add(autoUpdateCheckBox);
            Controls.Add(panel);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Name = "UpdateSearchDialog";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Update available";
            Closing += UpdateSearchDialogClosing;
            Load += UpdateSearchDialogLoad;
            panel.ResumeLayout(false);
            ((ISupportInitialize)dialogLabelIcon).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
