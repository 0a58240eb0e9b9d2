// Stand-in for the maker's SDK: device locations and the device search. The search returns the
// simulated devices named by OBVARO_DEVICES (e.g. "ObvaRo3=Desk;ObvaRo4MKIII=Rack").
using System;
using System.Collections.Generic;
using System.Linq;
using ObvaRo.IR;
using ObvaRo.ObvaRo3.USB;
using ObvaRo.ObvaRo4;

namespace ObvaRo {
  public interface IObvaRo {
    LocationInfo LocationInformation { get; }
    void OutputModulatedSignal(ModulatedSignal signal);
  }

  public class LocationInfo {
    public enum ObvaRoType { ObvaRo3, ObvaRo4MKII, ObvaRo4MKIII, ObvaRo4MKIV, ObvaRoX }

    private IObvaRo obvaRo;

    public LocationInfo(string name, ObvaRoType rrType) {
      Name = name;
      RRType = rrType;
    }

    public string Name { get; private set; }
    public ObvaRoType RRType { get; private set; }

    /// <summary>
    /// The same device object on every call.
    /// </summary>
    public IObvaRo GetObvaRo() {
      if (obvaRo != null) return obvaRo;
      switch (RRType) {
        case ObvaRoType.ObvaRo3:
          return obvaRo = new ObvaRo3USBImpl(this);
        case ObvaRoType.ObvaRo4MKIII:
        case ObvaRoType.ObvaRo4MKIV:
          return obvaRo = new ObvaRo4InputBox(this);
        default:
          return obvaRo = new ObvaRo4Box(this);
      }
    }

    internal bool Created {
      get { return obvaRo != null; }
    }

    public static bool IsObvaRo4(ObvaRoType t) {
      return t == ObvaRoType.ObvaRo4MKII || t == ObvaRoType.ObvaRo4MKIII || t == ObvaRoType.ObvaRo4MKIV;
    }

    public static bool IsMKIV(ObvaRoType t) {
      return t == ObvaRoType.ObvaRo4MKIV;
    }

    public static bool IsObvaRoX(ObvaRoType t) {
      return t == ObvaRoType.ObvaRoX;
    }

    public override string ToString() {
      return Name + " (" + RRType + ")";
    }

    public override bool Equals(object obj) {
      var other = obj as LocationInfo;
      return other != null && other.Name == Name && other.RRType == RRType;
    }

    public override int GetHashCode() {
      return (Name ?? "").GetHashCode() ^ RRType.GetHashCode();
    }
  }

  public static class RRUtil {
    [Flags]
    public enum ObvaRoTypes { USB = 1, Serial = 2, Ir = 4 }

    private static List<LocationInfo> devices;

    public static LocationInfo[] FindRedRats() {
      return FindRedRats(ObvaRoTypes.USB | ObvaRoTypes.Serial | ObvaRoTypes.Ir);
    }

    /// <summary>
    /// The ObvaRo3 and ObvaRoX answer to USB, the boxes to Ir. A device found again is the same
    /// object until all are disposed of.
    /// </summary>
    public static LocationInfo[] FindRedRats(ObvaRoTypes types) {
      if (devices == null) {
        devices = new List<LocationInfo>();
        string setting = Environment.GetEnvironmentVariable("OBVARO_DEVICES") ?? "";
        foreach (string entry in setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)) {
          string[] parts = entry.Split('=');
          var type = (LocationInfo.ObvaRoType)Enum.Parse(typeof(LocationInfo.ObvaRoType), parts[0].Trim());
          devices.Add(new LocationInfo(parts.Length > 1 ? parts[1].Trim() : parts[0].Trim(), type));
        }
      }
      return devices.Where(li => (types & (LocationInfo.IsObvaRo4(li.RRType) ? ObvaRoTypes.Ir : ObvaRoTypes.USB)) != 0).ToArray();
    }

    public static void DisposeOfAllRedRats() {
      if (devices == null) return;
      foreach (LocationInfo li in devices.Where(li => li.Created)) {
        var simulated = li.GetObvaRo() as SimulatedObvaRo;
        if (simulated != null) simulated.RCDetectorEnabled = false;
      }
      devices = null;
    }
  }
}
