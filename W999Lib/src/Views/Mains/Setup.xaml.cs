namespace W999Lib.Views.Mains
{
    using System.Windows.Controls;

    /// <summary>
    /// Setup.xaml 的互動邏輯
    /// </summary>
    public partial class Setup : UserControl
    {
        #region Constructors
        public Setup()
        {
            InitializeComponent();
        }
        #endregion Constructors
    }
}
