/*
 * Drives the active GPS receiver's Wi-Fi, correction inputs and identity through GpsAPIWrapper
 * native calls; each method first asks ReceiverManager for the receiver handle and returns
 * fallbackResult when that handle is zero. Wi-Fi setup runs in order: ConnectToWiFi sets
 * access-point mode for a base or client mode for a rover, ScanWiFiNetwork starts a scan and
 * waits, GetWiFiNetworkScanResult reads the networks in index order, and ConnectToAccessPoint
 * joins one by that same index. SetAccessPointSSID names a base with the prefix that the scan
 * result counts.
 */
using System;
using Brimeto.TELMELIX.Framework.Utilities;
using Brimeto.TELMELIX.Framework.Position;
using System.Collections.Generic;
using Brimeto.TELMELIX.Driver.Instrument;
using Brimeto.TELMELIX.Framework;
using System.Threading;

namespace Brimeto.TELMELIX.Driver.GPS
{
	public partial class GPSInterface : IComponentObject, IPositionInterface
	{
		public bool TurnOffWiFi()
		{
			IntPtr rtk = ReceiverManager.GetActiveReceiver();
			if (rtk.Equals(IntPtr.Zero))
			{
				return fallbackResult;
			}
			// Starts as off, so off is kept if the query leaves the value unchanged.
			GpsAPIWrapper.WLAN_MODE wifiMode = GpsAPIWrapper.WLAN_MODE.wlanOff;
			GpsAPIWrapper.rtkGetWiFiMode(rtk, ref wifiMode);
			// In client mode the receiver is disconnected from its access point before the radio
			// is switched off.
			if (wifiMode == GpsAPIWrapper.WLAN_MODE.wlanClient)
			{
				GpsAPIWrapper.rtkDisconnectFromAccessPoint(rtk);
			}
			return GpsAPIWrapper.rtkSetWiFiMode(rtk, GpsAPIWrapper.WLAN_MODE.wlanOff);
		}

		/// <summary>
		/// Chooses services to disable from the correction type and role. For example, a rover
		/// using CMR disables only WAAS, while a base disables radio input and WAAS whatever the
		/// type. Returns true whenever a receiver is present, even if individual native calls fail.
		/// </summary>
		public bool TurnOffUnusedDevices(GPSCorrectionTypes eType, bool bRover)
		{
			bool bTurnOffRadio, bTurnOffOmnistar, bTurnOffWAAS, bTurnOffRtx, bAutonomous;
			bTurnOffRadio = bTurnOffOmnistar = bTurnOffWAAS = bTurnOffRtx = bAutonomous = false;
			IntPtr rtk = ReceiverManager.GetActiveReceiver();
			if (rtk.Equals(IntPtr.Zero))
			{
				return fallbackResult;
			}
			bool supportsWifi = DoesReceiverSupportWifi();
			if (supportsWifi)
			{
				// Only Wi-Fi receivers have the TCP/IP base and rover mode, so both are turned off
				// here before the per-service steps.
				GpsAPIWrapper.rtkDisableTcpIpBase(rtk, 2101); //TCP
				if (bRover)
				{
					ReceiverSetRoverMode(false, -1);
				}
			}
			// A correction type not listed in the switch sets no flags, so only the Wi-Fi step
			// above applies to it.
			if (!bRover)
			{
				bTurnOffRadio = bTurnOffWAAS = true;
			}
			else
			{

				switch (eType)
				{
					case GPSCorrectionTypes.None:
					case GPSCorrectionTypes.L1:
					case GPSCorrectionTypes.SBAS:
					case GPSCorrectionTypes.L1_RTK:
					case GPSCorrectionTypes.PRO_CMR:

						// These types also mark the rover as autonomous, which enables a fallback
						// correction service further down.
						bAutonomous = true;
						bTurnOffWAAS = true;
						if (DoesReceiverSupportRTXAndxFill())
						{
							bTurnOffOmnistar = true;
						}
						break;

					case GPSCorrectionTypes.CMR:
					case GPSCorrectionTypes.CMR_Plus:

						bTurnOffWAAS = true;
						break;

					case GPSCorrectionTypes.RTCM:

						bTurnOffOmnistar = bTurnOffRadio = bTurnOffRtx = true;
						break;

					case GPSCorrectionTypes.RTCM_3_CMR:

						bTurnOffRadio = bTurnOffWAAS = bTurnOffRtx = true;
						break;

					case GPSCorrectionTypes.WAAS:

						bTurnOffWAAS = bTurnOffRadio = true;
						break;

					case GPSCorrectionTypes.Omnistar:
					case GPSCorrectionTypes.RTX:

						bTurnOffOmnistar = bTurnOffWAAS = bTurnOffRadio = true;
						break;
				}
			}

			// Each service is disabled only if the receiver supports it and it is currently on,
			// which avoids redundant writes.
			if (bTurnOffOmnistar)
			{
				if (GpsAPIWrapper.rtkSupportsOmnistar(rtk))
				{
					if (GpsAPIWrapper.rtkIsOmnistarEnabled(rtk))
					{
						GpsAPIWrapper.rtkEnableOmnistar(rtk, false);
					}
				}
			}
			if (bTurnOffWAAS)
			{
				if (GpsAPIWrapper.rtkSupportsWAAS(rtk))
				{
					if (GpsAPIWrapper.rtkIsWAASEnabled(rtk))
					{
						GpsAPIWrapper.rtkEnableWAAS(rtk, false);
					}
				}
			}

			if (bTurnOffRtx)
			{
				if (DoesReceiverSupportRTXAndxFill() == true)
				{
					if (GpsAPIWrapper.rtkIsRtxEnabled(rtk))
					{
						GpsAPIWrapper.rtkEnableRtx(rtk, false);
					}
				}
			}

			// Autonomous rovers prefer RTX when the receiver supports it and has a valid xFill
			// subscription; otherwise they switch on Omnistar dynamic seeding, but only if
			// Omnistar is already enabled.
			if (bRover && bAutonomous)
			{
				if (DoesReceiverSupportRTXAndxFill() && DoesReceiverHaveValidXFillSubscription())
				{
					if (GpsAPIWrapper.rtkIsRtxEnabled(rtk) != true)
					{
						GpsAPIWrapper.rtkEnableRtx(rtk, true);
					}
				}
				else if (GpsAPIWrapper.rtkSupportsOmnistar(rtk) == true)
				{
					if (GpsAPIWrapper.rtkIsOmnistarEnabled(rtk))
					{
						GpsAPIWrapper.rtkSetOmnistarDynamicSeeding(rtk, true);
					}
				}
			}

			// Radio input is turned off by stopping both CMR and RTCM input on every port.
			if (bTurnOffRadio)
			{
				GpsAPIWrapper.rtkTurnOffCMRInputOnAllPorts(rtk);
				GpsAPIWrapper.rtkTurnOffRTCMInputOnAllPorts(rtk);
			}

			return true;
		}

