/*
 * A demo window with three buttons: two open custom message boxes, and one starts an update search
 * on the form's StaTaskScheduler. The constructor shows a version that it stores in a DataObject
 * and reads back by type. Main runs the form on a single-threaded apartment.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ObvaRo.TormeRio;
using ObvaRo.TormeRio.SoftwareUpdate;
using CustomMessageBox = ObvaRo.TormeRio.CustomMessageBox.CustomMessageBox;

namespace Example
{
    /// <summary>
    /// Shows the message boxes, reads a DataObject and searches for software updates.
    /// </summary>
    public class ExampleForm : Form
    {
        /// <summary>
        /// Created once per form and reused by every update click, so each click queues another
        /// DoSearch task on the same scheduler.
        /// </summary>
        private readonly StaTaskScheduler scheduler = new StaTaskScheduler();
        private Button messageButton;
        private Button iconMessageButton;
        private Button updateButton;
        private Label dataLabel;

        public ExampleForm()
        {
            InitializeComponent();
            IDataObject data = new DataObject(typeof(Version).FullName, new Version(1, 2, 3));
            // If the check fails, dataLabel keeps whatever InitializeComponent gave it, which sets
            // no text.
            if (data.GetDataPresent<Version>())
                dataLabel.Text = "The DataObject holds version " + data.GetData<Version>();
        }

        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new ExampleForm());
        }

        private void MessageButtonClick(object sender, EventArgs e)
        {
            CustomMessageBox.Show("A message with two buttons.", "Message", CustomMessageBox.Buttons.OKCancel);
        }

        private void IconMessageButtonClick(object sender, EventArgs e)
        {
            CustomMessageBox.Show("A question with an icon.", "Question", CustomMessageBox.Buttons.YesNoCancel,
                CustomMessageBox.Icon.Question);
        }

        private void UpdateButtonClick(object sender, EventArgs e)
        {
            // The search and its dialogs run on their own STA thread, so this window stays responsive.
            var updateSearch = new UpdateSearch(new HostAppWrapper(this), "SignalDBUtil", "ObvaRo Signal DB Utility", false);
            // The task is neither awaited nor observed, so an exception from DoSearch never
            // reaches this handler. CancellationToken.None means the search cannot be stopped from
            // here.
            Task.Factory.StartNew(updateSearch.DoSearch, CancellationToken.None, TaskCreationOptions.None, scheduler);
        }

        private void InitializeComponent()
        {
            this.messageButton = new System.Windows.Forms.Button();
            this.iconMessageButton = new System.Windows.Forms.Button();
            this.updateButton = new System.Windows.Forms.Button();
            this.dataLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // messageButton
            // 
            this.messageButton.Location = new System.Drawing.Point(12, 12);
            this.messageButton.Name = "messageButton";
            this.messageButton.Size = new System.Drawing.Size(160, 23);
            this.messageButton.TabIndex = 0;
            this.messageButton.Text = "Message box";
            this.messageButton.Click += new System.EventHandler(this.MessageButtonClick);
            // 
            // iconMessageButton
            // 
            this.iconMessageButton.Location = new System.Drawing.Point(12, 41);
            this.iconMessageButton.Name = "iconMessageButton";
            this.iconMessageButton.Size = new System.Drawing.Size(160, 23);
            this.iconMessageButton.TabIndex = 1;
            this.iconMessageButton.Text = "Message box with icon";
            this.iconMessageButton.Click += new System.EventHandler(this.IconMessageButtonClick);
            // 
            // updateButton
            // 
            this.updateButton.Location = new System.Drawing.Point(12, 70);
            this.updateButton.Name = "updateButton";
            this.updateButton.Size = new System.Drawing.Size(160, 23);
            this.updateButton.TabIndex = 2;
            this.updateButton.Text = "Search for updates";
            this.updateButton.Click += new System.EventHandler(this.UpdateButtonClick);
            // 
            // dataLabel
            // 
            this.dataLabel.AutoSize = true;
            this.dataLabel.Location = new System.Drawing.Point(12, 104);
            this.dataLabel.Name = "dataLabel";
            this.dataLabel.TabIndex = 3;
            // 
            // ExampleForm
            // 
            this.ClientSize = new System.Drawing.Size(300, 130);
            this.Controls.Add(this.messageButton);
            this.Controls.Add(this.iconMessageButton);
            this.Controls.Add(this.updateButton);
            this.Controls.Add(this.dataLabel);
            this.Name = "ExampleForm";
            this.Text = "ObvaRoTormeRio example";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
