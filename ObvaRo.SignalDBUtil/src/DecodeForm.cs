using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

using ObvaRo.IR;
using ObvaRo.ObvaRo3;
using ObvaRo.TormeRio.SignalView;

using ObvaRo.AVDeviceMngmt;



namespace ObvaRo.SignalDBUtil
{
    /// <summary>
    /// Shows the decode results of incoming RC signals.
    /// </summary>
    public class DecodeForm : Form
    {
        

    // variable to hold a reference to the ObvaRo3 instance
    /** reference to ObvaRo3 instance **/
    protected IObvaRo3 rr3;

    //holds various data of the AV Device DB
    protected AVDeviceDB avDeviceDB;
    /******** Start Signal Viewer variables ************************/
    /** flag to determine if signal viewer should be shown */
    protected bool showSignalViewer = false;

    /** signal viewer dialog variable */
    protected SignalViewerDialog sigViewDialog = null;
    /******** End Signal Viewer variables *****************/

    private RichTextBox outputTextBox;

    // Required designer variable.
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private Container components = null;

    /// <summary>
    /// Constructor
    /// </summary>
    public DecodeForm(IObvaRo3 initRR3, AVDeviceDB initAVDeviceDB)
    {
      InitializeComponent();

      this.rr3 = initRR3;
      // store the reference to the AV device DB
      this.avDeviceDB = initAVDeviceDB;               
      
      // The decoder is built before decoding starts, since signals can arrive as soon as the
      // detector is enabled. Without a device DB there is nothing to decode against.
      if (avDeviceDB != null) avDeviceDB.CreateDecoder();
      
      // need to create the SignalViewer here, since it doesnt work from the Timer.
      if (this.showSignalViewer)
      {
        // create an instance of the signal viewer
        this.sigViewDialog = new SignalViewerDialog();
        
        // show it
        this.sigViewDialog.Show();
        // register event handler for when exit button is pressed
        this.sigViewDialog.Closing += new CancelEventHandler(SignalViewDialog_Closing);      
      }
      
      // for good measure start of the signal detection
      StartSignalDecoding();
    }
	

