/*
 * Defines a plain Button whose only change is taking its look from a style keyed to its type.
 */
using System.Windows;
using System.Windows.Controls;

namespace JALNOVEX.UI.CustomControls
{
    /// <summary>
    /// 方形按钮
    /// </summary>
    public class RectButton : Button
    {
        static RectButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RectButton), new FrameworkPropertyMetadata(typeof(RectButton)));
        }

    }
}
