/*
 * Gives the view's text boxes select-all-on-entry behaviour: a click on an unfocused box only
 * focuses it, focus selects everything, and Enter commits the typed value to its binding.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Z790Lib.Views.LEDs.LightingEffects;

/// <summary>
/// Interaction logic for RainbowWave.xaml
/// </summary>
public partial class RainbowWave : UserControl
{
    public RainbowWave()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Runs on a keyboard focus change, which covers tabbing in as well as the focus given by
    /// Text_IgnoreSelectAll.
    /// </summary>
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
