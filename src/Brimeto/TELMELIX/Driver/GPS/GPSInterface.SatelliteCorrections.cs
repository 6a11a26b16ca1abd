/*
 * Drives the correction services of the active receiver: WAAS, RTX and OmniSTAR, plus OmniSTAR
 * subscription checks and position seeding. Each method gets the receiver handle from
 * ReceiverManager and returns early, with fallbackResult or false, when it is IntPtr.Zero.
 * Otherwise it calls GpsAPIWrapper on that handle. The WAAS and OmniSTAR connect methods turn the
 * service on if it is off, then block the calling thread while polling every 100 ms until it is
 * tracked or the attempts run out.
 */
using System;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Utilities;
using System.IO.Ports;

namespace Brimeto.TELMELIX.Driver.GPS
{
	public partial class GPSInterface : IComponentObject, IPositionInterface
	{
		/// <summary>
		/// Turns WAAS on if needed, then polls IsWAASTracked up to 600 times with 100 ms sleeps,
		/// about 60 seconds in all, and returns false if that time passes without tracking.
		/// </summary>
		public bool ConnectWAAS()
		{
			bool waasTracked = false;
			int attempt = 0;
			IntPtr receiver = ReceiverManager.GetActiveReceiver();
			if (receiver == IntPtr.Zero)
			{
				return fallbackResult;
			}
			if (!GpsAPIWrapper.rtkIsWAASEnabled(receiver))
			{
				GpsAPIWrapper.rtkEnableWAAS(receiver, true);
			}
			while (attempt < 600)
			{
				if (IsWAASTracked())
				{
					waasTracked = true;
					break;
				}
				System.Threading.Thread.Sleep(100);
				attempt++;
			}
			return waasTracked;
		}

		/// <summary>
		/// Bounds are exclusive, so PRNs 120 through 137 count as WAAS; 119 and 138 do not.
		/// </summary>
		public bool IsWAASSatellite(int iPrn)
		{
			return iPrn > 119 && iPrn < 138;
		}

		public bool IsWAASEnabled()
		{
			IntPtr activeReceiver = ReceiverManager.GetActiveReceiver();
			if (activeReceiver == IntPtr.Zero)
			{
				return false;
			}
			return GpsAPIWrapper.rtkIsWAASEnabled(activeReceiver);
		}

		/// <summary>
		/// Scans only the first m_iNumSatsLocked entries of m_svList and stops at the first one
		/// with a WAAS PRN whose healthy flag is set.
		/// </summary>
		public bool IsWAASTracked()
		{
			bool result = false;
			gpsSvOutputData lastSatInfoData = ReceiverManager.LastSatInfoData;
			// Missing, stale or invalid satellite data is treated as not tracked.
			if (lastSatInfoData == null || !lastSatInfoData.m_bValidData)
			{
				return result;
			}
			int index = 0;
			while (index < lastSatInfoData.m_iNumSatsLocked)
			{
				if (this.IsWAASSatellite(lastSatInfoData.m_svList[index].m_iPrn) && lastSatInfoData.m_svList[index].m_bHealthy)
				{
					result = true;
					break;
				}
				index++;
			}
			return result;
		}

		/// <summary>
		/// Unlike the WAAS and OmniSTAR connect methods, this does not wait for tracking. It
		/// returns true as soon as enabling has been requested.
		/// </summary>
		public bool ConnectRtx()
		{
			IntPtr activeReceiver = ReceiverManager.GetActiveReceiver();
			if (activeReceiver == IntPtr.Zero)
			{
				return fallbackResult;
			}
			if (!GpsAPIWrapper.rtkIsRtxEnabled(activeReceiver))
			{
				GpsAPIWrapper.rtkEnableRtx(activeReceiver, true);
			}
			return true;
		}

		/// <summary>
		/// Polls up to 300 times with 100 ms sleeps, about 30 seconds. A poll succeeds only when
		/// the read returns true and both bValidData and bIsOmnistarOn equal 1.
		/// </summary>
		public bool ConnectOmnistar()
		{
			bool omnistarOn = false;
			int attempt = 0;
			GpsAPIWrapper.RTK_OMNISTARINFO omnistarInfo = default(GpsAPIWrapper.RTK_OMNISTARINFO);
			IntPtr receiver = ReceiverManager.GetActiveReceiver();
			if (receiver == IntPtr.Zero)
			{
				return fallbackResult;
			}
			if (!GpsAPIWrapper.rtkIsOmnistarEnabled(receiver))
			{
				GpsAPIWrapper.rtkEnableOmnistar(receiver, true);
			}
			while (attempt < 300)
			{
				if (GpsAPIWrapper.rtkGetOmnistarSv(receiver, ref omnistarInfo) && omnistarInfo.bValidData == 1 && omnistarInfo.bIsOmnistarOn == 1)
				{
					omnistarOn = true;
					break;
				}
				System.Threading.Thread.Sleep(100);
				attempt++;
			}
			return omnistarOn;
		}

