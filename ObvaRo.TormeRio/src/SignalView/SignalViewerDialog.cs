using System.Windows.Forms;

namespace ObvaRo.TormeRio.SignalView
{
    /// <summary>
    /// The signal viewer window of the decode form.
    /// </summary>
    public class SignalViewerDialog : Form
    {
        public SignalViewerDialog()
        {
            Text = "Signal Viewer";
        }
    }
}
