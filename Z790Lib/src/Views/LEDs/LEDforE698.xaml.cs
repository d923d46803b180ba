/*
 * Code-behind for an LED panel: each selection handler passes a fixed LED zone to the view model,
 * and text-box handlers select all on focus or click and commit edits on Enter.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Z790Lib.Enums;
using Z790Lib.ViewModels.LEDs;

namespace Z790Lib.Views.LEDs
{
	/// <summary>
	/// LEDforE698.xaml 的互動邏輯
	/// </summary>
	public partial class LEDforE698 : UserControl
	{
		private LEDforE698ViewModel _viewModel;

		public LEDforE698()
		{
			InitializeComponent();
			// Read once after InitializeComponent; if DataContext is null or another type, every
			// zone handler does nothing.
			_viewModel = DataContext as LEDforE698ViewModel;
		}

		private void Onboard_Selected(object sender, EventArgs e) => _viewModel?.SetZoneSelected(LedZoneEnum.ARGB_COVER);

		private void OnboardPCH_Selected(object sender, EventArgs e) => _viewModel?.SetZoneSelected(LedZoneEnum.ARGB_PCH);

		private void RGB1_Selected(object sender, EventArgs e) => _viewModel?.SetZoneSelected(LedZoneEnum.RGB_PWM2);

		private void RGB2_Selected(object sender, EventArgs e) => _viewModel?.SetZoneSelected(LedZoneEnum.RGB_PWM1);

		private void ARGB1_Selected(object sender, EventArgs e) => _viewModel?.SetZoneSelected(LedZoneEnum.ARGB_1202);

		private void ARGB2_Selected(object sender, EventArgs e) => _viewModel?.SetZoneSelected(LedZoneEnum.ARGB_1201);

		private void Text_SelectAll(object sender, KeyboardFocusChangedEventArgs e) => (sender as TextBox)?.SelectAll();

		private void Text_SelectAll(object sender, MouseButtonEventArgs e) => (sender as TextBox)?.SelectAll();

		private void Text_IgnoreSelectAll(object sender, MouseButtonEventArgs e)
		{
			// Only clicks on an unfocused box are swallowed and replaced by Focus(); clicks in a
			// focused box place the caret normally.
			if (sender is TextBox textBox && !textBox.IsKeyboardFocusWithin)
			{
				e.Handled = true;
				textBox.Focus();
			}
		}

		private void Text_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Pushes Text to the bound source immediately instead of waiting for focus to leave.
			if (e.Key == Key.Enter)
                (sender as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
		}
	}
}
