using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using global::ObvaRo.AVDeviceMngmt;
using global::ObvaRo.IR;
using global::ObvaRo.ObvaRo3;
using global::ObvaRo.Util;

namespace ObvaRo.TormeRio.SignalTree
{
    public delegate void AttemptToLoadDatabaseFileHandler(string filePath);

    /// <summary>
    /// Shows a signal database as a tree of devices and their signals, and edits it. The methods
    /// that take a file name do the file work; the others only choose the file.
    /// </summary>
    public class SignalTreeDisplay : UserControl
    {
        private const string XmlFilter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";

        private TreeView treeView;
        private AVDeviceDB avDeviceDB = new AVDeviceDB();

        public event EventHandler AVDeviceSelected;
        public event EventHandler SignalSelected;
        public event EventHandler DataChanged;

        /// <summary>Raised when a database file is dropped on the tree.</summary>
        public event AttemptToLoadDatabaseFileHandler AttemptToLoadDatabaseFile;

        public SignalTreeDisplay()
        {
            InitializeComponent();
        }

        #region Properties

        /// <summary>The icon of the dialogs this opens.</summary>
        public Icon Icon { get; set; }

        /// <summary>True: the database is not changed.</summary>
        public bool ReadOnly { get; set; }

        /// <summary>The ObvaRo that captures and outputs signals.</summary>
        public LocationInfo RRIOLocation { get; set; }

        public TreeNode SelectedTreeNode
        {
            get { return treeView.SelectedNode; }
        }

        /// <summary>Drops land on the tree, so it takes them too.</summary>
        public override bool AllowDrop
        {
            get { return base.AllowDrop; }
            set { base.AllowDrop = treeView.AllowDrop = value; }
        }

        #endregion

        public void SetComponentState(AVDeviceDB avDeviceDB)
        {
            this.avDeviceDB = avDeviceDB;
            treeView.BeginUpdate();
            treeView.Nodes.Clear();
            foreach (AVDevice avDevice in avDeviceDB.AVDevices)
            {
                treeView.Nodes.Add(new AVDeviceTreeNode(avDevice));
            }
            treeView.EndUpdate();
        }

        #region Devices

        public void AddAVDevice()
        {
            if (ReadOnly) return;
            EditAVDevice(AddDevice(new AVDevice { Name = "New Device" }));
        }

        /// <summary>
        /// The dialog edits a copy, which replaces the device on OK.
        /// </summary>
        public void EditAVDevice(AVDeviceTreeNode node)
        {
            if (ReadOnly) return;
            AVDevice edited = Copy(node.AVDevice);
            if (ShowDialog(new PropertiesDialog(edited)) != DialogResult.OK) return;
            avDeviceDB.AVDevices[avDeviceDB.AVDevices.IndexOf(node.AVDevice)] = edited;
            ReplaceNode(node, new AVDeviceTreeNode(edited));
        }

