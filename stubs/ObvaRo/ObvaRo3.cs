// Stand-in for the maker's SDK: IR input devices; ObvaRo3USBImpl is the simulated USB device.
using System;
using ObvaRo.IR;

namespace ObvaRo.ObvaRo3 {
  public interface IObvaRo3 : IObvaRo {
    bool RCDetectorEnabled { get; set; }

    /// <summary>Raised with SignalEventArgs.</summary>
    event EventHandler RCDetectorSignalIn;

    /// <summary>One captured signal, or null when none came within CaptureTimeout.</summary>
    ModulatedSignal GetModulatedSignal();

    /// <summary>In ms.</summary>
    int CaptureTimeout { get; set; }
  }

  public enum SignalEventAction { DATA_READY, TIMEOUT, CANCELLED, ERROR_OCCURED }

  public class SignalEventArgs : EventArgs {
    public SignalEventArgs(SignalEventAction action, Exception exception, ModulatedSignal modulatedSignal) {
      Action = action;
      Exception = exception;
      ModulatedSignal = modulatedSignal;
    }

    public SignalEventAction Action { get; private set; }
    public Exception Exception { get; private set; }
    public ModulatedSignal ModulatedSignal { get; private set; }
  }
}

namespace ObvaRo.ObvaRo3.USB {
  /// <summary>
  /// The simulated USB device.
  /// </summary>
  public class ObvaRo3USBImpl : SimulatedObvaRo, IObvaRo3 {
    public ObvaRo3USBImpl(LocationInfo locationInfo) : base(locationInfo) {
    }
  }
}
