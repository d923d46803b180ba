/*
 * Defines a RadioButton that resolves its default style by its own type instead of RadioButton's.
 */
using System.Windows;
using System.Windows.Controls;

namespace JALNOVEX.UI.CustomControls
{
    /// <summary>
    /// 单选按钮
    /// </summary>
    public class ERadioButton : RadioButton
    {
        static ERadioButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ERadioButton), new FrameworkPropertyMetadata(typeof(ERadioButton)));
        }

    }
}
