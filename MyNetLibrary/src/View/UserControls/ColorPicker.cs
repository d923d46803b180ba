using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace MyNetLibrary.View.UserControls {
    /// <summary>
    /// Picks a colour with three sliders (red, green, blue) under a swatch of it. Selected follows
    /// the sliders and sets them; it binds two-way by default.
    /// </summary>
    public class ColorPicker : UserControl {
        public static readonly DependencyProperty SelectedProperty =
            DependencyProperty.Register(
                "Selected",
                typeof(SolidColorBrush),
                typeof(ColorPicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, onSelectedChanged));

        public SolidColorBrush Selected {
            get { return (SolidColorBrush)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        private readonly Slider[] _sliders = new Slider[3];
        private bool _isSettingSliders;

        public ColorPicker() {
            var panel = new StackPanel { Width = 200, Background = Brushes.White };
            var swatch = new Border { Height = 24, Margin = new Thickness(4) };
            swatch.SetBinding(Border.BackgroundProperty, new Binding("Selected") { Source = this });
            panel.Children.Add(swatch);
            Brush[] tracks = { Brushes.Red, Brushes.Green, Brushes.Blue };
            for (int i = 0; i < _sliders.Length; i++) {
                _sliders[i] = new Slider { Minimum = 0, Maximum = 255, IsSnapToTickEnabled = true, TickFrequency = 1, Margin = new Thickness(4), Foreground = tracks[i] };
                _sliders[i].ValueChanged += onSliderChanged;
                panel.Children.Add(_sliders[i]);
            }
            Content = panel;
        }

        private void onSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            if (_isSettingSliders)
                return;
            Selected = new SolidColorBrush(Color.FromRgb((byte)_sliders[0].Value, (byte)_sliders[1].Value, (byte)_sliders[2].Value));
        }

        private static void onSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var picker = (ColorPicker)d;
            Color color = (e.NewValue as SolidColorBrush)?.Color ?? Colors.Black;
            picker._isSettingSliders = true;
            picker._sliders[0].Value = color.R;
            picker._sliders[1].Value = color.G;
            picker._sliders[2].Value = color.B;
            picker._isSettingSliders = false;
        }
    }
}
