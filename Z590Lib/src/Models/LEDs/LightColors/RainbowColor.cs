/*
 * Animates a rainbow by sweeping one RGB channel at a time between 0 and 255 and reports the color
 * as a fully opaque #AARRGGBB string. GetLightColors runs LoopRainbow once per call, and
 * LoopRainbow uses _index to pick the current phase. addColor or subtractColor then advance that
 * channel by _timeSpan ticks, moving it by _colorAdd once every _step ticks and bumping _index
 * when the channel hits its limit. Tick counters and channel values persist between calls, so the
 * sequence only comes out right if the first call passes isStart true and later calls follow in
 * order.
 */
namespace Z590Lib.Models.LEDs.LightColors
{
    /// <summary>
    /// 彩虹光轮顏色
    /// </summary>
    class RainbowColor : ILightColor
    {
        /// <summary>
        /// internal argument
        /// </summary>
        private LightingEffects.Rainbow _model;
        private int _timeSpan;
        private string _oriColor;
        private string _color;
        private int _index;
        private const int _cycle = 5000;
        private int _step;
        private int _colorAdd;
        private int _timeCurrent;
        private int _timeCount;
        private int _nowR;
        private int _nowG;
        private int _nowB;
 
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="model"></param>
        /// <param name="timeSpan"></param>
        public RainbowColor(LightingEffects.ILightEffect model, int timeSpan)
        {
            _model = model as LightingEffects.Rainbow;
            _timeSpan = timeSpan;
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
            // Starting resets _index to 0, so LoopRainbow reinitializes to pure blue before taking
            // its first step.
            if (isStart)
            {
                _index = 0;
                LoopRainbow();
                _oriColor = LightingEffects.LightingEffect.GetColorStr(255, _color);
                colors = LightColorCtrl.GetColorsByLength(length, _oriColor);
                return true;
            }
            else
            {
                LoopRainbow();
                // _color and _oriColor both come from Color.ToString at full alpha, so they match
                // only when no channel moved. With a _timeSpan below _step, a call can pass
                // without a change and then returns false with an empty list.
                if (_oriColor != _color)
                {
                    _oriColor = LightingEffects.LightingEffect.GetColorStr(255, _color);
                    colors = LightColorCtrl.GetColorsByLength(length, _oriColor);
                    return true;
                }
            }
            colors = new System.Collections.Generic.List<string>();
            return false;
        }

        /// <summary>
        /// 起始設值
        /// </summary>
        private void initialLoop()
        {
            // A channel moves by 1 every 3 ticks. With a _timeSpan of 10, one call moves it about
            // 3 levels, and a full 0-to-255 phase takes 765 ticks, roughly 77 calls.
            _step = 3;
            _colorAdd = 1;
            _timeCurrent = 0;
            _timeCount = 0;
            _nowR = 0;
            _nowG = 0;
            _nowB = 255;
        }

        /// <summary>
        /// 增加顏色
        /// </summary>
        /// <param name="color"></param>
        private void addColor(ref int color)
        {
            for (int index = 0; index < _timeSpan; ++index)
            {
                // When the target is reached, it is pushed _step ticks ahead. From 0/0 the target
                // becomes 3, and the channel changes when _timeCurrent reaches 3, then 6, and so
                // on.
                if (_timeCurrent >= _timeCount)
                {
                    _timeCount += _step;
                }                
                _timeCurrent++;
                if (_timeCurrent >= _timeCount)
                {
                    color += _colorAdd;
                    // Reaching the limit clamps the channel, clears the tick counters and moves to
                    // the next phase. It also ends this call early even if ticks remain.
                    if (color >= 255)
                    {
                        color = 255;
                        _timeCurrent = 0;
                        _timeCount = 0;
                        _index++;                        
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 減少顏色
        /// </summary>
        /// <param name="color"></param>
        private void subtractColor(ref int color)
        {
            for (int index = 0; index < _timeSpan; ++index)
            {
                if (_timeCurrent >= _timeCount)
                {
                    _timeCount += _step;
                }
                _timeCurrent++;
                if (_timeCurrent >= _timeCount)
                {
                    color -= _colorAdd;
                    if (color <= 0)
                    {
                        color = 0;
                        _timeCurrent = 0;
                        _timeCount = 0;
                        _index++;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// LooP彩虹光效果
        /// </summary>
        private void LoopRainbow()
        {
            // Only a restart sets _index to 0. After initialLoop the switch falls to default,
            // which begins phase 1.
            if (_index == 0)
            {
                initialLoop();
            }

            // Starting from (0,0,255), the phases run: 1 raises red to magenta, 2 drops blue to
            // reach red, 3 raises green to yellow, 4 drops red to reach green, 5 raises blue to
            // cyan, and 6 drops green back to blue. _index then becomes 7, and default wraps to
            // phase 1 without reinitializing.
            switch (_index)
            {
                case 1:
                    addColor(ref _nowR);
                    break;
                case 2:
                    subtractColor(ref _nowB);
                    break;
                case 3:
                    addColor(ref _nowG);
                    break;
                case 4:
                    subtractColor(ref _nowR);
                    break;
                case 5:
                    addColor(ref _nowB);
                    break;
                case 6:
                    subtractColor(ref _nowG);
                    break;
                default:
                    _index = 1;
                    addColor(ref _nowR);
                    break;
            }
            // The add and subtract steps clamp each channel to 0..255, so these byte casts cannot
            // wrap.
            System.Windows.Media.Color nowColor = System.Windows.Media.Color.FromArgb(255, (byte)(_nowR), (byte)(_nowG), (byte)(_nowB));
            _color = nowColor.ToString();
        }
    }
}
