/*
 * Defines a ToggleButton, so it keeps a checked state between clicks, drawn with its own default
 * style.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace JALNOVEX.UI.CustomControls
{
    /// <summary>
    /// 链接按钮
    /// </summary>
    public class LinkButton : ToggleButton
    {
        static LinkButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(LinkButton), new FrameworkPropertyMetadata(typeof(LinkButton)));
        }

    }
}
