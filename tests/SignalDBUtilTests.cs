/*
 * Tests the SignalDBUtil window through a subclass that exposes its protected members and clicks
 * its menus by index. The tests then check the loaded database, the current file name, the stored
 * configuration and the decode window's output. The test constructor writes a two-signal file into
 * a fresh temporary folder and sets two environment variables before creating the window. Dispose
 * closes the window, clears the variables and deletes the folder, and so does the same for every
 * test.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ObvaRo;
using ObvaRo.AVDeviceMngmt;
using ObvaRo.Config;
using ObvaRo.ObvaRo3;
using ObvaRo.SignalDBUtil;
using ObvaRo.TormeRio;
using ObvaRo.Util;
using Xunit;

/// <summary>
/// SignalDBUtil with its protected members open to the tests; menus are clicked as a user would.
/// </summary>
public class TestedSignalDBUtil : SignalDBUtil {
  public AVDeviceDB Database { get { return avDeviceDB; } }
  public string FileName { get { return fileName; } set { fileName = value; } }
  public DecodeForm Decoder { get { return decodeForm; } }
  public TextWriter Log { set { logOut = value; } }

  /// <summary>
  /// Walks the menu tree one level per argument: Item(2, 0) is the first entry under the third
  /// top-level menu. A path ending on the top-level Menu itself would fail the cast.
  /// </summary>
  public MenuItem Item(params int[] path) {
    Menu menu = Menu;
    foreach (int index in path) menu = menu.MenuItems[index];
    return (MenuItem)menu;
  }

  /// <summary>
  /// The new modifier hides the protected base methods behind public ones, so the tests can call
  /// them directly.
  /// </summary>
  public new void Save(string fName, bool fileSelector) { base.Save(fName, fileSelector); }
  public new void OpenFile(string fName) { base.OpenFile(fName); }
  public new void SetProgramState(AVDeviceDB db) { base.SetProgramState(db); }

  /// <summary>
  /// Detaches the window's handlers from the static application and AppDomain events before
  /// disposing. The tests create several windows in one process, and static events would keep each
  /// of them referenced. The decode form is disposed too, when one was opened.
  /// </summary>
  protected override void Dispose(bool disposing) {
    Application.ThreadException -= ApplicationThreadException;
    AppDomain.CurrentDomain.UnhandledException -= CurrentDomainUnhandledException;
    if (decodeForm != null) decodeForm.Dispose();
    base.Dispose(disposing);
  }
}

public class SignalDBUtilTests : IDisposable {
  /// <summary>
  /// Positions of top-level menus, so reordering the main menu changes which item each test clicks.
  /// </summary>
  private const int File = 0, View = 2, Settings = 4;
  /// <summary>
  /// A folder unique to this test instance, so repeated or parallel runs do not share files;
  /// Dispose deletes it with its contents.
  /// </summary>
  private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
  private readonly AVDeviceDB db = new AVDeviceDB();
  private TestedSignalDBUtil util;

  public SignalDBUtilTests() {
    db.AddAVDevice(new AVDevice { Name = "TV", Signals = { SignalTreeTests.Signal("Power", 0, 1, 0, 0x7F) } });
    string signals = Path.Combine(folder, "signals.xml");
    GenericXmlSerializer<AVDevice>.ToFile(new AVDevice { Signals = { SignalTreeTests.Signal("Power", 0, 1, 0, 0x7F), SignalTreeTests.Signal("Eject", 1, 1, 1, 0x7F) } }, signals);
    // Both variables are set before the window is created and are cleared again in Dispose.
    Environment.SetEnvironmentVariable("OBVARO_DEVICES", "ObvaRo3=Desk");
    Environment.SetEnvironmentVariable("OBVARO_SIGNALS", signals);
    util = new TestedSignalDBUtil();
  }

  public void Dispose() {
    util.Dispose();
    Environment.SetEnvironmentVariable("OBVARO_DEVICES", null);
    Environment.SetEnvironmentVariable("OBVARO_SIGNALS", null);
    Directory.Delete(folder, true);
  }

  /// <summary>Opens the decode window and waits for its first lines from the simulated device.</summary>
  private string[] DecodedLines(int count) {
    // Opens the decode window from the first View item.
    util.Item(View, 0).PerformClick();
    RichTextBox output = util.Decoder.Controls.OfType<RichTextBox>().Single();
    // DoEvents lets the form handle the device's input on this thread. The loop waits until there
    // are more than count lines, or for ten seconds.
    for (DateTime end = DateTime.Now.AddSeconds(10); output.Lines.Length <= count && DateTime.Now < end; ) Application.DoEvents();
    // Take(count) keeps the first count lines, and the regex strips a leading "[hh:mm:ss] " stamp
    // from each.
    return output.Lines.Take(count).Select(line => Regex.Replace(line, @"^\[\d\d:\d\d:\d\d\] ", "")).ToArray();
  }

  [Fact]
  public void NewGivesOneDeviceAndTheNextFreeFileName() {
    util.FileName = Path.Combine(folder, "db.xml");
    // An empty file already holding the default name makes New choose the "-[1]" name checked
    // below.
    System.IO.File.WriteAllText(Path.Combine(folder, "NewAvDeviceDB.xml"), "");
    util.Item(File, 0).PerformClick();
    Assert.Equal(new[] { "New Device" }, util.Database.AVDevices.Select(d => d.Name));
    Assert.Equal(Path.Combine(folder, "NewAvDeviceDB-[1].xml"), util.FileName);
  }

  [Fact]
  public void SavedDatabaseOpensAgainAndIsTheLastFile() {
    string file = Path.Combine(folder, "db.xml");
    util.SetProgramState(db);
    util.FileName = file;
    util.Save(null, false);
    string copy = Path.Combine(folder, "copy.xml");
    // Opening a copy rather than the saved file shows that FileName and the LastFile setting
    // follow the file opened.
    System.IO.File.Copy(file, copy);
    util.SetProgramState(new AVDeviceDB());
    util.OpenFile(copy);
    Assert.Equal(SignalTreeTests.Xml(db), SignalTreeTests.Xml(util.Database));
    Assert.Equal(copy, util.FileName);
    Assert.Equal(copy, Configuration.Provider.GetOrCreateValue("SignalDBUtil", "LastFile", "").StringValue);
  }

  [Fact]
  public void LoadLastFileSettingPersistsAndReopensTheLastFileAtStart() {
    string file = Path.Combine(folder, "db.xml");
    util.SetProgramState(db);
    util.FileName = file;
    util.Save(null, false);
    // Toggles the first Settings item, then recreates the window, so the checked state and the
    // reload must come from stored configuration.
    util.Item(Settings, 0).PerformClick();
    util.Dispose();
    util = new TestedSignalDBUtil();
    Assert.True(util.Item(Settings, 0).Checked);
    Assert.Equal(SignalTreeTests.Xml(db), SignalTreeTests.Xml(util.Database));

    // Toggling the item off again means the next window starts with an empty database.
    util.Item(Settings, 0).PerformClick();
    util.Dispose();
    util = new TestedSignalDBUtil();
    Assert.False(util.Item(Settings, 0).Checked);
    Assert.Empty(util.Database.AVDevices);
  }

  [Fact]
  public void DecodeWindowNamesSignalsOfTheDatabaseAndNoOthers() {
    IObvaRo3 desk = (IObvaRo3)RRUtil.FindRedRats()[0].GetObvaRo();
    // Without a database, the form prints nothing after the signal label.
    using (var undecoded = new DecodeForm(desk, null)) {
      undecoded.RCSignalDataIn(desk, new SignalEventArgs(SignalEventAction.DATA_READY, null, SignalTreeTests.Signal("Power", 0, 1, 0, 0x7F)));
      Assert.EndsWith("] RR3 (Desk): Input RC signal: ", undecoded.Controls.OfType<RichTextBox>().Single().Lines[0]);
    }
    util.SetProgramState(db);
    // Power is named with its device. The signal file's second signal, Eject, is not in the
    // database and is printed with an empty name.
    Assert.Equal(new[] { "RR3 (Desk): Input RC signal: TV: Power (4)", "RR3 (Desk): Input RC signal:  (4)" }, DecodedLines(2));
  }

  [Fact]
  public void DebugOutputStaysOnForADatabaseOpenedLaterAndLogsEachDecode() {
    var log = new StringWriter();
    util.Log = log;
    // The debug item is ticked before SetProgramState, so the setting must survive a database set
    // later.
    util.Item(File, 6, 0).Checked = true;
    util.SetProgramState(db);
    DecodedLines(1);
    Assert.Matches(@"^\d\d:\d\d:\d\d Decoded signal of 3 durations: TV: Power", log.ToString());
  }

  [Fact]
  public void CaptureParametersAreWrittenOnOkAndLeftOnCancel() {
    IObvaRo3 desk = (IObvaRo3)RRUtil.FindRedRats()[0].GetObvaRo();
    // Cancel runs first, so the unchanged timeout is checked before OK writes 2000 to the same
    // device.
    foreach (string button in new[] { "cancelButton", "okButton" }) {
      using (var dialog = new RR3CaptureParamsDialog(desk)) {
        dialog.Show();
        dialog.Controls.OfType<NumericUpDown>().Single().Value = 2000;
        dialog.Controls.OfType<Button>().Single(b => b.Name == button).PerformClick();
      }
      // 5000 is the timeout the device has before any dialog is accepted.
      Assert.Equal(button == "okButton" ? 2000 : 5000, desk.CaptureTimeout);
    }
  }
}
