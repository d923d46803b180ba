/*
 * Polls the native WLAN client once a second and keeps a snapshot of visible networks for each
 * adapter. Each tick checks that adapters exist, registering them and building first snapshots on
 * first sight. When scanning is on and no scan is pending, the tick asks every adapter to scan.
 * Results arrive later through onWlanNotification, which rebuilds that adapter's snapshot through
 * updateInterface. updateInterface fills the shared _networks map via networkList and converts it
 * via getNetworks, all under _syncLock.
 */
using System;
using System.Text;
using System.Timers;
using System.Windows;
using System.Collections.Generic;
using NativeWifi;

namespace WifiLib.Models
{
	internal class WifiCtrl : IWifiCtrl
	{
		public event EventHandler<bool> ScanStateChanged;
		public event EventHandler<Guid> InterfaceInfoUpdated;

		public WlanClient WifiClient => _wifiClient;

		private WlanClient _wifiClient;
		private bool _isScanState = false;
		private System.Timers.Timer _timer;

		private Dictionary<Guid, string> _interfaceGuids = new Dictionary<Guid, string>();
		private Dictionary<Guid, string> _interfaceStatus = new Dictionary<Guid, string>();
		private Dictionary<Guid, InterfaceInfo> _interfaceInfos = new Dictionary<Guid, InterfaceInfo>();
		/// <summary>
		/// Pairs each available network with one BSS entry; each networkList call rewrites it, so
		/// it is only meaningful inside the lock.
		/// </summary>
		private Dictionary<Wlan.WlanAvailableNetwork, Wlan.WlanBssEntry> _networks = new Dictionary<Wlan.WlanAvailableNetwork, Wlan.WlanBssEntry>();
		private Dictionary<Wlan.WlanAvailableNetwork, Wlan.WlanBssEntry[]> _checks = new Dictionary<Wlan.WlanAvailableNetwork, Wlan.WlanBssEntry[]>();

		private bool _isScanning = false;
		private bool _isScanOn = false;
		private readonly object _syncLock = new object();

		/// <summary>
		/// If creating the client throws, the timer is never created, so nothing polls and
		/// WifiClient returns null.
		/// </summary>
		public WifiCtrl()
		{
			try
			{
				_wifiClient = new WlanClient();

				_timer = new System.Timers.Timer(1000);
				_timer.Elapsed += new ElapsedEventHandler(timerTick);
				_timer.Start();
			}
			catch (Exception ex)
			{
				_wifiClient = null;
			}
		}

		/// <summary>
		/// Only a change to false raises ScanStateChanged; becoming true is silent, and assigning
		/// the current value raises nothing.
		/// </summary>
		public bool IsScanState {
			get => _isScanState;
			set
			{
				if (_isScanState != value)
				{
					_isScanState = value;

					if (!_isScanState)
					{
						ScanStateChanged?.Invoke(this, _isScanState);
					}
				}
			}
		}

		/// <summary>
		/// Returning false makes timerTick skip scanning; clearing _interfaceGuids means adapters
		/// that reappear get registered again by initialWifi.
		/// </summary>
		private bool checkWifi()
		{
			bool isValid = true;

			if (_wifiClient.Interfaces.Length == 0)
			{
				_interfaceGuids.Clear();
				_interfaceStatus.Clear();

				if (_isScanState) IsScanState = false;

				isValid = false;
			}
			else if (_interfaceGuids.Count == 0)
			{
				initialWifi();
			}

			return isValid;
		}

		/// <summary>
		/// Scan state ends true when at least one adapter yields a snapshot; with two adapters and
		/// one empty, inactivedCount is 1 of 2, so it is true.
		/// </summary>
		private void initialWifi()
		{
			int inactivedCount = 0;

			try
			{
				foreach (WlanClient.WlanInterface face in _wifiClient.Interfaces)
				{
					if (!_interfaceGuids.ContainsKey(face.InterfaceGuid))
					{
						_interfaceGuids.Add(face.InterfaceGuid, face.InterfaceName);
						face.WlanNotification += onWlanNotification;
					}

					if (!updateInterface(face.InterfaceGuid)) inactivedCount++;
				}

				if (inactivedCount == _wifiClient.Interfaces.Length)
					IsScanState = false;
				else
					IsScanState = true;
			}
			catch (Exception ex)
			{
				IsScanState = false;
			}
		}

