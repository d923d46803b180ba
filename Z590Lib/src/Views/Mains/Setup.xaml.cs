namespace Z590Lib.Views.Mains
{
    using System.Collections.ObjectModel;
    using System.Windows.Controls;

    using Z590Lib.ViewModels.Mains;


    /// <summary>
    /// Setup.xaml 的互動邏輯
    /// </summary>
    public partial class Setup : UserControl
    {
        #region Fields
        private SetupViewModel _viewModel = null;
        #endregion Fields

        #region Constructors
        public Setup()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the named editors and lets Prism set
            // the DataContext.
            this.initialHotkeyEditors();
        }
        #endregion Constructors

        #region Methods
        private void initialHotkeyEditors()
        {
            // Null if DataContext is not a SetupViewModel; the assignment below then throws.
            this._viewModel = this.DataContext as SetupViewModel;
            ObservableCollection<HotkeyEditorUC> hotkeyEditors = new ObservableCollection<HotkeyEditorUC>();

            // Order fixes each editor's index: hotkey1 is item 0, hotkey9 item 8.
            hotkeyEditors.Add(this.hotkey1);
            hotkeyEditors.Add(this.hotkey2);
            hotkeyEditors.Add(this.hotkey3);
            hotkeyEditors.Add(this.hotkey4);
            hotkeyEditors.Add(this.hotkey5);
            hotkeyEditors.Add(this.hotkey6);
            hotkeyEditors.Add(this.hotkey7);
            hotkeyEditors.Add(this.hotkey8);
            hotkeyEditors.Add(this.hotkey9);

            this._viewModel.HotkeyEditors = hotkeyEditors;
        }
        #endregion Methods
    }
}
