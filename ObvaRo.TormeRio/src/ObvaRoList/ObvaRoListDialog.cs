/*
 * A resizable details list with Name and Type columns and an OK button. Each AddObvaRo call adds
 * one row for a found ObvaRo.
 */
using System.Windows.Forms;

namespace ObvaRo.TormeRio.ObvaRoList
{
    /// <summary>
    /// Lists the ObvaRos that a search found, with their names and types.
    /// </summary>
    public class ObvaRoListDialog : Form
    {
        private ListView listView;
        private ColumnHeader nameColumn;
        private ColumnHeader typeColumn;
        private Button okButton;

        public ObvaRoListDialog()
        {
            InitializeComponent();
        }

        public void AddObvaRo(LocationInfo locationInfo)
        {
            // Rows are appended in call order; the list does not sort them or skip duplicates.
            listView.Items.Add(new ListViewItem(new string[] { locationInfo.Name, locationInfo.RRType.ToString() }));
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.listView = new System.Windows.Forms.ListView();
            this.nameColumn = new System.Windows.Forms.ColumnHeader();
            this.typeColumn = new System.Windows.Forms.ColumnHeader();
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listView
            // 
            this.listView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.nameColumn,
            this.typeColumn});
            this.listView.Location = new System.Drawing.Point(8, 8);
            this.listView.Name = "listView";
            this.listView.Size = new System.Drawing.Size(264, 160);
            this.listView.TabIndex = 0;
            this.listView.View = System.Windows.Forms.View.Details;
            // 
            // nameColumn
            // 
            this.nameColumn.Text = "Name";
            this.nameColumn.Width = 140;
            // 
            // typeColumn
            // 
            this.typeColumn.Text = "Type";
            this.typeColumn.Width = 110;
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(197, 176);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            // 
            // ObvaRoListDialog
            // 
            this.AcceptButton = this.okButton;
            this.ClientSize = new System.Drawing.Size(280, 207);
            this.Controls.Add(this.listView);
            this.Controls.Add(this.okButton);
            this.Name = "ObvaRoListDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ObvaRos Found";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