		/// <summary>
		/// Scan only issues the request; results come later as a ScanComplete notification.
		/// Adapters added since the first check are registered here first.
		/// </summary>
		private void doScan()
		{
			try
			{
				foreach (WlanClient.WlanInterface face in _wifiClient.Interfaces)
				{
					if (!_interfaceGuids.ContainsKey(face.InterfaceGuid))
					{
						_interfaceGuids.Add(face.InterfaceGuid, face.InterfaceName);

						face.WlanNotification += onWlanNotification;
					}

					face.Scan();
				}

				IsScanState = true;
			}
			catch (Exception ex)
			{
				IsScanState = false;

				// Clearing the pending flag lets the next tick retry instead of waiting for a
				// notification that will not arrive.
				_isScanning = false;
			}
		}

		/// <summary>
		/// Returns the last stored snapshot, or a default struct with null name and null Networks
		/// when this GUID has none yet.
		/// </summary>
		public InterfaceInfo GetInterfaceInfo(Guid guid)
		{
			if (_interfaceInfos.ContainsKey(guid)) return _interfaceInfos[guid];

			return new InterfaceInfo();
		}

		/// <summary>
		/// The lock is re-entrant, so the call from timerTick through checkWifi, which already
		/// holds it, does not block; InterfaceInfoUpdated is raised while it is held. When
		/// networkList finds nothing, the old snapshot stays in place.
		/// </summary>
		private bool updateInterface(Guid guid)
		{
			bool result = false;

			lock (_syncLock)
			{
			if (!networkList(guid)) return result;

			List<NetworkInfo> networks;
			if (getNetworks(out networks))
			{
				string name = _interfaceGuids[guid];

				InterfaceInfo info = new InterfaceInfo
				{
					InterfaceGuid = guid,
					InterfaceName = name,
					Networks = networks
				};

				if (_interfaceInfos.ContainsKey(guid))
					_interfaceInfos[guid] = info;
				else
					_interfaceInfos.Add(guid, info);

				result = true;

				InterfaceInfoUpdated?.Invoke(this, guid);
			}
			}

			return result;
		}

		/// <summary>
		/// For the adapter with this GUID, picks one BSS entry per available network: the only
		/// entry returned, the first of several whose SSID text matches, or, when none came back
		/// and flag bit 1 is set, a matching entry from the full BSS list. Returns false if the
		/// GUID is absent or no pair was found.
		/// </summary>
		private bool networkList(Guid guid)
		{
			bool result = false;

			try
			{
				foreach (WlanClient.WlanInterface face in _wifiClient.Interfaces)
				{
					if(face.InterfaceGuid == guid)
					{
						Wlan.WlanAvailableNetwork[] availNets = face.GetAvailableNetworkList(0);
						Wlan.WlanBssEntry[] bssEntries = face.GetNetworkBssList();

						_networks.Clear();
						_checks.Clear();

						foreach (Wlan.WlanAvailableNetwork net in availNets)
						{
							string ssidStr = getSsidString(net.dot11Ssid);
							Wlan.WlanBssEntry[] nets = face.GetNetworkBssList(net.dot11Ssid, net.dot11BssType, net.securityEnabled);

							if (nets.Length > 0)
							{
								if (nets.Length > 1)
								{
									foreach (Wlan.WlanBssEntry check in nets)
									{
										if (ssidStr == getSsidString(check.dot11Ssid))
										{
											_networks.Add(net, check);

											break;
										}
									}
								}

								else
								{
									_networks.Add(net, nets[0]);
								}
							}
							else if (((int)net.flags & 0x00000001) == 0x00000001)
							{
								if (nets.Length <= 0)
								{
									foreach (Wlan.WlanBssEntry check in bssEntries)
									{
										if (ssidStr == getSsidString(check.dot11Ssid))
										{
											_networks.Add(net, check);

											break;
										}
									}
								}
							}
						}

						result = _networks.Count > 0;

						IsScanState = true;

						break;
					}
				}
			}
			catch (Exception e)
			{
				IsScanState = false;
			}

			return result;
		}

		/// <summary>
		/// Decodes only the first SSIDLength bytes, ignoring the rest of the fixed buffer.
		/// </summary>
		private string getSsidString(Wlan.Dot11Ssid ssid)
		{
			return Encoding.UTF8.GetString(ssid.SSID, 0, (int)ssid.SSIDLength);
		}

