/*
 * Code-behind for an overclocking page. It replaces the page ScrollViewer's wheel handling with
 * one-line steps. A flag set while a combo box drop-down is open lets the wheel scroll the list
 * instead. Closing a drop-down asks the view model to show its limit message. Losing focus on the
 * Bclk box runs the view model's Bclk check, and text boxes share select-all and Enter-to-commit
 * behaviour.
 */
namespace Z490Lib.Views.Mains
{
	/// <summary>
	/// OverClocking.xaml の相互作用ロジック
	/// </summary>
	public partial class OverClocking
	{
		#region Constructor

		public OverClocking()
		{
			InitializeComponent();
			_viewModel = this.DataContext as ViewModels.Mains.OverClockingViewModel;
		}

		#endregion Constructor

		#region Private Field

		/// <summary>
		/// True only between a combo box's DropDownOpened and DropDownClosed. The wheel handler
		/// reads it to stand aside.
		/// </summary>
		private bool innerFocused = false;

		private ViewModels.Mains.OverClockingViewModel _viewModel = null;

		#endregion Private Field

		#region UIElement Event

		#region ScrollViewer

		private void OverClocking_ScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
		{
			// ListBox内部におけるホイール操作では、本処理を飛ばす
			if (!innerFocused)
			{
				var SV = sender as System.Windows.Controls.ScrollViewer;
				// Each wheel event moves exactly one line whatever its size: a negative Delta
				// (wheel toward the user) scrolls down, and zero or positive scrolls up.
				if (e.Delta < 0)
					SV.LineDown();
				else
					SV.LineUp();
				// Handled so the ScrollViewer's default wheel scrolling does not also run.
				e.Handled = true;
			}
		}

		#region MyComboBox

		private void MyComboBox_DropDownOpened(object sender, System.EventArgs e)
		{
			innerFocused = true;
		}

		private void MyComboBox_DropDownClosed(object sender, System.EventArgs e)
		{
			// The flag is cleared before ShowLimitMessage, so page wheel scrolling resumes even if
			// that call throws.
			innerFocused = false;
			_viewModel.ShowLimitMessage();
		}

		#endregion MyComboBox

		#endregion ScrollViewer

		#region Bclk

		private void Bclk_LostFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			// Runs the check with false each time the Bclk box loses focus.
			_viewModel.CheckBclk(false);
		}

		#endregion Bclk

		#region TextBox

		private void Text_SelectAll(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{ (sender as System.Windows.Controls.TextBox)?.SelectAll(); }

		private void Text_SelectAll(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{ (sender as System.Windows.Controls.TextBox)?.SelectAll(); }

		private void Text_IgnoreSelectAll(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			var textBox = sender as System.Windows.Controls.TextBox;
			if (textBox is null) return;

			// Marking the focusing click handled keeps the select-all done on focus.
			if (!textBox.IsKeyboardFocusWithin)
			{
				e.Handled = true;
				textBox.Focus();
			}
		}

		private void Text_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key.Equals(System.Windows.Input.Key.Return))
				(sender as System.Windows.Controls.TextBox)?.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty)?.UpdateSource();
		}

		#endregion TextBox

		#endregion UIElement Event
	}
}
