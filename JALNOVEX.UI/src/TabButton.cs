/*
 * Defines a RadioButton, so checking one unchecks the rest of its group, styled by a key of its
 * own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace JALNOVEX.UI.CustomControls
{
    /// <summary>
    /// 菜单切换按钮
    /// </summary>
    public class TabButton : RadioButton
    {
        static TabButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TabButton), new FrameworkPropertyMetadata(typeof(TabButton)));
        }
    }
}
