/*
 * Scrolls the memory view one line per mouse wheel notch while innerFocused is false, taking the
 * wheel event before child controls can act on it.
 */
using Keyboard = System.Windows.Input.Keyboard;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace Z790Lib.Views.Mains
{
    /// <summary>
    /// Memory.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Memory : UserControl
    {
        bool innerFocused = false;
        public Memory()
        {
            InitializeComponent();
        }

        private void Memory_ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!innerFocused)
            {
                ScrollViewer scrollViewer = sender as ScrollViewer;
                if (e.Delta < 0)
                    scrollViewer.LineDown();
                else
                    scrollViewer.LineUp();
                // Handling the preview event stops the ScrollViewer's own wheel scrolling from
                // adding a further step on top of the single line.
                e.Handled = true;
            }
        }
    }
}
