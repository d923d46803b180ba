using System.Windows.Controls;

namespace WifiLib.Views
{
    /// <summary>
    /// The Wifi page: the adapter's name over the region its view model names.
    /// </summary>
    public partial class Main : UserControl
    {
        public Main()
        {
            InitializeComponent();
        }
    }
}
