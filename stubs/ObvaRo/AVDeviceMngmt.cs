// Stand-in for the maker's SDK: the signal database and its decoder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ObvaRo.IR;

namespace ObvaRo.AVDeviceMngmt {
  public class AVDevice {
    public string Name { get; set; }
    public List<IRPacket> Signals { get; set; } = new List<IRPacket>();
  }

  public class AVDeviceDB {
    private List<KeyValuePair<SignalKey, double[]>> decoder;

    public List<AVDevice> AVDevices { get; set; } = new List<AVDevice>();

    [XmlIgnore]
    public bool DecoderLogOut { get; set; }

    [XmlIgnore]
    public TextWriter DecoderLogOutput { get; set; }

    public void AddAVDevice(AVDevice avDevice) {
      AVDevices.Add(avDevice);
    }

    /// <summary>
    /// Takes the database's signals as they are now.
    /// </summary>
    public void CreateDecoder() {
      decoder = (from device in AVDevices
                 from signal in device.Signals.OfType<ModulatedSignal>()
                 select new KeyValuePair<SignalKey, double[]>(new SignalKey(device.Name, signal.Name), signal.Durations())).ToList();
    }

    /// <summary>
    /// The first signal whose durations match the input's in count and each within 10 %, or null.
    /// </summary>
    public SignalKey DecodeSignal(IRPacket packet) {
      if (decoder == null) CreateDecoder();
      double[] input = ((ModulatedSignal)packet).Durations();
      SignalKey found = decoder.Where(entry => Matches(entry.Value, input)).Select(entry => entry.Key).FirstOrDefault();
      if (DecoderLogOut && DecoderLogOutput != null) {
        DecoderLogOutput.WriteLine("{0:HH:mm:ss} Decoded signal of {1} durations: {2}", DateTime.Now, input.Length,
          (object)found ?? "no match");
        DecoderLogOutput.Flush();
      }
      return found;
    }

    private static bool Matches(double[] known, double[] input) {
      return known.Length == input.Length &&
             known.Zip(input, (k, i) => Math.Abs(k - i) <= 0.1 * k).All(match => match);
    }
  }

  public class SignalKey {
    private readonly string deviceName;
    private readonly string signalName;

    public SignalKey(string deviceName, string signalName) {
      this.deviceName = deviceName;
      this.signalName = signalName;
    }

    public override string ToString() {
      return deviceName + ": " + signalName;
    }
  }
}
