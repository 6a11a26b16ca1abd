using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt;
using Brimeto.TELMELIX.Framework.Application;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Utilities;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;
using rtkSvType = Brimeto.TELMELIX.Driver.GPS.GpsAPIWrapper.SV_SYSTEM;

namespace Brimeto.TELMELIX.Driver.GPS;

public class GPSManager
{
	public delegate void NewPositionDataDelegate(object Data, PositionUpdateEventArg EventArg);

	public delegate void NewStatusDataDelegate(object Data, StatusUpdateEventArg EventArg);

	public delegate void NewSatInfoDelegate(object Data, SatInfoUpdateEventArg EventArg);

	private Timer m_timer;

	private bool m_isTimerRunning;

	private static uint s_lastPositionTick;

	private static uint s_lastSatInfoTick;

	private static uint s_lastStatusTick;

	private static uint s_lastBaseCheckTick;

	private static bool s_isCheckingBaseInfo;

	private static bool s_isProcessingTick;

	private NLLocation m_mouseLocation;

	private nint m_hReceiver;

	private nint m_hRadio;

	private nint m_hNtripServer;

	private bool m_isIbss;

	private GPS_SERVICE m_activeGpsService;

	private bool m_logFileIsXYZ;

	private bool m_useOmnistar;

	private double m_antennaHeight;

	private string m_logFilePath;

	private bool m_enableAllSvs;

	private uint m_lastSpeedTick;

	private bool m_disableGpsVariance;

	private bool m_hasPosition;

	private bool m_powerLowWarningEnabled;

	private DeviceEventHandler m_powerLowAction;

	private bool m_powerLowWarned;

	private Action m_connectionLostAction;

	private Action m_connectionRecoveredAction;

	private Action m_xFillActivatedAction;

	private Action m_xFillDeactivatedAction;

	private Action m_rtxWetAction;

	private Action m_rtxDryAction;

	private bool m_connectionLost;

	private bool m_connectionLostNotified;

	private bool m_connectionLostActionEnabled;

	private Action<string> m_newBaseAction;

	private bool m_roverSetupFinished;

	private IApplicationLogger m_logger;

	private StreamReader m_logReader;

	public GpsAPIWrapper.RTK_OMNISTARINFO m_lastOmnistarInfo;

	public static IShapeObjectDB m_theShapeObjectDB;

	private NewPositionDataDelegate m_newPositionData;

	private NewStatusDataDelegate m_newStatusData;

	private NewSatInfoDelegate m_newSatInfoData;

	private bool m_isUsingLogFile;

	private NLLocation m_lastMapLocation;

	private PositionData m_lastPositionData;

	private gpsRtkStatusData m_lastStatusData;

	private gpsSvOutputData m_lastSatInfoData;

	private int m_elevationMask;

	private GnssSensorTiltState m_tiltState;

	public GPSManager(IApplication application)
	{
		m_logger = application.GetApplicationLogger("");
		TiltState = new GnssSensorTiltState();
	}

	public bool NonGpsSVsEnabled()
	{
		return m_enableAllSvs;
	}

	public void FinishRoverSetup()
	{
		m_roverSetupFinished = true;
	}

	public void DisableGpsVariance(bool bDisable)
	{
		m_disableGpsVariance = bDisable;
	}

	public void SetAntennaAntennaHeight(double dHt)
	{
		m_antennaHeight = dHt;
	}

	public double? EmulatorAntennaHeight
	{
		get
		{
			if (NLConstants.IsValuePresent(m_antennaHeight))
			{
				return m_antennaHeight;
			}
			return null;
		}
	}

	public double? CurrentAntennaHeight
	{
		get
		{
			if (((Param)ConnectGPSArgs.LastAntennaHeight).IsValid)
			{
				double num = ConnectGPSArgs.LastAntennaHeight.DoubleValue;
				if (!NLConstants.IsMissingValue(num))
				{
					return num;
				}
			}
			return null;
		}
	}

	public void SetUseOmnistar(bool bSet)
	{
		m_useOmnistar = bSet;
	}

	public bool IsUsingLogFile
	{
		get
		{
			return m_isUsingLogFile;
		}
		private set
		{
			m_isUsingLogFile = value;
		}
	}

	public NLLocation LastMapLocation
	{
		get
		{
			return m_lastMapLocation;
		}
		set
		{
			m_lastMapLocation = value;
		}
	}

	public PositionData LastPositionData
	{
		get
		{
			return m_lastPositionData;
		}
		set
		{
			m_lastPositionData = value;
		}
	}

	public gpsRtkStatusData LastStatusData
	{
		get
		{
			return m_lastStatusData;
		}
		set
		{
			m_lastStatusData = value;
		}
	}

	public gpsSvOutputData LastSatInfoData
	{
		get
		{
			return m_lastSatInfoData;
		}
		set
		{
			m_lastSatInfoData = value;
		}
	}

	public int ElevationMask
	{
		get
		{
			return m_elevationMask;
		}
		set
		{
			m_elevationMask = value;
		}
	}

	public void SetShapeObjectDB(IShapeObjectDB db)
	{
		m_theShapeObjectDB = db;
	}

	public IShapeObjectDB GetShapeObjectDB()
	{
		return m_theShapeObjectDB;
	}

	public List<IGCPoint> GetControlPoints(bool only3dPts)
	{
		NLExtents nLExtents = new NLExtents();
		IEnumerator<IGCPoint> enumerator = m_theShapeObjectDB.GetControlPoints(nLExtents).GetEnumerator();
		List<IGCPoint> list = new List<IGCPoint>();
		while (enumerator.MoveNext())
		{
			if (((INLPointLocation)enumerator.Current).Location.Is3d())
			{
				list.Add(enumerator.Current);
			}
			if (!only3dPts && ((INLPointLocation)enumerator.Current).Location.Is1d())
			{
				list.Add(enumerator.Current);
			}
		}
		return list;
	}

