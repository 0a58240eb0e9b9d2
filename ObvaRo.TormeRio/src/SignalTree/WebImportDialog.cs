/*
 * Shows the given device names in a list with OK and Cancel buttons, which are also bound to Enter
 * and Esc and close the dialog with DialogResult OK or Cancel. Each selection change copies the
 * chosen name into SelectedDevice, which stays null until one is chosen.
 */
using System;
using System.Windows.Forms;

namespace ObvaRo.TormeRio.SignalTree
{
    /// <summary>
    /// Lists the devices of the IR database; OK imports the chosen one.
    /// </summary>
    public class WebImportDialog : Form
    {
        private Label label;
        private ListBox deviceListBox;
        private Button okButton;
        private Button cancelButton;

        public WebImportDialog(string[] deviceNames)
        {
            InitializeComponent();
            // Items are added only after InitializeComponent has created the list box; before that
            // call deviceListBox is null.
            deviceListBox.Items.AddRange(deviceNames);
        }

        /// <summary>The chosen device's name, or null.</summary>
        public string SelectedDevice { get; private set; }

        private void DeviceListBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            SelectedDevice = (string)deviceListBox.SelectedItem;
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.label = new System.Windows.Forms.Label();
            this.deviceListBox = new System.Windows.Forms.ListBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label
            // 
            this.label.AutoSize = true;
            this.label.Location = new System.Drawing.Point(8, 8);
            this.label.Name = "label";
            this.label.TabIndex = 0;
            this.label.Text = "Choose the device to import:";
            // 
            // deviceListBox
            // 
            this.deviceListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.deviceListBox.Location = new System.Drawing.Point(8, 28);
            this.deviceListBox.Name = "deviceListBox";
            this.deviceListBox.Size = new System.Drawing.Size(264, 186);
            this.deviceListBox.TabIndex = 1;
            this.deviceListBox.SelectedIndexChanged += new System.EventHandler(this.DeviceListBoxSelectedIndexChanged);
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(116, 224);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "OK";
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(197, 224);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            // 
            // WebImportDialog
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(280, 255);
            this.Controls.Add(this.label);
            this.Controls.Add(this.deviceListBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Name = "WebImportDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Import Device from the Web";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