        public void DeleteAVDevice(AVDeviceTreeNode node)
        {
            if (ReadOnly) return;
            if (ShowMessage("Delete the device " + node.AVDevice.Name + " and all its signals?", "Delete Device",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            avDeviceDB.AVDevices.Remove(node.AVDevice);
            node.Remove();
            OnDataChanged();
        }

        public void ExportDeviceToXML(AVDeviceTreeNode node)
        {
            string fileName = ChooseFile(new SaveFileDialog(), XmlFilter, node.AVDevice.Name + ".xml");
            if (fileName != null) ExportDeviceToXML(node, fileName);
        }

        public void ExportDeviceToXML(AVDeviceTreeNode node, string fileName)
        {
            GenericXmlSerializer<AVDevice>.ToFile(node.AVDevice, fileName);
        }

        public void ImportDeviceFromXML()
        {
            string fileName = ChooseFile(new OpenFileDialog(), XmlFilter, null);
            if (fileName != null) ImportDeviceFromXML(fileName);
        }

        public void ImportDeviceFromXML(string fileName)
        {
            if (ReadOnly) return;
            DeserializationResult<AVDevice> result = GenericXmlSerializer<AVDevice>.FromFile(fileName);
            if (result.Successful) AddDevice(result.Object);
            else ShowMessage(fileName + " is not a device file.", "Import Device", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private AVDeviceTreeNode AddDevice(AVDevice avDevice)
        {
            avDeviceDB.AddAVDevice(avDevice);
            return AddNode(treeView.Nodes, new AVDeviceTreeNode(avDevice));
        }

        #endregion

        #region Signals

        /// <summary>
        /// Captures a signal from RRIOLocation into the selected device, then shows its properties.
        /// </summary>
        public void AddSignal()
        {
            if (ReadOnly) return;
            AVDeviceTreeNode deviceNode = SelectedDeviceNode("Add Signal");
            if (deviceNode == null) return;
            IObvaRo3 obvaRo3 = RRIOLocation == null ? null : RRIOLocation.GetObvaRo() as IObvaRo3;
            if (obvaRo3 == null)
            {
                ShowMessage("No ObvaRo that captures signals is selected.", "Add Signal", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            Cursor.Current = Cursors.WaitCursor;
            ModulatedSignal signal = obvaRo3.GetModulatedSignal();
            Cursor.Current = Cursors.Default;
            if (signal == null)
            {
                ShowMessage("No signal was captured.", "Add Signal", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            signal.Name = "New Signal";
            EditSignal(AddSignal(deviceNode, signal));
        }

        public void EditSignal(SignalTreeNode node)
        {
            if (ReadOnly) return;
            IRPacket edited = Copy(node.Signal);
            if (ShowDialog(new PropertiesDialog(edited)) != DialogResult.OK) return;
            List<IRPacket> signals = ((AVDeviceTreeNode)node.Parent).AVDevice.Signals;
            signals[signals.IndexOf(node.Signal)] = edited;
            ReplaceNode(node, new SignalTreeNode(edited));
        }

        public void DeleteSignal(SignalTreeNode node)
        {
            if (ReadOnly) return;
            ((AVDeviceTreeNode)node.Parent).AVDevice.Signals.Remove(node.Signal);
            node.Remove();
            OnDataChanged();
        }

        public void SignalOutput(SignalTreeNode node)
        {
            if (RRIOLocation == null)
            {
                ShowMessage("No ObvaRo is selected.", "Output Signal", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            RRIOLocation.GetObvaRo().OutputModulatedSignal((ModulatedSignal)node.Signal);
        }

        public void ImportSignal()
        {
            string fileName = ChooseFile(new OpenFileDialog(), XmlFilter, null);
            if (fileName != null) ImportSignal(fileName);
        }

        /// <summary>
        /// Adds the signal of the file to the selected device.
        /// </summary>
        public void ImportSignal(string fileName)
        {
            if (ReadOnly) return;
            AVDeviceTreeNode deviceNode = SelectedDeviceNode("Import Signal");
            if (deviceNode == null) return;
            DeserializationResult<IRPacket> result = GenericXmlSerializer<IRPacket>.FromFile(fileName);
            if (result.Successful) AddSignal(deviceNode, result.Object);
            else ShowMessage(fileName + " is not a signal file.", "Import Signal", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public void ExportSignal(SignalTreeNode node)
        {
            string fileName = ChooseFile(new SaveFileDialog(), XmlFilter, node.Signal.Name + ".xml");
            if (fileName != null) ExportSignal(node, fileName);
        }

        public void ExportSignal(SignalTreeNode node, string fileName)
        {
            GenericXmlSerializer<IRPacket>.ToFile(node.Signal, fileName);
        }

        private AVDeviceTreeNode SelectedDeviceNode(string caption)
        {
            var deviceNode = SelectedTreeNode as AVDeviceTreeNode;
            if (deviceNode == null) ShowMessage("Please select a device first.", caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return deviceNode;
        }

        private SignalTreeNode AddSignal(AVDeviceTreeNode deviceNode, IRPacket signal)
        {
            deviceNode.AVDevice.Signals.Add(signal);
            return AddNode(deviceNode.Nodes, new SignalTreeNode(signal));
        }

        #endregion

        #region Helpers

        private T AddNode<T>(TreeNodeCollection nodes, T node) where T : TreeNode
        {
            nodes.Add(node);
            treeView.SelectedNode = node;
            OnDataChanged();
            return node;
        }

        private void ReplaceNode(TreeNode node, TreeNode replacement)
        {
            TreeNodeCollection nodes = node.Parent == null ? treeView.Nodes : node.Parent.Nodes;
            nodes.Insert(node.Index, replacement);
            node.Remove();
            treeView.SelectedNode = replacement;
            OnDataChanged();
        }

        private static T Copy<T>(T obj)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, obj);
                stream.Position = 0;
                return (T)serializer.Deserialize(stream);
            }
        }

        private static string ChooseFile(FileDialog dialog, string filter, string fileName)
        {
            using (dialog)
            {
                dialog.Filter = filter;
                dialog.RestoreDirectory = true;
                dialog.FileName = fileName;
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
            }
        }

        /// <summary>Shows a dialog of this display modally.</summary>
        protected virtual DialogResult ShowDialog(Form dialog)
        {
            using (dialog)
            {
                dialog.Icon = Icon;
                return dialog.ShowDialog(this);
            }
        }

        protected virtual DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(this, text, caption, buttons, icon);
        }

        private void OnDataChanged()
        {
            if (DataChanged != null) DataChanged(this, EventArgs.Empty);
        }

        #endregion

        #region Events

        private void TreeViewAfterSelect(object sender, TreeViewEventArgs e)
        {
            EventHandler handler = e.Node is AVDeviceTreeNode ? AVDeviceSelected : SignalSelected;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private void TreeViewDragEnter(object sender, DragEventArgs e)
        {
            OnDragEnter(e);
        }

        private void TreeViewDragDrop(object sender, DragEventArgs e)
        {
            OnDragDrop(e);
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) e.Effect = DragDropEffects.Copy;
        }

        /// <summary>
        /// A dropped database file goes to AttemptToLoadDatabaseFile; a device file is imported.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            foreach (string fileName in (string[])e.Data.GetData(DataFormats.FileDrop))
            {
                if (!GenericXmlSerializer<AVDeviceDB>.FromFile(fileName).Successful) ImportDeviceFromXML(fileName);
                else if (AttemptToLoadDatabaseFile != null) AttemptToLoadDatabaseFile(fileName);
            }
        }

        #endregion

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.treeView = new System.Windows.Forms.TreeView();
            this.SuspendLayout();
            // 
            // treeView
            // 
            this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView.HideSelection = false;
            this.treeView.Name = "treeView";
            this.treeView.TabIndex = 0;
            this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TreeViewAfterSelect);
            this.treeView.DragEnter += new System.Windows.Forms.DragEventHandler(this.TreeViewDragEnter);
            this.treeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.TreeViewDragDrop);
            // 
            // SignalTreeDisplay
            // 
            this.Controls.Add(this.treeView);
            this.Name = "SignalTreeDisplay";
            this.Size = new System.Drawing.Size(348, 192);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
