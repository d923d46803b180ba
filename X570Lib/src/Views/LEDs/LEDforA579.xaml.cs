using System;
using System.Windows.Controls;
using System.Windows.Input;
using X570Lib.ViewModels.LEDs;

namespace X570Lib.Views.LEDs
{
    /// <summary>
    /// LEDforA579.xaml の相互作用ロジック
    /// </summary>
    public partial class LEDforA579 : UserControl
    {
        private LEDforA579ViewModel _viewModel;

        public LEDforA579()
        {
            InitializeComponent();
            // DataContext is read only once here; if it is assigned later or is another type,
            // _viewModel stays null and zone handlers do nothing.
            _viewModel = DataContext as LEDforA579ViewModel;
        }

        private void Onboard_DropDownOpened(object sender, EventArgs e)
        {
            _viewModel?.SetZoneSelected(ZensaLix.Hardwares.Z590.LEDZone.ARGB1);
        }

        private void RGB1_DropDownOpened(object sender, EventArgs e)
        {
            _viewModel?.SetZoneSelected(ZensaLix.Hardwares.Z590.LEDZone.RGB1);
        }

        private void RGB2_DropDownOpened(object sender, EventArgs e)
        {
            _viewModel?.SetZoneSelected(ZensaLix.Hardwares.Z590.LEDZone.RGB2);
        }

        private void RGB3_DropDownOpened(object sender, EventArgs e)
        {
            _viewModel?.SetZoneSelected(ZensaLix.Hardwares.Z590.LEDZone.ARGB3);
        }

        private void RGB4_DropDownOpened(object sender, EventArgs e)
        {
            _viewModel?.SetZoneSelected(ZensaLix.Hardwares.Z590.LEDZone.ARGB4);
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
            TextBox textBox = sender as TextBox;
            // Swallowing the first click keeps it from placing the caret and undoing the
            // select-all that Focus triggers through GotKeyboardFocus; later clicks edit normally.
            if ((textBox != null) && (!textBox.IsKeyboardFocusWithin))
            {
                e.Handled = true;
                textBox.Focus();
            }
        }


        private void Text_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return pushes the text to the bound source; the key is left unhandled.
            if (e.Key == Key.Return)
            {
                (sender as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }
        }
    }
}
