/*
 * Wraps one scanned network's NetworkInfo for display, turning raw numbers into text. Quality
 * becomes a percent string and RSSI becomes a dBm string plus a percentage. Band becomes GHz or
 * MHz text, and the PHY code becomes a short suffix. The constructor copies fixed fields once, and
 * the owning list later updates the numeric setters on each scan, which raise notifications for
 * their derived text. Marking an item as without signal forces its RSSI to the floor value.
 */
using NativeWifi;
using Prism.Mvvm;
using WifiLib.Models;

namespace WifiLib.ViewModels
{
    class NetworkItemVM : BindableBase
    {
        /// <summary>
        /// Floor of the RSSI percentage scale; -100 dBm maps to 0 percent.
        /// </summary>
        private int _rssiMin =-100;

        private NetworkInfo _networkInfo;

        private int _quality;
        /// <summary>
        /// It is not assigned in this class, so it stays 0 and the span used for the percentage is
        /// 0 - (-100) = 100.
        /// </summary>
        private int _rssiMax;
        private int _rssiValue;
        private int _bandValue;
        private int _phyValue;

        private bool _isNoSignal;
        private bool _isConnected;

        public NetworkItemVM(NetworkInfo networkInfo)
        {
            _networkInfo = networkInfo;
            ProfileName = _networkInfo.ProfileName;
            Ssid = _networkInfo.Ssid;
            // The profile name is shown only when the SSID is empty and a profile name exists;
            // otherwise the SSID is used, even when empty.
            Name = (Ssid.Length == 0 && ProfileName.Length >0) ? ProfileName : Ssid;
            // The setters run here, so the derived strings are built at construction. Quality,
            // BandValue and PhyValue act only on a change, so an incoming value of 0 leaves their
            // text null.
            Quality = _networkInfo.SignalQuality;
            RssiValue = _networkInfo.Rssi;
            Channel = _networkInfo.Channel;
            BandValue = _networkInfo.Band;
            PhyValue = _networkInfo.PhyType;
            MacAddress = _networkInfo.MacAddress;

            IsConnected = _networkInfo.IsConnected ;
        }


        public string ProfileName { get; private set; }
        public string Ssid { get; private set; }

        public string Name { get; private set; }
        public string MacAddress { get; private set; }

        public int Channel { get; private set; }

        public string SignalQuality { get; private set; }
        public int Quality
        {
            get { return _quality; }
            set
            {
                // Only a changed value updates the text; for example, 72 becomes "72%".
                if (_quality != value)
                {
                    _quality = value;
                    SignalQuality = _quality.ToString() + "%";
                    RaisePropertyChanged("SignalQuality");
                }
            }

        }
        public string Rssi { get; private set; }
        public int RssiPercent { get; set; }
        public int RssiValue
        {
            get { return _rssiValue; }
            set
            {
                // Unlike Quality, this setter raises both notifications every time, even for an
                // unchanged value.
                _rssiValue = value;
                Rssi = _rssiValue.ToString() + "dBm";
                RaisePropertyChanged("Rssi");
                // Uses integer math; for example, -60 dBm gives (-60 + 100) * 100 / 100 = 40, and
                // values below -100 give a negative percentage.
                RssiPercent = (_rssiValue - _rssiMin) * 100 / (_rssiMax - _rssiMin);
                RaisePropertyChanged("RssiPercent");
            }
        }

        public string Band { get; private set; }
        public int BandValue
        {
            get { return _bandValue; }
            set
            {
                if (_bandValue != value)
                {
                    _bandValue = value;
                    // 2400 and 5000 get GHz labels, and any other value is shown in MHz; for
                    // example, 6000 gives "6000 MHz".
                    switch (_bandValue)
                    {
                        case 2400:
                            Band = "2.4 GHz";
                            break;
                        case 5000:
                            Band = "5 GHz";
                            break;
                        default:
                            Band = _bandValue.ToString() + " MHz";
                            break;
                    }
                    RaisePropertyChanged("Band");
                }
            }
        }
        public string PhyType { get; private set; }
        public int PhyValue
        {
            get { return _phyValue; }
            set
            {
                if (_phyValue != value)
                {
                    _phyValue = value;
                    // Codes 4, 6, 7, 8 and 10 map to the letters shown, and any other code is
                    // shown as its number.
                    switch (_phyValue)
                    {
                        case 4:
                            PhyType = "a";
                            break;
                        case 6:
                            PhyType = "g";
                            break;
                        case 7:
                            PhyType = "n";
                            break;
                        case 8:
                            PhyType = "ac";
                            break;
                        case 10:
                            PhyType = "ax";
                            break;
                        default:
                            PhyType = _phyValue.ToString();
                            break;
                    }
                    RaisePropertyChanged("PhyType");
                }
            }
        }

        public bool IsNoSignal
        {
            get { return _isNoSignal; }
            set
            {
                SetProperty<bool>(ref _isNoSignal, value);
                // Setting true sets RssiValue to -100, so RssiPercent becomes 0. Setting false
                // leaves the RSSI as it is until the caller assigns a fresh value.
                if (_isNoSignal)
                {
                    RssiValue = -100;
                }
            }
        }
        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                SetProperty<bool>(ref _isConnected, value);
            }
        }
    }
}
