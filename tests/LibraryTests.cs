/*
 * Tests the update search against a LocalWebServer built from a map of file names to page texts,
 * after pointing the stored SoftwareUpdate ServerUrl setting at it. They also drive the LED and
 * power level controls by clicking a port button and moving the track bar, then check the event
 * arguments those controls raise. Parallel test runs are turned off, since two tests write the
 * same stored setting and one inspects the process-wide Application.OpenForms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ObvaRo;
using ObvaRo.Config;
using ObvaRo.ObvaRo4;
using ObvaRo.TormeRio.ObvaRo4;
using ObvaRo.TormeRio.SoftwareUpdate;
using Xunit;
using CustomMessageBox = ObvaRo.TormeRio.CustomMessageBox.CustomMessageBox;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LibraryTests {
  [Fact]
  public void CustomMessageBoxFindsEachEmbeddedIcon() {
    foreach (CustomMessageBox.Icon icon in Enum.GetValues(typeof(CustomMessageBox.Icon))) {
      Assert.NotNull(CustomMessageBox.GetIcon(icon));
    }
  }

  [Fact]
  public void UpdateSearchAtStartupReturnsWithoutADialogWhenUpToDate() {
    // The page reports the entry assembly's own version, which is also what
    // HostAppWrapper.GetProgramAssembly returns, so the test expects no newer version and no
    // UpdateSearchDialog.
    string running = Assembly.GetEntryAssembly().GetName().Version.ToString();
    using (var server = new LocalWebServer(new Dictionary<string, string> { { "SignalDBUtil.txt", running + "\nSignalDBUtil.zip\n" } }))
    using (var form = new Form()) {
      // Setting Value overwrites whatever GetOrCreateValue found or stored, so the search builds
      // its request from server.Url.
      Configuration.Provider.GetOrCreateValue("SoftwareUpdate", "ServerUrl", "").Value = server.Url;
      new UpdateSearch(new HostAppWrapper(form), "SignalDBUtil", "Signal DB Utility", true).DoSearch();
      Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is UpdateSearchDialog);
    }
  }

  [Fact]
  public void SoftwareUpdateSearchReadsTheServersAnswer() {
    // Each key is the name SoftwareUpdateSearch requests, appName plus .txt. New answers with all
    // three lines, while Garbled has no version on its first line.
    var pages = new Dictionary<string, string> {
      { "New.txt", "99.0\nNew.zip\nhttp://127.0.0.1/changes\n" },
      { "Garbled.txt", "<html>not a version</html>" }
    };
    Assembly assembly = typeof(LibraryTests).Assembly;
    using (var server = new LocalWebServer(pages)) {
      Configuration.Provider.GetOrCreateValue("SoftwareUpdate", "ServerUrl", "").Value = server.Url;
      var found = new SoftwareUpdateSearch(assembly, "New");
      // UpdateAvailable holds only while this test assembly's version is below 99.0.
      Assert.True(found.UpdateAvailable);
      Assert.Equal(new Version(99, 0), found.LatestVersion);
      Assert.Equal("New.zip", found.DownloadFile);
      Assert.Equal("http://127.0.0.1/changes", found.ChangeHistoryUrl);

      // Version.TryParse fails on the first line, so LatestVersion stays null and UpdateAvailable
      // stays false, with no exception thrown.
      var garbled = new SoftwareUpdateSearch(assembly, "Garbled");
      Assert.Null(garbled.LatestVersion);
      Assert.False(garbled.UpdateAvailable);

      // An empty name throws before any request is made. Missing is not a key of pages, and the
      // test expects that download to fail with WebException.
      Assert.Throws<ArgumentException>(() => new SoftwareUpdateSearch(assembly, ""));
      Assert.Throws<WebException>(() => new SoftwareUpdateSearch(assembly, "Missing"));
    }
  }

  [Fact]
  public async Task StaTaskSchedulerRunsItsTaskOnAnStaThread() {
    using (var scheduler = new StaTaskScheduler()) {
      // StartNew with an explicit scheduler runs the delegate on that scheduler's thread, not on
      // the thread pool.
      Task<ApartmentState> task = Task.Factory.StartNew(() => Thread.CurrentThread.GetApartmentState(),
        CancellationToken.None, TaskCreationOptions.None, scheduler);
      Assert.Equal(ApartmentState.STA, await task);
    }
  }

  /// <summary>
  /// Picks the port whose button Tag holds its number, then moves the form's single track bar.
  /// Setting Value in code raises ValueChanged only when the value actually changes.
  /// </summary>
  private static void ChoosePortAndMove(Control view, int port, int value) {
    view.Controls.OfType<Button>().Single(b => (int)b.Tag == port).PerformClick();
    view.Controls.OfType<TrackBar>().Single().Value = value;
  }

  [Fact]
  public void LedViewShowsLevelsAndRaisesThePortsNewPower() {
    // The test checks levels[2] on the button tagged 3, so index n - 1 belongs to port n.
    var levels = new int[16];
    levels[2] = 67;
    var mkII = new LEDView { RR4Type = LocationInfo.ObvaRoType.ObvaRo4MKII };
    // The handler is called directly, with the same arguments the box's IROutputsChanged event
    // would pass.
    mkII.IROutputsChanged(this, new IROutputsChangedEventArgs(levels));
    Assert.Equal("67", mkII.Controls.OfType<Button>().Single(b => (int)b.Tag == 3).Text);

    EventArgs raised = null;
    mkII.LEDOPChanged += (sender, e) => raised = e;
    // For an MKII, the track bar position is an OutputPower value, and the raised args carry that
    // enum; OutputPowerToInt maps High to 100.
    ChoosePortAndMove(mkII, 3, (int)OutputPower.High);
    var mkIIArgs = Assert.IsType<LEDView.MKIILedOpChangedEventArgs>(raised);
    Assert.Equal(3, mkIIArgs.SelectedPort);
    Assert.Equal(OutputPower.High, mkIIArgs.OutputPower);
    Assert.Equal(100, OutputListUtil.OutputPowerToInt(mkIIArgs.OutputPower));

    // An MKIII instead raises a numeric level per port, so moving the bar to 40 on port 5 gives
    // PortNumber 5 and PowerLevel 40.
    var mkIII = new LEDView { RR4Type = LocationInfo.ObvaRoType.ObvaRo4MKIII };
    mkIII.LEDOPChanged += (sender, e) => raised = e;
    ChoosePortAndMove(mkIII, 5, 40);
    OutputPort port = Assert.IsType<LEDView.MKIIILedOpChangedEventArgs>(raised).MKIIIOutputPort;
    Assert.Equal(5, port.PortNumber);
    Assert.Equal(40, port.PowerLevel);
  }

  [Fact]
  public void PowerLevelDisplayPanelRaisesTheMkivPortsNewLevel() {
    var panel = new PowerLevelDisplayPanel();
    EventArgs raised = null;
    panel.PanelOPChanged += (sender, e) => raised = e;
    // The panel holds exactly one LEDView; its change comes back out of the panel as MKIV args.
    var ledView = panel.Controls.OfType<LEDView>().Single();
    ChoosePortAndMove(ledView, 16, 25);
    OutputPort port = Assert.IsType<PowerLevelDisplayPanel.MKIVPanelOpChangedEventArgs>(raised).MKIVOutputPort;
    Assert.Equal(16, port.PortNumber);
    Assert.Equal(25, port.PowerLevel);
  }
}
