using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace Z590Lib.Views.Mains
{
    /// <summary>
    /// OverClocking.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class OverClocking : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML and has no handlers.
        /// </summary>
        public OverClocking()
        {
            InitializeComponent();
        }
    }
}
