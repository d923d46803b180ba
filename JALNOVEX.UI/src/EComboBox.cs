/*
 * Defines a ComboBox whose template and look come from a style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace JALNOVEX.UI.CustomControls
{
    /// <summary>
    /// 组合框
    /// </summary>
    public class EComboBox : ComboBox
    {
        static EComboBox()
        {
            // The static constructor sets this once for the type, before the first instance
            // exists.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(EComboBox), new FrameworkPropertyMetadata(typeof(EComboBox)));
        }
    }
}
