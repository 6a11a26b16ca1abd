using System;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Utilities;
using System.IO.Ports;

namespace Brimeto.TELMELIX.Driver.GPS
{
	public partial class GPSInterface : IComponentObject, IPositionInterface
	{
		public bool ConnectWAAS()
		{
			bool flag = false;
			int num = 0;
			IntPtr intPtr = ReceiverManager.GetActiveReceiver();
			if (intPtr == IntPtr.Zero)
			{
				return fallbackResult;
			}
			// Enabling is skipped when the service is already on, so the call can be repeated.
			if (!GpsAPIWrapper.rtkIsWAASEnabled(intPtr))
			{
				GpsAPIWrapper.rtkEnableWAAS(intPtr, true);
			}
			// Polls at most 600 times, 100 ms apart, so it gives up after about 60 seconds if no
			// WAAS satellite is tracked.
			while (num < 600)
			{
				if (IsWAASTracked())
				{
					flag = true;
					break;
				}
				System.Threading.Thread.Sleep(100);
				num++;
			}
			return flag;
		}

		public bool IsWAASSatellite(int iPrn)
		{
			// PRNs 120 to 137 inclusive are counted as WAAS satellites.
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

		public bool IsWAASTracked()
		{
			bool result = false;
			gpsSvOutputData lastSatInfoData = ReceiverManager.LastSatInfoData;
			// Missing, stale or invalid satellite data is treated as not tracked.
			if (lastSatInfoData == null || !lastSatInfoData.m_bValidData)
			{
				return result;
			}
			int num = 0;
			// Only the first m_iNumSatsLocked entries of m_svList are checked, and a satellite
			// must also be healthy to count.
			while (num < lastSatInfoData.m_iNumSatsLocked)
			{
				if (this.IsWAASSatellite(lastSatInfoData.m_svList[num].m_iPrn) && lastSatInfoData.m_svList[num].m_bHealthy)
				{
					result = true;
					break;
				}
				num++;
			}
			return result;
		}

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
			// Unlike the WAAS and Omnistar connects, this call does not wait for tracking.
			return true;
		}

		public bool ConnectOmnistar()
		{
			bool flag = false;
			int num = 0;
			GpsAPIWrapper.RTK_OMNISTARINFO rtk_OMNISTARINFO = default(GpsAPIWrapper.RTK_OMNISTARINFO);
			IntPtr intPtr = ReceiverManager.GetActiveReceiver();
			if (intPtr == IntPtr.Zero)
			{
				return fallbackResult;
			}
			if (!GpsAPIWrapper.rtkIsOmnistarEnabled(intPtr))
			{
				GpsAPIWrapper.rtkEnableOmnistar(intPtr, true);
			}
			// Polls at most 300 times, 100 ms apart, about 30 seconds, until the status reads
			// valid and switched on.
			while (num < 300)
			{
				if (GpsAPIWrapper.rtkGetOmnistarSv(intPtr, ref rtk_OMNISTARINFO) && rtk_OMNISTARINFO.bValidData == 1 && rtk_OMNISTARINFO.bIsOmnistarOn == 1)
				{
					flag = true;
					break;
				}
				System.Threading.Thread.Sleep(100);
				num++;
			}
			return flag;
		}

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
			GpsAPIWrapper.RTK_OMNISTARSTATUSINFO rtk_OMNISTARSTATUSINFO = default(GpsAPIWrapper.RTK_OMNISTARSTATUSINFO);
			if (!GpsAPIWrapper.rtkGetOmnistarEngineStatus(activeReceiver, ref rtk_OMNISTARSTATUSINFO))
			{
				// When the engine status cannot be read, the subscription is reported as valid.
				return true;
			}
			DateTime t = default(DateTime);
			SYSTEMTIME d = default(SYSTEMTIME);
			SYSTEMTIME expiration = default(SYSTEMTIME);
			d.Year = (short)rtk_OMNISTARSTATUSINFO.iStartingYear;
			d.Month = (short)rtk_OMNISTARSTATUSINFO.iStartingMonth;
			d.Day = (short)rtk_OMNISTARSTATUSINFO.iStartingDate;
			expiration.Year = (short)rtk_OMNISTARSTATUSINFO.iExpirationYear;
			expiration.Month = (short)rtk_OMNISTARSTATUSINFO.iExpirationMonth;
			expiration.Day = (short)rtk_OMNISTARSTATUSINFO.iExpirationDate;
			t = DateTime.Now;
			start = d.DateTime();
			end = expiration.DateTime();
			// Both ends count, so the start day and the expiration day both pass.
			if (t.CompareTo(start) >= 0 && t.CompareTo(end) <= 0)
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
			GpsAPIWrapper.RTK_OMNISTARVBSINFO rtk_OMNISTARVBSINFO = default(GpsAPIWrapper.RTK_OMNISTARVBSINFO);
			if (!GpsAPIWrapper.rtkGetOmnistarVBSInfo(activeReceiver, ref rtk_OMNISTARVBSINFO))
			{
				// When the VBS info cannot be read, the subscription is reported as valid.
				return true;
			}
			DateTime t = default(DateTime);
			SYSTEMTIME d = default(SYSTEMTIME);
			SYSTEMTIME expiration = default(SYSTEMTIME);
			d.Year = (short)rtk_OMNISTARVBSINFO.iStartingYear;
			d.Month = (short)rtk_OMNISTARVBSINFO.iStartingMonth;
			d.Day = (short)rtk_OMNISTARVBSINFO.iStartingDate;
			expiration.Year = (short)rtk_OMNISTARVBSINFO.iExpirationYear;
			expiration.Month = (short)rtk_OMNISTARVBSINFO.iExpirationMonth;
			expiration.Day = (short)rtk_OMNISTARVBSINFO.iExpirationDate;
			t = DateTime.Now;
			start = d.DateTime();
			end = expiration.DateTime();
			if (t.CompareTo(start) >= 0 && t.CompareTo(end) <= 0)
			{
				return true;
			}
			return false;
		}

