/*
 * Wraps a slider so that each change of its value is raised as an int through SliderValueChanged,
 * next to an int SliderValue dependency property that defaults to 0.
 */
using System;
using System.Windows.Controls;

namespace ObvaRo.TormeRio.ObvaRoX
{
    public partial class ColourSlider : UserControl
    {
        public static readonly System.Windows.DependencyProperty SliderValueProperty =
            System.Windows.DependencyProperty.Register("SliderValue", typeof(int), typeof(ColourSlider), new System.Windows.PropertyMetadata(0));

        public int SliderValue
        {
            get { return (int)GetValue(SliderValueProperty); }
            set { SetValue(SliderValueProperty, value); }
        }

        public event EventHandler<int> SliderValueChanged;

        public ColourSlider()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The double value is cut toward zero when cast, so 12.9 is reported as 12; the
        /// SliderValue property is not touched here.
        /// </summary>
        private void SliderOnValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            SliderValueChanged?.Invoke(this, (int)e.NewValue);
        }
    }
}
