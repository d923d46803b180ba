using System.Windows.Controls;

namespace MyNetLibrary.View.CustomControl {
    /// <summary>
    /// A ComboBox under the program's own name; it keeps the ComboBox style.
    /// </summary>
    public class MyComboBox : ComboBox {
    }
}
