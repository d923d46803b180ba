/*
 * Declares the controller contract and the value types it hands out: one InterfaceInfo snapshot
 * per adapter, each holding one NetworkInfo per visible network.
 */
using System;
using System.Collections.Generic;
using NativeWifi;

namespace WifiLib.Models
{
	internal interface IWifiCtrl
	{
		event EventHandler<bool> ScanStateChanged;
		event EventHandler<Guid> InterfaceInfoUpdated;

		WlanClient WifiClient { get; }
		bool IsScanOn { get; set; }
		bool IsScanState { get; }

		InterfaceInfo GetInterfaceInfo(Guid guid);
	}

	public struct InterfaceInfo
	{
		public Guid InterfaceGuid;
		public string InterfaceName;
		public List<NetworkInfo> Networks;
	}

	public struct NetworkInfo
	{
		public string ProfileName;
		public string Ssid;
		public string MacAddress;
		public int SignalQuality;
		public int Rssi;
		 
		public int Channel;
		/// <summary>
		/// WifiCtrl sets 2400, 5000 or 6000 here, or 0 when the frequency falls outside its ranges.
		/// </summary>
		public int Band;

		public int PhyType;
		public bool IsConnected;
		public bool IsSecurityEnabled;
	}
}
