using System.Windows.Controls;

namespace WifiLib.Views
{
    /// <summary>
    /// The network list of one adapter (navigation key "WifiConnected").
    /// </summary>
    public partial class Info : UserControl
    {
        public Info()
        {
            InitializeComponent();
        }
    }
}
