/*
 * Displays an AVDeviceDB in a TreeView, with one AVDeviceTreeNode per device and SignalTreeNode
 * children. Each edit changes the database list, then the tree, then raises DataChanged. AddNode
 * and ReplaceNode also select the touched node. Property dialogs work on XML-serialized copies
 * that replace the original only on OK, and the editing methods return early when ReadOnly is set.
 * Signals are captured and output through the ObvaRo at RRIOLocation. Devices are read and written
 * as XML, hex data blocks, Pronto, LIRC and per-signal pulse files, or downloaded from a
 * configured web address.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml.Serialization;
using global::ObvaRo.AVDeviceMngmt;
using global::ObvaRo.Config;
using global::ObvaRo.IR;
using global::ObvaRo.ObvaRo3;
using global::ObvaRo.Util;

namespace ObvaRo.TormeRio.SignalTree
{
    /// <summary>
    /// Receives the path of a dropped file that deserializes as a whole AVDeviceDB; loading it is
    /// left to the subscriber.
    /// </summary>
    public delegate void AttemptToLoadDatabaseFileHandler(string filePath);

    /// <summary>
    /// Shows a signal database as a tree of devices and their signals, and edits it. The methods
    /// that take a file name do the file work; the others only choose the file.
    /// </summary>
    public class SignalTreeDisplay : UserControl
    {
        /// <summary>
        /// FileDialog filter strings: description and pattern alternate, separated by bars.
        /// </summary>
        private const string XmlFilter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";
        private const string TextFilter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";

        private TreeView treeView;
        /// <summary>
        /// Starts empty so the editing methods have a target before SetComponentState. Afterwards
        /// it is the caller's own object, so edits here change it directly.
        /// </summary>
        private AVDeviceDB avDeviceDB = new AVDeviceDB();

        public event EventHandler AVDeviceSelected;
        public event EventHandler SignalSelected;
        /// <summary>
        /// Raised after each change made through this control, but not by SetComponentState.
        /// </summary>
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
            // Null when nothing is selected; the node's type tells a device from a signal.
            get { return treeView.SelectedNode; }
        }

        /// <summary>Drops land on the tree, so it takes them too.</summary>
        public override bool AllowDrop
        {
            get { return base.AllowDrop; }
            // The tree fills the control, so it must accept drops too. Its DragEnter and DragDrop
            // are forwarded to this control's overrides.
            set { base.AllowDrop = treeView.AllowDrop = value; }
        }

        #endregion

        /// <summary>
        /// Swaps in the database reference and rebuilds the tree. BeginUpdate and EndUpdate hold
        /// off repainting while the nodes are added.
        /// </summary>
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
            // The device is added before the dialog opens, so cancelling leaves a device named New
            // Device.
            EditAVDevice(AddDevice(new AVDevice { Name = "New Device" }));
        }

        /// <summary>
        /// The dialog edits a copy, which replaces the device on OK.
        /// </summary>
        public void EditAVDevice(AVDeviceTreeNode node)
        {
            if (ReadOnly) return;
            // The copy round-trips through XmlSerializer, so only serialized properties carry
            // over. The original stays untouched until OK.
            AVDevice edited = Copy(node.AVDevice);
            if (ShowDialog(new PropertiesDialog(edited)) != DialogResult.OK) return;
            // The copy takes the original's index here, and ReplaceNode does the same in the tree,
            // keeping both orders matched.
            avDeviceDB.AVDevices[avDeviceDB.AVDevices.IndexOf(node.AVDevice)] = edited;
            ReplaceNode(node, new AVDeviceTreeNode(edited));
        }

        public void DeleteAVDevice(AVDeviceTreeNode node)
        {
            if (ReadOnly) return;
            // Only an explicit Yes deletes. The signals go with the device because they live in
            // its Signals list.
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
            // Writes the device itself. No ReadOnly check is needed because the database is not
            // changed.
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
            // A result that is not Successful shows a warning and adds nothing.
            DeserializationResult<AVDevice> result = GenericXmlSerializer<AVDevice>.FromFile(fileName);
            if (result.Successful) AddDevice(result.Object);
            else ShowMessage(fileName + " is not a device file.", "Import Device", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private AVDeviceTreeNode AddDevice(AVDevice avDevice)
        {
            // Database first, then tree. AddNode selects the new node and raises DataChanged.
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
            // The checks run in order: ReadOnly, a selected device, then an ObvaRo that can
            // capture. Each failure after ReadOnly shows its own message.
            AVDeviceTreeNode deviceNode = SelectedDeviceNode("Add Signal");
            if (deviceNode == null) return;
            IObvaRo3 obvaRo3 = CaptureObvaRo("Add Signal");
            if (obvaRo3 == null) return;
            Cursor.Current = Cursors.WaitCursor;
            // Blocks the UI thread until the capture returns, hence the wait cursor. Null means
            // nothing was received.
            ModulatedSignal signal = obvaRo3.GetModulatedSignal();
            Cursor.Current = Cursors.Default;
            if (signal == null)
            {
                ShowMessage("No signal was captured.", "Add Signal", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            signal.Name = "New Signal";
            // The signal is stored before its properties dialog opens, so Cancel keeps it as New
            // Signal.
            EditSignal(AddSignal(deviceNode, signal));
        }

        public void EditSignal(SignalTreeNode node)
        {
            if (ReadOnly) return;
            // Same copy-then-replace pattern as EditAVDevice, applied to the parent device's
            // Signals list.
            IRPacket edited = Copy(node.Signal);
            if (ShowDialog(new PropertiesDialog(edited)) != DialogResult.OK) return;
            // Signal nodes are only created as children of device nodes, so the cast holds.
            List<IRPacket> signals = ((AVDeviceTreeNode)node.Parent).AVDevice.Signals;
            signals[signals.IndexOf(node.Signal)] = edited;
            ReplaceNode(node, new SignalTreeNode(edited));
        }

        public void DeleteSignal(SignalTreeNode node)
        {
            // Unlike DeleteAVDevice, this asks no confirmation. The signal leaves its device's
            // list, then the tree.
            if (ReadOnly) return;
            ((AVDeviceTreeNode)node.Parent).AVDevice.Signals.Remove(node.Signal);
            node.Remove();
            OnDataChanged();
        }

        public void SignalOutput(SignalTreeNode node)
        {
            // Output works with any ObvaRo at RRIOLocation, not only an IObvaRo3, and ReadOnly
            // does not block it.
            if (RRIOLocation == null)
            {
                ShowMessage("No ObvaRo is selected.", "Output Signal", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The node's signal must be a ModulatedSignal, or the cast throws
            // InvalidCastException.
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
            // A selected signal node does not count; the user must select its device.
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
            // Returns null, after a message, when nothing or a signal node is selected; callers
            // just return on null.
            var deviceNode = SelectedTreeNode as AVDeviceTreeNode;
            if (deviceNode == null) ShowMessage("Please select a device first.", caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return deviceNode;
        }

        private IObvaRo3 CaptureObvaRo(string caption)
        {
            // The location may yield an ObvaRo without capture support. The as-cast turns that
            // into null and the same message.
            IObvaRo3 obvaRo3 = RRIOLocation == null ? null : RRIOLocation.GetObvaRo() as IObvaRo3;
            if (obvaRo3 == null) ShowMessage("No ObvaRo that captures signals is selected.", caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return obvaRo3;
        }

        private SignalTreeNode AddSignal(AVDeviceTreeNode deviceNode, IRPacket signal)
        {
            deviceNode.AVDevice.Signals.Add(signal);
            // Shared by capture and import: adds to the device's list, then adds and selects the
            // child node.
            return AddNode(deviceNode.Nodes, new SignalTreeNode(signal));
        }

        #endregion

        #region Wizard

        public void NewDeviceWizard()
        {
            if (ReadOnly) return;
            IObvaRo3 obvaRo3 = CaptureObvaRo("New Device Wizard");
            if (obvaRo3 == null) return;
            // An empty name list, so the user types the signal names in the wizard's second step.
            var wizard = new DeviceWizard(obvaRo3, "New Device", new string[0]);
            if (ShowDialog(wizard) != DialogResult.OK) return;
            var avDevice = new AVDevice { Name = wizard.DeviceName };
            // Signals arrive in the order the names were listed. Nothing is added on Cancel.
            avDevice.Signals.AddRange(wizard.Signals);
            AddDevice(avDevice);
        }

        /// <summary>
        /// Renames the device and replaces the signals captured again; a new name adds a signal.
        /// </summary>
        public void EditDeviceWizard(AVDeviceTreeNode node)
        {
            if (ReadOnly) return;
            IObvaRo3 obvaRo3 = CaptureObvaRo("Edit Device Wizard");
            if (obvaRo3 == null) return;
            AVDevice avDevice = node.AVDevice;
            // The existing names are prefilled, so clicking straight through captures every signal
            // again.
            var wizard = new DeviceWizard(obvaRo3, avDevice.Name, avDevice.Signals.Select(s => s.Name));
            if (ShowDialog(wizard) != DialogResult.OK) return;
            // The device is changed in place, and only after OK; no copy is taken as in
            // EditAVDevice.
            avDevice.Name = wizard.DeviceName;
            foreach (ModulatedSignal signal in wizard.Signals)
            {
                // Matching is by name and replaces the first match. Unknown names are appended,
                // and signals not listed in the wizard are kept.
                int index = avDevice.Signals.FindIndex(s => s.Name == signal.Name);
                if (index < 0) avDevice.Signals.Add(signal);
                else avDevice.Signals[index] = signal;
            }
            // Rebuilds the device node so that renamed and new signals appear.
            ReplaceNode(node, new AVDeviceTreeNode(avDevice));
        }

        #endregion

        #region Formats

        public void ExportDeviceToRR2(AVDeviceTreeNode node)
        {
            string fileName = ChooseFile(new SaveFileDialog(), TextFilter, node.AVDevice.Name + ".txt");
            if (fileName != null) ExportDeviceToRR2(node, fileName);
        }

        /// <summary>ObvaRo2 signal data: the RR4 lines without repeats and pause.</summary>
        public void ExportDeviceToRR2(AVDeviceTreeNode node, string fileName)
        {
            // Same line format as RR4, but the data block has no repeat count or pause.
            File.WriteAllLines(fileName, Signals(node).Select(s => s.Name + "\t" + ToDataBlock(s, false)));
        }

        public void ExportDeviceToRR4(AVDeviceTreeNode node)
        {
            string fileName = ChooseFile(new SaveFileDialog(), TextFilter, node.AVDevice.Name + ".txt");
            if (fileName != null) ExportDeviceToRR4(node, fileName);
        }

        /// <summary>A line per signal: its name, a tab and its data block in hex.</summary>
        public void ExportDeviceToRR4(AVDeviceTreeNode node, string fileName)
        {
            // Only ModulatedSignal entries are written; Signals skips other kinds.
            File.WriteAllLines(fileName, Signals(node).Select(s => s.Name + "\t" + ToDataBlock(s, true)));
        }

        public void ImportDeviceFromRr4TxtFile()
        {
            string fileName = ChooseFile(new OpenFileDialog(), TextFilter, null);
            if (fileName != null) ImportDeviceFromRr4TxtFile(fileName);
        }

        /// <summary>Adds the signals of an RR4 data file as a device named after the file.</summary>
        public void ImportDeviceFromRr4TxtFile(string fileName)
        {
            if (ReadOnly) return;
            // The device is named after the file and built aside, so one bad line adds nothing at
            // all.
            var avDevice = new AVDevice { Name = Path.GetFileNameWithoutExtension(fileName) };
            try
            {
                // Blank lines are skipped. Every other line must be name, tab, hex; a line with no
                // tab throws IndexOutOfRangeException.
                foreach (string[] parts in File.ReadAllLines(fileName).Where(l => l.Trim().Length > 0).Select(l => l.Split('\t')))
                {
                    // Trim removes stray spaces after the hex; parts beyond the second are
                    // ignored.
                    avDevice.Signals.Add(FromDataBlock(parts[0], parts[1].Trim()));
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                // Bad hex raises FormatException, and a block too short for its fields raises
                // IndexOutOfRangeException or ArgumentException. Other exceptions, such as file
                // errors, are not caught here.
                ShowMessage(fileName + " is not an RR4 data file.", "Import Device", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            AddDevice(avDevice);
        }

        public void ExportDeviceToPronto(AVDeviceTreeNode node)
        {
            string fileName = ChooseFile(new SaveFileDialog(), TextFilter, node.AVDevice.Name + ".txt");
            if (fileName != null) ExportDeviceToPronto(node, fileName);
        }

        /// <summary>
        /// A line per signal: its name and the Pronto words, the durations in carrier cycles.
        /// </summary>
        public void ExportDeviceToPronto(AVDeviceTreeNode node, string fileName)
        {
            var lines = new List<string>();
            foreach (ModulatedSignal signal in Signals(node))
            {
                List<double> durations = Durations(signal).ToList();
                // Pronto pairs each mark with a space, so an odd count is closed with the pause.
                if (durations.Count % 2 == 1) durations.Add(signal.IntraSigPause);
                // The header words are 0 for a learned code, the carrier code, the pair count and
                // an empty repeat part. At 38000 Hz the carrier code is 1000000 / (38000 ×
                // 0.241246) ≈ 109.08, written 006D.
                var words = new List<double> { 0, 1000000 / (signal.ModulationFreq * 0.241246), durations.Count / 2, 0 };
                // Milliseconds become carrier cycles: 0.6 ms at 38000 Hz is 0.6 / 1000 × 38000 =
                // 22.8, written 0017.
                words.AddRange(durations.Select(d => d / 1000 * signal.ModulationFreq));
                // Each word is rounded and printed with at least four hex digits; values above
                // FFFF print longer.
                lines.Add(signal.Name + ": " + string.Join(" ", words.Select(w => ((int)Math.Round(w)).ToString("X4"))));
            }
            File.WriteAllLines(fileName, lines);
        }

        public void BeginExportDeviceToLirc(AVDeviceTreeNode node)
        {
            string fileName = ChooseFile(new SaveFileDialog(), "LIRC files (*.conf)|*.conf|All files (*.*)|*.*", "lircd.conf");
            if (fileName != null) BeginExportDeviceToLirc(node, fileName);
        }

        /// <summary>A lircd.conf of raw codes in µs; frequency and gap are the first signal's.</summary>
        public void BeginExportDeviceToLirc(AVDeviceTreeNode node, string fileName)
        {
            List<ModulatedSignal> signals = Signals(node).ToList();
            // Frequency and gap come from the first signal only; an empty device writes 0 for
            // both.
            var lines = new List<string> { "begin remote", "  name " + node.AVDevice.Name, "  flags RAW_CODES",
                "  frequency " + signals.Select(s => Math.Round(s.ModulationFreq)).FirstOrDefault(),
                "  gap " + signals.Select(s => Microseconds(s.IntraSigPause)).FirstOrDefault(), "  begin raw_codes" };
            foreach (ModulatedSignal signal in signals)
            {
                lines.Add("    name " + signal.Name);
                // One line per signal holds its durations in µs, with marks and spaces
                // alternating.
                lines.Add("      " + string.Join(" ", Durations(signal).Select(Microseconds)));
            }
            lines.AddRange(new[] { "  end raw_codes", "end remote" });
            File.WriteAllLines(fileName, lines);
        }

        public void BeginExportDeviceToIrOutput(AVDeviceTreeNode node)
        {
            // The folder dialog is disposed when done; cancelling exports nothing.
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.Description = "The folder for the signal files of " + node.AVDevice.Name;
                if (dialog.ShowDialog() == DialogResult.OK) BeginExportDeviceToIrOutput(node, dialog.SelectedPath);
            }
        }

        /// <summary>A file per signal in the folder: its carrier, then pulse and space in µs.</summary>
        public void BeginExportDeviceToIrOutput(AVDeviceTreeNode node, string folder)
        {
            foreach (ModulatedSignal signal in Signals(node))
            {
                var lines = new List<string> { "carrier " + Math.Round(signal.ModulationFreq) };
                // Even positions are marks and odd positions spaces: durations 0.6 and 1.2 give
                // pulse 600 and space 1200.
                lines.AddRange(Durations(signal).Select((d, i) => (i % 2 == 0 ? "pulse " : "space ") + Microseconds(d)));
                // File names come from signal names, so signals sharing a name write one file and
                // the later one remains.
                File.WriteAllLines(Path.Combine(folder, signal.Name + ".txt"), lines);
            }
        }

        /// <summary>
        /// Lets the user choose a device of the IR database (setting SignalTree/IrDatabaseUrl) and adds it.
        /// </summary>
        public void ImportDeviceFromWeb()
        {
            if (ReadOnly) return;
            // File names are appended to this address directly, so it must end with a separator.
            string url = Configuration.Provider.GetOrCreateValue("SignalTree", "IrDatabaseUrl",
                "http://www.vendor.example/irdb/").StringValue;
            using (var client = new WebClient())
            {
                // devices.txt lists one device name per line; blank lines are dropped.
                string[] names = client.DownloadString(url + "devices.txt").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                var dialog = new WebImportDialog(names);
                // Nothing is added on Cancel or when no device was chosen.
                if (ShowDialog(dialog) != DialogResult.OK || dialog.SelectedDevice == null) return;
                // The chosen name is URL-escaped, so TV Set fetches TV%20Set.xml. Download and XML
                // errors are not caught here.
                string xml = client.DownloadString(url + Uri.EscapeDataString(dialog.SelectedDevice) + ".xml");
                AddDevice((AVDevice)new XmlSerializer(typeof(AVDevice)).Deserialize(new StringReader(xml)));
            }
        }

        private static IEnumerable<ModulatedSignal> Signals(AVDeviceTreeNode node)
        {
            // Every export goes through this, so signals of other IRPacket kinds are left out.
            return node.AVDevice.Signals.OfType<ModulatedSignal>();
        }

        /// <summary>The signal's mark and space lengths in ms, up to the 0x7F that ends it.</summary>
        private static IEnumerable<double> Durations(ModulatedSignal signal)
        {
            // SigData holds indices into Lengths. With Lengths {0.6, 1.2} and SigData {0, 1, 0,
            // 0x7F}, it yields 0.6, 1.2, 0.6.
            return signal.SigData.TakeWhile(b => b != 0x7F).Select(b => signal.Lengths[b]);
        }

        private static int Microseconds(double ms)
        {
            // Rounds to whole µs: 0.6 ms becomes 600.
            return (int)Math.Round(ms * 1000);
        }

        /// <summary>
        /// Big-endian: u16 Hz; u8 n; n u16 lengths in µs; u16 m; m bytes SigData; then, with
        /// repeats, u8 repeats and u16 pause in ms.
        /// </summary>
        private static string ToDataBlock(ModulatedSignal signal, bool withRepeats)
        {
            // With 38000 Hz and Lengths {0.6, 1.2}, the block begins 9470 02 0258 04B0, followed
            // by the SigData length and bytes.
            var block = new List<byte>();
            AddWord(block, (int)Math.Round(signal.ModulationFreq));
            // Cast to byte, so the count must stay below 256 to read back.
            block.Add((byte)signal.Lengths.Length);
            foreach (double length in signal.Lengths) AddWord(block, Microseconds(length));
            AddWord(block, signal.SigData.Length);
            block.AddRange(signal.SigData);
            if (withRepeats)
            {
                block.Add((byte)signal.NoRepeats);
                AddWord(block, (int)Math.Round(signal.IntraSigPause));
            }
            // BitConverter gives dash-separated uppercase pairs; removing the dashes leaves two
            // hex digits per byte.
            return BitConverter.ToString(block.ToArray()).Replace("-", "");
        }

        private static void AddWord(List<byte> block, int word)
        {
            // High byte first. Only the low 16 bits are kept, so values from 65536 up do not read
            // back.
            block.Add((byte)(word >> 8));
            block.Add((byte)word);
        }

        private static ModulatedSignal FromDataBlock(string name, string hex)
        {
            // Two hex digits per byte. An odd trailing digit is ignored, and a non-hex pair throws
            // FormatException.
            byte[] block = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
            int index = 0;
            // C# evaluates operands left to right, so the first byte read becomes the high byte,
            // matching AddWord.
            Func<int> word = () => block[index++] << 8 | block[index++];
            // Initializer assignments run in order, so the frequency word is read before the
            // length count.
            var signal = new ModulatedSignal { Name = name, ModulationFreq = word(), Lengths = new double[block[index++]] };
            for (int i = 0; i < signal.Lengths.Length; i++) signal.Lengths[i] = word() / 1000.0;
            signal.SigData = new byte[word()];
            Array.Copy(block, index, signal.SigData, 0, signal.SigData.Length);
            index += signal.SigData.Length;
            // Repeats and pause are always read, so only the RR4 layout imports. An RR2 block runs
            // out of bytes and throws IndexOutOfRangeException; trailing extra bytes are ignored.
            signal.NoRepeats = block[index++];
            signal.IntraSigPause = word();
            return signal;
        }

        #endregion

        #region Helpers

        private T AddNode<T>(TreeNodeCollection nodes, T node) where T : TreeNode
        {
            nodes.Add(node);
            // Setting the selection raises AfterSelect, so the selection events fire before
            // DataChanged.
            treeView.SelectedNode = node;
            OnDataChanged();
            return node;
        }

        private void ReplaceNode(TreeNode node, TreeNode replacement)
        {
            // Root device nodes have no parent; they live in treeView.Nodes.
            TreeNodeCollection nodes = node.Parent == null ? treeView.Nodes : node.Parent.Nodes;
            // Inserting at the old index before removing keeps the replacement in the same place.
            nodes.Insert(node.Index, replacement);
            node.Remove();
            treeView.SelectedNode = replacement;
            OnDataChanged();
        }

        private static T Copy<T>(T obj)
        {
            // T and its members must be serializable by XmlSerializer.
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
            // The using disposes the dialog even though the caller created it.
            using (dialog)
            {
                dialog.Filter = filter;
                // RestoreDirectory puts the process's current directory back after the dialog
                // closes.
                dialog.RestoreDirectory = true;
                dialog.FileName = fileName;
                // Null means the user cancelled, and callers then skip the file work.
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
            }
        }

        /// <summary>Shows a dialog of this display modally.</summary>
        protected virtual DialogResult ShowDialog(Form dialog)
        {
            // The dialog is disposed after it closes. DeviceWizard's results are auto-properties
            // and stay readable afterwards. The method is virtual, so a subclass can replace the
            // modal UI.
            using (dialog)
            {
                dialog.Icon = Icon;
                return dialog.ShowDialog(this);
            }
        }

        protected virtual DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // Virtual like ShowDialog; the result is the button pressed.
            return MessageBox.Show(this, text, caption, buttons, icon);
        }

        private void OnDataChanged()
        {
            // Does nothing when there are no subscribers.
            if (DataChanged != null) DataChanged(this, EventArgs.Empty);
        }

        #endregion

        #region Events

        private void TreeViewAfterSelect(object sender, TreeViewEventArgs e)
        {
            // Any node that is not a device node counts as a signal.
            EventHandler handler = e.Node is AVDeviceTreeNode ? AVDeviceSelected : SignalSelected;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private void TreeViewDragEnter(object sender, DragEventArgs e)
        {
            // Forwards the tree's drag events so that drops on it reach the overrides below.
            OnDragEnter(e);
        }

        private void TreeViewDragDrop(object sender, DragEventArgs e)
        {
            OnDragDrop(e);
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            // Only file drops get the Copy effect; other data keeps the default effect.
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
                // Each file is tried first as a whole database. Other files go to
                // ImportDeviceFromXML, which warns when they are not devices either. Database
                // files are ignored when nobody subscribes.
                if (!GenericXmlSerializer<AVDeviceDB>.FromFile(fileName).Successful) ImportDeviceFromXML(fileName);
                else if (AttemptToLoadDatabaseFile != null) AttemptToLoadDatabaseFile(fileName);
            }
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// With HideSelection false, the selected node stays highlighted when the tree loses focus.
        /// </summary>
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