		public bool TurnOffRadioInput()
		{
			IntPtr rtk = ReceiverManager.GetActiveReceiver();
			if (rtk.Equals(IntPtr.Zero))
			{
				return fallbackResult;
			}
			GpsAPIWrapper.rtkTurnOffCMRInputOnAllPorts(rtk);
			GpsAPIWrapper.rtkTurnOffRTCMInputOnAllPorts(rtk);
			return true;
		}

		/// <summary>
		/// Builds the ID from the model and serial number. An empty model or the bare
		/// eight-character prefix gives the serial alone; any other model gives the model minus its
		/// first eight characters, then " - ", then the serial.
		/// </summary>
		public bool GenerateReceiversDeviceID(out string id)
		{
			id = string.Empty;
			IntPtr rtk = ReceiverManager.GetActiveReceiver();
			if (rtk.Equals(IntPtr.Zero))
			{
				id = "";
				return fallbackResult;
			}

			GpsAPIWrapper.RTK_RECEIVERINFO rInfo = new GpsAPIWrapper.RTK_RECEIVERINFO();
			GpsAPIWrapper.rtkGetReceiverInfo(rtk, ref rInfo);
			string model = rInfo.strModelName;
			string serNo = rInfo.strSerialNumber;
			if (model == "")
			{
				id = "" + serNo;
			}
			else if (model == "Brimeto ")
			{
				id = "" + serNo;
			}
			else
			{
				model = model.Substring(8);	//remove the 'Brimeto' preamble for backwards compatibility
				id = model + " - " + serNo;
			}

			return true;
		}

		public bool IsWiFiOn()
		{
			IntPtr rtk = ReceiverManager.GetActiveReceiver();
			if (rtk.Equals(IntPtr.Zero))
			{
				// With no receiver, Wi-Fi reports on only when both fallbackResult and
				// multiBaseEnabled are true.
				return fallbackResult && multiBaseEnabled;
			}
			GpsAPIWrapper.WLAN_MODE eMode = GpsAPIWrapper.WLAN_MODE.wlanOff;
			GpsAPIWrapper.rtkGetWiFiMode(rtk, ref eMode);
			return (eMode != GpsAPIWrapper.WLAN_MODE.wlanOff);
		}

