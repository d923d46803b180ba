/*
 * Backs the monitoring view: its numeric text boxes accept only digits, commit their text to the
 * binding source on Enter, and select all their text when focused or clicked, while the view
 * scrolls one line per wheel notch.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace Z790Lib.Views.Mains
{
    /// <summary>
    /// Monitoring.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Monitoring : UserControl
    {
        #region TextBox
        private void NumbericInput(object sender, TextCompositionEventArgs e)
        {
            // The whole input chunk is rejected if any character is not a digit, so "12a", "-" or
            // "." never reach the box.
            if (!e.Text.All(c => char.IsDigit(c)))
                e.Handled = true;
        }

        private void Text_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox text = sender as TextBox;
                if (text != null)
                    text.Text = text.Text == "" ? "100" : text.Text;
                text?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }
            else if (e.Key == Key.Space)
                e.Handled = true;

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
            TextBox text = sender as TextBox;
            if (text != null && !text.IsKeyboardFocusWithin)
            {
                // Swallowing the first click on an unfocused box and focusing it directly keeps
                // that click from placing the caret and undoing a select-all made on focus.
                e.Handled = true;
                text.Focus();
            }
        }
        #endregion

        public Monitoring()
        {
            InitializeComponent();
        }

        private void Monitoring_ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            if (e.Delta < 0)
                scrollViewer.LineDown();
            else
                scrollViewer.LineUp();
            e.Handled = true;
        }
    }
}
