using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using ObvaRo;
using ObvaRo.AVDeviceMngmt;
using ObvaRo.IR;
using ObvaRo.TormeRio.SignalTree;
using ObvaRo.Util;
using Xunit;

/// <summary>
/// A SignalTreeDisplay whose dialogs are answered by the test instead of shown.
/// </summary>
public class AnsweredSignalTreeDisplay : SignalTreeDisplay {
  public Func<object, DialogResult> Properties = edited => DialogResult.OK;
  public DialogResult Answer = DialogResult.Yes;
  public readonly List<string> Messages = new List<string>();

  protected override DialogResult ShowDialog(Form dialog) {
    return Properties(dialog.Controls.OfType<PropertyGrid>().Single().SelectedObject);
  }

  protected override DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) {
    Messages.Add(text);
    return Answer;
  }

  public TreeView Tree {
    get { return Controls.OfType<TreeView>().Single(); }
  }

  public void Drop(params string[] fileNames) {
    OnDragDrop(new DragEventArgs(new DataObject(DataFormats.FileDrop, fileNames), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
  }
}

public class SignalTreeTests : IDisposable {
  private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
  private readonly AVDeviceDB db = new AVDeviceDB();
  private readonly AnsweredSignalTreeDisplay display = new AnsweredSignalTreeDisplay();
  private int changes;

  public SignalTreeTests() {
    db.AddAVDevice(new AVDevice { Name = "TV", Signals = { Signal("Power", 0, 1, 0, 0x7F), Signal("Mute", 1, 1, 0, 0x7F) } });
    db.AddAVDevice(new AVDevice { Name = "Radio", Signals = { Signal("On", 0, 0, 1, 0x7F) } });
    display.SetComponentState(db);
    display.DataChanged += (sender, e) => changes++;
    display.CreateControl();
  }

  public void Dispose() {
    Environment.SetEnvironmentVariable("OBVARO_SIGNALS", null);
    display.Dispose();
    Directory.Delete(folder, true);
  }

  internal static ModulatedSignal Signal(string name, params byte[] sigData) {
    return new ModulatedSignal { Name = name, ModulationFreq = 38000, Lengths = new[] { 0.5, 1.5 }, SigData = sigData, NoRepeats = 1, IntraSigPause = 40 };
  }

  private static string Xml<T>(T obj) {
    var writer = new StringWriter();
    new XmlSerializer(typeof(T)).Serialize(writer, obj);
    return writer.ToString();
  }

  private AVDeviceTreeNode DeviceNode(string name) {
    return display.Tree.Nodes.OfType<AVDeviceTreeNode>().First(n => n.Text == name);
  }

  [Fact]
  public void DevicesAndSignalsAppearAsNodesAndSelectingOneRaisesItsEvent() {
    Assert.Equal(new[] { "TV", "Radio" }, display.Tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
    Assert.Equal(new[] { "Power", "Mute" }, DeviceNode("TV").Nodes.OfType<SignalTreeNode>().Select(n => n.Signal.Name));

    var selected = new List<string>();
    display.AVDeviceSelected += (sender, e) => selected.Add("device " + display.SelectedTreeNode.Text);
    display.SignalSelected += (sender, e) => selected.Add("signal " + display.SelectedTreeNode.Text);
    display.Tree.SelectedNode = DeviceNode("Radio");
    display.Tree.SelectedNode = DeviceNode("TV").Nodes[1];
    Assert.Equal(new[] { "device Radio", "signal Mute" }, selected);
  }

  [Fact]
  public void AddingEditingAndDeletingChangeTheDatabaseAndRaiseDataChanged() {
    display.Properties = edited => { ((AVDevice)edited).Name = "Amp"; return DialogResult.OK; };
    display.AddAVDevice();
    Assert.Equal(new[] { "TV", "Radio", "Amp" }, db.AVDevices.Select(d => d.Name));

    display.Properties = edited => { ((AVDevice)edited).Name = "Lost"; return DialogResult.Cancel; };
    display.EditAVDevice(DeviceNode("TV"));
    display.Properties = edited => { ((IRPacket)edited).Name = "Standby"; return DialogResult.OK; };
    display.EditSignal((SignalTreeNode)DeviceNode("TV").Nodes[0]);
    Assert.Equal("TV", db.AVDevices[0].Name);
    Assert.Equal(new[] { "Standby", "Mute" }, db.AVDevices[0].Signals.Select(s => s.Name));
    Assert.Equal("Standby", DeviceNode("TV").Nodes[0].Text);

    display.DeleteSignal((SignalTreeNode)DeviceNode("TV").Nodes[1]);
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
    display.ImportDeviceFromXML(deviceFile);
    Assert.Equal(Xml(db.AVDevices[0]), Xml(db.AVDevices[2]));
    Assert.Equal(3, display.Tree.Nodes.Count);

    display.ExportSignal((SignalTreeNode)DeviceNode("TV").Nodes[0], signalFile);
    display.Tree.SelectedNode = DeviceNode("Radio");
    display.ImportSignal(signalFile);
    Assert.Equal(Xml(db.AVDevices[0].Signals[0]), Xml(db.AVDevices[1].Signals[1]));

    // A signal file is no device file, and a device file no signal file.
    display.ImportDeviceFromXML(signalFile);
    display.ImportSignal(deviceFile);
    Assert.Equal(2, display.Messages.Count);
    Assert.Equal(3, db.AVDevices.Count);
    Assert.Equal(2, db.AVDevices[1].Signals.Count);
  }

  [Fact]
  public void CapturedSignalLandsInTheSelectedDevice() {
    string signals = Path.Combine(folder, "signals.xml");
    GenericXmlSerializer<AVDevice>.ToFile(new AVDevice { Name = "Remote", Signals = { Signal("Play", 1, 0, 1, 0x7F) } }, signals);
    Environment.SetEnvironmentVariable("OBVARO_SIGNALS", signals);
    display.RRIOLocation = new LocationInfo("Desk", LocationInfo.ObvaRoType.ObvaRo3);
    display.Tree.SelectedNode = DeviceNode("Radio");
    display.Properties = edited => { ((IRPacket)edited).Name = "Play"; return DialogResult.OK; };
    display.AddSignal();
    var captured = (ModulatedSignal)db.AVDevices[1].Signals[1];
    Assert.Equal("Play", captured.Name);
    Assert.Equal(new byte[] { 1, 0, 1, 0x7F }, captured.SigData);
    Assert.Equal("Play", DeviceNode("Radio").Nodes[1].Text);
  }

  [Fact]
  public void WithoutADeviceOrACaptureNothingChanges() {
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
    display.Drop(dbFile, deviceFile);
    Assert.Equal(new[] { dbFile }, offered);
    Assert.Equal(new[] { "TV", "Radio", "Radio" }, db.AVDevices.Select(d => d.Name));
  }
}
