using System.Windows.Forms;
using global::ObvaRo.AVDeviceMngmt;
using global::ObvaRo.IR;

namespace ObvaRo.TormeRio.SignalTree
{
    /// <summary>
    /// A device of the database, with a node for each of its signals.
    /// </summary>
    public class AVDeviceTreeNode : TreeNode
    {
        public AVDeviceTreeNode(AVDevice avDevice) : base(avDevice.Name)
        {
            AVDevice = avDevice;
            foreach (IRPacket signal in avDevice.Signals)
            {
                Nodes.Add(new SignalTreeNode(signal));
            }
        }

        public AVDevice AVDevice { get; private set; }
    }

    /// <summary>
    /// A signal of a device.
    /// </summary>
    public class SignalTreeNode : TreeNode
    {
        public SignalTreeNode(IRPacket signal) : base(signal.Name)
        {
            Signal = signal;
        }

        public IRPacket Signal { get; private set; }
    }
}