	public IntPtr GetActiveReceiver()
	{
		return m_hReceiver;
	}

	public IntPtr GetActiveRadio()
	{
		return m_hRadio;
	}

	public IntPtr GetActiveNtripServer()
	{
		return m_hNtripServer;
	}

	public GPS_SERVICE GetActiveGPSService()
	{
		return m_activeGpsService;
	}

	public void SetCurrentMouseLoc(NLLocation loc)
	{
		m_mouseLocation = loc;
	}

	public void FakeGpsEnableAllSvs(bool bEnable)
	{
		m_enableAllSvs = bEnable;
	}

	public GnssSensorTiltState TiltState
	{
		get
		{
			return m_tiltState;
		}
		private set
		{
			m_tiltState = value;
		}
	}

	~GPSManager()
	{
		KillConnection(bPowerDown: false);
	}

	public void StartTimer()
	{
		if (m_isTimerRunning)
		{
			return;
		}
		if (m_hReceiver != IntPtr.Zero)
		{
			if (GPSInterface.TheReceivers.Application.IsOptionInstalled("RTCM_FILE_OUTPUT_RATE"))
			{
				int rate;
				try
				{
					string optionValue = GPSInterface.TheReceivers.Application.GetOptionValue("RTCM_FILE_OUTPUT_RATE").Trim();
					rate = Convert.ToInt16(optionValue);
				}
				catch (Exception)
				{
					rate = 1;
				}
				GpsAPIWrapper.rtkSetOptionFileOutputRate(m_hReceiver, rate);
			}
			GpsAPIWrapper.rtkStartAsyncUpdate(m_hReceiver, 7u);
		}
		m_timer = TimerManager.CreateTimer((TimerType)4);
		m_timer.Interval = 100;
		m_roverSetupFinished = false;
		m_isTimerRunning = true;
		m_timer.Tick += OnTimerTick;
		m_timer.Enabled = true;
	}

	public void StopTimer(bool bIsEmulator)
	{
		if (!m_isTimerRunning)
		{
			return;
		}
		m_isTimerRunning = false;
		m_timer.Dispose();
		if (!bIsEmulator && m_hReceiver != IntPtr.Zero)
		{
			GpsAPIWrapper.rtkStopAsyncUpdate(m_hReceiver);
		}
		ClearLastPosition();
	}

	public void KillConnection(bool bPowerDown)
	{
		CloseLogFile();
		SetActiveReciever(IntPtr.Zero, bPowerDown);
	}

	public bool IsTimerRunning()
	{
		return m_isTimerRunning;
	}

	private void ProcessTimerTick(object sender, EventArgs e)
	{
		if (s_isProcessingTick)
		{
			return;
		}
		s_isProcessingTick = true;
		uint tickCount = NLHelpers.SafeGetTickCount();
		if (tickCount - s_lastBaseCheckTick > 1000)
		{
			s_lastBaseCheckTick = tickCount;
			if (m_roverSetupFinished)
			{
				CheckNewBaseInfo();
			}
		}
		uint num2 = 333u;
		uint num3 = 1000u;
		uint num4 = 1500u;
		if (GPSInterface.TheReceivers.IsUsingNmea())
		{
			num2 = 1000u;
			num3 = 1500u;
			num4 = 2000u;
		}
		if (tickCount < s_lastPositionTick || tickCount - s_lastPositionTick > num2)
		{
			if (UpdatePositionInfo())
			{
				s_lastPositionTick = tickCount;
				if (m_hReceiver != IntPtr.Zero)
				{
					if (m_connectionLost)
					{
						GPSInterface.TheReceivers.RestoreAntennaHeightOnConnection();
						m_connectionRecoveredAction?.Invoke();
					}
					m_connectionLostNotified = false;
					m_connectionLost = false;
				}
			}
			else if (m_connectionLostActionEnabled && !m_connectionLost)
			{
				m_connectionLost = true;
				if (m_hReceiver != IntPtr.Zero && !m_connectionLostNotified)
				{
					m_connectionLostNotified = true;
					m_connectionLostAction?.Invoke();
				}
			}
		}
		if (tickCount - s_lastStatusTick > num3)
		{
			if (m_useOmnistar)
			{
				UpdateOmnistarInfo();
			}
			if (UpdateStatusInfo())
			{
				s_lastStatusTick = tickCount;
			}
		}
		if (tickCount - s_lastSatInfoTick > num4 && UpdateSatInfo())
		{
			s_lastSatInfoTick = tickCount;
		}
		s_isProcessingTick = false;
	}

