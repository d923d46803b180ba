/*
 * Turns wheel events over the ScrollViewer into one-line scrolls while innerFocused is false, and
 * handles the tunneling preview event so inner controls do not scroll as well.
 */
using System;

namespace Z490Lib.Views.Mains
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Memory.xaml 的互動邏輯
    /// </summary>
    public partial class Memory : UserControl
    {
        public Memory()
        {
            InitializeComponent();
        }

        /// <summary>
        /// While true, the handler leaves the wheel event untouched so that it reaches the inner
        /// control.
        /// </summary>
        bool innerFocused = false;

        private void Memory_ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!innerFocused)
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
}
