/*
 * Tests the signal tree control against a database holding TV (Power, Mute) and Radio (On). A
 * subclass answers the control's dialogs and message boxes from delegates instead of showing them.
 * The tests call its add, edit, delete, import, export, capture and wizard commands. They then
 * compare the database, the tree nodes, the collected messages and the number of DataChanged
 * events. Devices and signals are compared by their XmlSerializer output. Capture tests point
 * OBVARO_SIGNALS at a file of signals; Dispose clears it, disposes the control and deletes the
 * temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using ObvaRo;
using ObvaRo.AVDeviceMngmt;
using ObvaRo.Config;
using ObvaRo.IR;
using ObvaRo.TormeRio.SignalTree;
using ObvaRo.Util;
using Xunit;

/// <summary>
/// A SignalTreeDisplay whose dialogs are answered by the test instead of shown.
/// </summary>
public class AnsweredSignalTreeDisplay : SignalTreeDisplay {
  /// <summary>
  /// Answers any dialog that holds a PropertyGrid. It receives the object being edited, so a test
  /// can change it before returning OK or Cancel.
  /// </summary>
  public Func<object, DialogResult> Properties = edited => DialogResult.OK;
  /// <summary>
  /// Answers every dialog without a property grid, and by default returns Cancel.
  /// </summary>
  public Func<Form, DialogResult> Dialog = dialog => DialogResult.Cancel;
  /// <summary>
  /// Returned by every message box; the message texts are collected in Messages.
  /// </summary>
  public DialogResult Answer = DialogResult.Yes;
  public readonly List<string> Messages = new List<string>();

  /// <summary>
  /// The dialog is disposed after it is answered, whichever delegate handled it.
  /// </summary>
  protected override DialogResult ShowDialog(Form dialog) {
    using (dialog) {
      PropertyGrid grid = dialog.Controls.OfType<PropertyGrid>().SingleOrDefault();
      return grid != null ? Properties(grid.SelectedObject) : Dialog(dialog);
    }
  }

  protected override DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) {
    Messages.Add(text);
    return Answer;
  }

  public TreeView Tree {
    get { return Controls.OfType<TreeView>().Single(); }
  }

  /// <summary>
  /// Raises the drop handler directly with the names in FileDrop format, as dragging files onto the
  /// control would.
  /// </summary>
  public void Drop(params string[] fileNames) {
    OnDragDrop(new DragEventArgs(new DataObject(DataFormats.FileDrop, fileNames), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
  }
}

public class SignalTreeTests : IDisposable {
  private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
  private readonly AVDeviceDB db = new AVDeviceDB();
  private readonly AnsweredSignalTreeDisplay display = new AnsweredSignalTreeDisplay();
  /// <summary>
  /// Counts DataChanged events; the tests that must not alter the database assert that it stays 0.
  /// </summary>
  private int changes;

  public SignalTreeTests() {
    db.AddAVDevice(new AVDevice { Name = "TV", Signals = { Signal("Power", 0, 1, 0, 0x7F), Signal("Mute", 1, 1, 0, 0x7F) } });
    db.AddAVDevice(new AVDevice { Name = "Radio", Signals = { Signal("On", 0, 0, 1, 0x7F) } });
    display.SetComponentState(db);
    display.DataChanged += (sender, e) => changes++;
    // Creates the control's handle, so the control and its tree exist as they would on screen.
    display.CreateControl();
  }

  public void Dispose() {
    Environment.SetEnvironmentVariable("OBVARO_SIGNALS", null);
    display.Dispose();
    Directory.Delete(folder, true);
  }

  /// <summary>
  /// Builds a 38000 Hz signal with Lengths of 0.5 and 1.5, one repeat and a pause of 40. The
  /// exports show each SigData byte before the last one picking a length. For example, Power's
  /// 0,1,0 becomes 500 1500 500 µs.
  /// </summary>
  internal static ModulatedSignal Signal(string name, params byte[] sigData) {
    return new ModulatedSignal { Name = name, ModulationFreq = 38000, Lengths = new[] { 0.5, 1.5 }, SigData = sigData, NoRepeats = 1, IntraSigPause = 40 };
  }

  /// <summary>
  /// Serializing both sides lets tests compare objects by content rather than by reference.
  /// </summary>
  internal static string Xml<T>(T obj) {
    var writer = new StringWriter();
    new XmlSerializer(typeof(T)).Serialize(writer, obj);
    return writer.ToString();
  }

  private AVDeviceTreeNode DeviceNode(string name) {
    // Returns the first top-level node with that text. After an import, two nodes can share a
    // name, and the earlier one wins.
    return display.Tree.Nodes.OfType<AVDeviceTreeNode>().First(n => n.Text == name);
  }

  [Fact]
  public void DevicesAndSignalsAppearAsNodesAndSelectingOneRaisesItsEvent() {
    Assert.Equal(new[] { "TV", "Radio" }, display.Tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
    Assert.Equal(new[] { "Power", "Mute" }, DeviceNode("TV").Nodes.OfType<SignalTreeNode>().Select(n => n.Signal.Name));

    var selected = new List<string>();
    display.AVDeviceSelected += (sender, e) => selected.Add("device " + display.SelectedTreeNode.Text);
    display.SignalSelected += (sender, e) => selected.Add("signal " + display.SelectedTreeNode.Text);
    // Each selection raises the device or signal event matching the selected node's type.
    display.Tree.SelectedNode = DeviceNode("Radio");
    display.Tree.SelectedNode = DeviceNode("TV").Nodes[1];
    Assert.Equal(new[] { "device Radio", "signal Mute" }, selected);
  }

  [Fact]
  public void AddingEditingAndDeletingChangeTheDatabaseAndRaiseDataChanged() {
    // The Properties delegate stands in for the user editing the new device in the property grid.
    display.Properties = edited => { ((AVDevice)edited).Name = "Amp"; return DialogResult.OK; };
    display.AddAVDevice();
    Assert.Equal(new[] { "TV", "Radio", "Amp" }, db.AVDevices.Select(d => d.Name));

    // This rename is answered with Cancel and must not reach the database or the tree.
    display.Properties = edited => { ((AVDevice)edited).Name = "Lost"; return DialogResult.Cancel; };
    display.EditAVDevice(DeviceNode("TV"));
    display.Properties = edited => { ((IRPacket)edited).Name = "Standby"; return DialogResult.OK; };
    display.EditSignal((SignalTreeNode)DeviceNode("TV").Nodes[0]);
    Assert.Equal("TV", db.AVDevices[0].Name);
    Assert.Equal(new[] { "Standby", "Mute" }, db.AVDevices[0].Signals.Select(s => s.Name));
    Assert.Equal("Standby", DeviceNode("TV").Nodes[0].Text);

    display.DeleteSignal((SignalTreeNode)DeviceNode("TV").Nodes[1]);
    // Answering No to the confirmation keeps Radio.
    display.Answer = DialogResult.No;
    display.DeleteAVDevice(DeviceNode("Radio"));
    display.Answer = DialogResult.Yes;
    display.DeleteAVDevice(DeviceNode("Amp"));
    Assert.Equal(new[] { "TV", "Radio" }, db.AVDevices.Select(d => d.Name));
    Assert.Equal(new[] { "Standby" }, db.AVDevices[0].Signals.Select(s => s.Name));
    Assert.Equal(new[] { "TV", "Radio" }, display.Tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
    Assert.Equal(5, changes);
  }

  [Fact]
  public void ReadOnlyLeavesTheDatabaseAsItIs() {
    // With ReadOnly set, add and delete leave both devices and raise no DataChanged.
    display.ReadOnly = true;
    display.AddAVDevice();
    display.DeleteAVDevice(DeviceNode("TV"));
    Assert.Equal(2, db.AVDevices.Count);
    Assert.Equal(0, changes);
  }

  [Fact]
  public void ExportedDeviceAndSignalImportAgainEqual() {
    string deviceFile = Path.Combine(folder, "TV.xml"), signalFile = Path.Combine(folder, "Power.xml");
    display.ExportDeviceToXML(DeviceNode("TV"), deviceFile);
    // Re-importing appends the device as a third entry with its own tree node.
    display.ImportDeviceFromXML(deviceFile);
    Assert.Equal(Xml(db.AVDevices[0]), Xml(db.AVDevices[2]));
    Assert.Equal(3, display.Tree.Nodes.Count);

    display.ExportSignal((SignalTreeNode)DeviceNode("TV").Nodes[0], signalFile);
    // ImportSignal adds to the selected device, so Power becomes Radio's second signal.
    display.Tree.SelectedNode = DeviceNode("Radio");
    display.ImportSignal(signalFile);
    Assert.Equal(Xml(db.AVDevices[0].Signals[0]), Xml(db.AVDevices[1].Signals[1]));

    // A signal file is no device file, and a device file no signal file.
    display.ImportDeviceFromXML(signalFile);
    display.ImportSignal(deviceFile);
    // Each mismatched file adds one message and leaves the device and signal counts from the valid
    // imports.
    Assert.Equal(2, display.Messages.Count);
    Assert.Equal(3, db.AVDevices.Count);
    Assert.Equal(2, db.AVDevices[1].Signals.Count);
  }

  [Fact]
  public void CapturedSignalLandsInTheSelectedDevice() {
    string signals = Path.Combine(folder, "signals.xml");
    // The capture for Desk yields Play's data from this file, as the SigData assertion below
    // shows.
    GenericXmlSerializer<AVDevice>.ToFile(new AVDevice { Name = "Remote", Signals = { Signal("Play", 1, 0, 1, 0x7F) } }, signals);
    Environment.SetEnvironmentVariable("OBVARO_SIGNALS", signals);
    display.RRIOLocation = new LocationInfo("Desk", LocationInfo.ObvaRoType.ObvaRo3);
    display.Tree.SelectedNode = DeviceNode("Radio");
    display.Properties = edited => { ((IRPacket)edited).Name = "Play"; return DialogResult.OK; };
    // AddSignal captures into the selected device and then opens the property dialog, where the
    // name is set.
    display.AddSignal();
    var captured = (ModulatedSignal)db.AVDevices[1].Signals[1];
    Assert.Equal("Play", captured.Name);
    Assert.Equal(new byte[] { 1, 0, 1, 0x7F }, captured.SigData);
    Assert.Equal("Play", DeviceNode("Radio").Nodes[1].Text);
  }

  [Fact]
  public void WithoutADeviceOrACaptureNothingChanges() {
    // The three calls fail in order: first with no capture location, then a capture with a timeout
    // of 10 and no signal file, then a signal node selected instead of a device.
    display.Tree.SelectedNode = DeviceNode("Radio");
    display.AddSignal();
    Environment.SetEnvironmentVariable("OBVARO_SIGNALS", null);
    display.RRIOLocation = new LocationInfo("Desk", LocationInfo.ObvaRoType.ObvaRo3);
    ((ObvaRo.ObvaRo3.IObvaRo3)display.RRIOLocation.GetObvaRo()).CaptureTimeout = 10;
    display.AddSignal();
    display.Tree.SelectedNode = DeviceNode("Radio").Nodes[0];
    display.AddSignal();
    Assert.Equal(new[] { "No ObvaRo that captures signals is selected.", "No signal was captured.", "Please select a device first." }, display.Messages);
    Assert.Single(db.AVDevices[1].Signals);
    Assert.Equal(0, changes);
  }

  [Fact]
  public void SignalOutputReachesTheDevicesOutput() {
    TextWriter console = Console.Out;
    var output = new StringWriter();
    // Console.Out is restored in finally, so a failure here does not leave later tests writing
    // into this StringWriter.
    Console.SetOut(output);
    try {
      display.RRIOLocation = new LocationInfo("Rack", LocationInfo.ObvaRoType.ObvaRo4MKIII);
      display.SignalOutput((SignalTreeNode)DeviceNode("TV").Nodes[1]);
    } finally {
      Console.SetOut(console);
    }
    Assert.StartsWith("Rack (ObvaRo4MKIII) output: Mute, 38000 Hz, 4 bytes", output.ToString());
  }

  [Fact]
  public void DroppedDatabaseFileIsOfferedAndDroppedDeviceFileImported() {
    string dbFile = Path.Combine(folder, "db.xml"), deviceFile = Path.Combine(folder, "Radio.xml");
    GenericXmlSerializer<AVDeviceDB>.ToFile(db, dbFile);
    display.ExportDeviceToXML(DeviceNode("Radio"), deviceFile);
    var offered = new List<string>();
    display.AttemptToLoadDatabaseFile += offered.Add;
    // The database file is passed to AttemptToLoadDatabaseFile, not loaded. The device file is
    // imported, which adds a second Radio.
    display.Drop(dbFile, deviceFile);
    Assert.Equal(new[] { dbFile }, offered);
    Assert.Equal(new[] { "TV", "Radio", "Radio" }, db.AVDevices.Select(d => d.Name));
  }

  [Fact]
  public void DataBlockExportsLayOutTheSignalsAndTheRr4ImportReadsThemAgain() {
    string rr2File = Path.Combine(folder, "rr2.txt"), rr4File = Path.Combine(folder, "TV RR4.txt");
    display.ExportDeviceToRR2(DeviceNode("TV"), rr2File);
    display.ExportDeviceToRR4(DeviceNode("TV"), rr4File);
    // 38000 Hz, 2 lengths of 500 and 1500 µs, 4 bytes of SigData[, 1 repeat, 40 ms pause].
    Assert.Equal(new[] { "Power\t94700201F405DC00040001007F", "Mute\t94700201F405DC00040101007F" }, File.ReadAllLines(rr2File));
    // The RR4 line is the RR2 line followed by the repeats and the pause.
    Assert.Equal("Power\t94700201F405DC00040001007F010028", File.ReadAllLines(rr4File)[0]);

    // The imported device is named after the file without its extension, "TV RR4", and its signals
    // serialize the same as TV's.
    display.ImportDeviceFromRr4TxtFile(rr4File);
    Assert.Equal("TV RR4", db.AVDevices[2].Name);
    Assert.Equal(db.AVDevices[0].Signals.Select(Xml), db.AVDevices[2].Signals.Select(Xml));

    // RR2 lines lack the repeats and pause.
    display.ImportDeviceFromRr4TxtFile(rr2File);
    // The rejected file adds one message and no device.
    Assert.Equal(new[] { rr2File + " is not an RR4 data file." }, display.Messages);
    Assert.Equal(3, db.AVDevices.Count);
  }

  [Fact]
  public void ProntoExportCountsCarrierCyclesAndEndsAnOddCountWithThePause() {
    string file = Path.Combine(folder, "pronto.txt");
    display.ExportDeviceToPronto(DeviceNode("TV"), file);
    // 109 = 1000000 / (38000 × 0.241246); 19, 57 and 1520 cycles are 0.5, 1.5 and 40 ms.
    Assert.Equal(new[] { "Power: 0000 006D 0002 0000 0013 0039 0013 05F0", "Mute: 0000 006D 0002 0000 0039 0039 0013 05F0" },
      File.ReadAllLines(file));
  }

  [Fact]
  public void LircAndIrOutputExportsGiveTheDurationsInMicroseconds() {
    string file = Path.Combine(folder, "lircd.conf");
    display.BeginExportDeviceToLirc(DeviceNode("TV"), file);
    // gap 40000 is the 40 ms pause in microseconds. Each raw code lists a signal's durations, so
    // Mute's 1,1,0 gives 1500 1500 500.
    Assert.Equal(new[] { "begin remote", "  name TV", "  flags RAW_CODES", "  frequency 38000", "  gap 40000", "  begin raw_codes",
      "    name Power", "      500 1500 500", "    name Mute", "      1500 1500 500", "  end raw_codes", "end remote" }, File.ReadAllLines(file));

    // Writes one file per signal into the folder, named after the signal. Each file has a carrier
    // line, then alternating pulse and space lines.
    display.BeginExportDeviceToIrOutput(DeviceNode("TV"), folder);
    Assert.Equal(new[] { "carrier 38000", "pulse 1500", "space 1500", "pulse 500" }, File.ReadAllLines(Path.Combine(folder, "Mute.txt")));
    Assert.True(File.Exists(Path.Combine(folder, "Power.txt")));
  }

  [Fact]
  public void WebImportAddsTheChosenDevice() {
    var projector = new AVDevice { Name = "Projector", Signals = { Signal("Lamp", 0, 1, 0x7F) } };
    var pages = new Dictionary<string, string> { { "irdb/devices.txt", "Amp\r\nProjector\r\n" }, { "irdb/Projector.xml", Xml(projector) } };
    using (var server = new LocalWebServer(pages)) {
      // Points the import at the local server. The import fetches devices.txt for the list of
      // names, then the chosen name plus ".xml".
      Configuration.Provider.GetOrCreateValue("SignalTree", "IrDatabaseUrl", "").Value = server.Url + "irdb/";
      var offered = new List<string>();
      // The list dialog is answered by recording its items and choosing Projector.
      display.Dialog = dialog => {
        ListBox list = dialog.Controls.OfType<ListBox>().Single();
        offered.AddRange(list.Items.Cast<string>());
        list.SelectedItem = "Projector";
        return DialogResult.OK;
      };
      display.ImportDeviceFromWeb();
      Assert.Equal(new[] { "Amp", "Projector" }, offered);
      Assert.Equal(Xml(projector), Xml(db.AVDevices[2]));
      // The imported device also becomes the selected node.
      Assert.Equal("Projector", display.SelectedTreeNode.Text);
    }
  }

  /// <summary>Answers the wizard: the device's name, its signals' names, then a click per capture.</summary>
  private Func<Form, DialogResult> Wizard(string deviceName, params string[] signalNames) {
    return wizard => {
      // Shown because PerformClick does nothing on a button that cannot be selected.
      wizard.Show();
      Button next = (Button)wizard.Controls["nextButton"];
      wizard.Controls["nameTextBox"].Text = deviceName;
      next.PerformClick();
      ((TextBox)wizard.Controls["signalNamesTextBox"]).Lines = signalNames;
      // After the names are entered, Next is clicked signalNames.Length + 1 times: three times for
      // two names. The method then returns whatever DialogResult the wizard set.
      for (int i = 0; i <= signalNames.Length; i++) next.PerformClick();
      return wizard.DialogResult;
    };
  }

  [Fact]
  public void WizardCapturesANewDeviceAndEditsOne() {
    string signals = Path.Combine(folder, "signals.xml");
    GenericXmlSerializer<AVDevice>.ToFile(new AVDevice { Name = "Remote", Signals = { Signal("a", 1, 0, 1, 0x7F), Signal("b", 0, 1, 1, 0x7F) } }, signals);
    // Captures cycle through a and b, so Play gets a's data and Stop gets b's.
    Environment.SetEnvironmentVariable("OBVARO_SIGNALS", signals);
    display.RRIOLocation = new LocationInfo("Desk", LocationInfo.ObvaRoType.ObvaRo3);
    display.Dialog = Wizard("Player", "Play", "Stop");
    display.NewDeviceWizard();
    Assert.Equal("Player", db.AVDevices[2].Name);
    Assert.Equal(new[] { "Play", "Stop" }, db.AVDevices[2].Signals.Select(s => s.Name));
    Assert.Equal(new byte[] { 0, 1, 1, 0x7F }, ((ModulatedSignal)db.AVDevices[2].Signals[1]).SigData);
    Assert.Equal(new[] { "Play", "Stop" }, DeviceNode("Player").Nodes.Cast<TreeNode>().Select(n => n.Text));

    // Mute is captured again (the next signal cycles back to the first), Power stays, Eject is new.
    display.Dialog = Wizard("Television", "Mute", "Eject");
    // Editing renames TV and replaces Mute's data with a's 1,0,1 bytes. It keeps Power and appends
    // Eject, so no device is added.
    display.EditDeviceWizard(DeviceNode("TV"));
    Assert.Equal(3, db.AVDevices.Count);
    Assert.Equal("Television", db.AVDevices[0].Name);
    Assert.Equal(new[] { "Power", "Mute", "Eject" }, db.AVDevices[0].Signals.Select(s => s.Name));
    Assert.Equal(new byte[] { 1, 0, 1, 0x7F }, ((ModulatedSignal)db.AVDevices[0].Signals[1]).SigData);
    Assert.Equal("Television", display.Tree.Nodes[0].Text);
  }

  [Fact]
  public void WizardWithoutCaptureDeviceOrCancelledChangesNothing() {
    // Without an RRIOLocation, the new-device wizard stops with a message, and the cancelled edit
    // wizard adds none.
    display.NewDeviceWizard();
    display.RRIOLocation = new LocationInfo("Desk", LocationInfo.ObvaRoType.ObvaRo3);
    display.Dialog = wizard => DialogResult.Cancel;
    display.EditDeviceWizard(DeviceNode("TV"));
    Assert.Equal(new[] { "No ObvaRo that captures signals is selected." }, display.Messages);
    Assert.Equal("TV", db.AVDevices[0].Name);
    Assert.Equal(2, db.AVDevices.Count);
    Assert.Equal(0, changes);
  }
}
