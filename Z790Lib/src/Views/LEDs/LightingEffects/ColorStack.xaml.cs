/*
 * Edits an effect's colour swatches and text fields. Clicking a MyButton swatch binds cp's
 * Selected two-way to the data property behind that swatch's Background, then opens
 * ColorPickerPopup. The text handlers select all on focus or click and commit the value on Enter.
 */
using MyNetLibrary.View.CustomControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Z790Lib.Views.LEDs.LightingEffects;

/// <summary>
/// Interaction logic for ColorStack.xaml
/// </summary>
public partial class ColorStack : UserControl
{
    public ColorStack()
    {
        InitializeComponent();
    }

    private void Ellipse_MouseLeftButtonDown(object sender, RoutedEventArgs e)
    {
        // Cleared first so the next pick no longer writes into the swatch clicked before.
        BindingOperations.ClearBinding(cp, MyNetLibrary.View.UserControls.ColorPicker.SelectedProperty);
        if (sender is MyButton button)
        {
            cp.Selected = button.Background as SolidColorBrush;
            // Copies only the path of the swatch's Background binding and roots it at the swatch's
            // DataContext, so picked colours land in the same source property.
            var binding = new Binding(BindingOperations.GetBinding(button, BackgroundProperty).Path.Path);
            binding.Source = button.DataContext;
            binding.Mode = BindingMode.TwoWay;
            cp.SetBinding(MyNetLibrary.View.UserControls.ColorPicker.SelectedProperty, binding);
            ColorPickerPopup.IsOpen = true;
        }
    }

    private void Text_SelectAll(object sender, KeyboardFocusChangedEventArgs e)
        => (sender as TextBox)?.SelectAll();

    private void Text_SelectAll(object sender, MouseButtonEventArgs e)
        => (sender as TextBox)?.SelectAll();

    private void Text_IgnoreSelectAll(object sender, MouseButtonEventArgs e)
    {
        if (sender is TextBox box && !box.IsKeyboardFocusWithin)
        {
            e.Handled = true;
            box.Focus();
        }
    }

    private void Text_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key is Key.Return)
            (sender as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
    }
}
