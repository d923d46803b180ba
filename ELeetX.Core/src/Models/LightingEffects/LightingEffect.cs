using System;
using System.Collections.Generic;
using System.Windows.Media;
using ELeetX.Core.Enums;

namespace ELeetX.Core.Models.LightingEffects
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
        public static List<LightEffectEnum> GetLightEffects(bool isARGB = true)
        {
            // This is also the display order: the five common effects first, the ARGB-only ones
            // next, and Temperature always last.
            List<LightEffectEnum> lightingEffects = new List<LightEffectEnum>();
            lightingEffects.Add(LightEffectEnum.StaticOff);
            lightingEffects.Add(LightEffectEnum.Static);
            lightingEffects.Add(LightEffectEnum.Breathing);
            lightingEffects.Add(LightEffectEnum.Rainbow);
            lightingEffects.Add(LightEffectEnum.Pulse);

            if (isARGB)
            {
                // These four must match the cases in IsArgbOnly, so adding an ARGB-only effect
                // means changing both places.
                lightingEffects.Add(LightEffectEnum.RainbowWave);
                lightingEffects.Add(LightEffectEnum.Wave);
                lightingEffects.Add(LightEffectEnum.Star);
                lightingEffects.Add(LightEffectEnum.ColorStack);
            }
            lightingEffects.Add(LightEffectEnum.Temperature);
            return lightingEffects;
        }

        /// <summary>
        /// 此Effect是否只有ARGB適用
        /// </summary>
        /// <param name="lightEffect"></param>
        /// <returns></returns>
        public static bool IsArgbOnly(LightEffectEnum lightEffect)
        {
            bool isARGBOnly = false;
            switch (lightEffect)
            {
                case LightEffectEnum.RainbowWave:
                case LightEffectEnum.Wave:
                case LightEffectEnum.Star:
                case LightEffectEnum.ColorStack:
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
            // Converts a 0-100 percentage to 0-255, or back again when isBrihgtness is false.
            // Math.Round rounds halves to even, so 30 gives 76.5, which becomes 76, and 76
            // converts back to 29.8, which becomes 30.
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
                // Color is a struct, so setting A changes only this copy and leaves the caller's
                // list untouched.
                Color color = colors[index];
                // Brightness travels in the alpha channel, so each string comes out as #AARRGGBB
                // with AA set to brightness.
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
            // Throws if ColorConverter cannot parse the string. Any alpha given in the string is
            // replaced by brightness.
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
            return (GetColor(brightness, color)).ToString();
        }

        /// <summary>
        /// Effect項目轉換成字串
        /// </summary>
        /// <param name="lightingEffect"></param>
        /// <returns></returns>
        public static string LightEffectToString(LightEffectEnum lightingEffect)
        {
            // Effects without a case below return an empty string.
            string effectString = "";
            switch (lightingEffect)
            {
                case LightEffectEnum.StaticOff:
                    effectString = "Static Off";
                    break;
                case LightEffectEnum.Static:
                    effectString = "Static On";
                    break;
                case LightEffectEnum.Breathing:
                    effectString = "Breathing";
                    break;
                case LightEffectEnum.Rainbow:
                    effectString = "Rainbow";
                    break;
                case LightEffectEnum.Pulse:
                    effectString = "Color Cycle";
                    break;
                case LightEffectEnum.RainbowWave:
                    effectString = "Rainbow Wave";
                    break;
                case LightEffectEnum.Wave:
                    effectString = "Wave";
                    break;
                case LightEffectEnum.Star:
                    effectString = "Star";
                    break;
                case LightEffectEnum.ColorStack:
                    effectString = "Color Stack";
                    break;
                case LightEffectEnum.Temperature:
                    effectString = "Temperature";
                    break;
            }
            return effectString;
        }
    }
}
