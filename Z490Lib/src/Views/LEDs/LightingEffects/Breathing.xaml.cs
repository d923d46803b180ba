/*
 * Code-behind for an effect editor: clicking a color button opens a popup picker rebound two-way
 * to the property behind that button's background, and text boxes select all on focus or click and
 * commit on Enter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using MyNetLibrary.View.UserControls;

namespace Z490Lib.Views.LEDs.LightingEffects
{
    /// <summary>
    /// Logica di interazione per Breathing.xaml
    /// </summary>
    public partial class Breathing : UserControl
    {
        public Breathing()
        {
            InitializeComponent();
        }
        private void Ellipse_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // Detaching first keeps the assignment to Selected below from being written back into
            // the previously chosen button's property.
            BindingOperations.ClearBinding(cp, ColorPicker.SelectedProperty);
            if (sender is MyNetLibrary.View.CustomControl.MyButton btn)
            {
                cp.Selected = btn.Background as SolidColorBrush;
                // Same path as the button's Background binding, on its DataContext, so picked
                // colors land in the property that paints the button.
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
        private void Text_IgnoreSelectAll(object sender, MouseButtonEventArgs e)
        {
            // Swallowing the first click keeps it from placing the caret over the selection the
            // focus handler makes.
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