		/// <summary>
		/// With no receiver it returns false and leaves omnistarInfo as the caller passed it.
		/// Otherwise it returns the wrapper's result.
		/// </summary>
		public bool GetOmnistarSv(ref GpsAPIWrapper.RTK_OMNISTARINFO omnistarInfo)
		{
			IntPtr activeReceiver = ReceiverManager.GetActiveReceiver();
			if (activeReceiver == IntPtr.Zero)
			{
				return false;
			}
			return GpsAPIWrapper.rtkGetOmnistarSv(activeReceiver, ref omnistarInfo);
		}

		public bool CheckOmnistarSubscription(ref DateTime start, ref DateTime end)
		{
			IntPtr activeReceiver = ReceiverManager.GetActiveReceiver();
			if (activeReceiver == IntPtr.Zero)
			{
				return fallbackResult;
			}
			GpsAPIWrapper.RTK_OMNISTARSTATUSINFO statusInfo = default(GpsAPIWrapper.RTK_OMNISTARSTATUSINFO);
			// A failed status read reports the subscription as valid and leaves start and end
			// unchanged.
			if (!GpsAPIWrapper.rtkGetOmnistarEngineStatus(activeReceiver, ref statusInfo))
			{
				return true;
			}
			DateTime now = default(DateTime);
			SYSTEMTIME startDate = default(SYSTEMTIME);
			SYSTEMTIME expiration = default(SYSTEMTIME);
			startDate.Year = (short)statusInfo.iStartingYear;
			startDate.Month = (short)statusInfo.iStartingMonth;
			startDate.Day = (short)statusInfo.iStartingDate;
			expiration.Year = (short)statusInfo.iExpirationYear;
			expiration.Month = (short)statusInfo.iExpirationMonth;
			expiration.Day = (short)statusInfo.iExpirationDate;
			now = DateTime.Now;
			start = startDate.DateTime();
			end = expiration.DateTime();
			// Both bounds are inclusive, so a current time equal to start or to end still counts
			// as inside the subscription.
			if (now.CompareTo(start) >= 0 && now.CompareTo(end) <= 0)
			{
				return true;
			}
			return false;
		}

		public bool CheckVBSSubscription(ref DateTime start, ref DateTime end)
		{
			IntPtr activeReceiver = ReceiverManager.GetActiveReceiver();
			if (activeReceiver == IntPtr.Zero)
			{
				return fallbackResult;
			}
			GpsAPIWrapper.RTK_OMNISTARVBSINFO vbsInfo = default(GpsAPIWrapper.RTK_OMNISTARVBSINFO);
			// Same date-window logic as CheckOmnistarSubscription, but read from the VBS info. A
			// failed read again returns true with start and end untouched.
			if (!GpsAPIWrapper.rtkGetOmnistarVBSInfo(activeReceiver, ref vbsInfo))
			{
				return true;
			}
			DateTime now = default(DateTime);
			SYSTEMTIME startDate = default(SYSTEMTIME);
			SYSTEMTIME expiration = default(SYSTEMTIME);
			startDate.Year = (short)vbsInfo.iStartingYear;
			startDate.Month = (short)vbsInfo.iStartingMonth;
			startDate.Day = (short)vbsInfo.iStartingDate;
			expiration.Year = (short)vbsInfo.iExpirationYear;
			expiration.Month = (short)vbsInfo.iExpirationMonth;
			expiration.Day = (short)vbsInfo.iExpirationDate;
			now = DateTime.Now;
			start = startDate.DateTime();
			end = expiration.DateTime();
			if (now.CompareTo(start) >= 0 && now.CompareTo(end) <= 0)
			{
				return true;
			}
			return false;
		}

		public bool InitializeOmnistar(bool bDynamic)
		{
			// Forwards unchanged to SendOmnistarInitCommands.
			return SendOmnistarInitCommands(bDynamic);
		}

