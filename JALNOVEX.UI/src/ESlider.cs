/*
 * Defines a Slider with its own default style and an extra brush, SelectedColor, for painting the
 * selected part. Because SelectedColor is a dependency property, styles, templates and bindings
 * can set it. When nothing sets it, it reads as yellow.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JALNOVEX.UI.CustomControls
{
    /// <summary>
    /// 滑块控件
    /// </summary>
    public class ESlider : Slider
    {
        static ESlider()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ESlider), new FrameworkPropertyMetadata(typeof(ESlider)));
        }

        /// <summary>
        /// 获取或设置所选部分的颜色
        /// </summary>
        [Description("Selected Color"), Category("MyBrush")]
        public Brush SelectedColor
        {
            // Yields null when the property has been set to null.
            get { return GetValue(SelectedColorProperty) as Brush; }
            set { SetValue(SelectedColorProperty, value); }
        }
        /// <summary>
        /// 表示可以把 SelectedColor 作为样式的目标的依赖属性
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register(
                "SelectedColor",
                typeof(Brush),
                typeof(ESlider),
                new PropertyMetadata(Brushes.Yellow));
    }
}
