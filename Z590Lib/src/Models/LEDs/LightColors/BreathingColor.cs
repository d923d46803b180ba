using System.Collections.Generic;

namespace Z590Lib.Models.LEDs.LightColors
{
    /// <summary>
    /// 呼吸光顏色: fades Color1 in and out, then Color2, through the alpha of the colour string;
    /// each call moves timeSpan levels (0 up to 255 and back).
    /// </summary>
    class BreathingColor : ILightColor
    {
        private LightingEffects.Breathing _model;
        private int _timeSpan;
        private int _level;
        private bool _isColor2;
        private string _oriColor;

        public BreathingColor(LightingEffects.ILightEffect model, int timeSpan)
        {
            _model = model as LightingEffects.Breathing;
            _timeSpan = timeSpan;
        }

        public bool GetLightColors(out List<string> colors, int length = 1, bool isStart = false)
        {
            if (isStart)
            {
                _level = 0;
                _isColor2 = false;
            }
            else if ((_level += _timeSpan) > 510)
            {
                // One colour has faded in and out: the other one follows.
                _level = 0;
                _isColor2 = !_isColor2;
            }
            byte alpha = (byte)(_level <= 255 ? _level : 510 - _level);
            string color = LightingEffects.LightingEffect.GetColorStr(alpha, _isColor2 ? _model.Color2 : _model.Color1);
            colors = LightColorCtrl.GetColorsByLength(length, color);
            bool isUpdate = isStart || color != _oriColor;
            _oriColor = color;
            return isUpdate;
        }
    }
}