	public bool UpdatePositionInfo()
	{
		if (m_hReceiver == IntPtr.Zero)
		{
			GCSToSCSConnection gcsConnection = GPSInterface.TheReceivers.gcsConnection;
			if (gcsConnection != null)
			{
				return UpdatePositionInfo_Gcs900();
			}
			if (IsUsingLogFile)
			{
				return UpdatePositionInfo_LogFile();
			}
			return UpdatePositionInfo_MouseAsGps();
		}
		double num = -9.99E+27;
		double num2 = num;
		double num3 = num;
		GpsAPIWrapper.RTK_POSITIONOUTPUTDATA_V3 rTK_POSITIONOUTPUTDATA_V = default(GpsAPIWrapper.RTK_POSITIONOUTPUTDATA_V3);
		rtkSolutionType val = (rtkSolutionType)0;
		double num4 = -9.99E+27;
		double num6 = num4;
		double num8 = num4;
		if (!GpsAPIWrapper.rtkReturnGpsPositionV3(m_hReceiver, ref rTK_POSITIONOUTPUTDATA_V) || rTK_POSITIONOUTPUTDATA_V.bValidData == 0)
		{
			ClearLastPosition();
			return false;
		}
		if (rTK_POSITIONOUTPUTDATA_V.bValidData != 1 && LastPositionData != null && !((GpsDeviceData)LastPositionData.GetDeviceData((DeviceDataType)0)).GPSData.m_bValidData)
		{
			return false;
		}
		double dLat = rTK_POSITIONOUTPUTDATA_V.dLat;
		double dLng = rTK_POSITIONOUTPUTDATA_V.dLng;
		double dHt = rTK_POSITIONOUTPUTDATA_V.dHt;
		m_theShapeObjectDB.GetProjectionEngine().GeodeticToPlaneCoordinate(rTK_POSITIONOUTPUTDATA_V.dLat, rTK_POSITIONOUTPUTDATA_V.dLng, rTK_POSITIONOUTPUTDATA_V.dHt, out num3, out num2, out num);
		num6 = rTK_POSITIONOUTPUTDATA_V.dHRms;
		num8 = rTK_POSITIONOUTPUTDATA_V.dVRms;
		val = (rtkSolutionType)rTK_POSITIONOUTPUTDATA_V.eSolutionType;
		if (GPSInterface.TheReceivers.Application.IsOptionInstalled("OMNISTAR_USED_OPTION_NAME") || val == (rtkSolutionType)20)
		{
			if (GetShapeObjectDB().GetProjectionEngine() != null && GetShapeObjectDB().GetProjectionEngine().RtxDatumShiftIsValid)
			{
				GetShapeObjectDB().GetProjectionEngine().GetRtxDatumShift(out var slaveEastShift, out var slaveNorthShift, out var slaveHeightShift, out var _, out var _, out var _);
				num2 += slaveEastShift;
				num3 += slaveNorthShift;
				num += slaveHeightShift;
			}
		}
		else if (GPSInterface.TheReceivers.UsingBaseAnywhere)
		{
			if (Brimeto.TELMELIX.Framework.WorkflowArgs.BenchMyRoverArgs.HasValidDeltas())
			{
				num2 += Brimeto.TELMELIX.Framework.WorkflowArgs.BenchMyRoverArgs.DeltaEasting.DoubleValue;
				num3 += Brimeto.TELMELIX.Framework.WorkflowArgs.BenchMyRoverArgs.DeltaNorthing.DoubleValue;
				num += Brimeto.TELMELIX.Framework.WorkflowArgs.BenchMyRoverArgs.DeltaElevation.DoubleValue;
			}
			else
			{
				num2 = (num3 = (num = -9.99E+27));
			}
		}
		NLLocation nLLocation = new NLLocation(num2, num3, num);
		gpsRawData val2 = new gpsRawData(dLat, dLng, dHt);
		if (GPSInterface.TheReceivers.IsUsingNmea())
		{
			num6 = (num8 = -9.99E+27);
		}
		val2.SetPrecisions(num6, num8);
		val2.SetSolutionType(val);
		val2.eQuality = rTK_POSITIONOUTPUTDATA_V.eQuality;
		val2.SetSatInfo(rTK_POSITIONOUTPUTDATA_V.iNumSatLock, rTK_POSITIONOUTPUTDATA_V.iNumSatAvail, rTK_POSITIONOUTPUTDATA_V.iNumSatsUsedInPos);
		val2.iReceiverOperationMode = rTK_POSITIONOUTPUTDATA_V.iReceiverOperationMode;
		val2.SetBaseAntHt(rTK_POSITIONOUTPUTDATA_V.RoverBaseAntenna_Ht);
		val2.SetHeadingSpeed(rTK_POSITIONOUTPUTDATA_V.dHeading, rTK_POSITIONOUTPUTDATA_V.dSpeed, rTK_POSITIONOUTPUTDATA_V.iElevCutoff);
		val2.SetSigmaValues(rTK_POSITIONOUTPUTDATA_V.fSigmaN, rTK_POSITIONOUTPUTDATA_V.fSigmaE, rTK_POSITIONOUTPUTDATA_V.fSigmaU);
		val2.SetEcefValues(rTK_POSITIONOUTPUTDATA_V.dEcefX, rTK_POSITIONOUTPUTDATA_V.dEcefY, rTK_POSITIONOUTPUTDATA_V.dEcefZ);
		val2.SetDopValues(rTK_POSITIONOUTPUTDATA_V.dHdop, rTK_POSITIONOUTPUTDATA_V.dVdop, rTK_POSITIONOUTPUTDATA_V.dPdop);
		val2.iOmnistarOperationMode = rTK_POSITIONOUTPUTDATA_V.iOmnistarOperationMode;
		val2.SetGpsTime(rTK_POSITIONOUTPUTDATA_V.lGpsTime, rTK_POSITIONOUTPUTDATA_V.iGpsWeek, rTK_POSITIONOUTPUTDATA_V.iUTCOffset, rTK_POSITIONOUTPUTDATA_V.dwTickCount);
		return ApplyNewPosition(nLLocation, val2);
	}

	private bool UpdatePositionInfo_Gcs900()
	{
		GCSToSCSConnection gcsConnection = GPSInterface.TheReceivers.gcsConnection;
		if (gcsConnection == null)
		{
			return false;
		}
		GPSInterface.TheReceivers.gcsConnection.ProcessAvailablePositions();
		return true;
	}