		public bool SendOmnistarInitCommands(bool bDynamic)
		{
			IntPtr receiver = ReceiverManager.GetActiveReceiver();
			if (receiver == IntPtr.Zero)
			{
				return fallbackResult;
			}
			//专有类，表示当前接收机的状态
			GpsAPIWrapper.RTK_OMNISTARSTATUSINFO statusInfo = default(GpsAPIWrapper.RTK_OMNISTARSTATUSINFO);
			// The result of this read is ignored. If it fails, statusInfo keeps its default zeros:
			// dynamic and auto seeding are then not switched off, the dynamic branch makes no
			// motion call, and the static branch calls rtkSetReceiverMotion(receiver, true).
			GpsAPIWrapper.rtkGetOmnistarEngineStatus(receiver, ref statusInfo);
			//判断是否动态设置的种子点，如果是，取消，
			if (statusInfo.bDynamicSeeding == 1)
			{
				GpsAPIWrapper.rtkSetOmnistarDynamicSeeding(receiver, false);
			}
			if (statusInfo.bAutoSeeding == 1)
			{
				GpsAPIWrapper.rtkSetOmnistarAutoSeeding(receiver, false);
			}
			if (bDynamic)
			{
				// Dynamic mode calls rtkSetReceiverMotion(receiver, false) unless
				// iReceiverOperationMode is not 1 and iOmnistarOperationMode is 0.
				if (statusInfo.iReceiverOperationMode == 1 || statusInfo.iOmnistarOperationMode != 0)
				{
					GpsAPIWrapper.rtkSetReceiverMotion(receiver, false);
				}
			}
			else
			{
				// Static mode calls rtkSetReceiverMotion(receiver, true) and waits 500 ms unless
				// iReceiverOperationMode is not 0 and iOmnistarOperationMode is 1.
				if (statusInfo.iReceiverOperationMode == 0 || statusInfo.iOmnistarOperationMode != 1)
				{
					GpsAPIWrapper.rtkSetReceiverMotion(receiver, true);
					System.Threading.Thread.Sleep(500);
				}
			}
			// Returns true whenever a receiver exists, whatever the individual calls returned.
			return true;
		}

		/// <summary>
		/// 初始化种子点
		/// </summary>
		public bool SendSeedingPosition(GeodeticLocation loc, CVariance sigmas)
		{
			GpsAPIWrapper.RTK_ANTENNAINFO roverAntenna = default(GpsAPIWrapper.RTK_ANTENNAINFO);
			IntPtr receiver = ReceiverManager.GetActiveReceiver();
			if (receiver == IntPtr.Zero)
			{
				return fallbackResult;
			}
			// Copying loc into seedLocation keeps the antenna correction local to this call.
			GeodeticLocation seedLocation = loc;
			// Only a 3D-valid location is sent; any other location returns false without
			// contacting the receiver.
			if (loc.IsValid3D())
			{
				instance.GetAntenna(true, out roverAntenna);//接收天线配置
				// Adds the rover antenna's measured height and offset to the seed height. For
				// example, 100.0 plus 1.5 measured plus 0.2 offset sends 101.7.
				seedLocation.m_dHeight += roverAntenna.dMeasured + roverAntenna.dOffset;
				return GpsAPIWrapper.rtkSetOmnistarSeedingPosition(receiver, seedLocation.m_dLatitude, seedLocation.m_dLongitude, seedLocation.m_dHeight, sigmas.m_dSigmaN, sigmas.m_dSigmaE, sigmas.m_dSigmaU);
			}
			return false;
		}

		public bool CheckSeedQuality()
		{
			int readCount = 0;
			IntPtr receiver = ReceiverManager.GetActiveReceiver();
			if (receiver == IntPtr.Zero)
			{
				return fallbackResult;
			}
			GpsAPIWrapper.RTK_OMNISTARSTATUSINFO statusInfo = default(GpsAPIWrapper.RTK_OMNISTARSTATUSINFO);
			// The status is read three times (readCount 0, 1 and 2) with 50 ms pauses, and only the last
			// read is judged below.
			while (readCount <= 2)
			{
				//获取接收机当前状态
				GpsAPIWrapper.rtkGetOmnistarEngineStatus(receiver, ref statusInfo);
				System.Threading.Thread.Sleep(50);
				//计数器++
				readCount++;
			}
			// The reads' return values are not checked, so a failed read is judged on whatever
			// statusInfo holds. sqPositionOff, sqLowConfidenceLevel and sqHighVariance give false,
			// and any other seed quality gives true.
			if (statusInfo.eSeedQuality == GpsAPIWrapper.SEEDQUALITY.sqPositionOff)
			{
				return false;
			}
			if (statusInfo.eSeedQuality == GpsAPIWrapper.SEEDQUALITY.sqLowConfidenceLevel || statusInfo.eSeedQuality == GpsAPIWrapper.SEEDQUALITY.sqHighVariance)
			{
				return false;
			}
			return true;
		}
	}
}
