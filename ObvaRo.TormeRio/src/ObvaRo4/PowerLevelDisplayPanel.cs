/*
 * Wraps one LEDView set to the MKIV type, so its trackbar runs 0..100, and passes calls through
 * it. Level updates and hiding go down to the view, and each port change from the view comes back
 * up as PanelOPChanged carrying the same OutputPort.
 */
using System;
using System.Windows.Forms;

namespace ObvaRo.TormeRio.ObvaRo4
{
  /// <summary>
  /// The IR outputs of an MKIV box, set 0..100 per port.
  /// </summary>
  public class PowerLevelDisplayPanel : UserControl
  {
    public class MKIVPanelOpChangedEventArgs : EventArgs
    {
      public OutputPort MKIVOutputPort { get; set; }
    }

    private LEDView ledView;

    /// <summary>Raised with MKIVPanelOpChangedEventArgs.</summary>
    public event EventHandler PanelOPChanged;

    public PowerLevelDisplayPanel()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Shows the ports' new levels; the box may raise this off the UI thread.
    /// </summary>
    public void IROutputsChanged(object sender, EventArgs e)
    {
      this.ledView.IROutputsChanged(sender, e);
    }

    public void HideTrackbar()
    {
      this.ledView.HideTrackbar();
    }

    private void LedViewOPChanged(object sender, EventArgs e)
    {
      if (PanelOPChanged == null) return;
      // The cast holds because a non-MKII LEDView always raises MKIIILedOpChangedEventArgs.
      // Setting the view's RR4Type to MKII would make this throw InvalidCastException.
      PanelOPChanged(this, new MKIVPanelOpChangedEventArgs
      {
        MKIVOutputPort = ((LEDView.MKIIILedOpChangedEventArgs)e).MKIIIOutputPort
      });
    }

    #region Component Designer generated code

    private void InitializeComponent()
    {
      this.ledView = new ObvaRo.TormeRio.ObvaRo4.LEDView();
      this.SuspendLayout();
      // 
      // ledView
      // 
      this.ledView.Location = new System.Drawing.Point(80, 12);
      this.ledView.Name = "ledView";
      this.ledView.RR4Type = ObvaRo.LocationInfo.ObvaRoType.ObvaRo4MKIV;
      this.ledView.Size = new System.Drawing.Size(204, 59);
      this.ledView.TabIndex = 0;
      this.ledView.LEDOPChanged += new System.EventHandler(this.LedViewOPChanged);
      // 
      // PowerLevelDisplayPanel
      // 
      this.Controls.Add(this.ledView);
      this.Name = "PowerLevelDisplayPanel";
      this.Size = new System.Drawing.Size(367, 85);
      this.ResumeLayout(false);
    }

    #endregion
  }
}