		private bool getNetworks(out List<NetworkInfo> networks)
		{
			networks = new List<NetworkInfo>();

			foreach (Wlan.WlanAvailableNetwork availNet in _networks.Keys)
			{
				Wlan.WlanBssEntry network = _networks[availNet];

				getChannelBand(network, out int channel, out int band);

				NetworkInfo net = new NetworkInfo();
				net.ProfileName = availNet.profileName;
				net.Ssid = getSsidString(availNet.dot11Ssid);
				net.SignalQuality = (int)availNet.wlanSignalQuality;
				net.Rssi = network.rssi;
				net.Channel = channel;
				net.Band = band;
				net.PhyType = (int)network.dot11BssPhyType;
				net.MacAddress = getMacAddress(network.dot11Bssid);
				net.IsConnected = ((int)availNet.flags & 0x00000001) == 0x00000001;
				net.IsSecurityEnabled = availNet.securityEnabled;

				networks.Add(net);
			}

			return true;
		}

		private bool getChannelBand(Wlan.WlanBssEntry entry, out int channel, out int band)
		{
			channel = 0;
			band = 0;

			bool result = true;

			// chCenterFrequency is in kHz, so this yields MHz: 2437 gives 25/5+1 = channel 6, 5180
			// gives 10/5+34 = 36, 5975 gives 20/5+1 = 5.
			int frequency = (int)(entry.chCenterFrequency / 1000);

			if ((frequency >= 2412) && (frequency <= 2484))
			{
				channel = (frequency - 2412) / 5 + 1;

				band = 2400;
			}
			else if ((frequency >= 5170) && (frequency <= 5825))
			{
				channel = (frequency - 5170) / 5 + 34;

				band = 5000;
			}
			else if ((frequency >= 5955) && (frequency <= 7125))
			{
				channel = (frequency - 5955) / 5 + 1;

				band = 6000;
			}
			else
			{
				result = false;
			}

			return result;
		}

		/// <summary>
		/// Writes each byte as two uppercase hex digits plus a colon, then strips the last colon;
		/// bytes 0x0A, 0xFF give "0A:FF".
		/// </summary>
		private string getMacAddress(byte[] value)
		{
			uint length = (uint)value.Length;
			string[] tmpMAC = new string[length];

			for (int i = 0; i < length; i++)
			{
				tmpMAC[i] += (value[i].ToString("x2").PadLeft(2, '0').ToUpper() + ":").Trim();
			}

			tmpMAC[tmpMAC.Length - 1] = tmpMAC[tmpMAC.Length - 1].Remove(2, 1);

			return String.Join("", tmpMAC);
		}

		private void timerTick(object sender, EventArgs e)
		{
			lock (_syncLock)
			{
			if (!checkWifi()) return;

			// _isScanning keeps the timer from issuing a new scan until a ScanComplete or ScanFail
			// arrives. One from any one adapter clears it.
			if (!_isScanning && _isScanOn)
			{
				_isScanning = true;

				doScan();
			}
			}
		}

		/// <summary>
		/// Runs on the notification thread, and its flag writes happen outside _syncLock.
		/// Disconnected and ConnectionComplete also refresh the snapshot, so IsConnected follows
		/// the link.
		/// </summary>
		private void onWlanNotification(Wlan.WlanNotificationData notifyData)
		{
			try
			{
				if (notifyData.notificationSource == Wlan.WlanNotificationSource.ACM)
				{
					if ((Wlan.WlanNotificationCodeAcm)notifyData.NotificationCode == Wlan.WlanNotificationCodeAcm.ScanComplete)
					{
						updateInterface(notifyData.interfaceGuid);

						_isScanning = false;
					}

					else if ((Wlan.WlanNotificationCodeAcm)notifyData.NotificationCode == Wlan.WlanNotificationCodeAcm.ScanFail)
					{
						_isScanning = false;
					}

					else if ((Wlan.WlanNotificationCodeAcm)notifyData.NotificationCode == Wlan.WlanNotificationCodeAcm.Disconnected)
					{
						updateInterface(notifyData.interfaceGuid);
					}

					else if ((Wlan.WlanNotificationCodeAcm)notifyData.NotificationCode == Wlan.WlanNotificationCodeAcm.ConnectionComplete)
					{
						updateInterface(notifyData.interfaceGuid);
					}
				}
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);

				_isScanning = false;
			}
		}

		/// <summary>
		/// Only gates new scans on the next tick; switching it off does not cancel a scan already
		/// requested.
		/// </summary>
		public bool IsScanOn {
			get => _isScanOn;
			set
			{
				_isScanOn = value;
			}
		}
	}
}
