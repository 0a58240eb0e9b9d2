/*
 * A WPF picker for 16 IR ports: choosing a port in the combo box moves the slider to that port's
 * stored level and shows it, and moving the slider raises OPChanged with the port and its new
 * level. Device updates are marshalled onto the dispatcher thread before the stored levels are
 * replaced. While the code itself moves the slider, showingLevel is set, so only user moves raise
 * OPChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using global::ObvaRo.ObvaRo4;
using global::ObvaRo.TormeRio.ObvaRo4;

namespace ObvaRo.TormeRio.ObvaRoX
{
    /// <summary>
    /// The IR outputs of an ObvaRo-X: choosing a port shows a slider that sets its power level.
    /// </summary>
    public partial class PowerLevelPortSelector : UserControl
    {
        public class OpChangedEventArgs : EventArgs
        {
            public OutputPort OutputPort { get; set; }
        }

        private int[] powerLevels = new int[16];
        private bool showingLevel;

        /// <summary>Raised with OpChangedEventArgs.</summary>
        public event EventHandler OPChanged;

        public PowerLevelPortSelector()
        {
            InitializeComponent();
            for (int port = 1; port <= powerLevels.Length; port++) portComboBox.Items.Add(port);
        }

        /// <summary>
        /// Takes the ports' new levels; the device may raise this off the UI thread.
        /// </summary>
        public void IROutputsChanged(object sender, EventArgs e)
        {
            var args = e as IROutputsChangedEventArgs;
            if (args == null) return;
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new EventHandler(IROutputsChanged), sender, e);
                return;
            }
            // The array is replaced by reference. It needs at least 16 entries, or ShowLevel
            // throws for the higher ports.
            powerLevels = args.PowerLevels;
            ShowLevel();
        }

        public void HideSlider()
        {
            slider.Visibility = Visibility.Hidden;
            // With no selection, ShowLevel and the slider handler both return early until a port
            // is chosen again.
            portComboBox.SelectedIndex = -1;
        }

        private void PortOnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowLevel();
        }

        private void ShowLevel()
        {
            if (portComboBox.SelectedIndex < 0) return;
            showingLevel = true;
            // Combo index 0 is port 1; for example, choosing port 5 reads powerLevels[4].
            slider.Value = powerLevels[portComboBox.SelectedIndex];
            showingLevel = false;
            slider.Visibility = Visibility.Visible;
        }

        private void SliderOnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (showingLevel || portComboBox.SelectedIndex < 0) return;
            // The cast truncates the slider value, so 42.7 is sent as 42.
            OPChanged?.Invoke(this, new OpChangedEventArgs
            {
                OutputPort = new OutputPort { PortNumber = portComboBox.SelectedIndex + 1, PowerLevel = (int)e.NewValue }
            });
        }
    }
}
