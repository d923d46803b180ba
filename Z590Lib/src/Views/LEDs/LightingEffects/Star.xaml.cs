using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Z590Lib.Views.LEDs.LightingEffects
{
    /// <summary>
    /// Logica di interazione per Star.xaml
    /// </summary>
    public partial class Star : UserControl
    {
        public Star()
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
        /// Focus is set manually because the handled click never reaches the TextBox.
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
        /// Text bound to a slider Value commits on focus loss by default, so Enter forces the
        /// commit early.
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