	public bool UpdatePositionInfo_LogFile()
	{
		bool num;
		bool justOpened = false;
		string text = string.Empty;
		try
		{
			if (m_logReader == null)
			{
				m_logReader = new StreamReader(m_logFilePath, System.Text.Encoding.ASCII, detectEncodingFromByteOrderMarks: true);
				justOpened = true;
			}
			text = m_logReader.ReadLine();
			if (text == null)
			{
				CloseLogFile();
				num = !justOpened && UpdatePositionInfo_LogFile();
			}
			else
			{
				string[] array = text.Split(',');
				double num2 = ParseField(array, 1);
				double num3 = ParseField(array, 2);
				double num4 = ParseField(array, 3);
				num = AddManualPosition(m_logFileIsXYZ, num2, num3, num4, adjustForAntennaHeight: true);
			}
		}
		catch
		{
			IsUsingLogFile = false;
			num = false;
			CloseLogFile();
			MessageBox.Show(SCS900Strings.PositionTextIsInvalid + text);
		}
		return num;
	}

	private void CloseLogFile()
	{
		if (m_logReader != null)
		{
			m_logReader.Close();
			m_logReader = null;
		}
	}

	public bool UpdatePositionInfo_MouseAsGps()
	{
		NLLocation nLLocation = m_mouseLocation;
		if (nLLocation != null && m_mouseLocation.IsValid())
		{
			double num = m_mouseLocation.x;
			double num2 = m_mouseLocation.y;
			double num3 = m_mouseLocation.z;
			double num4 = 0.001;
			if (!m_disableGpsVariance)
			{
				Random random = new Random();
				num2 += num4 * (double)(random.Next() % 11 - 5);
				num += num4 * (double)(random.Next() % 11 - 5);
			}
			if (GPSInterface.TheReceivers.DoesReceiverSupportElectronicBubble())
			{
				TiltState.PerformEmulatedTilt(!m_disableGpsVariance, CurrentAntennaHeight);
			}
			return AddManualPosition(isXYZ: true, num, num2, num3, adjustForAntennaHeight: true);
		}
		return false;
	}

	private bool ApplyNewPosition(NLLocation location, gpsRawData rawData)
	{
		uint num = m_lastSpeedTick;
		if (num != 0)
		{
			double num2 = (NLHelpers.SafeGetTickCount() - m_lastSpeedTick) / 1000.0;
			double num3 = location.Inverse(LastMapLocation);
			rawData.m_dSpeed = num3 / num2;
		}
		m_lastSpeedTick = NLHelpers.SafeGetTickCount();
		PositionData val = LastPositionData;
		PositionData val2 = new PositionData(new GpsDeviceData(rawData), location);
		if (LastPositionData != null && rawData != null && m_roverSetupFinished)
		{
			gpsData gPSData = ((GpsDeviceData)LastPositionData.GetDeviceData((DeviceDataType)0)).GPSData;
			if (gPSData.SolutionType != (rtkSolutionType)21 && rawData.SolutionType == (rtkSolutionType)21 && m_xFillActivatedAction != null)
			{
				m_xFillActivatedAction();
			}
			if (gPSData.SolutionType == (rtkSolutionType)21 && rawData.SolutionType != (rtkSolutionType)21 && m_xFillDeactivatedAction != null)
			{
				m_xFillDeactivatedAction();
			}
			if (gPSData.SolutionType != (rtkSolutionType)22 && rawData.SolutionType == (rtkSolutionType)22 && m_rtxWetAction != null)
			{
				m_rtxWetAction();
			}
			if (gPSData.SolutionType == (rtkSolutionType)22 && rawData.SolutionType != (rtkSolutionType)22 && m_rtxDryAction != null)
			{
				m_rtxDryAction();
			}
		}
		LastMapLocation = location;
		LastPositionData = val2;
		m_hasPosition = true;
		OnNewPositionData(val2, val, location);
		return true;
	}

