/*
 * Produces a uniform color list for the static on and off effects and reports whether the LEDs
 * need rewriting.
 */
namespace Z590Lib.Models.LEDs.LightColors
{
    /// <summary>
    /// 靜態光顏色
    /// </summary>
    class StaticOnColor:ILightColor
    {
        /// <summary>
        /// internal arguments
        /// </summary>
        private LightingEffects.StaticOn _model;
        private const string OFF_COLOR = "#00000000";
        private string _oriColor;

        /// <summary>
        /// construcotr
        /// </summary>
        public StaticOnColor(LightingEffects.ILightEffect model)
        {
            _model = model as LightingEffects.StaticOn;
        }

        /// <summary>
        /// 取得顏色list
        /// </summary>
        /// <param name="colors"></param>
        /// <param name="length"></param>
        /// <param name="isStart"></param>
        /// <returns></returns>
        public bool GetLightColors(out System.Collections.Generic.List<string> colors, int length = 1, bool isStart = false)  
        {
            // Off always fills the list with OFF_COLOR as-is and reports an update only when the
            // caller marks the start.
            if (_model.LightEffect == LightingEffects.LightEffect.StaticOff)
            {
                colors = LightColorCtrl.GetColorsByLength(length, OFF_COLOR);
                return isStart;   
            }            
            else
            {
                // On reports an update at start or when StaticOnColor, normalized to full alpha by
                // GetColorStr, differs from the last one seen. Since _oriColor starts null, the
                // first call always counts as an update.
                bool isUpdate = isStart;
                string color = LightingEffects.LightingEffect.GetColorStr(255, _model.StaticOnColor);
                colors = LightColorCtrl.GetColorsByLength(length, color);
                if (_oriColor != color)
                {
                    _oriColor = color;
                    isUpdate = true;
                }
                return isUpdate;
            }            
        }
    }
}
