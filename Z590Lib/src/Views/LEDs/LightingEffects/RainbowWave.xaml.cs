using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Z590Lib.Views.LEDs.LightingEffects
{
    /// <summary>
    /// Logica di interazione per RainbowWave.xaml
    /// </summary>
    public partial class RainbowWave : UserControl
    {
        public RainbowWave()
        {
            InitializeComponent();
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
        /// Swallows only the click that gives focus, so the text selected on focus is not replaced
        /// by a caret.
        /// </summary>
        private void Text_IgnoreSelectAll(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBox tb && !tb.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                tb.Focus();
            }
        }
        /// <summary>
        /// Return updates the bound slider Value immediately. Other keys pass through untouched.
        /// </summary>
        private void Text_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                (sender as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }
        }
    }
}
