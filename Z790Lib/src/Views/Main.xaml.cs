using System.Windows.Controls;

namespace Z790Lib.Views
{
    /// <summary>
    /// The board's page: the summary, the menu, the profile and setup buttons, and the region the
    /// menu navigates.
    /// </summary>
    public partial class Main : UserControl
    {
        public Main()
        {
            InitializeComponent();
        }
    }
}
