using System;
using System.Reflection;
using System.Windows.Forms;

namespace ObvaRo.TormeRio.SoftwareUpdate
{
    /// <summary>
    /// The program's main window, WinForms or WPF, that the update dialogs belong to.
    /// </summary>
    public class HostAppWrapper
    {
        public enum AppTypeEnum
        {
            WindowsForms,
            Wpf
        }

        public HostAppWrapper(Form parent)
        {
            Parent = parent;
            AppType = AppTypeEnum.WindowsForms;
        }

        public HostAppWrapper(System.Windows.Window parent)
        {
            Parent = parent;
            AppType = AppTypeEnum.Wpf;
        }

        public object Parent { get; private set; }

        public AppTypeEnum AppType { get; private set; }

        /// <summary>
        /// The program's assembly, whose title the dialogs show.
        /// </summary>
        public Assembly GetProgramAssembly()
        {
            return Assembly.GetEntryAssembly();
        }

        /// <summary>
        /// Runs the action on the parent's UI thread.
        /// </summary>
        public void Invoke(Action action)
        {
            if (AppType == AppTypeEnum.Wpf)
            {
                // Kept in its own method, so WinForms hosts never load WPF.
                InvokeWpf(action);
                return;
            }
            var form = (Form)Parent;
            if (form.InvokeRequired) form.Invoke(action);
            else action();
        }

        private void InvokeWpf(Action action)
        {
            ((System.Windows.Window)Parent).Dispatcher.Invoke(action);
        }
    }
}
