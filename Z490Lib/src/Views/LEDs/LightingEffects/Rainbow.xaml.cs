/*
 * Code-behind for a WPF control that only sets text box behavior: the text is selected when the
 * box gains focus or is clicked, and Enter pushes the text into its binding source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Z490Lib.Views.LEDs.LightingEffects
{
    /// <summary>
    /// Логика взаимодействия для Rainbow.xaml
    /// </summary>
    public partial class Rainbow : UserControl
    {
        public Rainbow()
        {
            InitializeComponent();
        }

        private void Text_SelectAll(object sender, KeyboardFocusChangedEventArgs e) => (sender as TextBox)?.SelectAll();
        private void Text_SelectAll(object sender, MouseButtonEventArgs e) => (sender as TextBox)?.SelectAll();
        private void Text_IgnoreSelectAll(object sender, MouseButtonEventArgs e)
        {
            // Only a click on an unfocused box is swallowed, which stops the mouse from placing
            // the caret; the box is focused instead.
            if (sender is TextBox t && !t.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                t.Focus();
            }
        }
        private void Text_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                (sender as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        }
    }
}
