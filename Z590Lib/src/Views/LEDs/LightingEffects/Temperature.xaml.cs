using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using MyNetLibrary.View.UserControls;

namespace Z590Lib.Views.LEDs.LightingEffects
{
    /// <summary>
    /// Logica di interazione per Temperature.xaml
    /// </summary>
    public partial class Temperature : UserControl
    {
        public Temperature()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Points the shared popup picker at the clicked button's colour and opens it. Edits made
        /// in the picker write back to that button's bound property.
        /// </summary>
        private void Ellipse_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // Unbinding first stops the previously edited colour property from receiving the newly
            // clicked colour.
            BindingOperations.ClearBinding(cp, ColorPicker.SelectedProperty);
            if (sender is MyNetLibrary.View.CustomControl.MyButton btn)
            {
                cp.Selected = btn.Background as SolidColorBrush;
                Binding binding = new Binding(BindingOperations.GetBinding(btn, MyNetLibrary.View.CustomControl.MyButton.BackgroundProperty).Path.Path)
                {
                    Source = btn.DataContext,
                    Mode = BindingMode.TwoWay,
                };
                cp.SetBinding(ColorPicker.SelectedProperty, binding);
                ColorPickerPopup.IsOpen = true;
            }
        }
        private void Text_SelectAll(object sender, KeyboardFocusChangedEventArgs e)
        {
            (sender as TextBox)?.SelectAll();
        }
        private void Text_SelectAll(object sender, MouseButtonEventArgs e)
        {
            (sender as TextBox)?.SelectAll();
        }
        /// <summary>
        /// The first click on an unfocused box is swallowed and focus is set by hand, so the
        /// select-all done on GotKeyboardFocus survives.
        /// </summary>
        private void Text_IgnoreSelectAll(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBox tb && !tb.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                tb.Focus();
            }
        }
        private void Text_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                (sender as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }
        }
    }
}
