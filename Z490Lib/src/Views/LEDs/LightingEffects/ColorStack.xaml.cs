/*
 * Code-behind for an effect editor view that points one shared popup color picker at whichever
 * color button is clicked and gives its text boxes select-all and commit-on-Enter behavior.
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
    /// Logica di interazione per ColorStack.xaml
    /// </summary>
    public partial class ColorStack : UserControl
    {
        public ColorStack()
        {
            InitializeComponent();
        }
        private void Ellipse_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // Cleared even when the sender is not a MyButton, so after such a click the picker is
            // bound to nothing.
            BindingOperations.ClearBinding(cp, ColorPicker.SelectedProperty);
            if (sender is MyNetLibrary.View.CustomControl.MyButton btn)
            {
                // Selected becomes null when the background is not a SolidColorBrush.
                cp.Selected = btn.Background as SolidColorBrush;
                Binding binding = new Binding(BindingOperations.GetBinding(btn, MyNetLibrary.View.CustomControl.MyButton.BackgroundProperty).Path.Path)
                {
                    Source = btn.DataContext,
                    Mode = BindingMode.TwoWay,
                };
                // TwoWay, so picker edits reach the DataContext property and outside changes to it
                // reach the picker.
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
            if (sender is TextBox tb && !tb.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                tb.Focus();
            }
        }
        private void Text_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return commits the text to the bound source right away, not at the binding's own
            // update trigger.
            if (e.Key == Key.Return)
            {
                (sender as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }
        }
    }
}