	public bool UpdateStatusInfo()
	{
		GpsAPIWrapper.RTK_STATUSOUTPUTDATA_V3 rTK_STATUSOUTPUTDATA_V = default(GpsAPIWrapper.RTK_STATUSOUTPUTDATA_V3);
		gpsRtkStatusData val = new gpsRtkStatusData();
		double num;
		double num2;
		if (m_hReceiver != IntPtr.Zero)
		{
			GpsAPIWrapper.rtkReturnReceiverStatusV3(m_hReceiver, ref rTK_STATUSOUTPUTDATA_V);
			if (rTK_STATUSOUTPUTDATA_V.bValidData != 1)
			{
				gpsRtkStatusData lastStatusData = LastStatusData;
				if (lastStatusData != null && !lastStatusData.m_bValidData)
				{
					return true;
				}
			}
			if (GPSInterface.TheReceivers.IsUsingNmea())
			{
				rTK_STATUSOUTPUTDATA_V.dHRms = -9.99E+27;
				rTK_STATUSOUTPUTDATA_V.dVRms = -9.99E+27;
			}
			rtkSolutionType eSolutionType = (rtkSolutionType)rTK_STATUSOUTPUTDATA_V.eSolutionType;
			val.SetSolutionType(eSolutionType);
			val.SetPrecisions(rTK_STATUSOUTPUTDATA_V.dHRms, rTK_STATUSOUTPUTDATA_V.dVRms);
			val.SetSigmaValues(rTK_STATUSOUTPUTDATA_V.fSigmaN, rTK_STATUSOUTPUTDATA_V.fSigmaE, rTK_STATUSOUTPUTDATA_V.fSigmaU);
			val.SetDopValues(rTK_STATUSOUTPUTDATA_V.dHdop, rTK_STATUSOUTPUTDATA_V.dVdop, rTK_STATUSOUTPUTDATA_V.dPdop);
			val.SetSatInfo(rTK_STATUSOUTPUTDATA_V.iNumSatLock, rTK_STATUSOUTPUTDATA_V.iNumSatAvail);
			val.m_bValidData = rTK_STATUSOUTPUTDATA_V.bValidData == 1;
			val.m_iReception = rTK_STATUSOUTPUTDATA_V.iReception;
			val.m_iBattery = rTK_STATUSOUTPUTDATA_V.iBattery;
			val.m_receiverMode = rTK_STATUSOUTPUTDATA_V.eMode;
			val.m_dSignalLatency = rTK_STATUSOUTPUTDATA_V.dSignalLatency;
			val.m_iUTCOffset = rTK_STATUSOUTPUTDATA_V.iUTCOffset;
			val.m_iGpsWeek = rTK_STATUSOUTPUTDATA_V.iGpsWeek;
			val.m_dFreeMemoryInDecHrs = rTK_STATUSOUTPUTDATA_V.dFreeMemoryInDecHrs;
			val.m_lGpsTime = rTK_STATUSOUTPUTDATA_V.lGpsTime;
			val.m_iPortStatus = rTK_STATUSOUTPUTDATA_V.iPortStatus == 1;
		}
		else
		{
			if (m_mouseLocation == null || !m_mouseLocation.IsValid())
			{
				return false;
			}
			num2 = 0.008;
			num = 0.015;
			val.SetPrecisions(num2, num);
			val.SetSatInfo(11, 11);
			rtkSolutionType solType = (rtkSolutionType)5;
			val.SetDopValues(0.6, 1.0, 1.2);
			val.SetSolutionType(solType);
			val.m_bValidData = true;
		}
		gpsRtkStatusData lastStatusData2 = LastStatusData;
		LastStatusData = val;
		OnNewStatusData(val, lastStatusData2);
		if (m_hReceiver != IntPtr.Zero && val.m_iBattery >= 0 && val.m_bValidData && m_powerLowWarningEnabled)
		{
			if (!m_powerLowWarned)
			{
				if (val.m_iBattery < 20 && m_powerLowAction != null)
				{
					m_powerLowAction(ref m_powerLowWarned);
				}
			}
			else if (val.m_iBattery >= 50)
			{
				m_powerLowWarned = false;
			}
		}
		return true;
	}

	public bool UpdateSatInfo()
	{
		gpsSvOutputData val = new gpsSvOutputData();
		if (m_hReceiver == IntPtr.Zero)
		{
			if (m_enableAllSvs)
			{
				val.SetNumOfSats(11, 11, 11);
			}
			else
			{
				val.SetNumOfSats(7, 7, 7);
			}
			gpsSvInfo val4 = new gpsSvInfo();
			val4.SetPrn(1, (rtkSvType)0);
			val4.SetSvInfo(NLMath.DEG2RAD(10.0), NLMath.DEG2RAD(30.0), 50.0, true, true, true);
			val.AddSvInfo(val4);
			val4 = new gpsSvInfo();
			val4.SetPrn(20, (rtkSvType)0);
			val4.SetSvInfo(NLMath.DEG2RAD(50.0), NLMath.DEG2RAD(50.0), 50.0, true, true, true);
			val.AddSvInfo(val4);
			val4 = new gpsSvInfo();
			val4.SetPrn(5, (rtkSvType)0);
			val4.SetSvInfo(NLMath.DEG2RAD(80.0), NLMath.DEG2RAD(20.0), 50.0, true, true, true);
			val.AddSvInfo(val4);
			val4 = new gpsSvInfo();
			val4.SetPrn(8, (rtkSvType)0);
			val4.SetSvInfo(NLMath.DEG2RAD(110.0), NLMath.DEG2RAD(50.0), 50.0, true, true, true);
			val.AddSvInfo(val4);
			val4 = new gpsSvInfo();
			val4.SetPrn(11, (rtkSvType)0);
			val4.SetSvInfo(NLMath.DEG2RAD(140.0), NLMath.DEG2RAD(65.0), 50.0, true, true, true);
			val.AddSvInfo(val4);
			val4 = new gpsSvInfo();
			val4.SetPrn(14, (rtkSvType)0);
			val4.SetSvInfo(NLMath.DEG2RAD(250.0), NLMath.DEG2RAD(65.0), 50.0, true, true, true);
			val.AddSvInfo(val4);
			val4 = new gpsSvInfo();
			val4.SetPrn(16, (rtkSvType)0);
			val4.SetSvInfo(NLMath.DEG2RAD(200.0), NLMath.DEG2RAD(50.0), 50.0, true, true, true);
			val.AddSvInfo(val4);
			if (m_enableAllSvs)
			{
				val4 = new gpsSvInfo();
				val4.SetPrn(60, (rtkSvType)2);
				val4.SetSvInfo(NLMath.DEG2RAD(160.0), NLMath.DEG2RAD(65.0), 50.0, true, true, true);
				val.AddSvInfo(val4);
				val4 = new gpsSvInfo();
				val4.SetPrn(51, (rtkSvType)3);
				val4.SetSvInfo(NLMath.DEG2RAD(180.0), NLMath.DEG2RAD(65.0), 50.0, true, true, true);
				val.AddSvInfo(val4);
				val4 = new gpsSvInfo();
				val4.SetPrn(193, (rtkSvType)4);
				val4.SetSvInfo(NLMath.DEG2RAD(220.0), NLMath.DEG2RAD(50.0), 50.0, true, true, true);
				val.AddSvInfo(val4);
				val4 = new gpsSvInfo();
				val4.SetPrn(10, (rtkSvType)5);
				val4.SetSvInfo(NLMath.DEG2RAD(30.0), NLMath.DEG2RAD(50.0), 50.0, true, true, true);
				val.AddSvInfo(val4);
			}
			val.m_bValidData = true;
		}
		else
		{
			int iNumSatLock = 0;
			int iNumSatAvail = 0;
			int iNumSatsUsedInPos = 0;
			if (GpsAPIWrapper.rtkReturnNumOfSats(m_hReceiver, ref iNumSatLock, ref iNumSatAvail, ref iNumSatsUsedInPos))
			{
				val.SetNumOfSats(iNumSatLock, iNumSatAvail, iNumSatsUsedInPos);
				for (int i = 0; i < iNumSatLock; i++)
				{
					GpsAPIWrapper.RTK_SVINFO rTK_SVINFO = default(GpsAPIWrapper.RTK_SVINFO);
					if (GpsAPIWrapper.rtkReturnOneSatInfo(m_hReceiver, i, ref rTK_SVINFO))
					{
						gpsSvInfo val3 = new gpsSvInfo();
						val3.SetPrn(rTK_SVINFO.iPrn, rTK_SVINFO.eSvType);
						val3.SetSvInfo(rTK_SVINFO.dAzi, rTK_SVINFO.dElev, rTK_SVINFO.dSnr, rTK_SVINFO.bUsedInPos == 1, rTK_SVINFO.bUsedInFix == 1, rTK_SVINFO.bHealthy == 1);
						val.AddSvInfo(val3);
					}
				}
				val.m_bValidData = true;
			}
		}
		gpsSvOutputData lastSatInfoData = LastSatInfoData;
		LastSatInfoData = val;
		OnNewSatInfoData(val, lastSatInfoData);
		return true;
	}

