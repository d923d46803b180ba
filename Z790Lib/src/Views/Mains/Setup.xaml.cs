/*
 * Builds the setup view and hands its nine hotkey editor controls to the SetupViewModel as one
 * collection, in order hotkey1 through hotkey9.
 */
using System.Windows;
using System.Windows.Controls;
using Z790Lib.ViewModels.Mains;

namespace Z790Lib.Views.Mains
{
    /// <summary>
    /// Setup.xaml 的互動邏輯
    /// </summary>
    public partial class Setup : UserControl
    {
        SetupViewModel _viewModel;

        public Setup()
        {
            InitializeComponent();

            initialHotkeyEditors();
        }

        private void initialHotkeyEditors()
        {
            // This runs inside the constructor, so DataContext must already hold a SetupViewModel
            // at that point for the assignment below to succeed.
            _viewModel = DataContext as SetupViewModel;
            System.Collections.ObjectModel.ObservableCollection<HotkeyEditorUC> editors = new System.Collections.ObjectModel.ObservableCollection<HotkeyEditorUC>();
            editors.Add(hotkey1);
            editors.Add(hotkey2);
            editors.Add(hotkey3);
            editors.Add(hotkey4);
            editors.Add(hotkey5);
            editors.Add(hotkey6);
            editors.Add(hotkey7);
            editors.Add(hotkey8);
            editors.Add(hotkey9);
            _viewModel.HotkeyEditors = editors;
        }
    }
}
