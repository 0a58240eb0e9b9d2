// Stand-in for the maker's SDK: IR output boxes, simulated with 16 ports whose power levels
// (0..100, 0 = off) are kept in memory.
using System;
using System.Linq;
using ObvaRo.IR;
using ObvaRo.ObvaRo3;

namespace ObvaRo.ObvaRo4 {
  public interface IObvaRo4 : IObvaRo {
    void Connect();
    void Disconnect();
    bool IsConnected();
    void EnableIROutput(int port, int powerLevel);
    void DisableIROutput(int port);
    void SetAllIROutputsEnabled(bool enabled);

    /// <summary>Raised with IROutputsChangedEventArgs on Connect and on every change.</summary>
    event EventHandler IROutputsChanged;
  }

  public enum OutputPower { Off, Low, Medium, High }

  public class IROutputsChangedEventArgs : EventArgs {
    public IROutputsChangedEventArgs(int[] powerLevels) {
      PowerLevels = powerLevels;
    }

    /// <summary>The level of port n at index n - 1.</summary>
    public int[] PowerLevels { get; private set; }
  }

  /// <summary>
  /// The simulated box; ports are numbered from 1.
  /// </summary>
  public class ObvaRo4Box : SimulatedObvaRo, IObvaRo4 {
    private readonly int[] powerLevels = new int[16];
    private bool connected;

    public ObvaRo4Box(LocationInfo locationInfo) : base(locationInfo) {
    }

    public event EventHandler IROutputsChanged;

    public void Connect() {
      connected = true;
      OnIROutputsChanged();
    }

    public void Disconnect() {
      connected = false;
    }

    public bool IsConnected() {
      return connected;
    }

    public void EnableIROutput(int port, int powerLevel) {
      powerLevels[port - 1] = powerLevel;
      OnIROutputsChanged();
    }

    public void DisableIROutput(int port) {
      EnableIROutput(port, 0);
    }

    public void SetAllIROutputsEnabled(bool enabled) {
      for (int i = 0; i < powerLevels.Length; i++) powerLevels[i] = enabled ? 100 : 0;
      OnIROutputsChanged();
    }

    public override void OutputModulatedSignal(ModulatedSignal signal) {
      var ports = Enumerable.Range(1, powerLevels.Length).Where(port => powerLevels[port - 1] > 0);
      Console.WriteLine(Describe(signal) + ", ports " + string.Join(",", ports));
    }

    private void OnIROutputsChanged() {
      var handler = IROutputsChanged;
      if (handler != null) handler(this, new IROutputsChangedEventArgs((int[])powerLevels.Clone()));
    }
  }

  /// <summary>
  /// The simulated MKIII and MKIV boxes, which also take IR input.
  /// </summary>
  public class ObvaRo4InputBox : ObvaRo4Box, IObvaRo3 {
    public ObvaRo4InputBox(LocationInfo locationInfo) : base(locationInfo) {
    }
  }
}
