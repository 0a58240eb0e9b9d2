/*
 * Runs a modal, single-window wizard whose Next button moves the step counter through the device
 * name, the list of signal names, and one capture per name. Each step swaps which text box is
 * visible and rewrites the prompt. Each capture calls GetModulatedSignal on the given ObvaRo and
 * names the result after the matching entry. A failed capture repeats the same step. Setting
 * DialogResult to OK after the last capture closes the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using global::ObvaRo.IR;
using global::ObvaRo.ObvaRo3;

namespace ObvaRo.TormeRio.SignalTree
{
    /// <summary>
    /// Asks for a device's name, then the names of its signals, then captures each signal in
    /// turn. Finish leaves the result in DeviceName and Signals.
    /// </summary>
    public class DeviceWizard : Form
    {
        private readonly IObvaRo3 obvaRo3;
        private string[] signalNames;
        // 0: the device's name, 1: the signals' names, then a capture step per signal.
        private int step;

        private Label promptLabel;
        private TextBox nameTextBox;
        private TextBox signalNamesTextBox;
        private Button nextButton;
        private Button cancelButton;

        public DeviceWizard(IObvaRo3 obvaRo3, string deviceName, IEnumerable<string> signalNames)
        {
            InitializeComponent();
            this.obvaRo3 = obvaRo3;
            nameTextBox.Text = deviceName;
            signalNamesTextBox.Lines = signalNames.ToArray();
            Signals = new List<ModulatedSignal>();
        }

        public string DeviceName { get; private set; }

        /// <summary>The captured signals, named.</summary>
        public List<ModulatedSignal> Signals { get; private set; }

        private void NextButtonClick(object sender, EventArgs e)
        {
            if (step == 0)
            {
                DeviceName = nameTextBox.Text;
                nameTextBox.Visible = false;
                signalNamesTextBox.Visible = true;
                promptLabel.Text = "Enter the names of the signals of " + DeviceName + ", one a line.";
            }
            else if (step == 1)
            {
                // Names are trimmed and blank lines dropped, so an empty list ends the wizard at
                // once with no signals.
                signalNames = signalNamesTextBox.Lines.Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
                signalNamesTextBox.Visible = false;
            }
            else
            {
                Cursor.Current = Cursors.WaitCursor;
                ModulatedSignal signal = obvaRo3.GetModulatedSignal();
                Cursor.Current = Cursors.Default;
                if (signal == null)
                {
                    ShowCaptureStep("No signal was captured. ");
                    return;
                }
                // Step 2 captures signalNames[0]. The step counter only advances after a
                // successful capture.
                signal.Name = signalNames[step - 2];
                Signals.Add(signal);
            }
            step++;
            if (step < 2) return;
            // With the names Power and Mute, step 2 asks for Power and step 3 asks for Mute with
            // Finish. The capture there makes step 4, and 4 - 2 == 2 closes the form.
            if (step - 2 == signalNames.Length) DialogResult = DialogResult.OK;
            else ShowCaptureStep("");
        }

        private void ShowCaptureStep(string before)
        {
            // True on the last capture step, where step - 2 == signalNames.Length - 1.
            bool last = step - 1 == signalNames.Length;
            nextButton.Text = last ? "Finish" : "Next >";
            promptLabel.Text = before + "Point the remote at the ObvaRo, press " + signalNames[step - 2]
                + " on the remote and click " + (last ? "Finish." : "Next.");
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.promptLabel = new System.Windows.Forms.Label();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.signalNamesTextBox = new System.Windows.Forms.TextBox();
            this.nextButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // promptLabel
            // 
            this.promptLabel.Location = new System.Drawing.Point(8, 8);
            this.promptLabel.Name = "promptLabel";
            this.promptLabel.Size = new System.Drawing.Size(304, 40);
            this.promptLabel.TabIndex = 0;
            this.promptLabel.Text = "Enter the name of the device or remote.";
            // 
            // nameTextBox
            // 
            this.nameTextBox.Location = new System.Drawing.Point(8, 52);
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.Size = new System.Drawing.Size(304, 20);
            this.nameTextBox.TabIndex = 1;
            // 
            // signalNamesTextBox
            // 
            this.signalNamesTextBox.AcceptsReturn = true;
            this.signalNamesTextBox.Location = new System.Drawing.Point(8, 52);
            this.signalNamesTextBox.Multiline = true;
            this.signalNamesTextBox.Name = "signalNamesTextBox";
            this.signalNamesTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.signalNamesTextBox.Size = new System.Drawing.Size(304, 112);
            this.signalNamesTextBox.TabIndex = 2;
            this.signalNamesTextBox.Visible = false;
            // 
            // nextButton
            // 
            this.nextButton.Location = new System.Drawing.Point(156, 176);
            this.nextButton.Name = "nextButton";
            this.nextButton.Size = new System.Drawing.Size(75, 23);
            this.nextButton.TabIndex = 3;
            this.nextButton.Text = "Next >";
            this.nextButton.Click += new System.EventHandler(this.NextButtonClick);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(237, 176);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = "Cancel";
            // 
            // DeviceWizard
            // 
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(320, 207);
            this.Controls.Add(this.promptLabel);
            this.Controls.Add(this.nameTextBox);
            this.Controls.Add(this.signalNamesTextBox);
            this.Controls.Add(this.nextButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DeviceWizard";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Device/Remote Wizard";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
