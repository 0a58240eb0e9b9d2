// Stand-in for the hardware: a simulated device. Devices with IR input receive the signals of the
// AVDevice or AVDeviceDB XML file named by OBVARO_SIGNALS in turn, cycling: one per capture, and
// one a second while the detector is on. Unset, captures time out. Each output prints one line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ObvaRo.AVDeviceMngmt;
using ObvaRo.IR;
using ObvaRo.ObvaRo3;
using ObvaRo.Util;

namespace ObvaRo {
  public abstract class SimulatedObvaRo : IObvaRo {
    private readonly List<ModulatedSignal> signals = new List<ModulatedSignal>();
    private int next;
    private Timer detector;

    protected SimulatedObvaRo(LocationInfo locationInfo) {
      LocationInformation = locationInfo;
      CaptureTimeout = 5000;
      string file = Environment.GetEnvironmentVariable("OBVARO_SIGNALS");
      if (string.IsNullOrEmpty(file)) return;
      DeserializationResult<AVDeviceDB> db = GenericXmlSerializer<AVDeviceDB>.FromFile(file);
      IEnumerable<AVDevice> devices = db.Successful
        ? (IEnumerable<AVDevice>)db.Object.AVDevices
        : new[] { GenericXmlSerializer<AVDevice>.FromFile(file).Object };
      signals.AddRange(devices.SelectMany(d => d.Signals).OfType<ModulatedSignal>());
    }

    public LocationInfo LocationInformation { get; private set; }

    public virtual void OutputModulatedSignal(ModulatedSignal signal) {
      Console.WriteLine(Describe(signal));
    }

    protected string Describe(ModulatedSignal signal) {
      return string.Format("{0} output: {1}, {2} Hz, {3} bytes", LocationInformation, signal.Name,
        signal.ModulationFreq, signal.SigData.Length);
    }

    public int CaptureTimeout { get; set; }

    public event EventHandler RCDetectorSignalIn;

    public bool RCDetectorEnabled {
      get { return detector != null; }
      set {
        if (value == RCDetectorEnabled) return;
        if (value) {
          detector = new Timer(state => DetectorTick(), null, 1000, 1000);
        } else {
          detector.Dispose();
          detector = null;
        }
      }
    }

    public ModulatedSignal GetModulatedSignal() {
      ModulatedSignal signal = NextSignal();
      if (signal == null) Thread.Sleep(CaptureTimeout);
      return signal;
    }

    private void DetectorTick() {
      ModulatedSignal signal = NextSignal();
      var handler = RCDetectorSignalIn;
      if (signal != null && handler != null) handler(this, new SignalEventArgs(SignalEventAction.DATA_READY, null, signal));
    }

    private ModulatedSignal NextSignal() {
      lock (signals) {
        return signals.Count == 0 ? null : signals[next++ % signals.Count].Capture();
      }
    }
  }
}
