// Stand-in for the maker's SDK: the IR signal model.
using System.Linq;
using System.Xml.Serialization;

namespace ObvaRo.IR {
  [XmlInclude(typeof(ModulatedSignal))]
  public abstract class IRPacket {
    public string Name { get; set; }
  }

  public class ModulatedSignal : IRPacket {
    /// <summary>Carrier frequency in Hz.</summary>
    public double ModulationFreq { get; set; }

    /// <summary>The distinct mark and space lengths in ms.</summary>
    public double[] Lengths { get; set; }

    /// <summary>Indexes into Lengths, mark and space in turn; 0x7F ends the signal.</summary>
    public byte[] SigData { get; set; }

    public int NoRepeats { get; set; }

    /// <summary>Pause between repeats in ms.</summary>
    public double IntraSigPause { get; set; }

    internal double[] Durations() {
      return SigData.TakeWhile(b => b != 0x7F).Select(b => Lengths[b]).ToArray();
    }

    /// <summary>What a capture of this signal gives: the same data, no name.</summary>
    internal ModulatedSignal Capture() {
      var copy = (ModulatedSignal)MemberwiseClone();
      copy.Name = null;
      copy.Lengths = (double[])Lengths.Clone();
      copy.SigData = (byte[])SigData.Clone();
      return copy;
    }
  }
}
