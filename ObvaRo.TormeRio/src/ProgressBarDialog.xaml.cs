/*
 * Shows a progress window whose bar is driven through a static BackgroundWorker: SetProgress
 * reports a value, and the ProgressChanged handler moves it onto the dispatcher thread before
 * setting the bar. RunWait swaps in a fresh worker that steps the bar from zero to the maximum
 * over a given duration and then closes the window. The closing handler cancels every close until
 * AutoClose is set, and only the wait's completion sets it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace ObvaRo.TormeRio {
  public partial class ProgressBarDialog
  {
    /// <summary>
    /// Shared by every instance, so a new dialog or a RunWait call replaces the worker that later
    /// SetProgress calls report to.
    /// </summary>
    static BackgroundWorker bgWorker = null;
    private delegate void ObjectDelegate(object sender, ProgressChangedEventArgs e);
    public static int ProgressBarMaxValue { get; set; }
    public bool AutoClose { get; set; }

    public ProgressBarDialog(Window owner, string title, string text, bool isIndeterminate = false) {
      InitializeComponent();
      Owner = owner;
      ProgressBarSetup(title, text, isIndeterminate);
    }

    public ProgressBarDialog(System.Windows.Forms.IWin32Window owner, string title, string text, bool isIndeterminate = false) {
      InitializeComponent();
      var interopHelper = GetWindowInteropHelper();
      interopHelper.Owner = owner.Handle;
      ProgressBarSetup(title, text, isIndeterminate);
    }

    private WindowInteropHelper GetWindowInteropHelper() {
      return new WindowInteropHelper(this);
    }

    private void ProgressBarSetup(string title, string text, bool isIndeterminate) {
      Title = title;
      label.Content = text;
      ProgressBarMaxValue = Convert.ToInt32(progressBar.Maximum);
      if (isIndeterminate) {
        progressBar.IsIndeterminate = true;
        // Indeterminate dialogs create no worker here, so SetProgress relies on one made earlier
        // or by RunWait.
        return;
      }
      bgWorker = new BackgroundWorker();
      bgWorker.ProgressChanged += BgWorkerProgressChanged;
      bgWorker.WorkerReportsProgress = true;
    }

    public void SetProgress(int progress) {
      bgWorker.ReportProgress(progress);
    }

    private void BgWorkerProgressChanged(object sender, ProgressChangedEventArgs e) {
      // The event may arrive off the UI thread, so the handler calls itself again through the
      // dispatcher before touching the bar.
      if (!Dispatcher.CheckAccess()) {
        Dispatcher.Invoke(new ObjectDelegate(BgWorkerProgressChanged), sender, e);
        return;
      }
      progressBar.Value = e.ProgressPercentage;
    }

    public void RunWait(int waitDuration) {
      bgWorker = new BackgroundWorker();
      bgWorker.ProgressChanged += BgWorkerProgressChanged;
      bgWorker.WorkerReportsProgress = true;
      bgWorker.DoWork += WaitBgWork;
      bgWorker.RunWorkerCompleted += WaitBgWorkCompleted;
      bgWorker.RunWorkerAsync(waitDuration);
    }

    private void WaitBgWork(object sender, DoWorkEventArgs e) {
      // Sleep per step is the total wait divided by the step count; for example, 5000 ms over 100
      // steps gives 50 ms, and integer division drops any remainder.
      var duration = (int)e.Argument / ProgressBarMaxValue;
      for (int prog = 0; prog < ProgressBarMaxValue; prog++) {
        SetProgress(prog);
        System.Threading.Thread.Sleep(duration);
      }
    }

    private void WaitBgWorkCompleted(object sender, RunWorkerCompletedEventArgs e) {
      bgWorker.ProgressChanged -= BgWorkerProgressChanged;
      bgWorker.DoWork -= WaitBgWork;
      bgWorker.RunWorkerCompleted -= WaitBgWorkCompleted;
      // Set before Close so that the closing handler lets this close go through.
      AutoClose = true;
      Close();
    }

    private void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e) {
      if (AutoClose) return;
      e.Cancel = true;
    }
    
  }
}
