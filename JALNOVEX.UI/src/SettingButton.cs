/*
 * Defines a Button with no added behavior beyond resolving its default style by its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace JALNOVEX.UI.CustomControls
{
    /// <summary>
    /// 设置按钮
    /// </summary>
    public class SettingButton : Button
    {
        static SettingButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SettingButton), new FrameworkPropertyMetadata(typeof(SettingButton)));
        }

    }
}