    /// <summary>
    /// truncates the signal data of the array sig.SigData if the array is longer than length
    /// </summary>
    /// <param name="sig">SignalData</param>
    /// <param name="length">max length</param>    
    protected void TruncateSignalData(ModulatedSignal sig, int length)
    {
      byte [] sigdata = sig.SigData;
      // Signals already within the limit are left untouched, including when Length equals length.
      if (sigdata.Length<=length) return;
      byte[] newsigdata = new byte[length+1];
      Array.Copy(sigdata, 0, newsigdata, 0, length);
      // Appended end marker; the truncated array holds length+1 bytes, e.g. length 100 on a
      // 250-byte signal gives 101 bytes, the last being 0x7F.
      newsigdata[length] = 0x7F;
      sig.SigData = newsigdata;
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if (this.rr3 != null)
        {
          // if the rr3 is != null unregister the event handler and disable the detector
          this.rr3.RCDetectorSignalIn -= new EventHandler(RCSignalDataIn);
          // Unsubscribing first, then disabling, keeps the detector from delivering into a form
          // being disposed.
          this.rr3.RCDetectorEnabled = false;
        }

        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }


    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DecodeForm));
      this.outputTextBox = new System.Windows.Forms.RichTextBox();
      this.SuspendLayout();
      // 
      // outputTextBox
      // 
      this.outputTextBox.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right);
      this.outputTextBox.Location = new System.Drawing.Point(8, 8);
      this.outputTextBox.Name = "outputTextBox";
      this.outputTextBox.Size = new System.Drawing.Size(568, 296);
      this.outputTextBox.TabIndex = 0;
      this.outputTextBox.Text = "";
      // 
      // DecodeForm
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(584, 310);
      this.Controls.Add(this.outputTextBox);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "DecodeForm";
      this.Text = "Decode Results";
      this.ResumeLayout(false);

    }
    #endregion
    #region getter/setter

	#region getter/setter AVDeviceDB
        public AVDeviceDB AVDeviceDB
        {
            get
            {
                return this.avDeviceDB;
            }
            set
            {
                this.avDeviceDB = value;
            }

        }
    #endregion

	
    protected void StartSignalDecoding()
    {
      if (this.rr3 != null)
      {
        try
        {
          // If enabling throws, the handler is never subscribed and the user only sees a message
          // box.
          this.rr3.RCDetectorEnabled = true;
          this.rr3.RCDetectorSignalIn += new EventHandler(RCSignalDataIn);                               	
        }
        catch (Exception e)
        {
          string message = "Unable to start signal input: " + e.Message;
          MessageBox.Show(message,"Signal DB Utility Error",
          MessageBoxButtons.OK,
          MessageBoxIcon.Asterisk);
        }
      }
    }
	
    public IObvaRo3 ObvaRo3
    {
      get
      {     
        return this.rr3;
      }

      set
      {
        // The old unit is disabled and unsubscribed before switching, so it no longer calls into
        // this form.
        if (this.rr3 != null)
        {
          this.rr3.RCDetectorEnabled = false;
          this.rr3.RCDetectorSignalIn -= new EventHandler(RCSignalDataIn);
        }
        this.rr3 = value;
        // Runs even when value is null; StartSignalDecoding then does nothing.
        this.StartSignalDecoding();
      }
    }


    #endregion
        #region events
	#region RC signal input
    /// <summary>
    /// the event handler for signals from the RR3 unit
    /// </summary>
    /// <param name="sender">RR unit</param>
    /// <param name="e">SignalEventArgs</param>
    public void RCSignalDataIn(object sender, EventArgs e)
    {
      // Reads rr3 before checking the event type, so this handler relies on rr3 being set whenever
      // it is subscribed.
      string prefixMsg = "RR3 (" + rr3.LocationInformation.Name + "): ";
      
      SignalEventArgs sigEvent = e as SignalEventArgs;
      if (sigEvent == null)
      {
        PrintText(prefixMsg + "Unknown event type.\n");
        return;
      }
      switch (sigEvent.Action)
      {
        case SignalEventAction.ERROR_OCCURED:
        {
          PrintText(prefixMsg + "Error during RC detector input: " +
            sigEvent.Exception.Message +  "\n");
          break;
        }
        case SignalEventAction.DATA_READY:
        {
          if (this.avDeviceDB!=null )
          {
            try
            {
              SignalKey sigKey = this.avDeviceDB.DecodeSignal(sigEvent.ModulatedSignal);
              PrintText(prefixMsg + "Input RC signal: " +
                sigKey + 
                " (" + sigEvent.ModulatedSignal.SigData.Length + ")\n"
              );
                  
            }
            catch (Exception exp)
            {
              PrintText(prefixMsg + "Error during signal decoding: " +
                exp.Message + "\n" + exp.StackTrace + "\n"
              );
            }
          }
          else
          {
            // Without a device DB the signal is still acknowledged, but nothing is decoded.
            PrintText(prefixMsg + "Input RC signal: \n");                
          }
          break;
        }
        case SignalEventAction.TIMEOUT:
        // Timeouts and cancellations are expected and print nothing.
        case SignalEventAction.CANCELLED:
        {
          break;
        }
        default:
        {
        
          PrintText(prefixMsg + "Unknown return\n");
          break;
        }
      }
    }
    #endregion


    #region write text into textbox
    protected delegate void OutputTextCallback(string text);
  

    protected void PrintText(string msg)
    {
      // Every line gets a time prefix, e.g. "[14:03:27] RR3 (...): ...". The caller supplies the
      // trailing newline.
      string line = String.Format("[{0:HH:mm:ss}] {1}", DateTime.Now, msg);
      
      if (this.outputTextBox.InvokeRequired)
      {
        // The detector event may arrive off the UI thread; AppendText is marshalled to the thread
        // that owns the text box so the control is only touched there.
        this.outputTextBox.Invoke(new OutputTextCallback(this.outputTextBox.AppendText), new object[] { line });
      }
      else
      {
        this.outputTextBox.AppendText(line);       
      }
    }

    #endregion

      #region SignalViewer closing
	/// <summary>
	/// cosing event registered at the SignalViewer 
	/// </summary>
	/// <param name="sender">related object</param>
	/// <param name="e">event args</param>
    private void SignalViewDialog_Closing(object sender, CancelEventArgs e)
      {
      // unregister event since the object is destroyed.
      this.sigViewDialog.Closing -= new CancelEventHandler(SignalViewDialog_Closing);
      // Cleared so the closed dialog is no longer referenced by this form.
      this.sigViewDialog = null;
      }
    #endregion
        #endregion events
  } // end class DecodeForm
}