		public bool InitializeOmnistar(bool bDynamic)
		{
			return SendOmnistarInitCommands(bDynamic);
		}

		public bool SendOmnistarInitCommands(bool bDynamic)
		{
			IntPtr intPtr = ReceiverManager.GetActiveReceiver();
			if (intPtr == IntPtr.Zero)
			{
				return fallbackResult;
			}
			//专有类，表示当前接收机的状态
			GpsAPIWrapper.RTK_OMNISTARSTATUSINFO rtk_OMNISTARSTATUSINFO = default(GpsAPIWrapper.RTK_OMNISTARSTATUSINFO);
			GpsAPIWrapper.rtkGetOmnistarEngineStatus(intPtr, ref rtk_OMNISTARSTATUSINFO);
			//判断是否动态设置的种子点，如果是，取消，
			if (rtk_OMNISTARSTATUSINFO.bDynamicSeeding == 1)
			{
				GpsAPIWrapper.rtkSetOmnistarDynamicSeeding(intPtr, false);
			}
			if (rtk_OMNISTARSTATUSINFO.bAutoSeeding == 1)
			{
				GpsAPIWrapper.rtkSetOmnistarAutoSeeding(intPtr, false);
			}
			if (bDynamic)
			{
				// Motion is set to static when the receiver mode is 1 or the engine mode is
				// anything but 0.
				if (rtk_OMNISTARSTATUSINFO.iReceiverOperationMode == 1 || rtk_OMNISTARSTATUSINFO.iOmnistarOperationMode != 0)
				{
					GpsAPIWrapper.rtkSetReceiverMotion(intPtr, false);
				}
			}
			else
			{
				// Motion is set to moving when the receiver mode is 0 or the engine mode is
				// anything but 1.
				if (rtk_OMNISTARSTATUSINFO.iReceiverOperationMode == 0 || rtk_OMNISTARSTATUSINFO.iOmnistarOperationMode != 1)
				{
					GpsAPIWrapper.rtkSetReceiverMotion(intPtr, true);
					// Gives the receiver 500 ms to take the motion change; the static branch does
					// not wait.
					System.Threading.Thread.Sleep(500);
				}
			}
			return true;
		}

		/// <summary>
		/// 初始化种子点
		/// </summary>
		public bool SendSeedingPosition(GeodeticLocation loc, CVariance sigmas)
		{
			GpsAPIWrapper.RTK_ANTENNAINFO rtk_ANTENNAINFO = default(GpsAPIWrapper.RTK_ANTENNAINFO);
			IntPtr intPtr = ReceiverManager.GetActiveReceiver();
			if (intPtr == IntPtr.Zero)
			{
				return fallbackResult;
			}
			// Copying loc into gl keeps the antenna correction local to this call.
			GeodeticLocation gl = loc;
			if (loc.IsValid3D())
			{
				instance.GetAntenna(true, out rtk_ANTENNAINFO);//接收天线配置
				// The seed is raised by the measured antenna height plus its offset, e.g. 100.0 +
				// 1.8 + 0.05 gives 101.85.
				gl.m_dHeight += rtk_ANTENNAINFO.dMeasured + rtk_ANTENNAINFO.dOffset;
				return GpsAPIWrapper.rtkSetOmnistarSeedingPosition(intPtr, gl.m_dLatitude, gl.m_dLongitude, gl.m_dHeight, sigmas.m_dSigmaN, sigmas.m_dSigmaE, sigmas.m_dSigmaU);
			}
			// A seed without a valid 3D position is never sent.
			return false;
		}

		public bool CheckSeedQuality()
		{
			int num = 0;
			IntPtr intPtr = ReceiverManager.GetActiveReceiver();
			if (intPtr == IntPtr.Zero)
			{
				return fallbackResult;
			}
			GpsAPIWrapper.RTK_OMNISTARSTATUSINFO rtk_OMNISTARSTATUSINFO = default(GpsAPIWrapper.RTK_OMNISTARSTATUSINFO);
			// The status is read three times (num 0, 1 and 2) with 50 ms pauses, and only the last
			// read is judged below.
			while (num <= 2)
			{
				//获取接收机当前状态
				GpsAPIWrapper.rtkGetOmnistarEngineStatus(intPtr, ref rtk_OMNISTARSTATUSINFO);
				System.Threading.Thread.Sleep(50);
				//计数器++
				num++;
			}
			// A seed that is off, has low confidence or has high variance fails the check; every
			// other quality passes.
			if (rtk_OMNISTARSTATUSINFO.eSeedQuality == GpsAPIWrapper.SEEDQUALITY.sqPositionOff)
			{
				return false;
			}
			if (rtk_OMNISTARSTATUSINFO.eSeedQuality == GpsAPIWrapper.SEEDQUALITY.sqLowConfidenceLevel || rtk_OMNISTARSTATUSINFO.eSeedQuality == GpsAPIWrapper.SEEDQUALITY.sqHighVariance)
			{
				return false;
			}
			return true;
		}
	}
}
