using JALNOVEX.UI.CustomControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Z590Lib.ViewModels.Mains;

namespace Z590Lib.Views.Mains
{
    /// <summary>
    /// PackageUC.xaml 的互動邏輯
    /// </summary>
    public partial class PackageUC : UserControl
    {
        /// <summary>
        /// True while a combo box dropdown is open, so the wheel scrolls the open list instead of
        /// the page.
        /// </summary>
        private bool innerFocused = false;
        PackageVM _viewModel;

        public PackageUC()
        {
            InitializeComponent();
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!innerFocused)
            {
                ScrollViewer scroll = sender as ScrollViewer;
                // Each wheel event moves one line, whatever the delta size, and a zero delta
                // scrolls up. Marking it handled stops the default scroll.
                if (e.Delta < 0)
                {
                    scroll.LineDown();
                }
                else
                {
                    scroll.LineUp();
                }
                e.Handled = true;
            }
        }

        private void MyComboBox_DropDownOpened(object sender, System.EventArgs e)
        {
            innerFocused = true;
        }

        private void MyComboBox_DropDownClosed(object sender, System.EventArgs e)
        {
            innerFocused = false;
            // DataContext may not be set during construction, so the view model is fetched on
            // first use.
            if (_viewModel is null)
            {
                _viewModel = DataContext as PackageVM;
            }

            _viewModel?.ShowLimitMessage();
        }

        private void Clock_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_viewModel is null)
            {
                _viewModel = DataContext as PackageVM;
            }

            // The sender must be a TextBox whose DataContext is a ClockItemVM.
            ClockItemVM itemVM = (sender as TextBox).DataContext as ClockItemVM;
            int value = itemVM.Value;
            itemVM.Value = value;
            _viewModel?.CheckBclk(false);
        }

        // 該控制項獲得焦點時
        private void Text_SelectAll(object sender, KeyboardFocusChangedEventArgs e)
        {
            (sender as TextBox)?.SelectAll(); // 全選
        }

        // 該控制項被雙擊時
        private void Text_SelectAll(object sender, MouseButtonEventArgs e)
        {
            (sender as TextBox)?.SelectAll(); // 全選
        }

        // 該控制項沒有獲得焦點時（處理例外）
        private void Text_IgnoreSelectAll(object sender, MouseButtonEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                if (!textBox.IsKeyboardFocusWithin)
                {
                    // Swallowing the first click stops it from placing the caret, so the selection
                    // made on gaining focus survives.
                    e.Handled = true;
                    textBox.Focus();
                }
            }
        }

        // 該控制項執行Enter事件
        private void Text_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) // 按Enter
            {
                var expression = (sender as TextBox)?.GetBindingExpression(TextBox.TextProperty);
                expression?.UpdateSource();
            }
        }
    }
}
