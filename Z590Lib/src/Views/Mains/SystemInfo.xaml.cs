namespace Z590Lib.Views.Mains
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;


    /// <summary>
    /// SystemInfo.xaml 的互動邏輯
    /// </summary>
    public partial class SystemInfo : UserControl
    {
        public SystemInfo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs in the tunnelling phase, so each notch moves one line whatever the delta size;
        /// marking it handled stops the default scroll.
        /// </summary>
        private void SystemInfo_ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            if (e.Delta < 0)
            {
                scrollViewer.LineDown();
            }
            else
            {
                scrollViewer.LineUp();
            }

            e.Handled = true;
        }
    }
}
