/*
 * Code-behind for a view whose ScrollViewer wheel handler moves one line per wheel event, down for
 * a negative Delta and up otherwise.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Z790Lib.Views.Mains
{
    /// <summary>
    /// SystemInfo.xaml 的互動邏輯
    /// </summary>
    public partial class SystemInfo : UserControl
    {
        public SystemInfo()
        {
            InitializeComponent();
        }

        private void SystemInfo_ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scroll = sender as ScrollViewer;
            if (e.Delta < 0)
            {
                scroll.LineDown();
            }
            else
            {
                scroll.LineUp();
            }
            // Handling the event keeps the default wheel scrolling from moving the view further.
            e.Handled = true;
        }
    }
}
