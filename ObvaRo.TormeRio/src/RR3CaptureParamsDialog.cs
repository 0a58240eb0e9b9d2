/*
 * Loads the device's CaptureTimeout into a spin box stepping by 500 up to 60000, and writes the
 * chosen value back only on OK. Cancel leaves the device unchanged.
 */
using System;
using System.Windows.Forms;
using global::ObvaRo.ObvaRo3;

namespace ObvaRo.TormeRio
{
    /// <summary>
    /// Shows and sets the signal capture parameters of an ObvaRo3; OK writes them.
    /// </summary>
    public class RR3CaptureParamsDialog : Form
    {
        private IObvaRo3 obvaRo3;

        private Label timeoutLabel;
        private NumericUpDown timeoutUpDown;
        private Button okButton;
        private Button cancelButton;

        public RR3CaptureParamsDialog(IObvaRo3 obvaRo3)
        {
            InitializeComponent();
            this.obvaRo3 = obvaRo3;
            // NumericUpDown throws ArgumentOutOfRangeException if the device reports a value below
            // 0 or above 60000.
            timeoutUpDown.Value = obvaRo3.CaptureTimeout;
        }

        private void OkButtonClick(object sender, EventArgs e)
        {
            obvaRo3.CaptureTimeout = (int)timeoutUpDown.Value;
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.timeoutLabel = new System.Windows.Forms.Label();
            this.timeoutUpDown = new System.Windows.Forms.NumericUpDown();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.timeoutUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // timeoutLabel
            // 
            this.timeoutLabel.AutoSize = true;
            this.timeoutLabel.Location = new System.Drawing.Point(12, 16);
            this.timeoutLabel.Name = "timeoutLabel";
            this.timeoutLabel.TabIndex = 0;
            this.timeoutLabel.Text = "Capture timeout (ms):";
            // 
            // timeoutUpDown
            // 
            this.timeoutUpDown.Increment = new decimal(new int[] { 500, 0, 0, 0 });
            this.timeoutUpDown.Location = new System.Drawing.Point(140, 12);
            this.timeoutUpDown.Maximum = new decimal(new int[] { 60000, 0, 0, 0 });
            this.timeoutUpDown.Name = "timeoutUpDown";
            this.timeoutUpDown.Size = new System.Drawing.Size(100, 20);
            this.timeoutUpDown.TabIndex = 1;
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(84, 48);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.OkButtonClick);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(165, 48);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            // 
            // RR3CaptureParamsDialog
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(252, 83);
            this.Controls.Add(this.timeoutLabel);
            this.Controls.Add(this.timeoutUpDown);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RR3CaptureParamsDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Signal Capture Parameters";
            ((System.ComponentModel.ISupportInitialize)(this.timeoutUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