	public void CheckNewBaseInfo()
	{
		if (m_hReceiver == IntPtr.Zero || s_isCheckingBaseInfo || LastPositionData == null || !((GpsDeviceData)LastPositionData.GetDeviceData((DeviceDataType)0)).GPSData.m_bValidData)
		{
			return;
		}
		s_isCheckingBaseInfo = true;
		if (GpsAPIWrapper.rtkReceiverHasNewBaseInfo(m_hReceiver))
		{
			m_logger.Log((LoggingLevels)4, SCS900Strings.KM0);
			int attempts = 0;
			bool flag2 = true;
			GpsAPIWrapper.RTK_BASEINFO val = default(GpsAPIWrapper.RTK_BASEINFO);
			while (!GpsAPIWrapper.rtkBrimetoGetBaseInfoFromRover(m_hReceiver, ref val) || val.bBaseInfoReceived == 0)
			{
				System.Threading.Thread.Sleep(1000);
				attempts++;
				if (attempts > 2)
				{
					flag2 = false;
					m_logger.Log((LoggingLevels)4, StringDecryptor.Decrypt("", 61488));
					break;
				}
			}
			if (flag2)
			{
				string text = val.strBaseName;
				m_logger.Log((LoggingLevels)4, SCS900Strings.Key_Received_BaseName_ + text);
				m_logger.Log((LoggingLevels)4, StringDecryptor.Decrypt("", 57535) + Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.LastBaseName.StringValue);
				if (text != Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.LastBaseName.StringValue || GPSInterface.TheReceivers.UsingBaseAnywhere)
				{
					if (m_newBaseAction != null)
					{
						m_newBaseAction(text);
					}
					WorkflowArgsQuickModifier val2 = WorkflowManager.Instance.CreateWorkflowArgsQuickModifier(typeof(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs));
					val2.SetValue((Param)Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.LastBaseName, (NLSmartString)NLSmartString.FromFixedText(val.strBaseName));
					val2.SetDoubleValue(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.ReceivedBaseLongitude, val.basePosition.dLng);
					val2.SetValue((Param)Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.ReceivedBaseName, (NLSmartString)NLSmartString.FromFixedText(val.strBaseName));
					val2.SetDoubleValue(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.ReceivedBaseLatitude, val.basePosition.dLat);
					val2.SetDoubleValue(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.ReceivedBaseHeight, val.basePosition.dHt);
				}
				GpsAPIWrapper.rtkReceiverHasNewBaseInfo(m_hReceiver);
			}
			else
			{
				string text2 = SCS900Strings.Value_N_A.ToString();
				m_logger.Log((LoggingLevels)4, SCS900Strings.Key_Received_BaseName_ + text2);
				if (GPSInterface.TheReceivers.UsingBaseAnywhere && m_newBaseAction != null)
				{
					m_newBaseAction(text2);
				}
			}
		}
		s_isCheckingBaseInfo = false;
	}

	public void ClearLastPosition()
	{
		if (!m_hasPosition)
		{
			return;
		}
		m_hasPosition = false;
		LastMapLocation = NLLocation.GetInvalidLoc();
		if (LastPositionData != null)
		{
			LastPositionData.Invalidate();
		}
		else
		{
			gpsRawData gpsData = new gpsRawData();
			GpsDeviceData gpsDevice = new GpsDeviceData(gpsData);
			LastPositionData = new PositionData(gpsDevice, LastMapLocation);
		}
		OnNewPositionData(LastPositionData, LastPositionData, LastMapLocation);
	}

