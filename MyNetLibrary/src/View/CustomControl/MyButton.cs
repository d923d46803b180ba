using System.Windows.Controls;

namespace MyNetLibrary.View.CustomControl {
    /// <summary>
    /// A Button under the program's own name; it keeps the Button style.
    /// </summary>
    public class MyButton : Button {
    }
}
