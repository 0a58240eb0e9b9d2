using System;
using System.Drawing;
using System.Windows.Forms;
using global::ObvaRo.ObvaRo4;

namespace ObvaRo.TormeRio.ObvaRo4
{
  /// <summary>
  /// The IR outputs of an MKII or MKIII box: a button per port shows its power level, and
  /// choosing one shows a trackbar that sets it.
  /// </summary>
  public class LEDView : UserControl
  {
    #region Nested types

    public class MKIILedOpChangedEventArgs : EventArgs
    {
      public OutputPower OutputPower { get; set; }
      public int SelectedPort { get; set; }
    }

    public class MKIIILedOpChangedEventArgs : EventArgs
    {
      public OutputPort MKIIIOutputPort { get; set; }
    }

    #endregion Nested types

    private TrackBar trackBar;
    private readonly Button[] portButtons = new Button[16];
    private int[] powerLevels = new int[16];
    private LocationInfo.ObvaRoType rr4Type;

    /// <summary>The chosen port, numbered from 1; 0 when none is.</summary>
    private int selectedPort;

    /// <summary>Set while the trackbar is moved to a chosen port's level.</summary>
    private bool showingLevel;

    /// <summary>Raised with MKIILedOpChangedEventArgs or MKIIILedOpChangedEventArgs.</summary>
    public event EventHandler LEDOPChanged;

    public LEDView()
    {
      InitializeComponent();
      // Two rows of eight port buttons above the trackbar.
      for (int i = 0; i < portButtons.Length; i++)
      {
        portButtons[i] = new Button();
        portButtons[i].Location = new Point(2 + (i % 8) * 25, 2 + (i / 8) * 18);
        portButtons[i].Size = new Size(25, 18);
        portButtons[i].Font = new Font(Font.FontFamily, 6F);
        portButtons[i].Tag = i + 1;
        portButtons[i].Text = "0";
        portButtons[i].Click += new EventHandler(this.PortButtonClick);
        this.Controls.Add(portButtons[i]);
      }
    }

    /// <summary>The MKII sets its ports in OutputPower steps, the others 0..100.</summary>
    public LocationInfo.ObvaRoType RR4Type
    {
      get { return rr4Type; }
      set
      {
        rr4Type = value;
        this.trackBar.Maximum = IsMKII ? (int)OutputPower.High : 100;
      }
    }

    private bool IsMKII
    {
      get { return rr4Type == LocationInfo.ObvaRoType.ObvaRo4MKII; }
    }

    /// <summary>
    /// Shows the ports' new levels; the box may raise this off the UI thread.
    /// </summary>
    public void IROutputsChanged(object sender, EventArgs e)
    {
      IROutputsChangedEventArgs args = e as IROutputsChangedEventArgs;
      if (args == null) return;
      if (this.InvokeRequired)
      {
        this.Invoke(new EventHandler(this.IROutputsChanged), sender, e);
        return;
      }
      powerLevels = args.PowerLevels;
      for (int i = 0; i < portButtons.Length; i++)
      {
        portButtons[i].Text = powerLevels[i].ToString();
      }
    }

    public void HideTrackbar()
    {
      this.trackBar.Visible = false;
      selectedPort = 0;
    }

    private void PortButtonClick(object sender, EventArgs e)
    {
      selectedPort = (int)((Button)sender).Tag;
      int level = powerLevels[selectedPort - 1];
      showingLevel = true;
      this.trackBar.Value = IsMKII ? (int)Math.Round(level * 3 / 100.0) : level;
      showingLevel = false;
      this.trackBar.Visible = true;
    }

    private void TrackBarValueChanged(object sender, EventArgs e)
    {
      if (showingLevel || selectedPort == 0 || LEDOPChanged == null) return;
      if (IsMKII)
      {
        LEDOPChanged(this, new MKIILedOpChangedEventArgs
        {
          OutputPower = (OutputPower)this.trackBar.Value,
          SelectedPort = selectedPort
        });
      }
      else
      {
        LEDOPChanged(this, new MKIIILedOpChangedEventArgs
        {
          MKIIIOutputPort = new OutputPort { PortNumber = selectedPort, PowerLevel = this.trackBar.Value }
        });
      }
    }

    #region Component Designer generated code

    private void InitializeComponent()
    {
      this.trackBar = new System.Windows.Forms.TrackBar();
      ((System.ComponentModel.ISupportInitialize)(this.trackBar)).BeginInit();
      this.SuspendLayout();
      // 
      // trackBar
      // 
      this.trackBar.AutoSize = false;
      this.trackBar.Location = new System.Drawing.Point(2, 40);
      this.trackBar.Maximum = 100;
      this.trackBar.Name = "trackBar";
      this.trackBar.Size = new System.Drawing.Size(200, 19);
      this.trackBar.TabIndex = 0;
      this.trackBar.TickStyle = System.Windows.Forms.TickStyle.None;
      this.trackBar.Visible = false;
      this.trackBar.ValueChanged += new System.EventHandler(this.TrackBarValueChanged);
      // 
      // LEDView
      // 
      this.Controls.Add(this.trackBar);
      this.Name = "LEDView";
      this.Size = new System.Drawing.Size(204, 59);
      ((System.ComponentModel.ISupportInitialize)(this.trackBar)).EndInit();
      this.ResumeLayout(false);
    }

    #endregion
  }
}
