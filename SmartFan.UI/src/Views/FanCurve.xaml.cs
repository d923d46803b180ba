/*
 * Code-behind for the fan-curve control. It builds its own FanCurveViewModel, makes it the
 * DataContext and hands it the eight node rectangles plus the temperature and speed guide lines
 * and labels. A left press on a node inside Curve starts a drag, later mouse moves are forwarded
 * as positions relative to Curve, and a left release ends the drag. While a node is selected, the
 * arrow keys nudge it one step at a time.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmartFan.UI.ViewModels;
using System.Windows.Shapes;

namespace SmartFan.UI.Views
{
    /// <summary>
    /// FanCurve.xaml 的交互逻辑
    /// </summary>
    public partial class FanCurve : UserControl
    {
        /// <summary>
        /// Created here, so FanSetup reads it back through this control's DataContext instead of
        /// supplying one.
        /// </summary>
        private FanCurveViewModel _viewModel;
        /// <summary>
        /// True only from a left press that hit a node until the next left release; MouseMove
        /// checks it.
        /// </summary>
        private bool isDrag = false;

        public FanCurve()
        {
            InitializeComponent();
            _viewModel = new FanCurveViewModel();
            DataContext = _viewModel;
            // Added in order 0 to 7, so each rectangle's position in RectPoints matches the number
            // in its name.
            _viewModel.RectPoints.Add(RectPoint0);
            _viewModel.RectPoints.Add(RectPoint1);
            _viewModel.RectPoints.Add(RectPoint2);
            _viewModel.RectPoints.Add(RectPoint3);
            _viewModel.RectPoints.Add(RectPoint4);
            _viewModel.RectPoints.Add(RectPoint5);
            _viewModel.RectPoints.Add(RectPoint6);
            _viewModel.RectPoints.Add(RectPoint7);
            _viewModel.TempLine = TempLine;
            _viewModel.TempText = TempText;
            _viewModel.SpeedLine = SpeedLine;
            _viewModel.SpeedText = SpeedText;
        }

        private void Curve_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Passes Curve's rendered width and height to the view model on every resize.
            _viewModel.CurveSize = new System.Windows.Size(Curve.ActualWidth, Curve.ActualHeight);
        }

        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var position = new System.Windows.Point();
            position = e.GetPosition(Curve);
            // The bounds are strict: with a width of 400, a press at X = 400 or X = 0 is ignored
            // and left unhandled.
            if (position.X<Curve.ActualWidth && position.X> 0.0
                && position.Y< Curve.ActualHeight && position.Y>0.0)
            {
                // A drag can start only when the press came from a Rectangle and the view model
                // accepts it. Presses elsewhere inside Curve are still marked handled.
                Rectangle rectPoint = e.Source as Rectangle;
                if (rectPoint != null)
                {
                    if (_viewModel.MouseClickOnPoint(rectPoint))
                    {
                        isDrag = true;
                    }
                }
                e.Handled = true;
            }
        }

        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isDrag = false;
        }

        private void LayoutRoot_MouseMove(object sender, MouseEventArgs e)
        {
            // Without a successful press, moves are ignored. The position is not clamped here, so
            // it may lie outside Curve.
            if (!isDrag) return;
            var position = new System.Windows.Point();
            position = e.GetPosition(Curve);
            _viewModel.DragMove(position);
        }

        private void LayoutRoot_MouseEnter(object sender, MouseEventArgs e)
        {
            _viewModel.IsCurveEnabled = true;
            // Entering the curve removes keyboard focus from whatever element held it, such as a
            // value text box.
            System.Windows.Input.Keyboard.ClearFocus();
        }

        private void LayoutRoot_MouseLeave(object sender, MouseEventArgs e)
        {
            _viewModel.IsCurveEnabled = false;
        }

        private void Curve_KeyDown(object sender, KeyEventArgs e)
        {
            // -1 means no node is selected. The key is then left unhandled for other handlers.
            if(_viewModel.SelectedIndex == -1)
            {
                return;
            }
            // Set before the switch, so while a node is selected every key is swallowed, not just
            // the arrows.
            e.Handled = true;
            switch (e.Key)
            {
                case Key.Left:
                    _viewModel.MoveNode(-1, 0);
                    return;
                case Key.Right:
                    _viewModel.MoveNode(1, 0);
                    return;
                case Key.Up:
                    // The vertical step is positive for Up, the reverse of screen coordinates,
                    // where Y grows downward.
                    _viewModel.MoveNode(0, 1);
                    return;
                case Key.Down:
                    _viewModel.MoveNode(0, -1);
                    return;
            }
        }
    }
}