		public bool ConnectToWiFi(bool bRover, ref bool NeedToResetReceiver)
		{
			NeedToResetReceiver = false;
			IntPtr rtk = ReceiverManager.GetActiveReceiver();
			if (rtk.Equals(IntPtr.Zero))
			{
				return fallbackResult;
			}
			GpsAPIWrapper.RTK_RECEIVERINFO rInfo = new GpsAPIWrapper.RTK_RECEIVERINFO();
			GpsAPIWrapper.rtkGetReceiverInfo(rtk, ref rInfo);
			GpsAPIWrapper.WLAN_MODE eMode = GpsAPIWrapper.WLAN_MODE.wlanOff;
			GpsAPIWrapper.rtkGetWiFiMode(rtk, ref eMode);
			if (!bRover && eMode != GpsAPIWrapper.WLAN_MODE.wlanAccessPoint)
			{
				NeedToResetReceiver = true;
				GpsAPIWrapper.rtkSetWiFiMode(rtk, GpsAPIWrapper.WLAN_MODE.wlanAccessPoint);
			}
			else if (bRover && IsCurrentReceiverChinstrap())
			{
				GpsAPIWrapper.rtkSetWiFiMode(rtk, GpsAPIWrapper.WLAN_MODE.wlanAPClient);
			}
			else if (bRover && eMode != GpsAPIWrapper.WLAN_MODE.wlanClient)
			{
				NeedToResetReceiver = true;
				GpsAPIWrapper.rtkSetWiFiMode(rtk, GpsAPIWrapper.WLAN_MODE.wlanClient);
			}

			if (IsCurrentReceiverTennisball() || IsCurrentReceiverChinstrap())
			{
				NeedToResetReceiver = false;
			}

			if (NeedToResetReceiver != false)
			{
				GpsAPIWrapper.rtkPowerCycleReceiver(rtk);
				return false;
			}

			return true;
		}

		public bool ScanWiFiNetwork()
		{
			IntPtr rtk = ReceiverManager.GetActiveReceiver();
			if (rtk.Equals(IntPtr.Zero))
			{
				return fallbackResult;
			}
			if(GpsAPIWrapper.rtkStartWiFiNetworkScan(rtk))
			{
				// Blocks the calling thread for three seconds so the scan can gather networks
				// before GetWiFiNetworkScanResult reads them.
				Thread.Sleep(3000);
				return true;
			}
			return false;
		}

		public bool GetWiFiNetworkScanResult(out List<GpsAPIWrapper.SSID_INFO> ssidList, out int iNumOfBrimetoBases)
		{
			ssidList = new List<GpsAPIWrapper.SSID_INFO>();
			iNumOfBrimetoBases = 0;
			IntPtr rtk = ReceiverManager.GetActiveReceiver();
			if (rtk.Equals(IntPtr.Zero))
			{
				iNumOfBrimetoBases = 1;
				GpsAPIWrapper.SSID_INFO simulated = new GpsAPIWrapper.SSID_INFO();
				simulated.ssid = "SIMULATED_SSID";
				simulated.RSSI = 250;
				simulated.eType = GpsAPIWrapper.ENCRYPTION_TYPE.enWEP64;
				ssidList.Add(simulated);
				return fallbackResult;
			}
			int i, numOfNetWorks;

			numOfNetWorks = 0;
			GpsAPIWrapper.rtkGetWiFiNetworkScanResult(rtk, ref numOfNetWorks);
			// Networks are appended in index order, so a list position can be passed straight to
			// ConnectToAccessPoint as iIndex.
			for (i = 0; i < numOfNetWorks; i++)
			{
				GpsAPIWrapper.SSID_INFO SSIDResult = new GpsAPIWrapper.SSID_INFO();
				GpsAPIWrapper.rtkGetWiFiScanResultName(rtk, i, ref SSIDResult);
				ssidList.Add(SSIDResult);

				// A network counts as a base only when its SSID starts with the base prefix, i.e.
				// at position 0.
				if(SSIDResult.ssid.IndexOf("BRIMETO_BASE_") == 0)
					iNumOfBrimetoBases++;
			}
			return true;
		}

		public bool SetAccessPointSSID(String ssid, String encryptionKey)
		{
            var rtk = ReceiverManager.GetActiveReceiver();
            if (rtk.Equals(IntPtr.Zero))
            {
                return fallbackResult;
            }
            // The SSID is upper-cased and prefixed, so "north" is broadcast as
            // "BRIMETO_BASE_NORTH" and counted by the scan result. Encryption is always WEP64.
            return GpsAPIWrapper.rtkSetWiFiSSIDAndEncryption(rtk, "BRIMETO_BASE_" + ssid.ToUpper(),
                GpsAPIWrapper.ENCRYPTION_TYPE.enWEP64, encryptionKey);
		}

		public bool ConnectToAccessPoint(int iIndex, String encryptionKey)
		{
            var rtk = ReceiverManager.GetActiveReceiver();
            if (rtk.Equals(IntPtr.Zero))
            {
                return fallbackResult;
            }
            return GpsAPIWrapper.rtkConnectToAccessPoint(rtk, iIndex, encryptionKey);
		}
	}
}
