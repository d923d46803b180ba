/*
 * Code for the fan setup window. It creates a FanSetupViewModel from the fan control and property
 * name, then gives it the view model that the embedded FanCurve control created for itself. Apply,
 * Default and Cancel delegate to the view model, and Apply and Cancel also close the window. The
 * node value text boxes keep their NodeVM in step: focus marks the node selected and losing focus
 * clears that. Only digits can be typed, empty text becomes "0", and Return pushes the text to the
 * source and then asks the view model to update that node.
 */
using System.Windows;
using System.Windows.Input;
using JALNOVEX.UI.CustomControls;
using ELeetX.Core.Enums;
using SmartFan.UI.ViewModels;
using SmartFan.UI.Interfaces;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Data;

namespace SmartFan.UI.Views
{
    /// <summary>
    /// FanSetup.xaml 的交互逻辑
    /// </summary>
    public partial class FanSetup: Window
    {
        private FanSetupViewModel _viewModel;
        public FanSetup(PropertyNameEnum propertyName, IFanControl fanControl)
        {
            InitializeComponent();
            _viewModel = new FanSetupViewModel(fanControl, propertyName);
            DataContext = _viewModel;
            // Must follow InitializeComponent, because only then does the FanCurve control exist.
            // The cast yields null if its DataContext is not a FanCurveViewModel.
            _viewModel.FanCurve = FanCurve.DataContext as FanCurveViewModel;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing anywhere not handled by a child drags the window, and the apply-to panel is
            // then hidden.
            this.DragMove();
            if (_viewModel != null)
            {
                _viewModel.IsShowApplyTo = false;
            }
        }

        private void btnShowApplyTo_Click(object sender, RoutedEventArgs e)
        {
            _viewModel?.ShowApplyTo();
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            _viewModel?.Apply();
            // The window closes after Apply, while Default leaves it open.
            Close();
        }

        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {
            _viewModel?.Default();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _viewModel?.DoCancel();
            Close();
        }

        public void FanSpeed(string speed)
        {
            // Lets code holding this window set the speed text shown by the view model.
            _viewModel.FanSpeed = speed;
        }

        private void Text_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox textBox = e.Source as TextBox;
            if(textBox != null)
            {
                NodeVM nodeVM = textBox.DataContext as NodeVM;
                if(nodeVM != null)
                {
                    // An emptied box is refilled with "0" when it loses focus, so it never stays
                    // blank.
                    if(textBox.Text == "")
                    {
                        textBox.Text = "0";
                    }
                    nodeVM.IsSelected = false;
                }
            }
        }

        private void Text_SelectAll(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox textBox = e.Source as TextBox;
            if (textBox != null)
            {
                NodeVM nodeVM = textBox.DataContext as NodeVM;
                if (nodeVM != null)
                {                    
                    // Focus entering a node's box marks that node selected; Text_LostFocus clears
                    // it again.
                    nodeVM.IsSelected = true;
                }
            }
        }
        private void Text_SelectAll(object sender, MouseButtonEventArgs e)
        {
        }

        private void Text_IgnoreSelectAll(object sender, MouseButtonEventArgs e)
        {
            var textBox = sender as TextBox;
            // On the first press in an unfocused box, the press is swallowed and replaced by a
            // plain focus, so the box's own click handling does not run for it.
            if (textBox != null && !textBox.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                textBox.Focus();
            }
        }

        private void NumbericInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects any input containing a non-digit, such as "-" or ".". An empty composition
            // passes, because All is true for no characters.
            if (!e.Text.All(c => char.IsDigit(c)))
            {
                e.Handled = true;
            }
        }

        private void Text_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var index = -1;               
                TextBox textBox = sender as TextBox;
                if(textBox != null)
                {
                    // The source is updated before UpdateNode, so the view model reads the value
                    // just typed, with empty text already turned into "0".
                    textBox.Text = textBox.Text == "" ? "0" : textBox.Text;
                    NodeVM nodeVM = textBox.DataContext as NodeVM;
                    if(nodeVM != null)
                    {
                        index = nodeVM.Index;
                    }
                }
                BindingExpression be = textBox?.GetBindingExpression(TextBox.TextProperty);
                be?.UpdateSource();
                // index stays -1 when the sender is not a TextBox or has no NodeVM, and then no
                // node update happens.
                if (index >= 0)
                {
                    _viewModel.UpdateNode(index, false);
                }
            }
            else if(e.Key == Key.Space)
            {
                // Space is swallowed because it is not a digit, and TextInput filtering alone does
                // not block it.
                e.Handled = true;
            }
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border border = sender as Border;
            Point point = e.GetPosition(border);
            // Uses the declared Width: with a Width of 200, X = 99 focuses the Temp box and X =
            // 100 the Speed box.
            bool isTemp = point.X < border.Width / 2;
            var children = (border.Child as StackPanel).Children;
            foreach (var item in children)
            {
                TextBox textBox = item as TextBox;
                if (textBox != null)
                {
                    if (textBox.Name == "Temp" && isTemp)
                    {
                        textBox.Focus();
                    }
                    else if (textBox.Name == "Speed" && !isTemp)
                    {
                        textBox.Focus();
                    }
                }
            }
        }
    }
}
