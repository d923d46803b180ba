using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using MyNetLibrary.View.CustomControl;

namespace Z590Lib.Views.LEDs.LightingEffects
{
    /// <summary>
    /// Логика взаимодействия для Pulse.xaml
    /// </summary>
    public partial class Pulse : UserControl
    {
        public Pulse()
        {
            InitializeComponent();
        }

        private void Ellipse_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // Detach the picker from the previously clicked button first, so assigning Selected
            // below cannot overwrite that button's colour.
            System.Windows.Data.BindingOperations.ClearBinding(cp, MyNetLibrary.View.UserControls.ColorPicker.SelectedProperty);

            if (sender is MyButton b)
            {
                cp.Selected = b.Background as System.Windows.Media.SolidColorBrush;
                // Background must be bound with a path; the picker is rebound two-way to that path
                // on the button's DataContext so its edits reach the source.
                Binding SelectedColorBinding = new Binding(System.Windows.Data.BindingOperations.GetBinding(b, MyButton.BackgroundProperty).Path.Path);
                SelectedColorBinding.Source = b.DataContext;
                SelectedColorBinding.Mode = BindingMode.TwoWay;
                cp.SetBinding(MyNetLibrary.View.UserControls.ColorPicker.SelectedProperty, SelectedColorBinding);
                ColorPickerPopup.IsOpen = true;
            }
        }

        private void Text_SelectAll(object sender, KeyboardFocusChangedEventArgs e) => (sender as TextBox)?.SelectAll();
        private void Text_SelectAll(object sender, MouseButtonEventArgs e) => (sender as TextBox)?.SelectAll();
        private void Text_IgnoreSelectAll(object sender, MouseButtonEventArgs e)
        {
            // Swallow the first click on an unfocused box so the caret cannot undo the select-all
            // from GotKeyboardFocus.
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
