using System.Windows.Controls.Primitives;

namespace MyNetLibrary.View.CustomControl {
    /// <summary>
    /// A ToggleButton under the program's own name; it keeps the ToggleButton style.
    /// </summary>
    public class MyToggleButton : ToggleButton {
    }
}
