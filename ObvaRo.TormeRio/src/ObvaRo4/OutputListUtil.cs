using System;
using global::ObvaRo.ObvaRo4;

namespace ObvaRo.TormeRio.ObvaRo4
{
  /// <summary>Conversions between the output power steps and power levels.</summary>
  public static class OutputListUtil
  {
    /// <summary>Off, Low, Medium and High give 0, 33, 67 and 100.</summary>
    public static int OutputPowerToInt(OutputPower outputPower)
    {
      return (int)Math.Round((int)outputPower * 100 / 3.0);
    }
  }

  /// <summary>An IR output port and its power level (0 = off).</summary>
  public class OutputPort
  {
    public int PortNumber { get; set; }
    public int PowerLevel { get; set; }
  }
}
