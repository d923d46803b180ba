/*
 * Defines a Button whose corners stay rounded to half its height, so the ends remain semicircular
 * at any size. After the template is applied, it takes two named Border parts from it. Each size
 * change then resets the corner radius of both borders.
 */
using System.Windows;
using System.Windows.Controls;

namespace JALNOVEX.UI.CustomControls
{
    /// <summary>
    /// 圆形按钮
    /// </summary>
    public class RoundButton : Button
    {
        static RoundButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RoundButton), new FrameworkPropertyMetadata(typeof(RoundButton)));
        }

        /// <summary>
        /// Both are null until OnApplyTemplate runs, or when the template has no Border with that
        /// name.
        /// </summary>
        Border backgroundElement, buttonHover;
        /// <summary>
        /// 重写OnApplyTemplate()方法
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            backgroundElement = GetTemplateChild("backgroundElement") as Border;
            buttonHover = GetTemplateChild("buttonHover") as Border;
            SizeChanged += RoundButton_SizeChanged;
        }
        private void RoundButton_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (backgroundElement != null && buttonHover != null)
            {
                // The radius is half of ActualHeight, so an ActualHeight of 40 gives 20 and fully round ends.
                backgroundElement.CornerRadius = buttonHover.CornerRadius = new CornerRadius(ActualHeight / 2);
            }
        }
    }
}
