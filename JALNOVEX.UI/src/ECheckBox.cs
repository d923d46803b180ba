/*
 * Defines a CheckBox whose look comes from a default style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace JALNOVEX.UI.CustomControls
{
    /// <summary>
    /// 复选框
    /// </summary>
    public class ECheckBox : CheckBox
    {
        static ECheckBox()
        {
            // Without this override, WPF would keep applying the inherited CheckBox style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ECheckBox), new FrameworkPropertyMetadata(typeof(ECheckBox)));
        }


    }

}
