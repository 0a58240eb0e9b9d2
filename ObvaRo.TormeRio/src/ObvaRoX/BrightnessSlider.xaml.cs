/*
 * Wraps a slider so that each change of its value is raised as an int through SliderValueChanged,
 * next to an int SliderValue dependency property that defaults to 0.
 */
using System;
using System.Windows.Controls;

namespace ObvaRo.TormeRio.ObvaRoX
{
    public partial class BrightnessSlider : UserControl
    {
        public static readonly System.Windows.DependencyProperty SliderValueProperty =
            System.Windows.DependencyProperty.Register("SliderValue", typeof (int), typeof (BrightnessSlider), new System.Windows.PropertyMetadata(0));

        public int SliderValue
        {
            get { return (int)GetValue(SliderValueProperty); }
            set { SetValue(SliderValueProperty, value); }
        }

        public event EventHandler<int> SliderValueChanged;

        public BrightnessSlider()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles the inner slider's ValueChanged and passes the new value on, cut to an int
        /// toward zero, so 3.7 arrives as 3; nothing is raised when no one has subscribed.
        /// </summary>
        private void SliderOnValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            SliderValueChanged?.Invoke(this, (int) e.NewValue);
        }
    }
}
