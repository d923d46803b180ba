/*
 * Code-behind for a WPF lighting-effect view whose swatch buttons open a color picker popup and
 * whose text boxes edit values. On a swatch click, the picker cp is rebound two-way to the data
 * property that the button's Background is bound to, so choices flow back to that item. The
 * text-box handlers give select-all on a focusing click and keyboard focus, and commit text when
 * Enter is pressed.
 */
using MyNetLibrary.View.CustomControl;
using MyNetLibrary.View.UserControls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Z790Lib.Views.LEDs.LightingEffects
{
    /// <summary>
    /// Temperature.xaml 的交互逻辑
    /// </summary>
    public partial class Temperature
    {
        public Temperature()
        {
            InitializeComponent();
        }
        private void Ellipse_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // Clearing must come first: with the old binding still attached, setting Selected
            // would overwrite the color of the swatch edited last.
            BindingOperations.ClearBinding(cp, ColorPicker.SelectedProperty);

            MyButton ellipse = sender as MyButton;
            if (ellipse != null)
            {
                #region 里面逻辑要按照DataTemplate来
                cp.Selected = ellipse.Background as System.Windows.Media.SolidColorBrush;
                // The button's Background must be bound through a Binding with a path. That path
                // is copied so the picker targets the identical property.
                Binding binding = new Binding(BindingOperations.GetBinding(ellipse, MyButton.BackgroundProperty).Path.Path);
                // Using the button's data item as source makes picker edits land on the same
                // object that the swatch displays.
                binding.Source = ellipse.DataContext;
                binding.Mode = BindingMode.TwoWay;
                cp.SetBinding(ColorPicker.SelectedProperty, binding);
                #endregion
                ColorPickerPopup.IsOpen = true;
            }
        }
        private void Text_SelectAll(object sender, KeyboardFocusChangedEventArgs e)
        {
            (sender as System.Windows.Controls.TextBox)?.SelectAll();
        }

        /// <summary>
        /// 起到点击TextBox获得焦点并全选值的效果
        /// </summary>
        private void Text_SelectAll(object sender, MouseButtonEventArgs e)
        {
            (sender as System.Windows.Controls.TextBox)?.SelectAll();
        }

        /// <summary>
        /// 起到 前部分操作 + 直接选中TextBox获得焦点并全选值
        /// </summary>
        private void Text_IgnoreSelectAll(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Controls.TextBox t = sender as System.Windows.Controls.TextBox;
            if (t != null && !t.IsKeyboardFocusWithin)
            {
                // This is only taken while the box lacks focus. Marking the click handled stops
                // caret placement, so the focusing click leaves the full value selectable.
                e.Handled = true;
                t.Focus();
            }
        }
        private void Text_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return forces the Text binding to update its source immediately.
            if (e.Key == Key.Return)
            {
                BindingExpression be = (sender as System.Windows.Controls.TextBox)?.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
                be?.UpdateSource();
            }
        }

    }
}
