/*
 * Runs a Windows Forms window that opens, edits, saves and tests a database of AV devices and
 * their IR signals, through a SignalTreeDisplay control and IR hardware found at startup or on
 * request. The current AVDeviceDB, fileName and dataChanged are shared state: OpenFile, the New
 * command and SetProgramState replace the database, Save writes it and clears the flag, and the
 * tree's DataChanged event sets it. CheckDataChanged runs before actions that would discard the
 * current database, so unsaved edits can be saved or the action cancelled. CreateObvaRoMenu
 * rebuilds rrMIs, and SelectObvaRo then checks one item and hands that device to the tree and the
 * decode window. Most menu handlers pass the selected tree node to the control and show an
 * ExceptionMessageBox if it throws.
 */
namespace ObvaRo.SignalDBUtil
{
	using System;
	using System.Collections.Generic;
	using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
	
	using AVDeviceMngmt;
    using ObvaRo;
    using ObvaRo.ObvaRo3;
    using ObvaRo.ObvaRo4;
	using ObvaRo.ObvaRo3.USB;
	using ObvaRo.TormeRio;
    using ObvaRo.TormeRio.ObvaRo4;
    using ObvaRo.TormeRio.IROutput;
	using ObvaRo.TormeRio.SignalTree;
    using ObvaRo.TormeRio.ObvaRoList;
	using ObvaRo.Util;
    using ObvaRo.USB;

	/// <summary>
	/// A GUI utility to load, edit, view and save ObvaRo IR signal databases.
	/// </summary>
	public class SignalDBUtil : Form
	{
	    /// <summary>
	    /// Prefix for the dialog shown by both global exception handlers before the application
	    /// exits.
	    /// </summary>
	    protected const string UNHANDLED_ERR_MSG = "Unhandled error - please contact ObvaRo support - support@irsignals.example";

        #region fields

        /// <summary>
        /// Currently selected hardware location. It is null until SelectObvaRo or the Find command
        /// sets it, and the Decode and capture-parameter handlers check it before use.
        /// </summary>
        protected LocationInfo rrLocInfo = null;
		/// <summary>
		/// One menu item per device from the last search, rebuilt by CreateObvaRoMenu and walked by
		/// SelectObvaRo to set the checkmarks.
		/// </summary>
		protected ObvaRoMenuItem[] rrMIs;
        /// <summary>
        /// At most one decode window exists at a time; null means none is open. DecodeFormClosing
        /// resets it, and SetProgramState and SelectObvaRo push the new database or device into it
        /// while it is open.
        /// </summary>
        protected DecodeForm decodeForm = null;

        /// <summary>
        /// The database the tree shows. It is swapped as a whole by SetProgramState, never edited
        /// here directly.
        /// </summary>
        protected AVDeviceDB avDeviceDB = new AVDeviceDB();
        /// <summary>
        /// Set by the tree's DataChanged event and cleared only by Save and by a successful
        /// OpenFile. CheckDataChanged reads it to decide whether to prompt.
        /// </summary>
        protected bool dataChanged = false;
        /// <summary>
        /// Suggested name when nothing has been saved yet. It is a relative name, so the New
        /// command resolves it against the process's current directory.
        /// </summary>
        protected string defaultFileName = "AVDeviceDB";
        /// <summary>
        /// Target of Save. It stays null until a file is opened, saved or named by the New command.
        /// </summary>
        protected string fileName = null;
        protected string debugOutputFile = null;

        /// <summary>
        /// Writer for decoder debug output, created by the Debug On/Off command. While that item is
        /// checked, SetProgramState attaches it to each new database; Dispose closes it.
        /// </summary>
        protected TextWriter logOut = null;

        /// <summary>
        /// The single open output config dialog, or null. Rr4OutputDlgClosed clears it, and
        /// SelectObvaRo closes it when the selection changes.
        /// </summary>
        protected IROutputConfig rr4OPDlg = null;

        /// <summary>
        /// Written by FindRRs on the worker thread and read on the UI thread only after that thread
        /// has been joined.
        /// </summary>
        protected LocationInfo[] rrs = null;
        /// <summary>
        /// Modal dialog shown during a hardware search. It is created anew for each search and
        /// closed by FindRRs.
        /// </summary>
        protected ObvaRoSearchDialog searchDlg = null;

        private MainMenu mainMenu;
        private MenuItem fileMenuItem;
        private MenuItem addDeviceMenuItem;
        private MenuItem addSignalMenuItem;
        private MenuItem obvaRoMenuItem;
        private MenuItem findRRsMenuItem;
        private MenuItem rrDividerMenuItem;
        private MenuItem saveMenuItem;
        private MenuItem openMenuItem;
        private MenuItem saveAsMenuItem;
        private MenuItem exitMenuItem;
        private MenuItem viewMenuItem;
        private MenuItem decodeMenuItem;
        private MenuItem editMenuItem;
        private MenuItem delSignalMenuItem;
        private MenuItem menuItem2;
        private MenuItem delDeviceMenuItem;
        private MenuItem helpMenuItem;
        private MenuItem aboutMenuItem;
        private MenuItem menuItem3;
        private MenuItem debugMenuItem;
        private MenuItem debugOnOffMenuItem;
        private MenuItem menuItem5;
        private MenuItem sigOutMenuItem;
        private MenuItem menuItem6;
        private MenuItem menuItem7;
        private MenuItem capParamsMenuItem;
        private SignalTreeDisplay signalTreeDisplay;
        private MenuItem editDeviceMenuItem;
        private MenuItem editSignalMenuItem;
        private MenuItem exportSignalMenuItem;
        private MenuItem importSignalMenuItem;
        private MenuItem exportDevMenuItem;
        private MenuItem devToXMLMenuItem;
        private MenuItem devToRR2MenuItem;
        private MenuItem importDeviceMenuItem;
        private MenuItem menuItem1;
        private MenuItem irNBConfigMenuItem;
        private MenuItem expDevRR4MenuItem;
        private MenuItem fileImportRemoteMenuItem;
        private MenuItem webImportRemoteMenuItem;
        private MenuItem newDeviceWizMenuItem;
        private MenuItem editDevPropsMenuItem;
        private MenuItem editDevWizMenuItem;
        private MenuItem menuItem4;
        private MenuItem prontoMenuItem;
        private MenuItem lircMenuItem;
        private MenuItem irOutputMenuItem;
        private MenuItem settingsMenuItem;
        private MenuItem loadLastFileMenuItem;
        private MenuItem fileImportIrNetBoxMenuItem;
        private MenuItem newMenuItem;
        private System.ComponentModel.IContainer components = null;

		#endregion //fields

        #region constructor

