using System.Windows.Controls;

namespace MyNetLibrary.View.CustomControl {
    /// <summary>
    /// A Slider under the program's own name; it keeps the Slider style.
    /// </summary>
    public class MySlider : Slider {
    }
}
