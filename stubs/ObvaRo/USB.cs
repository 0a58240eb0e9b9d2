// Stand-in for the maker's SDK: USB plug events, never raised here (no USB).
using System;

namespace ObvaRo.USB {
  public delegate void PlugEventHandler(PlugEventArgs e);

  public class PlugEventArgs : EventArgs {
  }

  public static class USBDevice {
    public static event PlugEventHandler PlugEvent {
      add { }
      remove { }
    }
  }
}
