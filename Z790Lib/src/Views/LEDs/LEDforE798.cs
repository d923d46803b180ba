        using System;
        using System.Windows.Controls;
        using System.Windows.Input;
        using System.Windows.Markup;
        
        namespace Z790Lib.Views.LEDs
        {
            public partial class LEDforE798 : UserControl
            {
                /// <summary>
                /// Read once in the constructor, so a DataContext assigned later is not picked up.
                /// While it is null, every zone handler does nothing, including Onboard, which
                /// picks ARGB_COVER.
                /// </summary>
                private ViewModels.LEDs.LEDforE798ViewModel _viewModel;
                public LEDforE798()
                {
                    InitializeComponent();
                    // Prism's AutoWireViewModel sets DataContext while the XAML loads, so the view
                    // model is there only after InitializeComponent. A DataContext of another type
                    // leaves the field null.
                    _viewModel = DataContext as ViewModels.LEDs.LEDforE798ViewModel;
                }
        
                #region Event Handlers
                /// <summary>
                /// Set the zone selected in the viewmodel
                /// </summary>
                private void Onboard_Selected(object sender, EventArgs e)
                => _viewModel?.SetZoneSelected(Enums.LedZoneEnum.ARGB_COVER);
                /// <summary>
                /// Set the zone selected in the viewmodel
                /// </summary>
                private void ARGB1_Selected(object sender, EventArgs e)
                => _viewModel?.SetZoneSelected(Enums.LedZoneEnum.ARGB_1);
                /// <summary>
                /// Set the zone selected in the viewmodel
                /// </summary>
                private void ARGB2_Selected(object sender, EventArgs e)
                => _viewModel?.SetZoneSelected(Enums.LedZoneEnum.ARGB_2);
                /// <summary>
                /// Set the zone selected in the viewmodel
                /// </summary>
                private void ARGB3_Selected(object sender, EventArgs e)
                => _viewModel?.SetZoneSelected(Enums.LedZoneEnum.ARGB_3);
                /// <summary>
                /// Set the zone selected in the viewmodel
                /// </summary>
                private void ARGB4_Selected(object sender, EventArgs e)
                => _viewModel?.SetZoneSelected(Enums.LedZoneEnum.ARGB_4);
                #endregion Event Handlers
        
                #region Textbox Events
                /// <summary>
                /// Select the text when focus is received from keyboard navigation.
                /// </summary>
                /// <param name="sender"></param>
                /// <param name="e"></param>
                private void Text_SelectAll(object sender, KeyboardFocusChangedEventArgs e)
                => (sender as TextBox)?.SelectAll();
                /// <summary>
                /// Select the text when the textbox is double clicked.
                /// </summary>
                /// <param name="sender"></param>
                /// <param name="e"></param>
                private void Text_SelectAll(object sender, MouseButtonEventArgs e)
                => (sender as TextBox)?.SelectAll();
                /// <summary>
                /// Do not select any of the text when the text box is selected.
                /// </summary>
                /// <param name="sender"></param>
                /// <param name="e"></param>
                private void Text_IgnoreSelectAll(object sender, MouseButtonEventArgs e)
                {
                    var textBox = sender as TextBox;
                    //  Don't select any of the text if it is already captured the keyboard focus.
                    if (textBox != null && !textBox.IsKeyboardFocusWithin)
                    {
                        // Handling the press stops the TextBox from putting the caret at the click
                        // point, which would undo the SelectAll run from GotKeyboardFocus. Once
                        // the box has focus, clicks pass through so the caret can be placed.
                        e.Handled = true;
                        textBox.Focus();
                    }
                }
                /// <summary>
                /// Executes the binding on Return Key.
                /// </summary>
                /// <param name="sender"></param>
                /// <param name="e"></param>
                private void Text_PreviewKeyDown(object sender, KeyEventArgs e)
                {
                    // This pushes the typed count at once instead of waiting for the binding's own
                    // trigger. Key.Return and Key.Enter share one value, so either Enter key
                    // applies. With no Text binding, nothing is pushed.
                    if (e.Key is Key.Return)
                        (sender as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                }
                #endregion Textbox Events
            }
        }
