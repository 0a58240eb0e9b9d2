/*
 * Shows a message above a read-only, scrolling, unwrapped text box holding the exception's full
 * ToString text. OK closes the form.
 */
using System;
using System.Windows.Forms;

namespace ObvaRo.TormeRio
{
    /// <summary>
    /// Shows a message with the details of the exception behind it.
    /// </summary>
    public class ExceptionMessageBox : Form
    {
        private Label messageLabel;
        private TextBox detailsTextBox;
        private Button okButton;

        public ExceptionMessageBox(string message, Exception ex)
        {
            InitializeComponent();
            messageLabel.Text = message;
            // ToString gives the exception type, message, stack trace and any inner exceptions,
            // not just Message.
            detailsTextBox.Text = ex.ToString();
        }

        /// <summary>
        /// Shows the exception's own Message. Both constructors dereference ex, so it must not be
        /// null.
        /// </summary>
        public ExceptionMessageBox(Exception ex) : this(ex.Message, ex)
        {
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.messageLabel = new System.Windows.Forms.Label();
            this.detailsTextBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.messageLabel.Location = new System.Drawing.Point(12, 9);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(456, 40);
            this.messageLabel.TabIndex = 0;
            // 
            // detailsTextBox
            // 
            this.detailsTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.detailsTextBox.Location = new System.Drawing.Point(12, 52);
            this.detailsTextBox.Multiline = true;
            this.detailsTextBox.Name = "detailsTextBox";
            this.detailsTextBox.ReadOnly = true;
            this.detailsTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.detailsTextBox.Size = new System.Drawing.Size(456, 160);
            this.detailsTextBox.TabIndex = 1;
            this.detailsTextBox.WordWrap = false;
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(393, 220);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.OkButtonClick);
            // 
            // ExceptionMessageBox
            // 
            this.AcceptButton = this.okButton;
            this.ClientSize = new System.Drawing.Size(480, 252);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.detailsTextBox);
            this.Controls.Add(this.okButton);
            this.Name = "ExceptionMessageBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Error";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private void OkButtonClick(object sender, EventArgs e)
        {
            Close();
        }
    }
}