	public event NewPositionDataDelegate NewPositionData
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			m_newPositionData = (NewPositionDataDelegate)Delegate.Combine(m_newPositionData, value);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			m_newPositionData = (NewPositionDataDelegate)Delegate.Remove(m_newPositionData, value);
		}
	}

	public void OnNewPositionData(IPosition data, IPosition lastData, NLLocation newLoc)
	{
		if (m_newPositionData != null)
		{
			m_newPositionData(this, new PositionUpdateEventArg(data, lastData, newLoc));
		}
	}

	public event NewStatusDataDelegate NewStatusData
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			m_newStatusData = (NewStatusDataDelegate)Delegate.Combine(m_newStatusData, value);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			m_newStatusData = (NewStatusDataDelegate)Delegate.Remove(m_newStatusData, value);
		}
	}

	public void OnNewStatusData(gpsRtkStatusData data, gpsRtkStatusData lastData)
	{
		if (m_newStatusData != null)
		{
			m_newStatusData(this, new StatusUpdateEventArg(data, lastData));
		}
	}

	public event NewSatInfoDelegate NewSatInfoData
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			m_newSatInfoData = (NewSatInfoDelegate)Delegate.Combine(m_newSatInfoData, value);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			m_newSatInfoData = (NewSatInfoDelegate)Delegate.Remove(m_newSatInfoData, value);
		}
	}

	public void OnNewSatInfoData(gpsSvOutputData data, gpsSvOutputData lastData)
	{
		if (m_newSatInfoData != null)
		{
			m_newSatInfoData(this, new SatInfoUpdateEventArg(data, lastData));
		}
	}

	public void SetActiveReciever(IntPtr hReceiver, bool bPowerDown)
	{
		if (hReceiver == IntPtr.Zero || m_hReceiver != hReceiver)
		{
			SetActiveRadio(IntPtr.Zero);
			SetActiveNtripServer(IntPtr.Zero);
			if (m_isIbss)
			{
				GpsAPIWrapper.rtkStopNtripClient(m_hReceiver);
				m_isIbss = false;
			}
		}
		if (m_hReceiver == hReceiver)
		{
			return;
		}
		TiltState.Reset();
		if (m_hReceiver != IntPtr.Zero)
		{
			m_powerLowWarned = false;
			m_connectionLostNotified = false;
			m_connectionLost = true;
			StopTimer(bIsEmulator: false);
			if (bPowerDown)
			{
				if (GPSInterface.TheReceivers.IsCurrentReceiverRocky() || GPSInterface.TheReceivers.IsCurrentReceiverTennisball())
				{
					GpsAPIWrapper.WLAN_MODE mode = GpsAPIWrapper.WLAN_MODE.wlanOff;
					GpsAPIWrapper.rtkGetWiFiMode(m_hReceiver, ref mode);
					if (mode != GpsAPIWrapper.WLAN_MODE.wlanClient && mode != GpsAPIWrapper.WLAN_MODE.wlanAccessPoint)
					{
						GpsAPIWrapper.rtkSetWiFiMode(m_hReceiver, GpsAPIWrapper.WLAN_MODE.wlanAccessPoint);
					}
				}
				GpsAPIWrapper.rtkPowerOffReceiver(m_hReceiver);
			}
			GpsAPIWrapper.rtkUnUseObject(m_hReceiver);
			m_hReceiver = IntPtr.Zero;
		}
		m_hReceiver = hReceiver;
		if (m_hReceiver != IntPtr.Zero)
		{
			StartTimer();
		}
		m_isIbss = false;
	}

	public void SetActiveRadio(IntPtr hRadio)
	{
		if (m_hRadio != hRadio)
		{
			if (m_hRadio != IntPtr.Zero)
			{
				GpsAPIWrapper.rtkUnUseObject(m_hRadio);
			}
			m_hRadio = IntPtr.Zero;
			if (hRadio != IntPtr.Zero)
			{
				m_hRadio = hRadio;
			}
		}
	}

	public void SetActiveNtripServer(IntPtr hNtripServer)
	{
		if (m_hNtripServer != hNtripServer)
		{
			if (m_hNtripServer != IntPtr.Zero)
			{
				GpsAPIWrapper.rtkSetRoverIncomingCorrectionStream(m_hReceiver, IntPtr.Zero);
				IntPtr hConnection = GpsAPIWrapper.rtkGetDeviceConnection(m_hNtripServer);
				GpsAPIWrapper.rtkEndNonRadioConnection(hConnection);
				GpsAPIWrapper.rtkUnUseObject(m_hNtripServer);
				m_hNtripServer = IntPtr.Zero;
			}
			m_hNtripServer = hNtripServer;
		}
	}

	public void SetIBSS(bool bIbss)
	{
		m_isIbss = bIbss;
	}

	public bool IsWAASSatellite(int iPrn)
	{
		if (iPrn > 119)
		{
			return iPrn < 138;
		}
		return false;
	}

	public bool GetWAASMode(ref GpsAPIWrapper.rtkWAASMode emode)
	{
		gpsSvOutputData lastSatInfoData = LastSatInfoData;
		if (lastSatInfoData == null || !lastSatInfoData.m_bValidData)
		{
			return false;
		}
		int num = 0;
		if (lastSatInfoData.m_iNumSatsLocked != 0)
		{
			while (num < lastSatInfoData.m_iNumSatsLocked)
			{
				if (IsWAASSatellite(lastSatInfoData.m_svList[num].m_iPrn))
				{
					if (lastSatInfoData.m_svList[num].m_bHealthy && GpsAPIWrapper.rtkGetWAASMode(lastSatInfoData.m_svList[num].m_iPrn, ref emode))
					{
						return true;
					}
				}
				num++;
			}
		}
		return false;
	}

	public bool GetWAASModeType(ref jobPrecisionType eType)
	{
		GpsAPIWrapper.rtkWAASMode emode = default(GpsAPIWrapper.rtkWAASMode);
		if (GetWAASMode(ref emode))
		{
			switch (emode)
			{
			case GpsAPIWrapper.rtkWAASMode.modeWAAS:
				eType = jobPrecisionType.WAAS;
				break;
			case GpsAPIWrapper.rtkWAASMode.modeEGNOS:
				eType = jobPrecisionType.EGNOS;
				break;
			case GpsAPIWrapper.rtkWAASMode.modeMSAS:
				eType = jobPrecisionType.MSAS;
				break;
			case GpsAPIWrapper.rtkWAASMode.modeGAGAN:
				eType = jobPrecisionType.GAGAN;
				break;
			default:
				return false;
			}
			return true;
		}
		return false;
	}

	public bool AddManualPosition(bool isXYZ, double val1, double val2, double val3, bool adjustForAntennaHeight)
	{
		double num = -9.99E+27;
		double num2 = num;
		double num3 = num;
		double lat = -9.99E+27;
		double lon = lat;
		double Elev = lat;
		if (isXYZ)
		{
			num2 = val1;
			num3 = val2;
			num = val3;
			if (adjustForAntennaHeight && NLConstants.IsValuePresent(num) && NLConstants.IsValuePresent(m_antennaHeight))
			{
				num -= m_antennaHeight;
			}
			m_theShapeObjectDB.GetProjectionEngine().PlaneToGeodeticCoordinate(num3, num2, num, out lat, out lon, out Elev);
		}
		else
		{
			lat = NLFormat.DmsToGeodRad(val1);
			lon = NLFormat.DmsToGeodRad(val2);
			Elev = val3;
			m_theShapeObjectDB.GetProjectionEngine().GeodeticToPlaneCoordinate(lat, lon, Elev, out num3, out num2, out num);
		}
		NLLocation nLLocation = new NLLocation(num2, num3, num);
		gpsRawData val4 = new gpsRawData(lat, lon, Elev);
		val4.SetPrecisions(0.008, 0.015);
		val4.m_bValidData = true;
		val4.SetSolutionType((rtkSolutionType)5);
		val4.SetSatInfo(11, 11, 11);
		val4.SetGpsTime(0, 0, 0, (uint)Environment.TickCount);
		val4.SetDopValues(0.6, 1.0, 1.2);
		return ApplyNewPosition(nLLocation, val4);
	}

	private double ParseField(string[] parts, int iIndex)
	{
		int num = parts.Length;
		if (iIndex - 1 >= num)
		{
			return -9.99E+27;
		}
		if (parts[iIndex - 1] == null)
		{
			return -9.99E+27;
		}
		string text = parts[iIndex - 1].Trim();
		if (text.Length == 0)
		{
			return -9.99E+27;
		}
		return Convert.ToDouble(text, CultureInfo.InvariantCulture);
	}

	public void SetGPSLogFile(string sLogFile)
	{
		IsUsingLogFile = !string.IsNullOrEmpty(sLogFile);
		if (!IsUsingLogFile)
		{
			return;
		}
		m_logFileIsXYZ = Path.GetFileNameWithoutExtension(sLogFile).EndsWith("_2");
		m_logFilePath = sLogFile;
	}

	public bool IsWAASTracked()
	{
		bool result = false;
		gpsSvOutputData lastSatInfoData = LastSatInfoData;
		if (lastSatInfoData == null || !lastSatInfoData.m_bValidData)
		{
			return false;
		}
		if (lastSatInfoData.m_iNumSatsLocked != 0)
		{
			for (int i = 0; i < lastSatInfoData.m_iNumSatsLocked; i++)
			{
				if (IsWAASSatellite(lastSatInfoData.m_svList[i].m_iPrn) && lastSatInfoData.m_svList[i].m_bHealthy)
				{
					result = true;
					break;
				}
			}
		}
		return result;
	}

	public bool IsOmnistarTracked()
	{
		if (m_lastOmnistarInfo.bValidData == 1)
		{
			return m_lastOmnistarInfo.bIsOmnistarOn == 1;
		}
		return false;
	}

	public bool UpdateOmnistarInfo()
	{
		if (GetActiveReceiver() == IntPtr.Zero)
		{
			return false;
		}
		return GpsAPIWrapper.rtkGetOmnistarSv(GetActiveReceiver(), ref m_lastOmnistarInfo);
	}

	public void EnablePowerLowWarningAction(bool enable)
	{
		m_powerLowWarningEnabled = enable;
	}

	public void SetPowerLowWarningAction(DeviceEventHandler powerLowAction)
	{
		m_powerLowAction = powerLowAction;
	}

	public bool IsConnectionLost()
	{
		return m_connectionLost;
	}

	public void EnableConnectionLostAction(bool enable)
	{
		m_connectionLostActionEnabled = enable;
	}

	public void SetConnectionLostAction(Action connectionLostAction)
	{
		m_connectionLostAction = connectionLostAction;
	}

	public void SetNewBaseAction(Action<string> newBaseAction)
	{
		m_newBaseAction = newBaseAction;
	}

	public void SetConnectionRecoveredAction(Action connectionRecoveredAction)
	{
		m_connectionRecoveredAction = connectionRecoveredAction;
	}

	public void SetXFillActivatedAction(Action newXFillAction)
	{
		m_xFillActivatedAction = newXFillAction;
	}

	public void SetXFillDeactivatedAction(Action newXFillAction)
	{
		m_xFillDeactivatedAction = newXFillAction;
	}

	public void SetRtxWetAction(Action rtxWetAction)
	{
		m_rtxWetAction = rtxWetAction;
	}

	public void SetRtxDryAction(Action rtxDryAction)
	{
		m_rtxDryAction = rtxDryAction;
	}

	private void OnTimerTick(object sender, EventArgs e)
	{
		ProcessTimerTick(sender, e);
	}
}

/// <summary>The GPS service in use; no service is named yet.</summary>
public enum GPS_SERVICE
{
}
