using System;
using System.Collections.Generic;
using System.Linq;

namespace Z590Lib.Models.LEDs.LightingEffects
{
    /// <summary>
    /// Brightness (0-255) and speed (0-100) of every effect. Each setter raises ValueChanged when
    /// the value changes; SetProfile sets the values without raising it. The profile is the
    /// effect's values joined by ',', a colour list's entries joined by '|'.
    /// </summary>
    public abstract class LightEffectModel : ILightEffect
    {
        private byte _brightness = 255;
        private int _speed = 50;

        protected LightEffectModel(LightEffect lightEffect)
        {
            LightEffect = lightEffect;
        }

        public LightEffect LightEffect { get; private set; }

        public event EventHandler<LightEffect> ValueChanged;

        public byte Brightness
        {
            get { return _brightness; }
            set { set(ref _brightness, value); }
        }

        public int Speed
        {
            get { return _speed; }
            set { set(ref _speed, value); }
        }

        protected void set<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            OnValueChanged();
        }

        protected void OnValueChanged()
        {
            ValueChanged?.Invoke(this, LightEffect);
        }

        protected abstract string[] Profile { get; set; }

        /// <summary>
        /// Brightness and speed, the first two values of a profile.
        /// </summary>
        protected void setBase(string[] profile)
        {
            _brightness = byte.Parse(profile[0]);
            _speed = int.Parse(profile[1]);
        }

        public string GetProfile()
        {
            return string.Join(",", Profile);
        }

        public void SetProfile(string profile)
        {
            Profile = profile.Split(',');
        }

        protected static List<string> DefaultColors()
        {
            return new List<string> { "Red", "Orange", "Yellow", "Lime", "Cyan", "Blue", "Magenta" };
        }
    }

    /// <summary>
    /// One colour; built with isOff it stands for the zone switched off.
    /// </summary>
    public class StaticOn : LightEffectModel
    {
        private string _staticOnColor = "Red";

        public StaticOn(bool isOff) : base(isOff ? LightEffect.StaticOff : LightEffect.StaticOn)
        {
        }

        public string StaticOnColor
        {
            get { return _staticOnColor; }
            set { set(ref _staticOnColor, value); }
        }

        protected override string[] Profile
        {
            get { return new[] { Brightness.ToString(), Speed.ToString(), _staticOnColor }; }
            set
            {
                setBase(value);
                _staticOnColor = value[2];
            }
        }
    }

    public class Breathing : LightEffectModel
    {
        private string _color1 = "Red";
        private string _color2 = "Green";

        public Breathing() : base(LightEffect.Breathing)
        {
        }

        public string Color1
        {
            get { return _color1; }
            set { set(ref _color1, value); }
        }

        public string Color2
        {
            get { return _color2; }
            set { set(ref _color2, value); }
        }

        protected override string[] Profile
        {
            get { return new[] { Brightness.ToString(), Speed.ToString(), _color1, _color2 }; }
            set
            {
                setBase(value);
                _color1 = value[2];
                _color2 = value[3];
            }
        }
    }

    public class Rainbow : LightEffectModel
    {
        public Rainbow() : base(LightEffect.Rainbow)
        {
        }

        protected override string[] Profile
        {
            get { return new[] { Brightness.ToString(), Speed.ToString() }; }
            set { setBase(value); }
        }
    }

    public class RainbowWave : LightEffectModel
    {
        public RainbowWave() : base(LightEffect.RainbowWave)
        {
        }

        protected override string[] Profile
        {
            get { return new[] { Brightness.ToString(), Speed.ToString() }; }
            set { setBase(value); }
        }
    }

    public class Star : LightEffectModel
    {
        public Star() : base(LightEffect.Star)
        {
        }

        protected override string[] Profile
        {
            get { return new[] { Brightness.ToString(), Speed.ToString() }; }
            set { setBase(value); }
        }
    }

    public class Wave : LightEffectModel
    {
        private string _color = "Red";

        public Wave() : base(LightEffect.Wave)
        {
        }

        public string Color
        {
            get { return _color; }
            set { set(ref _color, value); }
        }

        protected override string[] Profile
        {
            get { return new[] { Brightness.ToString(), Speed.ToString(), _color }; }
            set
            {
                setBase(value);
                _color = value[2];
            }
        }
    }

    /// <summary>
    /// The first ColorsCount of the seven colours cycle.
    /// </summary>
    public class Pulse : LightEffectModel
    {
        private int _colorsCount = 7;
        private List<string> _colors = DefaultColors();

        public Pulse() : this(LightEffect.Pulse)
        {
        }

        protected Pulse(LightEffect lightEffect) : base(lightEffect)
        {
        }

        public int ColorsCount
        {
            get { return _colorsCount; }
            set { set(ref _colorsCount, value); }
        }

        public List<string> Colors
        {
            get { return _colors; }
            set { set(ref _colors, value); }
        }

        protected override string[] Profile
        {
            get { return new[] { Brightness.ToString(), Speed.ToString(), _colorsCount.ToString(), string.Join("|", _colors) }; }
            set
            {
                setBase(value);
                _colorsCount = int.Parse(value[2]);
                _colors = value[3].Split('|').ToList();
            }
        }
    }

    /// <summary>
    /// Pulse's colours, stacked in a direction.
    /// </summary>
    public class ColorStack : Pulse
    {
        private Direction _direction = Direction.TwoWay;

        public ColorStack() : base(LightEffect.ColorStack)
        {
        }

        public Direction Direction
        {
            get { return _direction; }
            set { set(ref _direction, value); }
        }

        protected override string[] Profile
        {
            get { return base.Profile.Concat(new[] { _direction.ToString() }).ToArray(); }
            set
            {
                base.Profile = value;
                _direction = (Direction)Enum.Parse(typeof(Direction), value[4]);
            }
        }
    }

    /// <summary>
    /// Colours a zone by a temperature monitor: ColorL up to TempL, ColorM at TempM, ColorH from
    /// TempH, blended between. The temperatures take effect with ApplyTemps.
    /// </summary>
    public class Temperature : LightEffectModel
    {
        private int _monitorIndex;
        private string _colorL;
        private string _colorM;
        private string _colorH;

        public Temperature() : base(LightEffect.Temperature)
        {
        }

        /// <summary>
        /// The names of the monitors MonitorIndex chooses from.
        /// </summary>
        public List<string> Monitors { get; set; }

        public int MonitorIndex
        {
            get { return _monitorIndex; }
            set { set(ref _monitorIndex, value); }
        }

        public int TempL { get; set; }
        public int TempM { get; set; }
        public int TempH { get; set; }

        public void ApplyTemps()
        {
            OnValueChanged();
        }

        public string ColorL
        {
            get { return _colorL; }
            set { set(ref _colorL, value); }
        }

        public string ColorM
        {
            get { return _colorM; }
            set { set(ref _colorM, value); }
        }

        public string ColorH
        {
            get { return _colorH; }
            set { set(ref _colorH, value); }
        }

        protected override string[] Profile
        {
            get { return new[] { _monitorIndex.ToString(), TempL.ToString(), TempM.ToString(), TempH.ToString(), _colorL, _colorM, _colorH }; }
            set
            {
                _monitorIndex = int.Parse(value[0]);
                TempL = int.Parse(value[1]);
                TempM = int.Parse(value[2]);
                TempH = int.Parse(value[3]);
                _colorL = value[4];
                _colorM = value[5];
                _colorH = value[6];
            }
        }
    }
}
