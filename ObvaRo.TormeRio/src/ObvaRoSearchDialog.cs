using System.Windows.Forms;

namespace ObvaRo.TormeRio
{
    /// <summary>
    /// Shown while ObvaRos are searched for; the caller closes it when the search is done.
    /// </summary>
    public class ObvaRoSearchDialog : Form
    {
        private Label label;

        public ObvaRoSearchDialog()
        {
            InitializeComponent();
            // The handle exists from the start, so a search that ends before ShowDialog is
            // closed through BeginInvoke once the dialog runs.
            CreateHandle();
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.label = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label
            // 
            this.label.AutoSize = true;
            this.label.Location = new System.Drawing.Point(12, 20);
            this.label.Name = "label";
            this.label.TabIndex = 0;
            this.label.Text = "Searching for ObvaRos, please wait...";
            // 
            // ObvaRoSearchDialog
            // 
            this.ClientSize = new System.Drawing.Size(260, 56);
            this.ControlBox = false;
            this.Controls.Add(this.label);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ObvaRoSearchDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ObvaRo Search";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
