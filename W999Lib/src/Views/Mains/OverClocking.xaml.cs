namespace W999Lib.Views.Mains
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
		}

		#endregion Constructor

		#region Private Field

		private bool innerFocused = false;

		#endregion Private Field

		#region UIElement Event

		#region ScrollViewer

		/// <summary>
		/// Each wheel notch scrolls the page one line, and a negative Delta means toward the user.
		/// Handling the tunnelling event keeps the inner list boxes from consuming the wheel.
		/// </summary>
		private void OverClocking_ScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
		{
			// ListBox内部におけるホイール操作では、本処理を飛ばす
			if (!innerFocused)
			{
				var SV = sender as System.Windows.Controls.ScrollViewer;
				if (e.Delta < 0)
					SV.LineDown();
				else
					SV.LineUp();
				e.Handled = true;
			}
		}

		#region MyComboBox

		private void MyComboBox_DropDownOpened(object sender, System.EventArgs e)
		{
			// While a drop-down is open, its own list must take the wheel.
			innerFocused = true;
		}

		private void MyComboBox_DropDownClosed(object sender, System.EventArgs e)
		{
			innerFocused = false;
		}

		#endregion MyComboBox

		#endregion ScrollViewer

		#endregion UIElement Event
	}
}
