using System.Collections.Generic;

namespace Z590Lib.Models.LEDs.LightColors
{
    /// <summary>
    /// The colours an effect shows on a zone's LEDs, frame by frame: true when the frame changed
    /// (always on a start).
    /// </summary>
    interface ILightColor
    {
        bool GetLightColors(out List<string> colors, int length = 1, bool isStart = false);
    }
}
