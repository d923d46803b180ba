/*
 * Hands out per-frame LED color lists for a lighting effect by keeping one ILightColor worker per
 * effect object in a dictionary. GetLightColors builds the worker through createLightColor on the
 * first request for an effect, then hands every later call to the cached worker. RemoveLightEffect
 * drops a worker, so the next request builds a fresh one and starts its animation over.
 */
using System.Collections.Generic;

namespace Z590Lib.Models.LEDs.LightColors
{
    /// <summary>
    /// 處理光效顏色
    /// </summary>
    class LightColorCtrl
    {
        /// <summary>
        /// 內部放置已存在的ILightColor物件
        /// </summary>
        Dictionary<LightingEffects.ILightEffect, ILightColor> _colorFuncs = new Dictionary<LightingEffects.ILightEffect, ILightColor>();

        /// <summary>
        /// constructor
        /// </summary>
        public LightColorCtrl()
        {
            // Ticks each animated worker advances per call. It is read only when a worker is
            // created, so workers already cached keep the value they were given.
            TimeSpan = 10;
        }

        /// <summary>
        /// 颜色位移时间间隔时间
        /// </summary>
        public int TimeSpan { get; private set; }

        /// <summary>
        /// 移除ILightColor物件
        /// </summary>
        /// <param name="model"></param>
        public void RemoveLightEffect(LightingEffects.ILightEffect model)
        {
            if (_colorFuncs.ContainsKey(model))
            {
                _colorFuncs.Remove(model);
            }
        }

        /// <summary>
        /// 取得顏色list
        /// </summary>
        /// <param name="model"></param>
        /// <param name="colors"></param>
        /// <param name="length"></param>
        /// <param name="isStart"></param>
        /// <returns></returns>
        public bool GetLightColors(LightingEffects.ILightEffect model, out List<string> colors, int length = 1, bool isStart = false)
        {
            //若有存在則直接取得
            if (_colorFuncs.ContainsKey(model))
            {
                // A cached worker gets the caller's isStart unchanged, so the caller decides
                // whether it restarts.
                return _colorFuncs[model].GetLightColors(out colors, length, isStart);
            }
            else
            {
                //建立ILightColor
                var itemColor = createLightColor(model);
                if (itemColor != null)
                {
                    _colorFuncs.Add(model, itemColor);
                    // A new worker is always asked with isStart true, whatever the caller passed,
                    // so its first call sets up its state and reports an update.
                    return _colorFuncs[model].GetLightColors(out colors, length, true);
                }
                else
                {
                    // Effects with no worker, such as Pulse or Wave, are not cached. Every request
                    // for them comes back here and returns false with an empty list.
                    colors = new List<string>();
                    return false;
                }
            }
        }

        /// <summary>
        /// 取得固定顏色的colors
        /// </summary>
        /// <param name="length"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        public static List<string> GetColorsByLength(int length, string color)
        {
            var colors = new List<string>();

            // A length of zero or less yields an empty list.
            for (int index = 0; index < length; ++index)
            {
                colors.Add(color);
            }
            return colors;
        }

        /// <summary>
        /// 依模式建立ILightColor物件
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private ILightColor createLightColor(LightingEffects.ILightEffect model)
        {
            // StaticOff shares StaticOnColor, which checks the effect itself to decide whether to
            // emit the off color.
            switch (model.LightEffect)
            {
                case LightingEffects.LightEffect.StaticOff:
                case LightingEffects.LightEffect.StaticOn:
                    return new StaticOnColor(model);
                case LightingEffects.LightEffect.Breathing:
                    return new BreathingColor(model, TimeSpan);
                case LightingEffects.LightEffect.Rainbow:
                    return new RainbowColor(model, TimeSpan);
            }
            return null;
        }
    }
}
