/*
 * Code-behind for a breathing lighting view: clicking a colour button points the colour picker
 * `cp` at that button's colour and opens its popup, and the text box handlers select all text on
 * focus and commit text on Enter.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using JALNOVEX.UI.CustomControls;
using MyNetLibrary.View.CustomControl;

namespace Z790Lib.Views.LEDs.LightingEffects
{
    public partial class Breathing
    {
        public Breathing()
        {
            InitializeComponent();
        }

        private void Ellipse_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // Detach the picker first, so setting Selected below doesn't write into the previously
            // clicked button's source.
            BindingOperations.ClearBinding(cp, MyNetLibrary.View.UserControls.ColorPicker.SelectedProperty);
            if (sender is MyButton b)
            {
                cp.Selected = b.Background as System.Windows.Media.SolidColorBrush;
                // Rebinds the picker two-way to the button's own Background path on its
                // DataContext, so picked colours reach the same property.
                var binding = new System.Windows.Data.Binding(BindingOperations.GetBinding(b, System.Windows.Controls.Control.BackgroundProperty).Path.Path)
                {
                    Source = b.DataContext,
                    Mode = System.Windows.Data.BindingMode.TwoWay
                };
                cp.SetBinding(MyNetLibrary.View.UserControls.ColorPicker.SelectedProperty, binding);
                ColorPickerPopup.IsOpen = true;
            }
        }

        private void Text_SelectAll(object sender, KeyboardFocusChangedEventArgs e)
        {
            (sender as System.Windows.Controls.TextBox)?.SelectAll();
        }

        private void Text_SelectAll(object sender, MouseButtonEventArgs e)
        {
            (sender as System.Windows.Controls.TextBox)?.SelectAll();
        }

        private void Text_IgnoreSelectAll(object sender, MouseButtonEventArgs e)
        {
            if (sender is System.Windows.Controls.TextBox textBox && !textBox.IsKeyboardFocusWithin)
            {
                // The first click on an unfocused box is swallowed so the caret doesn't undo the
                // select-all.
                e.Handled = true;
                textBox.Focus();
            }
        }

        private void Text_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;
            (sender as System.Windows.Controls.TextBox)?.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty)?.UpdateSource();
        }
    }
}
