/*
 * Holds one settable fill color string and has no other behavior.
 */
namespace Z490Lib.ViewModels.LEDs
{
    class ColorVM
    {
        public string FillColor { get; set; }
    }
}
