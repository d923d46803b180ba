/*
 * Code-behind for a two-colour LED view. It keeps two selection flags on its view model mutually
 * exclusive as drop-downs open, and adds the same text box and toggle input behaviour as its
 * three-flag counterpart. The view model is cast from the DataContext once, right after
 * InitializeComponent, and a context assigned later is not picked up.
 */
namespace Z490Lib.Views.LEDs
{
	/// <summary>
	/// LEDfore499.xaml の相互作用ロジック
	/// </summary>
	public partial class LEDforE499
	{
		#region Constructor

		public LEDforE499()
		{
			InitializeComponent();
			_viewModel = this.DataContext as ViewModels.LEDs.LEDforE499ViewModel;
		}

		#endregion Constructor

		#region Private Field

		private ViewModels.LEDs.LEDforE499ViewModel _viewModel = null;

		#endregion Private Field

		#region Item Changed

		private void RGB1_DropDownOpened(object sender, System.EventArgs e)
		{
			// While IsLEDLinked is true, opening RGB1 changes neither flag, whereas opening RGB2
			// always selects RGB2.
			if (!_viewModel.IsLEDLinked)
			{
				_viewModel.IsRGB1Selected = true;
				_viewModel.IsRGB2Selected = false;
			}
		}

		private void RGB2_DropDownOpened(object sender, System.EventArgs e)
		{
			_viewModel.IsRGB1Selected = false;
			_viewModel.IsRGB2Selected = true;
		}

		#endregion Item Changed

		#region UIElement Event

		#region TextBox

		private void Text_SelectAll(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{ (sender as System.Windows.Controls.TextBox)?.SelectAll(); }

		private void Text_SelectAll(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{ (sender as System.Windows.Controls.TextBox)?.SelectAll(); }

		private void Text_IgnoreSelectAll(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			var textBox = sender as System.Windows.Controls.TextBox;
			if (textBox is null) return;

			// Handling the focusing click keeps the caret from being placed, so the whole text
			// stays selected from the focus handler.
			if (!textBox.IsKeyboardFocusWithin)
			{
				e.Handled = true;
				textBox.Focus();
			}
		}

		private void Text_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Enter pushes Text into the bound source immediately.
			if (e.Key.Equals(System.Windows.Input.Key.Return))
				(sender as System.Windows.Controls.TextBox)?.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty)?.UpdateSource();
		}

		#endregion TextBox

		#region ToggleBotton

		private void Toggle_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			var button = sender as System.Windows.Controls.Primitives.ToggleButton;
			if (button is null) return;

			if (button.IsChecked.HasValue)
			{
				var clickPoint = e.GetPosition(button);
				bool isChecked = button.IsChecked.Value;
				var half = button.Width / 2d;
				// Only clicks on the half that would flip the state are let through. With Width 80
				// (half 40), an unchecked button ignores X=20 and toggles on at X=50.
				if ((isChecked && clickPoint.X >= half) || (!isChecked && clickPoint.X < half))
					e.Handled = true;
			}
		}

		#endregion ToggleBotton

		#endregion UIElement Event
	}
}
