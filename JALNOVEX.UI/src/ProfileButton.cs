/*
 * Defines a RadioButton, so checking one unchecks the others in its group, that uses its own
 * default style.
 */
using System.Windows;
using System.Windows.Controls;

namespace JALNOVEX.UI.CustomControls
{
    /// <summary>
    /// 方案切换按钮
    /// </summary>
    public class ProfileButton : RadioButton
    {
        static ProfileButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ProfileButton), new FrameworkPropertyMetadata(typeof(ProfileButton)));
        }

    }
}
