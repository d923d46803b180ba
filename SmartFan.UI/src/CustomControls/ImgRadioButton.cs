using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartFan.UI.CustomControls
{
    /// <summary>
    /// Follow steps 1a or 1b and then 2 to use this custom control in a XAML file.
    ///
    /// Step 1a) Using this custom control in a XAML file that exists in the current project.
    /// Add this XmlNamespace attribute to the root element of the markup file where it is 
    /// to be used:
    ///
    ///     xmlns:MyNamespace="clr-namespace:UI.CustomControls"
    ///
    ///
    /// Step 1b) Using this custom control in a XAML file that exists in a different project.
    /// Add this XmlNamespace attribute to the root element of the markup file where it is 
    /// to be used:
    ///
    ///     xmlns:MyNamespace="clr-namespace:UI.CustomControls;assembly=UI.CustomControls"
    ///
    /// You will also need to add a project reference from the project where the XAML file lives
    /// to this project and Rebuild to avoid compilation errors:
    ///
    ///     Right click on the target project in the Solution Explorer and
    ///     "Add Reference"->"Projects"->[Browse to and select this project]
    ///
    ///
    /// Step 2)
    /// Go ahead and use your control in the XAML file.
    ///
    ///     <MyNamespace:CustomControl1/>
    ///
    /// </summary>
    public class ImgRadioButton : RadioButton
    {
        /// <summary>
        /// Makes WPF look up a default style keyed by ImgRadioButton. Without this, RadioButton's
        /// template would be used, and it ignores the brushes below.
        /// </summary>
        static ImgRadioButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImgRadioButton), new FrameworkPropertyMetadata(typeof(ImgRadioButton)));
        }


        /// <summary>
        /// Each brush is registered without metadata, so it defaults to null and has no change
        /// callback. The attributes only label and group it in the designer.
        /// </summary>
        [System.ComponentModel.Description("Normal (Off) State")]
        [System.ComponentModel.Category("MyBrush")]
        public Brush Normal
        {
            get { return GetValue(NormalProperty) as Brush; }
            set { SetValue(NormalProperty, value); }
        }
        public static readonly DependencyProperty NormalProperty = DependencyProperty.Register("Normal", typeof(Brush), typeof(ImgRadioButton), null);

        [System.ComponentModel.Description("Normal (Off) Hover State")]
        [System.ComponentModel.Category("MyBrush")]
        public Brush NormalHot
        {
            get { return GetValue(NormalHotProperty) as Brush; }
            set { SetValue(NormalHotProperty, value); }
        }
        public static readonly DependencyProperty NormalHotProperty = DependencyProperty.Register("NormalHot", typeof(Brush), typeof(ImgRadioButton), null);

        [System.ComponentModel.Description("Pressed (On) State")]
        [System.ComponentModel.Category("MyBrush")]
        public Brush Pressed
        {
            get { return GetValue(PressedProperty) as Brush; }
            set { SetValue(PressedProperty, value); }
        }
        public static readonly DependencyProperty PressedProperty = DependencyProperty.Register("Pressed", typeof(Brush), typeof(ImgRadioButton), null);

        /// <summary>
        /// A radio button stays checked after a click, so unlike ImgButton it also carries a hover
        /// brush for the pressed state.
        /// </summary>
        [System.ComponentModel.Description("Pressed (On) Hover State")]
        [System.ComponentModel.Category("MyBrush")]
        public Brush PressedHot
        {
            get { return GetValue(PressedHotProperty) as Brush; }
            set { SetValue(PressedHotProperty, value); }
        }
        public static readonly DependencyProperty PressedHotProperty = DependencyProperty.Register("PressedHot", typeof(Brush), typeof(ImgRadioButton), null);

        [System.ComponentModel.Description("Disabled State")]
        [System.ComponentModel.Category("MyBrush")]
        public Brush Disabled
        {
            get { return GetValue(DisabledProperty) as Brush; }
            set { SetValue(DisabledProperty, value); }
        }
        public static readonly DependencyProperty DisabledProperty = DependencyProperty.Register("Disabled", typeof(Brush), typeof(ImgRadioButton), null);
    }
}
