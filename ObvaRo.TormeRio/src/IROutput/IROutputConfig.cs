/*
 * Shows a fixed dialog for setting the IR output power of each port on one device connection. The
 * constructor picks one of three widgets from the device type, places it in the group box, and
 * wires the connection's IROutputsChanged to the widget and the widget's change event to
 * OpChanged. OpChanged turns each change into an EnableIROutput or DisableIROutput call. The
 * Enable All and Reset buttons hide the widget's slider and switch every output on or off at once.
 * The constructor opens the connection only if it is closed, and Dispose closes it only in that
 * case, then removes the handlers the constructor added.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using global::ObvaRo.ObvaRo4;
using global::ObvaRo.TormeRio;
using global::ObvaRo.TormeRio.ObvaRo4;
using global::ObvaRo.TormeRio.ObvaRoX;

namespace ObvaRo.TormeRio.IROutput
{
  /// <summary>Summary description for IROutputConfig.</summary>
  public class IROutputConfig : Form
  {
    #region Private fields

    /// <summary>
    /// Designer-built controls; the device-specific widget is added to groupBox later, in the
    /// constructor.
    /// </summary>
    private GroupBox groupBox;
    private Button okButton;
    private Button enableAllButton;
    private Button resetButton;

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private Container components = null;

    /// <summary>
    /// The RR4 connection on which to config the power levels.
    /// </summary>
    protected IObvaRo4 obvaRo4;

    /// <summary>Indicates if the connection used is local.</summary>
    /// <remarks>Is used to check if the connection has to be closed when this 
    /// window is closed.</remarks>
    protected bool localConnect;

    /// <summary>The type of ObvaRo that this window is showing.</summary>
    private readonly LocationInfo.ObvaRoType rrType;

    /// <summary>ObvaRo-IV and -V LED awareness panel.</summary>
    private LEDView ledView;

    /// <summary>MK-IV mini power level panel.</summary>
    private PowerLevelDisplayPanel powerLevelDP;

    /// <summary>ObvaRo-X power level selector.</summary>
    private PowerLevelPortSelector powerLevelPS;

    #endregion Private fields

    #region Constructor, Destructor

    /// <summary>
    /// Constructor for the IROutputConfig class.
    /// </summary>
    /// <param name="initRR4">The connection on which to setup the config 
    /// panel. This must be a currently open connection</param>
    public IROutputConfig(IObvaRo4 initRR4)
    {
      // Required for Windows Form Designer support
      InitializeComponent();

      // Store the ObvaRo4 object.
      this.obvaRo4 = initRR4;

      // With a null connection the constructor stops here, so rrType keeps its default and no
      // widget is created. Dispose and the click handlers check obvaRo4 for null for this reason.
      if (this.obvaRo4 == null)
      {   // For debugging only.
        return;
      }

      // Store the Title
      this.Text = obvaRo4.LocationInformation.ToString();
      // rrType is readonly, so this is the only place it is set. The constructor, Dispose and
      // HideTrackbar all branch on it the same way, so the widget a method uses is the one the
      // constructor built.
      this.rrType = obvaRo4.LocationInformation.RRType;

      //sets up the container for IROutput widget for the relevant device type
      if (LocationInfo.IsObvaRo4(rrType))
      {
        // MK-IV devices get the power level panel; other ObvaRo-IV types get the LED view, which
        // is told the exact type.
        if (LocationInfo.IsMKIV(rrType))
        {
          this.powerLevelDP = new PowerLevelDisplayPanel();
          this.powerLevelDP.Location = new Point(7, 58);
          this.powerLevelDP.Size = new Size(367, 85);

          this.groupBox.Controls.Add(this.powerLevelDP);

          // Two-way wiring: connection changes update the panel, and panel edits come back through
          // OpChanged to the connection.
          this.obvaRo4.IROutputsChanged += this.powerLevelDP.IROutputsChanged;
          this.powerLevelDP.PanelOPChanged += this.OpChanged;
        }
        else
        {
          this.ledView = new LEDView();
          this.ledView.RR4Type = this.rrType;
          this.ledView.Location = new Point(72, 72);
          this.ledView.Size = new Size(204, 59);

          this.groupBox.Controls.Add(this.ledView);

          this.obvaRo4.IROutputsChanged += this.ledView.IROutputsChanged;
          this.ledView.LEDOPChanged += this.OpChanged;
        }
      }
      else if (LocationInfo.IsObvaRoX(rrType))
      {
        // The ObvaRo-X selector is a WPF control, so it is hosted in an ElementHost inside the
        // WinForms group box.
        var elementHost = new System.Windows.Forms.Integration.ElementHost();
        // Location and size are set on the host, not on the WPF child.
        elementHost.Location = new Point(65, 72);
        elementHost.Size = new Size(270, 57);

        this.powerLevelPS = new PowerLevelPortSelector();
        elementHost.Child = powerLevelPS;

        this.groupBox.Controls.Add(elementHost);

        this.obvaRo4.IROutputsChanged += this.powerLevelPS.IROutputsChanged;
        this.powerLevelPS.OPChanged += this.OpChanged;
      }
      else
      {
        // Unsupported types throw before any connection is opened, so no Disconnect is ever owed
        // for them.
        throw new ArgumentException(
                "This type of device is not capable of IR output.");
      }

      // An already open connection is left as it is and localConnect stays false, so Dispose will
      // not close a connection this form did not open.
      if (obvaRo4.IsConnected())
      {
        return;
      }

      obvaRo4.Connect();
      localConnect = true;
    }

    #endregion Constructor, Destructor

    #region Public properties

    /// <summary>The connection on which this config is active.</summary>
    public IObvaRo4 ObvaRo4
    {
      get { return obvaRo4; }
    }

    #endregion Public properties

    #region Event handlers

    /// <summary>Called when there the user indicates that
    /// this window should be closed.</summary>
    /// <param name="sender">Ignored</param>
    /// <param name="e">Ignored</param>
    private void OkButtonClick(object sender, EventArgs e)
    {
      this.Close();
    }
    #endregion Event handlers

    /// <summary>
    /// Receives edits from whichever widget is shown. Each `as` cast gives null when the args are
    /// not of that type, so only a matching block runs.
    /// </summary>
    private void OpChanged(object sender, EventArgs e)
    {
      if (obvaRo4 == null)
      {   //For debugging only.
        return;
      }

      // MK-II args carry an OutputPower value. Off disables the port, and any other value is
      // converted to an int level by OutputListUtil before enabling.
      LEDView.MKIILedOpChangedEventArgs mkIIArgs =
              e as LEDView.MKIILedOpChangedEventArgs;
      if (mkIIArgs != null)
      {
        OutputPower newOp = mkIIArgs.OutputPower;
        if (newOp == OutputPower.Off)
        {
          obvaRo4.DisableIROutput(mkIIArgs.SelectedPort);
        }
        else
        {
          obvaRo4.EnableIROutput(mkIIArgs.SelectedPort,
                         OutputListUtil.OutputPowerToInt(mkIIArgs.OutputPower));
        }
      }

      LEDView.MKIIILedOpChangedEventArgs mkIIIArgs =
              e as LEDView.MKIIILedOpChangedEventArgs;
      if (mkIIIArgs != null)
      {
        // A level of zero means off. For example, port 2 at level 3 calls EnableIROutput(2, 3),
        // and port 2 at level 0 calls DisableIROutput(2).
        if (mkIIIArgs.MKIIIOutputPort.PowerLevel != 0)
        {
          obvaRo4.EnableIROutput(mkIIIArgs.MKIIIOutputPort.PortNumber,
                                 mkIIIArgs.MKIIIOutputPort.PowerLevel);
        }
        else
        {
          obvaRo4.DisableIROutput(mkIIIArgs.MKIIIOutputPort.PortNumber);
        }
      }

      PowerLevelDisplayPanel.MKIVPanelOpChangedEventArgs mkIVArgs =
              e as PowerLevelDisplayPanel.MKIVPanelOpChangedEventArgs;
      if (mkIVArgs != null)
      {
        if (mkIVArgs.MKIVOutputPort.PowerLevel != 0)
        {
          obvaRo4.EnableIROutput(mkIVArgs.MKIVOutputPort.PortNumber,
                                 mkIVArgs.MKIVOutputPort.PowerLevel);
        }
        else
        {
          obvaRo4.DisableIROutput(mkIVArgs.MKIVOutputPort.PortNumber);
        }
      }

      PowerLevelPortSelector.OpChangedEventArgs rrxArgs =
              e as PowerLevelPortSelector.OpChangedEventArgs;
      if (rrxArgs != null)
      {
        if (rrxArgs.OutputPort.PowerLevel != 0)
        {
          obvaRo4.EnableIROutput(rrxArgs.OutputPort.PortNumber,
                                 rrxArgs.OutputPort.PowerLevel);
        }
        else
        {
          obvaRo4.DisableIROutput(rrxArgs.OutputPort.PortNumber);
        }
      }
    }

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.groupBox = new System.Windows.Forms.GroupBox();
      this.resetButton = new System.Windows.Forms.Button();
      this.enableAllButton = new System.Windows.Forms.Button();
      this.okButton = new System.Windows.Forms.Button();
      this.groupBox.SuspendLayout();
      this.SuspendLayout();
      // 
      // groupBox
      // 
      this.groupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.groupBox.Controls.Add(this.resetButton);
      this.groupBox.Controls.Add(this.enableAllButton);
      this.groupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.groupBox.Location = new System.Drawing.Point(8, 8);
      this.groupBox.Name = "groupBox";
      this.groupBox.Size = new System.Drawing.Size(380, 148);
      this.groupBox.TabIndex = 0;
      this.groupBox.TabStop = false;
      this.groupBox.Text = "Enabled IR Outputs";
      // 
      // resetButton
      // 
      this.resetButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.resetButton.Location = new System.Drawing.Point(216, 29);
      this.resetButton.Name = "resetButton";
      this.resetButton.Size = new System.Drawing.Size(75, 23);
      this.resetButton.TabIndex = 2;
      this.resetButton.Text = "Reset";
      this.resetButton.Click += new System.EventHandler(this.ResetButtonClick);
      // 
      // enableAllButton
      // 
      this.enableAllButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.enableAllButton.Location = new System.Drawing.Point(56, 29);
      this.enableAllButton.Name = "enableAllButton";
      this.enableAllButton.Size = new System.Drawing.Size(75, 23);
      this.enableAllButton.TabIndex = 1;
      this.enableAllButton.Text = "Enable All";
      this.enableAllButton.Click += new System.EventHandler(this.EnableAllButtonClick);
      // 
      // okButton
      // 
      this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.okButton.Location = new System.Drawing.Point(298, 164);
      this.okButton.Name = "okButton";
      this.okButton.Size = new System.Drawing.Size(75, 23);
      this.okButton.TabIndex = 1;
      this.okButton.Text = "OK";
      this.okButton.Click += new System.EventHandler(this.OkButtonClick);
      // 
      // IROutputConfig
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(396, 196);
      this.Controls.Add(this.okButton);
      this.Controls.Add(this.groupBox);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Name = "IROutputConfig";
      this.groupBox.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // The connection's event holds delegates that point at the widget, and the widget's event
      // points at this form. Removing them here ends both links. This uses the same branch on
      // rrType as the constructor, so the widget being unhooked is the one that was created.
      if (obvaRo4 != null)
      {
        // This is set only when the constructor opened the connection itself.
        if (this.localConnect)
        {
          obvaRo4.Disconnect();
        }

        if (LocationInfo.IsObvaRo4(this.rrType))
        {
          if (LocationInfo.IsMKIV(this.rrType))
          {
            this.ObvaRo4.IROutputsChanged -= this.powerLevelDP.IROutputsChanged;
            this.powerLevelDP.PanelOPChanged -= this.OpChanged;
          }
          else
          {
            this.obvaRo4.IROutputsChanged -= this.ledView.IROutputsChanged;
            this.ledView.LEDOPChanged -= this.OpChanged;
          }
        }
        else if (LocationInfo.IsObvaRoX(this.rrType))
        {
          this.obvaRo4.IROutputsChanged -= this.powerLevelPS.IROutputsChanged;
          this.powerLevelPS.OPChanged -= this.OpChanged;
        }
      }

      // components is only disposed on an explicit Dispose, not on the finalizer path.
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }
    #endregion
    /// <summary>
    /// Hides the widget's slider before switching all outputs on. The form itself does not change
    /// any widget values here.
    /// </summary>
    private void EnableAllButtonClick(object sender, EventArgs e)
    {
      this.HideTrackbar();
      if (obvaRo4 != null)
      {
        obvaRo4.SetAllIROutputsEnabled(true);
      }
    }

    /// <summary>
    /// Uses the same device-type branch as the constructor. The return after the ObvaRo-IV branch
    /// skips the ObvaRo-X check, and for any other type nothing happens.
    /// </summary>
    private void HideTrackbar()
    {
      if (LocationInfo.IsObvaRo4(this.rrType))
      {
        if (LocationInfo.IsMKIV(this.rrType))
        {
          this.powerLevelDP.HideTrackbar();
        }
        else
        {
          this.ledView.HideTrackbar();
        }

        return;
      }

      if (LocationInfo.IsObvaRoX(this.rrType))
      {
        this.powerLevelPS.HideSlider();
      }
    }

    /// <summary>
    /// Like Enable All, but passes false to switch every output off.
    /// </summary>
    private void ResetButtonClick(object sender, EventArgs e)
    {
      this.HideTrackbar();
      if (obvaRo4 != null)
      {
        obvaRo4.SetAllIROutputsEnabled(false);
      }
    }
  }
}