        public SignalDBUtil()
		{
            try {
                // Both cultures are fixed to en-US before any control is built, so texts and
                // number formatting don't follow the machine's locale.
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");

                // Must run first, since every later step touches menu items or the tree control it
                // creates.
                InitializeComponent();

		        // These handlers show a modal error dialog and then exit the application.
		        Application.ThreadException += ApplicationThreadException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;

				// Devices are searched for once at startup. The same array fills the menu and
				// supplies the default selection.
				LocationInfo[] rrli = RRUtil.FindRedRats();
                CreateObvaRoMenu(rrli);

                // Passes the initial empty database through SetProgramState so the tree displays
                // it and the decode and debug links are set.
                SetProgramState(avDeviceDB);

                // InitializeComponent leaves the tree's Icon null; the form's icon is only
                // available after that call.
                signalTreeDisplay.Icon = Icon;

                USBDevice.PlugEvent += USBDevicePlugEvent;

                // Selecting the first device has its own catch. A failure there shows message,
                // stack trace and any inner exception, and startup still goes on to load a file.
                try {
                    if (rrli.Length == 0) {
                        MessageBox.Show("No RedRats found.", "Warning",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    } else {
                        SelectObvaRo(rrli[0]);
                    }
                } catch (Exception ex) {
                    StringBuilder sb = new StringBuilder(ex.Message + "\n" + ex.StackTrace);
                    if (ex.InnerException != null) {
                        sb.Append("\nINNER\n" + ex.InnerException.Message + "\n" + ex.InnerException.StackTrace);
                    }
                    MessageBox.Show(sb.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                string[] cmdLnArgs = Environment.GetCommandLineArgs();
                // Element 0 of GetCommandLineArgs is the program itself, so element 1 is the first
                // argument and is opened as a database. Otherwise the last file is reopened only
                // when the setting is on and the file still exists.
                if (cmdLnArgs.Length > 1) {
                    OpenFile(cmdLnArgs[1]);
                } else {
                    if(Settings.LoadLastFile && !String.IsNullOrEmpty(Settings.LastFile) && new FileInfo(Settings.LastFile).Exists) {
                        OpenFile(Settings.LastFile);
                    }
                }

                // The menu checkmark mirrors the stored setting.
                loadLastFileMenuItem.Checked = Settings.LoadLastFile;
            }catch (Exception e) {
                // Startup errors use the modeless box, so the constructor returns and the form can
                // still open.
                ShowExceptionBox("Error starting Signal DB Utility: ", e);
            }

            // Subscribed outside the try, so the handler is attached even when startup failed part
            // way.
            signalTreeDisplay.AttemptToLoadDatabaseFile += SignalTreeDisplayAttemptedToLoadDatabaseFile;
		}

        private void SignalTreeDisplayAttemptedToLoadDatabaseFile(string filePath) {
            // The user is asked only when the current database holds devices; an empty one is
            // replaced without that question. Unsaved changes are offered for saving first.
            if (avDeviceDB.AVDevices.Any()) {
                DialogResult dialogResult =
                    MessageBox.Show("This is a database file. Would you like to close the current database and open this one instead?",
                    "Load database?",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                // CheckDataChanged runs only after a Yes, so answering No never brings up the save
                // question. Cancelling that question keeps the current database.
                if (dialogResult == DialogResult.Yes && CheckDataChanged()) {
                    OpenFile(filePath);
                }
            } else if (CheckDataChanged()) {
                OpenFile(filePath);
            }
        }

        #endregion //constructor


        #region helpers

        /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Child components and the log writer are released only on an explicit Dispose.
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
				// The debug output is flushed and its file closed on exit.
				if (logOut != null) logOut.Close();
			}
            // Sits outside the disposing check, so the RRUtil cleanup also runs on the finalizer
            // path.
            RRUtil.DisposeOfAllRedRats();
			base.Dispose(disposing);
		}


		/// <summary>
		/// Builds the menus, the tree control and the form, and wires each menu Click to its
		/// handler. Index gives each item's position in its parent menu. The signal-level items and
		/// the output config item start disabled until a tree selection or a device enables them.
		/// </summary>
		private void InitializeComponent()
		{
		    this.components = new System.ComponentModel.Container();
		    System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SignalDBUtil));
		    this.mainMenu = new System.Windows.Forms.MainMenu(this.components);
		    this.fileMenuItem = new System.Windows.Forms.MenuItem();
		    this.openMenuItem = new System.Windows.Forms.MenuItem();
		    this.menuItem3 = new System.Windows.Forms.MenuItem();
		    this.saveMenuItem = new System.Windows.Forms.MenuItem();
		    this.saveAsMenuItem = new System.Windows.Forms.MenuItem();
		    this.menuItem5 = new System.Windows.Forms.MenuItem();
		    this.debugMenuItem = new System.Windows.Forms.MenuItem();
		    this.debugOnOffMenuItem = new System.Windows.Forms.MenuItem();
		    this.menuItem6 = new System.Windows.Forms.MenuItem();
		    this.exitMenuItem = new System.Windows.Forms.MenuItem();
		    this.editMenuItem = new System.Windows.Forms.MenuItem();
		    this.newDeviceWizMenuItem = new System.Windows.Forms.MenuItem();
		    this.addDeviceMenuItem = new System.Windows.Forms.MenuItem();
		    this.editDeviceMenuItem = new System.Windows.Forms.MenuItem();
		    this.editDevPropsMenuItem = new System.Windows.Forms.MenuItem();
		    this.editDevWizMenuItem = new System.Windows.Forms.MenuItem();
		    this.delDeviceMenuItem = new System.Windows.Forms.MenuItem();
		    this.exportDevMenuItem = new System.Windows.Forms.MenuItem();
		    this.devToXMLMenuItem = new System.Windows.Forms.MenuItem();
		    this.devToRR2MenuItem = new System.Windows.Forms.MenuItem();
		    this.expDevRR4MenuItem = new System.Windows.Forms.MenuItem();
		    this.prontoMenuItem = new System.Windows.Forms.MenuItem();
		    this.lircMenuItem = new System.Windows.Forms.MenuItem();
		    this.irOutputMenuItem = new System.Windows.Forms.MenuItem();
		    this.importDeviceMenuItem = new System.Windows.Forms.MenuItem();
		    this.fileImportRemoteMenuItem = new System.Windows.Forms.MenuItem();
		    this.fileImportIrNetBoxMenuItem = new System.Windows.Forms.MenuItem();
		    this.menuItem4 = new System.Windows.Forms.MenuItem();
		    this.webImportRemoteMenuItem = new System.Windows.Forms.MenuItem();
		    this.menuItem2 = new System.Windows.Forms.MenuItem();
		    this.addSignalMenuItem = new System.Windows.Forms.MenuItem();
		    this.importSignalMenuItem = new System.Windows.Forms.MenuItem();
		    this.editSignalMenuItem = new System.Windows.Forms.MenuItem();
		    this.delSignalMenuItem = new System.Windows.Forms.MenuItem();
		    this.sigOutMenuItem = new System.Windows.Forms.MenuItem();
		    this.exportSignalMenuItem = new System.Windows.Forms.MenuItem();
		    this.viewMenuItem = new System.Windows.Forms.MenuItem();
		    this.decodeMenuItem = new System.Windows.Forms.MenuItem();
		    this.menuItem7 = new System.Windows.Forms.MenuItem();
		    this.capParamsMenuItem = new System.Windows.Forms.MenuItem();
		    this.menuItem1 = new System.Windows.Forms.MenuItem();
		    this.irNBConfigMenuItem = new System.Windows.Forms.MenuItem();
		    this.obvaRoMenuItem = new System.Windows.Forms.MenuItem();
		    this.findRRsMenuItem = new System.Windows.Forms.MenuItem();
		    this.rrDividerMenuItem = new System.Windows.Forms.MenuItem();
		    this.settingsMenuItem = new System.Windows.Forms.MenuItem();
		    this.loadLastFileMenuItem = new System.Windows.Forms.MenuItem();
		    this.helpMenuItem = new System.Windows.Forms.MenuItem();
		    this.aboutMenuItem = new System.Windows.Forms.MenuItem();
		    this.signalTreeDisplay = new ObvaRo.TormeRio.SignalTree.SignalTreeDisplay();
		    this.newMenuItem = new System.Windows.Forms.MenuItem();
		    this.SuspendLayout();
		    // 
		    // mainMenu
		    // 
		    this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.fileMenuItem,
            this.editMenuItem,
            this.viewMenuItem,
            this.obvaRoMenuItem,
            this.settingsMenuItem,
            this.helpMenuItem});
		    // 
		    // fileMenuItem
		    // 
		    this.fileMenuItem.Index = 0;
		    this.fileMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.newMenuItem,
            this.openMenuItem,
            this.menuItem3,
            this.saveMenuItem,
            this.saveAsMenuItem,
            this.menuItem5,
            this.debugMenuItem,
            this.menuItem6,
            this.exitMenuItem});
		    this.fileMenuItem.Text = "File";
		    // 
		    // openMenuItem
		    // 
		    this.openMenuItem.Index = 1;
		    this.openMenuItem.Text = "Open Signal DB";
		    this.openMenuItem.Click += new System.EventHandler(this.OpenMenuItemClick);
		    // 
		    // menuItem3
		    // 
		    this.menuItem3.Index = 2;
		    this.menuItem3.Text = "-";
		    // 
		    // saveMenuItem
		    // 
		    this.saveMenuItem.Index = 3;
		    this.saveMenuItem.Text = "Save";
		    this.saveMenuItem.Click += new System.EventHandler(this.SaveMenuItemClick);
		    // 
		    // saveAsMenuItem
		    // 
		    this.saveAsMenuItem.Index = 4;
		    this.saveAsMenuItem.Text = "Save As";
		    this.saveAsMenuItem.Click += new System.EventHandler(this.SaveAsMenuItemClick);
		    // 
		    // menuItem5
		    // 
		    this.menuItem5.Index = 5;
		    this.menuItem5.Text = "-";
		    // 
		    // debugMenuItem
		    // 
		    this.debugMenuItem.Index = 6;
		    this.debugMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.debugOnOffMenuItem});
		    this.debugMenuItem.Text = "Debug output";
		    // 
		    // debugOnOffMenuItem
		    // 
		    this.debugOnOffMenuItem.Index = 0;
		    this.debugOnOffMenuItem.Text = "On/Off";
		    this.debugOnOffMenuItem.Click += new System.EventHandler(this.DebugOnOffMenuItemClick);
		    // 
		    // menuItem6
		    // 
		    this.menuItem6.Index = 7;
		    this.menuItem6.Text = "-";
		    // 
		    // exitMenuItem
		    // 
		    this.exitMenuItem.Index = 8;
		    this.exitMenuItem.Text = "Exit";
		    this.exitMenuItem.Click += new System.EventHandler(this.ExitMenuItemClick);
		    // 
		    // editMenuItem
		    // 
		    this.editMenuItem.Index = 1;
		    this.editMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.newDeviceWizMenuItem,
            this.addDeviceMenuItem,
            this.editDeviceMenuItem,
            this.delDeviceMenuItem,
            this.exportDevMenuItem,
            this.importDeviceMenuItem,
            this.menuItem2,
            this.addSignalMenuItem,
            this.importSignalMenuItem,
            this.editSignalMenuItem,
            this.delSignalMenuItem,
            this.sigOutMenuItem,
            this.exportSignalMenuItem});
		    this.editMenuItem.Text = "Edit";
		    // 
		    // newDeviceWizMenuItem
		    // 
		    this.newDeviceWizMenuItem.Index = 0;
		    this.newDeviceWizMenuItem.Text = "New Device/Remote Wizard";
		    this.newDeviceWizMenuItem.Click += new System.EventHandler(this.NewDeviceWizMenuItemClick);
		    // 
		    // addDeviceMenuItem
		    // 
		    this.addDeviceMenuItem.Index = 1;
		    this.addDeviceMenuItem.Text = "Add Device/Remote";
		    this.addDeviceMenuItem.Click += new System.EventHandler(this.AddDeviceMenuItemClick);
		    // 
		    // editDeviceMenuItem
		    // 
		    this.editDeviceMenuItem.Index = 2;
		    this.editDeviceMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.editDevPropsMenuItem,
            this.editDevWizMenuItem});
		    this.editDeviceMenuItem.Text = "Edit Device/Remote";
		    // 
		    // editDevPropsMenuItem
		    // 
		    this.editDevPropsMenuItem.Index = 0;
		    this.editDevPropsMenuItem.Text = "Properties";
		    this.editDevPropsMenuItem.Click += new System.EventHandler(this.EditDeviceMenuItemClick);
		    // 
		    // editDevWizMenuItem
		    // 
		    this.editDevWizMenuItem.Index = 1;
		    this.editDevWizMenuItem.Text = "Using Wizard";
		    this.editDevWizMenuItem.Click += new System.EventHandler(this.EditDevWizMenuItemClick);
		    // 
		    // delDeviceMenuItem
		    // 
		    this.delDeviceMenuItem.Index = 3;
		    this.delDeviceMenuItem.Text = "Delete Device/Remote";
		    this.delDeviceMenuItem.Click += new System.EventHandler(this.DelDeviceMenuItemClick);
		    // 
		    // exportDevMenuItem
		    // 
		    this.exportDevMenuItem.Index = 4;
		    this.exportDevMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.devToXMLMenuItem,
            this.devToRR2MenuItem,
            this.expDevRR4MenuItem,
            this.prontoMenuItem,
            this.lircMenuItem,
            this.irOutputMenuItem});
		    this.exportDevMenuItem.Text = "Export Device/Remote";
		    // 
		    // devToXMLMenuItem
		    // 
		    this.devToXMLMenuItem.Index = 0;
		    this.devToXMLMenuItem.Text = "Standard XML Format";
		    this.devToXMLMenuItem.Click += new System.EventHandler(this.DevToXmlMenuItemClick);
		    // 
		    // devToRR2MenuItem
		    // 
		    this.devToRR2MenuItem.Index = 1;
		    this.devToRR2MenuItem.Text = "ObvaRo2 Signal Data";
		    this.devToRR2MenuItem.Click += new System.EventHandler(this.DevToRr2MenuItemClick);
		    // 
		    // expDevRR4MenuItem
		    // 
		    this.expDevRR4MenuItem.Index = 2;
		    this.expDevRR4MenuItem.Text = "IRNetBox Signal Data";
		    this.expDevRR4MenuItem.Click += new System.EventHandler(this.ExportDevRr4MenuItemClick);
		    // 
		    // prontoMenuItem
		    // 
		    this.prontoMenuItem.Index = 3;
		    this.prontoMenuItem.Text = "Pronto Data";
		    this.prontoMenuItem.Click += new System.EventHandler(this.ProntoMenuItemClick);
		    // 
		    // lircMenuItem
		    // 
		    this.lircMenuItem.Index = 4;
		    this.lircMenuItem.Text = "LIRC Format (Linux)";
		    this.lircMenuItem.Click += new System.EventHandler(this.LircMenuItemClick);
		    // 
		    // irOutputMenuItem
		    // 
		    this.irOutputMenuItem.Index = 5;
		    this.irOutputMenuItem.Text = "IrOutput Format (Linux)";
		    this.irOutputMenuItem.Click += new System.EventHandler(this.IrOutputMenuItemClick);
		    // 
		    // importDeviceMenuItem
		    // 
		    this.importDeviceMenuItem.Index = 5;
		    this.importDeviceMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.fileImportRemoteMenuItem,
            this.fileImportIrNetBoxMenuItem,
            this.menuItem4,
            this.webImportRemoteMenuItem});
		    this.importDeviceMenuItem.Text = "Import Device/Remote";
		    // 
		    // fileImportRemoteMenuItem
		    // 
		    this.fileImportRemoteMenuItem.Index = 0;
		    this.fileImportRemoteMenuItem.Text = "From File (standard XML)";
		    this.fileImportRemoteMenuItem.Click += new System.EventHandler(this.FileImportRemoteMenuItemClick);
		    // 
		    // fileImportIrNetBoxMenuItem
		    // 
		    this.fileImportIrNetBoxMenuItem.Index = 1;
		    this.fileImportIrNetBoxMenuItem.Text = "From File (irNetBox text data)";
		    this.fileImportIrNetBoxMenuItem.Click += new System.EventHandler(this.FileImportIrNetBoxFileMenuItemClick);
		    // 
		    // menuItem4
		    // 
		    this.menuItem4.Index = 2;
		    this.menuItem4.Text = "-";
		    // 
		    // webImportRemoteMenuItem
		    // 
		    this.webImportRemoteMenuItem.Index = 3;
		    this.webImportRemoteMenuItem.Text = "From ObvaRo Website";
		    this.webImportRemoteMenuItem.Click += new System.EventHandler(this.WebImportRemoteMenuItemClick);
		    // 
		    // menuItem2
		    // 
		    this.menuItem2.Index = 6;
		    this.menuItem2.Text = "-";
		    // 
		    // addSignalMenuItem
		    // 
		    this.addSignalMenuItem.Enabled = false;
		    this.addSignalMenuItem.Index = 7;
		    this.addSignalMenuItem.Text = "Add Signal";
		    this.addSignalMenuItem.Click += new System.EventHandler(this.AddSignalMenuItemClick);
		    // 
		    // importSignalMenuItem
		    // 
		    this.importSignalMenuItem.Enabled = false;
		    this.importSignalMenuItem.Index = 8;
		    this.importSignalMenuItem.Text = "Import Signal";
		    this.importSignalMenuItem.Click += new System.EventHandler(this.ImportSignalMenuItemClick);
		    // 
		    // editSignalMenuItem
		    // 
		    this.editSignalMenuItem.Enabled = false;
		    this.editSignalMenuItem.Index = 9;
		    this.editSignalMenuItem.Text = "Edit Signal";
		    this.editSignalMenuItem.Click += new System.EventHandler(this.EditSignalMenuItemClick);
		    // 
		    // delSignalMenuItem
		    // 
		    this.delSignalMenuItem.Enabled = false;
		    this.delSignalMenuItem.Index = 10;
		    this.delSignalMenuItem.Text = "Delete Signal";
		    this.delSignalMenuItem.Click += new System.EventHandler(this.DelSignalMenuItemClick);
		    // 
		    // sigOutMenuItem
		    // 
		    this.sigOutMenuItem.Enabled = false;
		    this.sigOutMenuItem.Index = 11;
		    this.sigOutMenuItem.Text = "Test Signal Output";
		    this.sigOutMenuItem.Click += new System.EventHandler(this.SigOutMenuItemClick);
		    // 
		    // exportSignalMenuItem
		    // 
		    this.exportSignalMenuItem.Enabled = false;
		    this.exportSignalMenuItem.Index = 12;
		    this.exportSignalMenuItem.Text = "Export Signal";
		    this.exportSignalMenuItem.Click += new System.EventHandler(this.ExportSignalMenuItemClick);
		    // 
		    // viewMenuItem
		    // 
		    this.viewMenuItem.Index = 2;
		    this.viewMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.decodeMenuItem,
            this.menuItem7,
            this.capParamsMenuItem,
            this.menuItem1,
            this.irNBConfigMenuItem});
		    this.viewMenuItem.Text = "View";
		    // 
		    // decodeMenuItem
		    // 
		    this.decodeMenuItem.Index = 0;
		    this.decodeMenuItem.Text = "Decode Window";
		    this.decodeMenuItem.Click += new System.EventHandler(this.DecodeMenuItemClick);
		    // 
		    // menuItem7
		    // 
		    this.menuItem7.Index = 1;
		    this.menuItem7.Text = "-";
		    // 
		    // capParamsMenuItem
		    // 
		    this.capParamsMenuItem.Index = 2;
		    this.capParamsMenuItem.Text = "Signal Capture Parameters";
		    this.capParamsMenuItem.Click += new System.EventHandler(this.CapParamsMenuItemClick);
		    // 
		    // menuItem1
		    // 
		    this.menuItem1.Index = 3;
		    this.menuItem1.Text = "-";
		    // 
		    // irNBConfigMenuItem
		    // 
		    this.irNBConfigMenuItem.Enabled = false;
		    this.irNBConfigMenuItem.Index = 4;
		    this.irNBConfigMenuItem.Text = "IRNetBox Output Config.";
		    this.irNBConfigMenuItem.Click += new System.EventHandler(this.IrNBConfigMenuItemClick);
		    // 
		    // obvaRoMenuItem
		    // 
		    this.obvaRoMenuItem.Index = 3;
		    this.obvaRoMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.findRRsMenuItem,
            this.rrDividerMenuItem});
		    this.obvaRoMenuItem.Text = "RedRats";
		    // 
		    // findRRsMenuItem
		    // 
		    this.findRRsMenuItem.Index = 0;
		    this.findRRsMenuItem.Text = "Find RedRats";
		    this.findRRsMenuItem.Click += new System.EventHandler(this.FindRRsMenuItemClick);
		    // 
		    // rrDividerMenuItem
		    // 
		    this.rrDividerMenuItem.Index = 1;
		    this.rrDividerMenuItem.Text = "-";
		    // 
		    // settingsMenuItem
		    // 
		    this.settingsMenuItem.Index = 4;
		    this.settingsMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.loadLastFileMenuItem});
		    this.settingsMenuItem.Text = "Settings";
		    // 
		    // loadLastFileMenuItem
		    // 
		    this.loadLastFileMenuItem.Index = 0;
		    this.loadLastFileMenuItem.Text = "Load Last File on Startup";
		    this.loadLastFileMenuItem.Click += new System.EventHandler(this.LoadLastFileMenuItemClick);
		    // 
		    // helpMenuItem
		    // 
		    this.helpMenuItem.Index = 5;
		    this.helpMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.aboutMenuItem});
		    this.helpMenuItem.Text = "Help";
		    this.helpMenuItem.Click += new System.EventHandler(this.aboutMenuItem_Click);
		    // 
		    // aboutMenuItem
		    // 
		    this.aboutMenuItem.Index = 0;
		    this.aboutMenuItem.Text = "About";
		    this.aboutMenuItem.Click += new System.EventHandler(this.aboutMenuItem_Click);
		    // 
		    // signalTreeDisplay
		    // 
		    this.signalTreeDisplay.AllowDrop = true;
		    this.signalTreeDisplay.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
		    this.signalTreeDisplay.Icon = null;
		    this.signalTreeDisplay.Location = new System.Drawing.Point(8, 0);
		    this.signalTreeDisplay.Name = "signalTreeDisplay";
		    this.signalTreeDisplay.ReadOnly = false;
		    this.signalTreeDisplay.RRIOLocation = null;
		    this.signalTreeDisplay.Size = new System.Drawing.Size(348, 192);
		    this.signalTreeDisplay.TabIndex = 0;
		    this.signalTreeDisplay.AVDeviceSelected += new System.EventHandler(this.SignalTreeDisplayAvDeviceSelected);
		    this.signalTreeDisplay.SignalSelected += new System.EventHandler(this.SignalTreeDisplaySignalSelected);
		    this.signalTreeDisplay.DataChanged += new System.EventHandler(this.SignalTreeDisplayDataChanged);
		    // 
		    // newMenuItem
		    // 
		    this.newMenuItem.Index = 0;
		    this.newMenuItem.Text = "New";
		    this.newMenuItem.Click += new System.EventHandler(this.NewMenuItemClick);
		    // 
		    // SignalDBUtil
		    // 
		    this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
		    this.ClientSize = new System.Drawing.Size(364, 204);
		    this.Controls.Add(this.signalTreeDisplay);
		    this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		    this.Menu = this.mainMenu;
		    this.Name = "SignalDBUtil";
		    this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
		    this.Text = "ObvaRo IR Signal Database Utility";
		    this.Closing += new System.ComponentModel.CancelEventHandler(this.SignalDBUtilClosing);
		    this.ResumeLayout(false);

		}


		/// <summary>
		/// The main-method of the SignalDBUtil program uses a ObvaRo to load and save ObvaRo IR 
		/// signal databases. The ObvaRo is able to capture remote signals and transmit them again.
		/// </summary>
		[STAThread]
        private static void Main() {
            // Visual styles must be enabled before any form is created. Run then blocks until the
            // main form closes.
            Application.EnableVisualStyles();
            Application.Run(new SignalDBUtil());
        }


        //----------------------------------------------


        /// <summary>
        ///   Show a dialog message box and kill the application on an unhandled exception.
        /// </summary>
        /// <param name="sender">Who knows</param>
        /// <param name="e">Exception event arguments object.</param>
        /// <remarks>
        ///   Catch unhandled exceptions generated by the application and display
        ///   the error in a dialog message box. Then close the application.
        /// </remarks>
        protected void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e) {
            // The dialog is modal, so Exit runs only after the user dismisses it.
            ShowDialogExceptionBox(UNHANDLED_ERR_MSG + ": ", (Exception) e.ExceptionObject);
            Application.Exit();
        }

        /// <summary>
        ///   Display a message box and kill the application when an exception
        ///   is thrown that is not otherwise handled.
        /// </summary>
        /// <param name="sender">Object that sent the event.</param>
        /// <param name="e">>Event arguments - the event exception.</param>
        /// <remarks>
        ///   This method is a handler for unhandled thread exception. <b>Thread Exceptions</b> are
        ///   base exceptions that occur in a thread that are not otherwise caught. All exceptions
        ///   that are not caught in a thread end up at this level and the "unhandled"/"thread"
        ///   exception is thrown but you can't catch it. This method allows you handle the global
        ///   <b>Thread Exception</b>. The program will still exit, but you will get a message
        ///   before the application shuts down.
        /// </remarks>
        protected void ApplicationThreadException(object sender, ThreadExceptionEventArgs e) {
            // Application.ThreadException covers exceptions thrown on the Windows Forms message
            // loop. Those on other threads reach CurrentDomainUnhandledException instead.
            ShowDialogExceptionBox(UNHANDLED_ERR_MSG + ": ", e.Exception);
            Application.Exit();
        }

        /// <summary>
        /// Modal variant. The caller waits until the user closes the box.
        /// </summary>
        protected void ShowDialogExceptionBox(string msg, Exception ex) {
            ExceptionMessageBox exMB = new ExceptionMessageBox(msg, ex);
            exMB.Icon = Icon;
            exMB.Text = "Signal DB Utility Error";
            exMB.ShowDialog();
        }

        protected void USBDevicePlugEvent(PlugEventArgs e) {
        }

        #endregion //helpers


        /// <summary>
        /// Modeless twin of ShowDialogExceptionBox. Show returns at once, which lets the
        /// constructor finish.
        /// </summary>
        protected void ShowExceptionBox(string msg, Exception ex) {
            ExceptionMessageBox exMB = new ExceptionMessageBox(msg, ex);
            exMB.Icon = Icon;
            exMB.Text = "Signal DB Utility Error";
            exMB.Show();
        }

        protected void CreateObvaRoMenu(LocationInfo[] redRats) {

            // Clearing removes the previous device items, so repeated searches don't stack
            // duplicates. The two fixed items are re-added at positions 0 and 1.
            obvaRoMenuItem.MenuItems.Clear();
            int index = 0;
            findRRsMenuItem.Index = index++;
            obvaRoMenuItem.MenuItems.Add(findRRsMenuItem);
            rrDividerMenuItem.Index = index++;
            obvaRoMenuItem.MenuItems.Add(rrDividerMenuItem);

            // rrMIs must be set here before SelectObvaRo runs, because that method walks it
            // without a null check.
            rrMIs = new ObvaRoMenuItem[redRats.Length];
            // For example, two devices give Find (0), divider (1), then one item for each device.
            // An empty array leaves only the two fixed items and an empty rrMIs.
            for (int i = 0; i < redRats.Length; i++) {
                rrMIs[i] = new ObvaRoMenuItem(redRats[i]);
                rrMIs[i].Enabled = true;
                rrMIs[i].Visible = true;
                // Each item routes its click to ObvaRoMenuItemClick, which selects that item's
                // LocationInfo.
                rrMIs[i].Click += ObvaRoMenuItemClick;
            }
            obvaRoMenuItem.MenuItems.AddRange(rrMIs);
        }

        protected void SelectObvaRo(LocationInfo rrli) {
            // A null location changes nothing, not even the checkmarks.
            if(rrli == null) return;
            // Closing fires the dialog's Closed event, whose handler resets rr4OPDlg, so a dialog
            // left from the previous selection is gone.
            if(rr4OPDlg != null) rr4OPDlg.Close();
            // Disabled first and re-enabled in the loop only for the matching IObvaRo4 item, so
            // the result depends on the new selection alone.
            irNBConfigMenuItem.Enabled = false;
            foreach(ObvaRoMenuItem rrmi in rrMIs) {
                // Only the matching item is checked, and the config menu is enabled only when that
                // checked device is an IObvaRo4.
                rrmi.Checked = rrmi.LocationInfo.Equals(rrli);
                var obvaRo = rrmi.LocationInfo.GetObvaRo();
                if((obvaRo is IObvaRo4) && rrmi.Checked) irNBConfigMenuItem.Enabled = true;
            }
            // The location is stored even if GetObvaRo returns null. In that case the tree keeps
            // its previous RRIOLocation.
            rrLocInfo = rrli;
            {
                IObvaRo rrIO = rrLocInfo.GetObvaRo();
                if(rrIO != null) {
                    signalTreeDisplay.RRIOLocation = rrLocInfo;
                    {
                        // Only the ObvaRo3USBImpl type has its RC detector turned off and is
                        // handed to an open decode window. Other types leave the decode window as
                        // it was.
                        if(rrIO is ObvaRo3USBImpl) {
                            IObvaRo3 rr = (IObvaRo3) rrIO;
                            rr.RCDetectorEnabled = false;
                            if(decodeForm != null) decodeForm.ObvaRo3 = rr;
                        }
                    }
                }
            }
        }

        protected void Save(string fName, bool fileSelector) {
            // fName only seeds the dialog. The write always targets the fileName field, which the
            // dialog's choice replaces. Cancelling returns before writing and leaves dataChanged
            // set, which CheckDataChanged relies on.
            if(fileSelector) {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";
                saveFileDialog.RestoreDirectory = true;
                if(fName != null) saveFileDialog.FileName = fName;
                if(saveFileDialog.ShowDialog() == DialogResult.OK) fileName = saveFileDialog.FileName;
                else return;
            }
            // LastFile and dataChanged are updated only after ToFile returns. If it throws, both
            // stay unchanged and the caller's catch reports the error.
            GenericXmlSerializer<AVDeviceDB>.ToFile(avDeviceDB, fileName);
            Settings.LastFile = fileName;
            dataChanged = false;
        }

        protected void OpenFile(string fName) {
            AVDeviceDB opened = null;
            try {
                // The result has three outcomes: a whole database, a single device file
                // (EncounteredType "AVDevice") offered for import, or a parse failure.
                DeserializationResult<AVDeviceDB> deserializationResult = GenericXmlSerializer<AVDeviceDB>.FromFile(fName);
                if(deserializationResult.Successful) {
                    opened = deserializationResult.Object;
                    Settings.LastFile = fName;
                } else if(deserializationResult.EncounteredType == "AVDevice"){
                    // With an empty current database, a Yes answer swaps in a fresh database
                    // before the import. Otherwise the device is added to the current one. In both
                    // branches fileName keeps its previous value.
                    if(!avDeviceDB.AVDevices.Any()) {
                        DialogResult dialogResult = MessageBox.Show("You have opened a device file. Would you like to add this device to a new database?", "Information", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if(dialogResult == DialogResult.Yes) {
                            SetProgramState(new AVDeviceDB());
                            signalTreeDisplay.ImportDeviceFromXML(fName);
                            Settings.LastFile = fName;
                        }
                    } else {
                        DialogResult dialogResult = MessageBox.Show("You have opened a device file. Would you like to add this device to the current database?", "Information", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if(dialogResult == DialogResult.Yes) {
                            signalTreeDisplay.ImportDeviceFromXML(fName);
                            Settings.LastFile = fName;
                        }
                    }
                } else {
                    MessageBox.Show("Failed to parse XML file - it might not be in the correct format", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            } catch(Exception exception) {
                new ExceptionMessageBox(exception).ShowDialog();
            } finally {
                //If the new db file could not be loaded, the old will remain in place.
                if(opened != null) {
                    // fileName and dataChanged change only when a whole database was read.
                    fileName = fName;
                    SetProgramState(opened);
                    dataChanged = false;
                }
            }
        }

        protected void SetProgramState(AVDeviceDB newAVDeviceDB) {
            // The field is set first so the tree, the debug link and the decode window all receive
            // the same new instance.
            avDeviceDB = newAVDeviceDB;
            signalTreeDisplay.SetComponentState(avDeviceDB);
            // While debug output is on, each new database gets the same writer, so logging carries
            // on across Open and New.
            if(debugOnOffMenuItem.Checked) {
                avDeviceDB.DecoderLogOutput = logOut;
                avDeviceDB.DecoderLogOut = true;
            }
            if(decodeForm != null) decodeForm.AVDeviceDB = avDeviceDB;
        }

        /// <summary>
		///   Check to see if the known signals have been changed.
		/// </summary>
		/// <returns>
		///   true if the data was not changed OR the user wants to change
		///   or throwaway the changed data.
		/// 
		///   false if the data has been changed and the user does not want to change it 
		///   (basically just a cancel).
		/// </returns>
		protected bool CheckDataChanged() {
			if  (dataChanged) {
				DialogResult result = 
					MessageBox.Show(this, "Data changed - do you want to save?", 
					"Configuration Changed",
					MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
				if (result == DialogResult.Yes) {
					// fileName becomes the dialog's default name; when it is null the dialog
					// starts without one.
					Save(fileName, true);
					// Cancelling the save dialog leaves the data unsaved, so it cancels as well.
					if (dataChanged) return false;
				}
				else if (result == DialogResult.Cancel)
					return false;
			}
			return true;
		}

		//--------------------------------

		protected void FindRRs() {
			// This runs on the worker thread, so closing the dialog must go through BeginInvoke onto
			// its UI thread, which may be waiting for this thread to end.
			rrs = RRUtil.FindRedRats(RRUtil.ObvaRoTypes.USB | RRUtil.ObvaRoTypes.Serial | RRUtil.ObvaRoTypes.Ir);
			// InvokeRequired is true when FindRRsMenuItemClick starts this on its worker thread.
			// The else path closes directly when called on the dialog's own thread.
			if (searchDlg.InvokeRequired) {
				CloseDialogCallback d = searchDlg.Close;
                searchDlg.BeginInvoke(d, null);
			}
			else searchDlg.Close();
		}

		/// <summary>
		/// Matches Form.Close's signature, so Close can be passed to BeginInvoke.
		/// </summary>
		protected delegate void CloseDialogCallback();

		//----------MENU CALLBACKS-------------------------------------
		
		private void SignalDBUtilClosing(object sender, System.ComponentModel.CancelEventArgs e) {
			//stop the user from exiting by accident if data has changed...
			if (!CheckDataChanged()) e.Cancel = true;
		}
		
		//--------------------------------

		private void FindRRsMenuItemClick(object sender, System.EventArgs e) {
			try {
                // A new dialog is made for each search, because FindRRs closes the previous one.
                searchDlg = new ObvaRoSearchDialog();
                // The search runs on a background thread while the modal dialog blocks this one.
                // FindRRs closes the dialog when done; waiting for it after ShowDialog makes sure
                // rrs is filled in even when the dialog was closed early.
                Thread findRRThrd = new Thread(FindRRs) {Name = "ObvaRo Lookup Thread", IsBackground = true};
				findRRThrd.Start();

			    searchDlg.ShowDialog();
				findRRThrd.Join();

				// The menu is rebuilt from the new results, replacing items from earlier searches.
				CreateObvaRoMenu(rrs);
				// An existing selection is kept; the first device found is used only when nothing
				// was selected. If the kept location is not among the new results, SelectObvaRo
				// leaves every item unchecked.
				if (rrLocInfo == null && rrs.Length > 0) rrLocInfo = rrs[0];
				SelectObvaRo(rrLocInfo);

				// All devices found are then listed in a modal dialog, even when none were found.
				ObvaRoListDialog rrld = new ObvaRoListDialog {Icon = Icon};
				foreach (LocationInfo rri in rrs) rrld.AddObvaRo(rri);
				rrld.ShowDialog();
			} catch (Exception ex) {
				new ExceptionMessageBox("Error searching for ObvaRo hardware: " + ex.Message, ex).ShowDialog();
			}
		}

		private void ObvaRoMenuItemClick(object sender, System.EventArgs e) {
			// Clicks from any other sender type are ignored.
			if (sender is ObvaRoMenuItem) SelectObvaRo(((ObvaRoMenuItem)sender).LocationInfo);
		}

		private void SaveMenuItemClick(object sender, System.EventArgs e) {
			try {
				string fName = fileName;
				bool fileSelector = false;
				// When no file name exists yet, the dialog is shown with the default name.
				// Otherwise the database is written to the current file without a prompt.
				if (fName == null) {
					fName = defaultFileName;
					fileSelector = true;
				}
				Save(fName, fileSelector);
			} catch(Exception exception) {
				new ExceptionMessageBox("Error saving database: " + exception.Message, exception).ShowDialog();
			}
		}

		private void SaveAsMenuItemClick(object sender, System.EventArgs e) {
			try {
				// Save As always shows the dialog, seeded with the current name or the default.
				Save(fileName ?? defaultFileName, true);
			}
            catch (Exception exception) {
				new ExceptionMessageBox("Error saving database: " + exception.Message, exception).ShowDialog();
			}
		}

		private void OpenMenuItemClick(object sender, System.EventArgs e) {
			try {
			    // The unsaved-data check comes first, so Cancel returns before the file dialog
			    // appears.
			    if (!CheckDataChanged()) return;
				OpenFileDialog openFileDialog = new OpenFileDialog {Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*", RestoreDirectory = true};
			    if (openFileDialog.ShowDialog() == DialogResult.OK) {
					OpenFile(openFileDialog.FileName);
				}
			} catch(Exception exception) {
				new ExceptionMessageBox("Error opening database file: " + exception.Message, exception).ShowDialog();
			}
		}

        private void NewMenuItemClick(object sender, System.EventArgs e) {
            try {
                if(!CheckDataChanged()) return;
                AVDeviceDB newAVDeviceDB = new AVDeviceDB();
                // A new database starts with one placeholder device rather than empty.
                newAVDeviceDB.AddAVDevice(new AVDevice {Name = "New Device"});
                SetProgramState(newAVDeviceDB);
                FileInfo fileInfo = new FileInfo(fileName ?? defaultFileName);
                // Picks an unused name next to the current file, or in the current directory when
                // none is set. For example, if NewAvDeviceDB.xml and NewAvDeviceDB-[1].xml exist,
                // i reaches 2 and the name is NewAvDeviceDB-[2].xml. Only the name is chosen;
                // nothing is written until Save.
                FileInfo newFile = new FileInfo(fileInfo.DirectoryName + @"\NewAvDeviceDB.xml");
                int i = 0;
                while(newFile.Exists) {
                    newFile = new FileInfo(String.Format(@"{0}\NewAvDeviceDB-[{1}].xml", newFile.DirectoryName, ++i));
                }
                fileName = newFile.FullName;
            } catch(Exception exception) {
                new ExceptionMessageBox("Error creating new database file: " + exception.Message, exception).ShowDialog();
            }
        }

        private void ExitMenuItemClick(object sender, System.EventArgs e) {
            // Close raises the Closing event, so SignalDBUtilClosing still asks about unsaved
            // data.
            Close();
        }

        private void DecodeMenuItemClick(object sender, System.EventArgs e) {
            if(rrLocInfo == null) {
                MessageBox.Show("No ObvaRo available or set for IR input.", "No ObvaRo for IR input", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            IObvaRo rr = rrLocInfo.GetObvaRo();
            // Only IObvaRo3 devices can feed the decode window. For any other type only the
            // warning is shown.
            if(rr is IObvaRo3) {
                if(decodeForm == null) {
                    decodeForm = new DecodeForm((IObvaRo3) rr, avDeviceDB);
                    decodeForm.Show();
                    // The Closing handler clears decodeForm, so the next click builds a fresh
                    // window instead of using a closed one.
                    decodeForm.Closing += DecodeFormClosing;
                }
                // Focus is set whether the window was just created or already open, so repeated
                // clicks don't open a second one.
                decodeForm.Focus();
            } else {
                MessageBox.Show ("Selected ObvaRo does not support input of remote signals.", "Warning",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void DecodeFormClosing(object sender, System.ComponentModel.CancelEventArgs e) {
            // Unsubscribing and clearing the field let the next Decode command create a new
            // window.
            decodeForm.Closing -= DecodeFormClosing;
            decodeForm = null;
        }

        private void aboutMenuItem_Click(object sender, System.EventArgs e) {
            new AboutBox(System.Reflection.Assembly.GetExecutingAssembly()).ShowDialog();
        }

        private void DebugOnOffMenuItemClick(object sender, System.EventArgs e) {
            if(sender is MenuItem) {
                MenuItem mi = (MenuItem) sender;
                // Turning off stops decoder logging on the current database and closes the writer.
                if(mi.Checked) {
                    mi.Checked = false;
                    avDeviceDB.DecoderLogOut = false;
                    if(logOut != null) logOut.Close();
                } else {
                    mi.Checked = true;
                    // A file is asked for only while debugOutputFile is null. Cancelling the
                    // dialog removes the checkmark set just above.
                    if(debugOutputFile == null) {
                        SaveFileDialog saveOutputToFile = new SaveFileDialog();
                        saveOutputToFile.CheckFileExists = false;
                        saveOutputToFile.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
                        saveOutputToFile.FileName = "DecodeOutput.txt";
                        saveOutputToFile.RestoreDirectory = true;
                        if(saveOutputToFile.ShowDialog() == DialogResult.OK) {
                            // This StreamWriter constructor creates the file or overwrites an
                            // existing one. Later databases get the writer through
                            // SetProgramState.
                            logOut = new StreamWriter(saveOutputToFile.FileName);
                            if(avDeviceDB != null) {
                                avDeviceDB.DecoderLogOutput = logOut;
                                avDeviceDB.DecoderLogOut = true;
                            }
                        } else {
                            mi.Checked = false;
                        }
                    }
                }
            }
        }

        private void CapParamsMenuItemClick(object sender, System.EventArgs e) {
            try {
                if(rrLocInfo == null) {
                    MessageBox.Show("No ObvaRo available for reading or writing the IR signal capture parameters.", "No ObvaRo Available", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                IObvaRo obvaRo = rrLocInfo.GetObvaRo();
                // The IObvaRo4 must be connected before its parameters can be read. The finally
                // block disconnects it even if the dialog throws.
                if(obvaRo is IObvaRo4) {
                    try {
                        ((IObvaRo4)obvaRo).Connect();
                    } catch(Exception)
                    {
                        MessageBox.Show("Not able to connect to the irNetBox to read the signal capture parameters.\nMaybe another application is connected to it.", "Can't read parameters", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }
                try {
                    // Only IObvaRo3 devices get the dialog. Any other type, once connected if
                    // needed, shows nothing and is disconnected at once.
                    if(obvaRo is IObvaRo3) {
                        RR3CaptureParamsDialog dlg = new RR3CaptureParamsDialog((IObvaRo3) obvaRo) {Icon = Icon};
                        dlg.ShowDialog();
                    }
                } finally {
                    if(obvaRo is IObvaRo4) ((IObvaRo4) obvaRo).Disconnect();
                }
            } catch(Exception exception) {
                new ExceptionMessageBox("Error trying to set signal capture parameters: " + exception.Message, exception).ShowDialog();
            }
        }

		//------------------

		private void SignalTreeDisplayAvDeviceSelected(object sender, EventArgs e) {
		    // Selecting a device enables the device commands and disables the signal commands.
		    // SignalTreeDisplaySignalSelected does the reverse, so the two sets are never enabled
		    // together by these handlers.
		    editDeviceMenuItem.Enabled = true;
			delDeviceMenuItem.Enabled = true;
		    addSignalMenuItem.Enabled = true;
            importSignalMenuItem.Enabled = true;
		    exportDevMenuItem.Enabled = true;

            delSignalMenuItem.Enabled = false;
		    sigOutMenuItem.Enabled = false;
		    exportSignalMenuItem.Enabled = false;
		    editSignalMenuItem.Enabled = false;
		}

        private void SignalTreeDisplaySignalSelected(object sender, EventArgs e) {
            editDeviceMenuItem.Enabled = false;
            delDeviceMenuItem.Enabled = false;
            addSignalMenuItem.Enabled = false;
            importSignalMenuItem.Enabled = false;
            exportDevMenuItem.Enabled = false;

            delSignalMenuItem.Enabled = true;
            sigOutMenuItem.Enabled = true;
            exportSignalMenuItem.Enabled = true;
            editSignalMenuItem.Enabled = true;
        }

        private void SignalTreeDisplayDataChanged(object sender, EventArgs e) {
            // Any tree edit marks the database dirty until the next Save or successful open.
            dataChanged = true;
        }

        //-----------------

        private void AddDeviceMenuItemClick(object sender, System.EventArgs e) {
            try {
                signalTreeDisplay.AddAVDevice();
            } catch(Exception exception) {
                new ExceptionMessageBox("Error adding new device: " + exception.Message, exception).ShowDialog();
            }
        }

        private void EditDeviceMenuItemClick(object sender, System.EventArgs e) {
            try {
                // The click does nothing when the selection is not a device node, for example when
                // a signal node is selected.
                if(signalTreeDisplay.SelectedTreeNode is AVDeviceTreeNode)
                    signalTreeDisplay.EditAVDevice((AVDeviceTreeNode) signalTreeDisplay.SelectedTreeNode);
            } catch(Exception exception) {
                new ExceptionMessageBox("Error editing device: " + exception.Message, exception).ShowDialog();
            }
        }

        private void DelDeviceMenuItemClick(object sender, System.EventArgs e) {
            try {
                if(signalTreeDisplay.SelectedTreeNode is AVDeviceTreeNode)
                    signalTreeDisplay.DeleteAVDevice((AVDeviceTreeNode) signalTreeDisplay.SelectedTreeNode);
            } catch(Exception exception) {
                new ExceptionMessageBox("Error deleting device: " + exception.Message, exception).ShowDialog();
            }
        }

        private void DevToXmlMenuItemClick(object sender, System.EventArgs e) {
            try {
                if(signalTreeDisplay.SelectedTreeNode is AVDeviceTreeNode)
                    signalTreeDisplay.ExportDeviceToXML((AVDeviceTreeNode) signalTreeDisplay.SelectedTreeNode);
            } catch(Exception exception) {
                new ExceptionMessageBox("Error exporting device to XML: " + exception.Message, exception).ShowDialog();
            }
        }

        private void DevToRr2MenuItemClick(object sender, System.EventArgs e) {
            try {
                if(signalTreeDisplay.SelectedTreeNode is AVDeviceTreeNode)
                    signalTreeDisplay.ExportDeviceToRR2((AVDeviceTreeNode) signalTreeDisplay.SelectedTreeNode);
            } catch(Exception exception) {
                new ExceptionMessageBox("Error exporting device to ObvaRo2 format: " + exception.Message, exception).ShowDialog();
            }
        }

        private void ExportDevRr4MenuItemClick(object sender, System.EventArgs e) {
            try {
                if(signalTreeDisplay.SelectedTreeNode is AVDeviceTreeNode)
                    signalTreeDisplay.ExportDeviceToRR4((AVDeviceTreeNode) signalTreeDisplay.SelectedTreeNode);
            } catch(Exception exception) {
                new ExceptionMessageBox("Error exporting device to irNetBox data block format: " + exception.Message, exception).ShowDialog();
            }
        }

        private void ProntoMenuItemClick(object sender, System.EventArgs e) {
            try {
                signalTreeDisplay.ExportDeviceToPronto((AVDeviceTreeNode) signalTreeDisplay.SelectedTreeNode);
            } catch(Exception exception) {
                new ExceptionMessageBox("Error exporting device to Pronto format: " + exception.Message, exception).ShowDialog();
            }
        }

        private void FileImportRemoteMenuItemClick(object sender, System.EventArgs e) {
            try {
                signalTreeDisplay.ImportDeviceFromXML();
            } catch(Exception exception) {
                new ExceptionMessageBox("Error importing device from XML format: " + exception.Message, exception).ShowDialog();
            }
        }

        private void FileImportIrNetBoxFileMenuItemClick(object sender, EventArgs e) {
            signalTreeDisplay.ImportDeviceFromRr4TxtFile();
        }

        private void WebImportRemoteMenuItemClick(object sender, System.EventArgs e) {
            try {
                signalTreeDisplay.ImportDeviceFromWeb();
            } catch(Exception exception) {
                new ExceptionMessageBox("Error importing device from the web: " + exception.Message, exception).ShowDialog();
            }
        }

        private void AddSignalMenuItemClick(object sender, System.EventArgs e) {
            try {
                signalTreeDisplay.AddSignal();
            } catch(Exception exception) {
                new ExceptionMessageBox("Error adding a signal: " + exception.Message, exception).ShowDialog();
            }
        }

        private void EditSignalMenuItemClick(object sender, System.EventArgs e) {
            try {
                // As with the device commands, the action runs only when a signal node is
                // selected.
                if(signalTreeDisplay.SelectedTreeNode is SignalTreeNode)
                    signalTreeDisplay.EditSignal((SignalTreeNode) signalTreeDisplay.SelectedTreeNode);
            } catch(Exception exception) {
                new ExceptionMessageBox("Error editing this IR signal: " + exception.Message, exception).ShowDialog();
            }
        }

        private void DelSignalMenuItemClick(object sender, System.EventArgs e) {
            try {
                if(signalTreeDisplay.SelectedTreeNode is SignalTreeNode)
                    signalTreeDisplay.DeleteSignal((SignalTreeNode) signalTreeDisplay.SelectedTreeNode);
            } catch(Exception exception) {
                new ExceptionMessageBox("Error deleting this signal: " + exception.Message, exception).ShowDialog();
            }
        }

        private void SigOutMenuItemClick(object sender, System.EventArgs e) {
            try {
                if(signalTreeDisplay.SelectedTreeNode is SignalTreeNode)
                    signalTreeDisplay.SignalOutput((SignalTreeNode) signalTreeDisplay.SelectedTreeNode);
            } catch(Exception exception) {
                new ExceptionMessageBox("Error outputting this IR signal: " + exception.Message, exception).ShowDialog();
            }
        }

        private void ExportSignalMenuItemClick(object sender, System.EventArgs e) {
            try {
                if(signalTreeDisplay.SelectedTreeNode is SignalTreeNode)
                    signalTreeDisplay.ExportSignal((SignalTreeNode) signalTreeDisplay.SelectedTreeNode);
            } catch(Exception exception) {
                new ExceptionMessageBox("Error exporting this IR signal: " + exception.Message, exception).ShowDialog();
            }
        }

        private void ImportSignalMenuItemClick(object sender, System.EventArgs e) {
            try {
                signalTreeDisplay.ImportSignal();
            } catch(Exception exception) {
                new ExceptionMessageBox("Error importing this IR signal: " + exception.Message, exception).ShowDialog();
            }
        }

        //------------------------

        private void IrNBConfigMenuItemClick(object sender, System.EventArgs e) {
            try {
                // Opens the dialog only for an IObvaRo4 device with no dialog already open;
                // otherwise the click does nothing.
                if((rrLocInfo.GetObvaRo() is IObvaRo4) && rr4OPDlg == null) {
                    try {
                        // A failure while constructing the dialog is reported as a connection
                        // problem and leaves rr4OPDlg null.
                        rr4OPDlg = new IROutputConfig((IObvaRo4) rrLocInfo.GetObvaRo()) {Icon = Icon};
                    } catch(Exception) {
                        MessageBox.Show("Unable to connect to irNetBox - maybe another application is using it.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    // Its Closed handler resets rr4OPDlg, so the dialog can be opened again after
                    // it is closed.
                    rr4OPDlg.Closed += Rr4OutputDlgClosed;
                    rr4OPDlg.Show();
                }
            } catch(Exception exception) {
                new ExceptionMessageBox("Error trying to get/set the irNetBox configuration: " + exception.Message, exception).ShowDialog();
            }
        }

        private void Rr4OutputDlgClosed(object sender, System.EventArgs e) {
            // Also reached when SelectObvaRo closes the dialog on a device change.
            rr4OPDlg = null;
        }

        private void NewDeviceWizMenuItemClick(object sender, System.EventArgs e) {
            try {
                signalTreeDisplay.NewDeviceWizard();
            } catch(Exception exception) {
                new ExceptionMessageBox("Error while creating a new device: " + exception.Message, exception).ShowDialog();
            }
        }

        private void EditDevWizMenuItemClick(object sender, System.EventArgs e) {
            try {
                if(signalTreeDisplay.SelectedTreeNode is AVDeviceTreeNode)
                    signalTreeDisplay.EditDeviceWizard((AVDeviceTreeNode) signalTreeDisplay.SelectedTreeNode);
            } catch(Exception exception) {
                new ExceptionMessageBox("Error while editing this device: " + exception.Message, exception).ShowDialog();
            }
        }

        private void FileImportRemoteRr2MenuItemClick(object sender, System.EventArgs e) {
        }

        private void LircMenuItemClick(object sender, EventArgs e) {
            try {
                if(signalTreeDisplay.SelectedTreeNode is AVDeviceTreeNode)
                    signalTreeDisplay.BeginExportDeviceToLirc((AVDeviceTreeNode) signalTreeDisplay.SelectedTreeNode);
            } catch (Exception exception) {
                new ExceptionMessageBox("Error exporting device to Lirc format: " + exception.Message, exception).ShowDialog();
            }
        }

        private void IrOutputMenuItemClick(object sender, EventArgs e) {
            try {
                if(signalTreeDisplay.SelectedTreeNode is AVDeviceTreeNode)
                    signalTreeDisplay.BeginExportDeviceToIrOutput((AVDeviceTreeNode) signalTreeDisplay.SelectedTreeNode);
            } catch(Exception exception) {
                new ExceptionMessageBox("Error exporting device to IrOutput format: " + exception.Message, exception).ShowDialog();
            }
        }

        private void LoadLastFileMenuItemClick(object sender, EventArgs e) {
            // The right-hand assignment flips the checkmark first, and that same value is stored
            // in Settings. For example, unchecked becomes true in both places.
            Settings.LoadLastFile = loadLastFileMenuItem.Checked = !loadLastFileMenuItem.Checked;
        }
    }
}
