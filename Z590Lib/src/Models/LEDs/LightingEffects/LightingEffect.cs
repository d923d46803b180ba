/*
 * Static helpers for lighting effects: the effects offered to a device, which of them need ARGB,
 * conversion between percentages and 0-255 brightness, display names for effects, and parsing or
 * formatting WPF colors with a brightness put into the alpha channel. GetColor parses a string
 * with ColorConverter and overrides its alpha, and GetColors and GetColorStr build on it.
 * GetColorStrs applies the same alpha rule in the other direction, from Color values to strings.
 * The color workers call GetColorStr to turn stored colors into #AARRGGBB strings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Z590Lib.Models.LEDs.LightingEffects
{
    /// <summary>
    /// 發光效果清單建立及處理
    /// </summary>
    public class LightingEffect
    {
        /// <summary>
        /// 取得發光效果清單
        /// </summary>
        /// <param name="isARGB"></param>
        /// <returns></returns>
        public static List<LightEffect> GetLightEffects(bool isARGB = true)
        {
            // The order is fixed: the five common effects come first, then the four ARGB-only ones
            // when isARGB is true, with Temperature always last.
            List<LightEffect> lightingEffects = new List<LightEffect>();
            lightingEffects.Add(LightEffect.StaticOff);
            lightingEffects.Add(LightEffect.StaticOn);
            lightingEffects.Add(LightEffect.Breathing);
            lightingEffects.Add(LightEffect.Rainbow);
            lightingEffects.Add(LightEffect.Pulse);

            if (isARGB)
            {
                lightingEffects.Add(LightEffect.RainbowWave);
                lightingEffects.Add(LightEffect.Wave);
                lightingEffects.Add(LightEffect.Star);
                lightingEffects.Add(LightEffect.ColorStack);
            }
            lightingEffects.Add(LightEffect.Temperature);
            return lightingEffects;
        }

        /// <summary>
        /// 此Effect是否只有ARGB適用
        /// </summary>
        /// <param name="lightEffect"></param>
        /// <returns></returns>
        public static bool IsArgbOnly(LightEffect lightEffect)
        {
            bool isARGBOnly = false;
            // Exactly the four effects that GetLightEffects adds only under isARGB count as
            // ARGB-only; every other value returns false.
            switch (lightEffect)
            {
                case LightEffect.RainbowWave:
                case LightEffect.Wave:
                case LightEffect.Star:
                case LightEffect.ColorStack:
                    isARGBOnly = true;
                    break;
            }
            return isARGBOnly;
        }

        /// <summary>
        /// 取得數值對應的亮度值
        /// </summary>
        /// <param name="value"></param>
        /// <param name="isBrihgtness"></param>
        /// <returns></returns>
        public static int GetBrightness(int value, bool isBrihgtness = true)
        {
            // The product is computed as an int before the float division. By default a 0-100
            // percentage becomes 0-255: 50 gives 12750/100 = 127.5, which Math.Round's default
            // round-half-to-even turns into 128.
            float rate = (value * 255) / 100f;
            if (!isBrihgtness)
                rate = (value * 100) / 255f;
            return (int)Math.Round(rate);
        }

        /// <summary>
        /// 取得顏色清單字串
        /// </summary>
        /// <param name="brightness"></param>
        /// <param name="colors"></param>
        /// <returns></returns>
        public static List<string> GetColorStrs(byte brightness, List<Color> colors)
        {
            var strs = new List<string>();

            for (int index = 0; index < colors.Count; ++index)
            {
                // Color is a struct, so setting A changes only this local copy and leaves the
                // caller's list as it was.
                Color color = colors[index];
                color.A = brightness;
                strs.Add(color.ToString());
            }
            return strs;
        }

        /// <summary>
        /// 取得顏色清單
        /// </summary>
        /// <param name="brightness"></param>
        /// <param name="colors"></param>
        /// <returns></returns>
        public static List<Color> GetColors(byte brightness, List<string> colors)
        {
            var Colors = new List<Color>();

            for (int index = 0; index < colors.Count; ++index)
            {
                Colors.Add(GetColor(brightness, colors[index]));
            }
            return Colors;
        }

        /// <summary>
        /// 取得顏色
        /// </summary>
        /// <param name="brightness"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        public static Color GetColor(byte brightness, string color)
        {
            // The alpha parsed from the string is replaced by brightness, so "#FF0000" with
            // brightness 128 formats as #80FF0000. A string the converter cannot parse is not
            // caught here.
            Color itemColor = (Color)ColorConverter.ConvertFromString(color);
            itemColor.A = brightness;
            return itemColor;                   
        }

        /// <summary>
        /// 取得顏色字串
        /// </summary>
        /// <param name="brightness"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        public static string GetColorStr(byte brightness, string color)
        {
            // Round-trips a color string, so any form the converter accepts comes back as
            // #AARRGGBB with the given alpha.
            return (GetColor(brightness, color)).ToString();
        }

        /// <summary>
        /// Effect項目轉換成字串
        /// </summary>
        /// <param name="lightingEffect"></param>
        /// <returns></returns>
        public static string LightEffectToString(LightEffect lightingEffect)
        {
            // Values without a case return the empty string. Pulse is shown as Color Cycle, and
            // LedMapping and Music have names even though GetLightEffects never lists them.
            string effectString = "";
            switch (lightingEffect)
            {
                case LightEffect.StaticOff:
                    effectString = "Static Off";
                    break;
                case LightEffect.StaticOn:
                    effectString = "Static On";
                    break;
                case LightEffect.Breathing:
                    effectString = "Breathing";
                    break;
                case LightEffect.Rainbow:
                    effectString = "Rainbow";
                    break;
                case LightEffect.Pulse:
                    effectString = "Color Cycle";
                    break;
                case LightEffect.RainbowWave:
                    effectString = "Rainbow Wave";
                    break;
                case LightEffect.Wave:
                    effectString = "Wave";
                    break;
                case LightEffect.Star:
                    effectString = "Star";
                    break;
                case LightEffect.ColorStack:
                    effectString = "Color Stack";
                    break;
                case LightEffect.LedMapping:
                    effectString = "LED Mapping";
                    break;
                case LightEffect.Temperature:
                    effectString = "Temperature";
                    break;
                case LightEffect.Music:
                    effectString = "Music";
                    break;
            }
            return effectString;
        }
    }
}
