/*
 * Polls an active GNSS receiver and turns each reading into position, status and satellite events.
 * When no receiver is attached, it emulates one from the mouse location, a log file or an external
 * gcsConnection. StartTimer creates a 100 ms timer whose ticks run ProcessTimerTick, which
 * throttles UpdatePositionInfo, UpdateStatusInfo and UpdateSatInfo to separate intervals and
 * checks for new base information once a second. Each update stores its result in a Last* property
 * and raises its event with both the new and the previous value. SetActiveReciever owns the
 * receiver handle and the timer lifecycle, and releases the radio and NTRIP handles whenever the
 * receiver changes. Optional callbacks report connection loss and recovery, low battery, new bases
 * and solution type transitions.
 */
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

/// <summary>
/// Most state is per instance, but the tick timestamps, the two reentrancy flags and the shape
/// database are static, so every instance shares them.
/// </summary>
public class GPSManager
{
	public delegate void NewPositionDataDelegate(object Data, PositionUpdateEventArg EventArg);

	public delegate void NewStatusDataDelegate(object Data, StatusUpdateEventArg EventArg);

	public delegate void NewSatInfoDelegate(object Data, SatInfoUpdateEventArg EventArg);

	/// <summary>
	/// Created by StartTimer and disposed by StopTimer. m_isTimerRunning guards both, so repeated
	/// calls do nothing.
	/// </summary>
	private Timer m_timer;

	private bool m_isTimerRunning;

	/// <summary>
	/// Tick counts of the last successful update of each kind. ProcessTimerTick compares them with
	/// the current tick to throttle work.
	/// </summary>
	private static uint s_lastPositionTick;

	private static uint s_lastSatInfoTick;

	private static uint s_lastStatusTick;

	private static uint s_lastBaseCheckTick;

	/// <summary>
	/// Reentrancy flags, set while CheckNewBaseInfo or ProcessTimerTick is running so that an
	/// overlapping call returns at once.
	/// </summary>
	private static bool s_isCheckingBaseInfo;

	private static bool s_isProcessingTick;

	private NLLocation m_mouseLocation;

	/// <summary>
	/// Native receiver handle. IntPtr.Zero means no receiver, which sends position, status and
	/// satellite updates to their emulated or file-driven branches.
	/// </summary>
	private nint m_hReceiver;

	private nint m_hRadio;

	private nint m_hNtripServer;

	/// <summary>
	/// Set through SetIBSS. When true, SetActiveReciever stops the NTRIP client on the old receiver
	/// before switching.
	/// </summary>
	private bool m_isIbss;

	private GPS_SERVICE m_activeGpsService;

	private bool m_logFileIsXYZ;

	private bool m_useOmnistar;

	/// <summary>
	/// Used by AddManualPosition to lower XYZ input, and reported through EmulatorAntennaHeight
	/// when present.
	/// </summary>
	private double m_antennaHeight;

	private string m_logFilePath;

	private bool m_enableAllSvs;

	/// <summary>
	/// Tick of the previous ApplyNewPosition call. It stays zero until the first position, which
	/// skips the speed calculation.
	/// </summary>
	private uint m_lastSpeedTick;

	private bool m_disableGpsVariance;

	private bool m_hasPosition;

	private bool m_powerLowWarningEnabled;

	private DeviceEventHandler m_powerLowAction;

	/// <summary>
	/// Hysteresis flag for the low battery warning. The handler receives it by reference, and it is
	/// cleared again once the battery reaches 50.
	/// </summary>
	private bool m_powerLowWarned;

	private Action m_connectionLostAction;

	private Action m_connectionRecoveredAction;

	private Action m_xFillActivatedAction;

	private Action m_xFillDeactivatedAction;

	private Action m_rtxWetAction;

	private Action m_rtxDryAction;

	/// <summary>
	/// Set when a position read fails (if connection-lost handling is enabled) or when a receiver
	/// is replaced. m_connectionLostNotified keeps the lost action from firing twice before a
	/// recovery.
	/// </summary>
	private bool m_connectionLost;

	private bool m_connectionLostNotified;

	private bool m_connectionLostActionEnabled;

	private Action<string> m_newBaseAction;

	/// <summary>
	/// Gates base info checks and solution type transition actions. StartTimer clears it and
	/// FinishRoverSetup sets it.
	/// </summary>
	private bool m_roverSetupFinished;

	private IApplicationLogger m_logger;

	/// <summary>
	/// Open reader for log file playback. It is null when closed and is reopened lazily by
	/// UpdatePositionInfo_LogFile.
	/// </summary>
	private StreamReader m_logReader;

	/// <summary>
	/// Last result of UpdateOmnistarInfo, read by IsOmnistarTracked.
	/// </summary>
	public GpsAPIWrapper.RTK_OMNISTARINFO m_lastOmnistarInfo;

	/// <summary>
	/// Static, so the shape database set on any instance is the one every instance uses for
	/// projection and control points.
	/// </summary>
	public static IShapeObjectDB m_theShapeObjectDB;

	private NewPositionDataDelegate m_newPositionData;

	private NewStatusDataDelegate m_newStatusData;

	private NewSatInfoDelegate m_newSatInfoData;

	/// <summary>
	/// Set by SetGPSLogFile when a non-empty path is given, and cleared if a log line fails to
	/// parse.
	/// </summary>
	private bool m_isUsingLogFile;

	private NLLocation m_lastMapLocation;

	private PositionData m_lastPositionData;

	private gpsRtkStatusData m_lastStatusData;

	private gpsSvOutputData m_lastSatInfoData;

	private int m_elevationMask;

	/// <summary>
	/// Reset whenever the active receiver changes, and driven by the mouse emulation when the
	/// receiver supports an electronic bubble.
	/// </summary>
	private GnssSensorTiltState m_tiltState;

	public GPSManager(IApplication application)
	{
		m_logger = application.GetApplicationLogger("");
		// Created here, so TiltState is never null for the emulation and SetActiveReciever paths
		// that use it.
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

	/// <summary>
	/// Returns the height set through SetAntennaAntennaHeight, or null when that value is the
	/// missing value marker.
	/// </summary>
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

	/// <summary>
	/// Reads the height stored in ConnectGPSArgs rather than m_antennaHeight. It is null when the
	/// arg is invalid or holds the missing value.
	/// </summary>
	public double? CurrentAntennaHeight
	{
		get
		{
			if (ConnectGPSArgs.LastAntennaHeight.IsValid)
			{
				double height = ConnectGPSArgs.LastAntennaHeight.DoubleValue;
				if (!NLConstants.IsMissingValue(height))
				{
					return height;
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

	/// <summary>
	/// Queries control points with a default extents object. 3D points are always kept, 1D points
	/// only when only3dPts is false, and any other location is dropped.
	/// </summary>
	public List<IGCPoint> GetControlPoints(bool only3dPts)
	{
		NLExtents nLExtents = new NLExtents();
		IEnumerator<IGCPoint> enumerator = m_theShapeObjectDB.GetControlPoints(nLExtents).GetEnumerator();
		List<IGCPoint> list = new List<IGCPoint>();
		while (enumerator.MoveNext())
		{
			if (enumerator.Current.Location.Is3d())
			{
				list.Add(enumerator.Current);
			}
			if (!only3dPts && enumerator.Current.Location.Is1d())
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

	/// <summary>
	/// The finalizer closes any open log file and releases the receiver without powering it down.
	/// </summary>
	~GPSManager()
	{
		KillConnection(bPowerDown: false);
	}

	/// <summary>
	/// Returns early if the timer is already running. With a receiver attached, it applies the
	/// RTCM_FILE_OUTPUT_RATE option when that option is installed, and starts asynchronous
	/// position, status and satellite output before the polling timer starts.
	/// </summary>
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
					// Any failure to read or convert the option, such as non-numeric text or a
					// value outside Int16, falls back to rate 1. For example, " 5 " trims and
					// converts to 5.
					string optionValue = GPSInterface.TheReceivers.Application.GetOptionValue("RTCM_FILE_OUTPUT_RATE").Trim();
					rate = Convert.ToInt16(optionValue);
				}
				catch (Exception)
				{
					rate = 1;
				}
				GpsAPIWrapper.rtkSetOptionFileOutputRate(m_hReceiver, rate);
			}
			GpsAPIWrapper.rtkStartAsyncUpdate(m_hReceiver, GpsAPIWrapper.RTK_ASYNC_POSITION | GpsAPIWrapper.RTK_ASYNC_STATUS | GpsAPIWrapper.RTK_ASYNC_SAT_INFO);
		}
		m_timer = TimerManager.CreateTimer((TimerType)4);
		m_timer.Interval = 100;
		// Cleared on every start, so base checks and transition actions stay off until
		// FinishRoverSetup is called again.
		m_roverSetupFinished = false;
		m_isTimerRunning = true;
		m_timer.Tick += OnTimerTick;
		m_timer.Enabled = true;
	}

	/// <summary>
	/// Emulator callers pass true to skip stopping asynchronous output on the receiver. In every
	/// case the last position is cleared and listeners are told it is invalid.
	/// </summary>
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

	/// <summary>
	/// The log file is closed first. The receiver is then released through SetActiveReciever, which
	/// also drops the radio and NTRIP server.
	/// </summary>
	public void KillConnection(bool bPowerDown)
	{
		CloseLogFile();
		SetActiveReciever(IntPtr.Zero, bPowerDown);
	}

	public bool IsTimerRunning()
	{
		return m_isTimerRunning;
	}

	/// <summary>
	/// Guarded by s_isProcessingTick, so an overlapping tick returns at once. Every interval check
	/// uses the same tick value read at the start. A timestamp moves only when its update reports
	/// success, so a failed read is tried again on the next 100 ms tick.
	/// </summary>
	private void ProcessTimerTick(object sender, EventArgs e)
	{
		if (s_isProcessingTick)
		{
			return;
		}
		s_isProcessingTick = true;
		uint tickCount = NLHelpers.SafeGetTickCount();
		// Base info is checked at most once per second and only after rover setup. The timestamp
		// moves even when the check itself is skipped.
		if (tickCount - s_lastBaseCheckTick > 1000)
		{
			s_lastBaseCheckTick = tickCount;
			if (m_roverSetupFinished)
			{
				CheckNewBaseInfo();
			}
		}
		// Intervals are in milliseconds: normally 333 for position, 1000 for status and 1500 for
		// satellite info. NMEA receivers use 1000, 1500 and 2000.
		uint positionInterval = 333u;
		uint statusInterval = 1000u;
		uint satInfoInterval = 1500u;
		if (GPSInterface.TheReceivers.IsUsingNmea())
		{
			positionInterval = 1000u;
			statusInterval = 1500u;
			satInfoInterval = 2000u;
		}
		// Fires when the tick counter is below the stored tick or the interval has passed. For
		// example, with last 10000 and now 10400, 400 > 333, so the position is read.
		if (tickCount < s_lastPositionTick || tickCount - s_lastPositionTick > positionInterval)
		{
			if (UpdatePositionInfo())
			{
				s_lastPositionTick = tickCount;
				// A success with a receiver attached after a loss restores the antenna height and
				// fires the recovered action before both loss flags clear.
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
				// On failure, loss is recorded only when connection-lost handling is enabled and
				// the connection is not already lost. The action fires only with a receiver
				// attached, and only once per loss.
				m_connectionLost = true;
				if (m_hReceiver != IntPtr.Zero && !m_connectionLostNotified)
				{
					m_connectionLostNotified = true;
					m_connectionLostAction?.Invoke();
				}
			}
		}
		if (tickCount - s_lastStatusTick > statusInterval)
		{
			// Omnistar info is refreshed on the status schedule, before the status itself.
			if (m_useOmnistar)
			{
				UpdateOmnistarInfo();
			}
			if (UpdateStatusInfo())
			{
				s_lastStatusTick = tickCount;
			}
		}
		// The && short-circuits, so UpdateSatInfo runs only once the interval has passed.
		if (tickCount - s_lastSatInfoTick > satInfoInterval && UpdateSatInfo())
		{
			s_lastSatInfoTick = tickCount;
		}
		s_isProcessingTick = false;
	}

	/// <summary>
	/// Without a receiver, the source is chosen in this order: gcsConnection, log file, then the
	/// mouse location. With a receiver, it reads the V3 position, projects it to plane coordinates,
	/// applies any datum shift or base deltas, and hands the result to ApplyNewPosition.
	/// </summary>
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
		double elevation = GpsAPIWrapper.MISSING_VALUE;
		double easting = elevation;
		double northing = elevation;
		GpsAPIWrapper.RTK_POSITIONOUTPUTDATA_V3 positionOutput = default(GpsAPIWrapper.RTK_POSITIONOUTPUTDATA_V3);
		rtkSolutionType solutionType = (rtkSolutionType)0;
		double missingValue = GpsAPIWrapper.MISSING_VALUE;
		double hRms = missingValue;
		double vRms = missingValue;
		// A failed read or a bValidData of 0 clears the stored position, which raises an invalid
		// position event. It then reports failure so that connection-loss handling runs.
		if (!GpsAPIWrapper.rtkReturnGpsPositionV3(m_hReceiver, ref positionOutput) || positionOutput.bValidData == 0)
		{
			ClearLastPosition();
			return false;
		}
		// Any value other than 1 is dropped without clearing when the previous position was
		// already invalid, and accepted otherwise.
		if (positionOutput.bValidData != 1 && LastPositionData != null && !((GpsDeviceData)LastPositionData.GetDeviceData(DeviceDataType.GPS)).GPSData.m_bValidData)
		{
			return false;
		}
		double dLat = positionOutput.dLat;
		double dLng = positionOutput.dLng;
		double dHt = positionOutput.dHt;
		// The raw latitude, longitude and height are kept separately, because the plane results
		// may be adjusted below.
		m_theShapeObjectDB.GetProjectionEngine().GeodeticToPlaneCoordinate(positionOutput.dLat, positionOutput.dLng, positionOutput.dHt, out northing, out easting, out elevation);
		hRms = positionOutput.dHRms;
		vRms = positionOutput.dVRms;
		solutionType = (rtkSolutionType)positionOutput.eSolutionType;
		// The RTX datum shift applies when the named option is installed or the solution is RTX
		// fixed, and only when the projection engine reports a valid shift.
		if (GPSInterface.TheReceivers.Application.IsOptionInstalled("OMNISTAR_USED_OPTION_NAME") || solutionType == rtkSolutionType.rtkRTXFIXED)
		{
			if (GetShapeObjectDB().GetProjectionEngine() != null && GetShapeObjectDB().GetProjectionEngine().RtxDatumShiftIsValid)
			{
				GetShapeObjectDB().GetProjectionEngine().GetRtxDatumShift(out var slaveEastShift, out var slaveNorthShift, out var slaveHeightShift, out var _, out var _, out var _);
				easting += slaveEastShift;
				northing += slaveNorthShift;
				elevation += slaveHeightShift;
			}
		}
		else if (GPSInterface.TheReceivers.UsingBaseAnywhere)
		{
			// With base anywhere, valid bench deltas are added to the plane coordinates. Without
			// them, the plane position becomes missing values while the raw geodetic values are
			// still reported.
			if (Brimeto.TELMELIX.Framework.WorkflowArgs.BenchMyRoverArgs.HasValidDeltas())
			{
				easting += Brimeto.TELMELIX.Framework.WorkflowArgs.BenchMyRoverArgs.DeltaEasting.DoubleValue;
				northing += Brimeto.TELMELIX.Framework.WorkflowArgs.BenchMyRoverArgs.DeltaNorthing.DoubleValue;
				elevation += Brimeto.TELMELIX.Framework.WorkflowArgs.BenchMyRoverArgs.DeltaElevation.DoubleValue;
			}
			else
			{
				easting = (northing = (elevation = GpsAPIWrapper.MISSING_VALUE));
			}
		}
		NLLocation location = new NLLocation(easting, northing, elevation);
		gpsRawData rawData = new gpsRawData(dLat, dLng, dHt);
		// UpdateStatusInfo does the same for NMEA receivers, so position and status carry matching
		// RMS values.
		if (GPSInterface.TheReceivers.IsUsingNmea())
		{
			hRms = (vRms = GpsAPIWrapper.MISSING_VALUE);
		}
		rawData.SetPrecisions(hRms, vRms);
		rawData.SetSolutionType(solutionType);
		rawData.eQuality = positionOutput.eQuality;
		rawData.SetSatInfo(positionOutput.iNumSatLock, positionOutput.iNumSatAvail, positionOutput.iNumSatsUsedInPos);
		rawData.iReceiverOperationMode = positionOutput.iReceiverOperationMode;
		rawData.SetBaseAntHt(positionOutput.RoverBaseAntenna_Ht);
		rawData.SetHeadingSpeed(positionOutput.dHeading, positionOutput.dSpeed, positionOutput.iElevCutoff);
		rawData.SetSigmaValues(positionOutput.fSigmaN, positionOutput.fSigmaE, positionOutput.fSigmaU);
		rawData.SetEcefValues(positionOutput.dEcefX, positionOutput.dEcefY, positionOutput.dEcefZ);
		rawData.SetDopValues(positionOutput.dHdop, positionOutput.dVdop, positionOutput.dPdop);
		rawData.iOmnistarOperationMode = positionOutput.iOmnistarOperationMode;
		rawData.SetGpsTime(positionOutput.lGpsTime, positionOutput.iGpsWeek, positionOutput.iUTCOffset, positionOutput.dwTickCount);
		return ApplyNewPosition(location, rawData);
	}

	/// <summary>
	/// Positions from the gcsConnection are processed by that connection itself. This method only
	/// triggers it, raises no event, and reports success whenever a connection exists.
	/// </summary>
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

	/// <summary>
	/// Reads one comma separated line per call and uses its first three fields as coordinates. At
	/// end of file the reader is closed and, unless it was just opened, the method calls itself
	/// once to restart from the first line, so playback loops. An empty file returns false instead
	/// of recursing again.
	/// </summary>
	public bool UpdatePositionInfo_LogFile()
	{
		bool result;
		bool justOpened = false;
		string line = string.Empty;
		try
		{
			if (m_logReader == null)
			{
				m_logReader = new StreamReader(m_logFilePath, System.Text.Encoding.ASCII, detectEncodingFromByteOrderMarks: true);
				justOpened = true;
			}
			line = m_logReader.ReadLine();
			if (line == null)
			{
				CloseLogFile();
				result = !justOpened && UpdatePositionInfo_LogFile();
			}
			else
			{
				// For example, "1000.5,2000.25,50" gives 1000.5, 2000.25 and 50, while a line with
				// only two fields gives a missing third value.
				string[] fields = line.Split(',');
				double xOrLatitude = ParseField(fields, 1);
				double yOrLongitude = ParseField(fields, 2);
				double zOrHeight = ParseField(fields, 3);
				result = AddManualPosition(m_logFileIsXYZ, xOrLatitude, yOrLongitude, zOrHeight, adjustForAntennaHeight: true);
			}
		}
		catch
		{
			// Any open, read or parse failure stops log playback until SetGPSLogFile is called
			// again. It also closes the file and shows the offending line in a message box.
			IsUsingLogFile = false;
			result = false;
			CloseLogFile();
			MessageBox.Show(SCS900Strings.PositionTextIsInvalid + line);
		}
		return result;
	}

	private void CloseLogFile()
	{
		if (m_logReader != null)
		{
			m_logReader.Close();
			m_logReader = null;
		}
	}

	/// <summary>
	/// Emulates a receiver at the current mouse location. It returns false while that location is
	/// null or invalid.
	/// </summary>
	public bool UpdatePositionInfo_MouseAsGps()
	{
		if (m_mouseLocation != null && m_mouseLocation.IsValid())
		{
			double easting = m_mouseLocation.x;
			double northing = m_mouseLocation.y;
			double elevation = m_mouseLocation.z;
			double noiseStep = 0.001;
			// Unless variance is disabled, each horizontal axis gets a step of -5 to +5 mm. Next()
			// % 11 is 0 to 10, minus 5, times 0.001, so 8 gives +0.003. Elevation is never
			// jittered.
			if (!m_disableGpsVariance)
			{
				Random random = new Random();
				northing += noiseStep * (random.Next() % 11 - 5);
				easting += noiseStep * (random.Next() % 11 - 5);
			}
			// Tilt is emulated only when the receiver reports electronic bubble support. Random
			// variation follows the same switch as the position jitter.
			if (GPSInterface.TheReceivers.DoesReceiverSupportElectronicBubble())
			{
				TiltState.PerformEmulatedTilt(!m_disableGpsVariance, CurrentAntennaHeight);
			}
			// Goes through AddManualPosition as XYZ, so the antenna height is subtracted from the
			// mouse elevation.
			return AddManualPosition(isXYZ: true, easting, northing, elevation, adjustForAntennaHeight: true);
		}
		return false;
	}

	/// <summary>
	/// Computes speed, fires solution type transition actions, stores the new location and position
	/// data, and raises the position event with the previous data. It always returns true.
	/// </summary>
	private bool ApplyNewPosition(NLLocation location, gpsRawData rawData)
	{
		if (m_lastSpeedTick != 0)
		{
			// Speed is the plane distance to the previous map location over the time since the
			// previous call, and it replaces any speed already on rawData. For example, 0.5 m over
			// 250 ms gives 2 m/s.
			double elapsedSeconds = (NLHelpers.SafeGetTickCount() - m_lastSpeedTick) / 1000.0;
			double distance = location.Inverse(LastMapLocation);
			rawData.m_dSpeed = distance / elapsedSeconds;
		}
		m_lastSpeedTick = NLHelpers.SafeGetTickCount();
		PositionData previousPositionData = LastPositionData;
		PositionData newPositionData = new PositionData(new GpsDeviceData(rawData), location);
		// Transitions need a previous position and a finished rover setup. Entering or leaving
		// solution type 21 fires the xFill actions. Entering or leaving RTK_SOLN_RTX fires the RTX
		// wet and dry actions.
		if (LastPositionData != null && rawData != null && m_roverSetupFinished)
		{
			gpsData lastGpsData = ((GpsDeviceData)LastPositionData.GetDeviceData(DeviceDataType.GPS)).GPSData;
			if (lastGpsData.SolutionType != (rtkSolutionType)21 && rawData.SolutionType == (rtkSolutionType)21 && m_xFillActivatedAction != null)
			{
				m_xFillActivatedAction();
			}
			if (lastGpsData.SolutionType == (rtkSolutionType)21 && rawData.SolutionType != (rtkSolutionType)21 && m_xFillDeactivatedAction != null)
			{
				m_xFillDeactivatedAction();
			}
			if (lastGpsData.SolutionType != rtkSolutionType.RTK_SOLN_RTX && rawData.SolutionType == rtkSolutionType.RTK_SOLN_RTX && m_rtxWetAction != null)
			{
				m_rtxWetAction();
			}
			if (lastGpsData.SolutionType == rtkSolutionType.RTK_SOLN_RTX && rawData.SolutionType != rtkSolutionType.RTK_SOLN_RTX && m_rtxDryAction != null)
			{
				m_rtxDryAction();
			}
		}
		// Stored before the event, so handlers that read LastPositionData see the new value, while
		// the previous one travels in the event args.
		LastMapLocation = location;
		LastPositionData = newPositionData;
		m_hasPosition = true;
		OnNewPositionData(newPositionData, previousPositionData, location);
		return true;
	}

	/// <summary>
	/// Builds status from the receiver, or from fixed emulated values when there is none and the
	/// mouse location is valid. It stores the status, raises the status event, then evaluates the
	/// low battery warning. It returns false only when emulation has no valid mouse location.
	/// </summary>
	public bool UpdateStatusInfo()
	{
		GpsAPIWrapper.RTK_STATUSOUTPUTDATA_V3 statusOutput = default(GpsAPIWrapper.RTK_STATUSOUTPUTDATA_V3);
		gpsRtkStatusData statusData = new gpsRtkStatusData();
		double vRms;
		double hRms;
		if (m_hReceiver != IntPtr.Zero)
		{
			GpsAPIWrapper.rtkReturnReceiverStatusV3(m_hReceiver, ref statusOutput);
			// When both this status and the stored one are invalid, it returns true without
			// raising an event. The first invalid reading reaches listeners, but repeats do not.
			if (statusOutput.bValidData != 1)
			{
				gpsRtkStatusData lastStatusData = LastStatusData;
				if (lastStatusData != null && !lastStatusData.m_bValidData)
				{
					return true;
				}
			}
			if (GPSInterface.TheReceivers.IsUsingNmea())
			{
				statusOutput.dHRms = GpsAPIWrapper.MISSING_VALUE;
				statusOutput.dVRms = GpsAPIWrapper.MISSING_VALUE;
			}
			rtkSolutionType eSolutionType = (rtkSolutionType)statusOutput.eSolutionType;
			statusData.SetSolutionType(eSolutionType);
			statusData.SetPrecisions(statusOutput.dHRms, statusOutput.dVRms);
			statusData.SetSigmaValues(statusOutput.fSigmaN, statusOutput.fSigmaE, statusOutput.fSigmaU);
			statusData.SetDopValues(statusOutput.dHdop, statusOutput.dVdop, statusOutput.dPdop);
			statusData.SetSatInfo(statusOutput.iNumSatLock, statusOutput.iNumSatAvail);
			statusData.m_bValidData = statusOutput.bValidData == 1;
			statusData.m_iReception = statusOutput.iReception;
			statusData.m_iBattery = statusOutput.iBattery;
			statusData.m_receiverMode = statusOutput.eMode;
			statusData.m_dSignalLatency = statusOutput.dSignalLatency;
			statusData.m_iUTCOffset = statusOutput.iUTCOffset;
			statusData.m_iGpsWeek = statusOutput.iGpsWeek;
			statusData.m_dFreeMemoryInDecHrs = statusOutput.dFreeMemoryInDecHrs;
			statusData.m_lGpsTime = statusOutput.lGpsTime;
			statusData.m_iPortStatus = statusOutput.iPortStatus == 1;
		}
		else
		{
			if (m_mouseLocation == null || !m_mouseLocation.IsValid())
			{
				return false;
			}
			// Emulated status uses the same values AddManualPosition puts on positions: 0.008 and
			// 0.015 RMS, 11 satellites, DOPs of 0.6, 1.0 and 1.2, and a fixed solution.
			hRms = 0.008;
			vRms = 0.015;
			statusData.SetPrecisions(hRms, vRms);
			statusData.SetSatInfo(11, 11);
			rtkSolutionType solType = rtkSolutionType.FixedSolution;
			statusData.SetDopValues(0.6, 1.0, 1.2);
			statusData.SetSolutionType(solType);
			statusData.m_bValidData = true;
		}
		gpsRtkStatusData previousStatusData = LastStatusData;
		LastStatusData = statusData;
		OnNewStatusData(statusData, previousStatusData);
		// Battery checks need a receiver, a valid status, a non-negative battery value and the
		// warning enabled. Below 20, the handler runs while the flag is clear and decides through
		// the ref flag. Once the flag is set, readings from 20 to 49 neither warn nor rearm, and
		// 50 or more rearms it.
		if (m_hReceiver != IntPtr.Zero && statusData.m_iBattery >= 0 && statusData.m_bValidData && m_powerLowWarningEnabled)
		{
			if (!m_powerLowWarned)
			{
				if (statusData.m_iBattery < 20 && m_powerLowAction != null)
				{
					m_powerLowAction(ref m_powerLowWarned);
				}
			}
			else if (statusData.m_iBattery >= 50)
			{
				m_powerLowWarned = false;
			}
		}
		return true;
	}

	/// <summary>
	/// Builds satellite data from the receiver, or a fixed sky when there is none, then stores it
	/// and raises the event. It always returns true, even when the receiver count call fails and
	/// the data's valid flag is not set here.
	/// </summary>
	public bool UpdateSatInfo()
	{
		gpsSvOutputData satInfoData = new gpsSvOutputData();
		if (m_hReceiver == IntPtr.Zero)
		{
			// Emulation lists seven GPS satellites, and with all SVs enabled four more from
			// GLONASS, Galileo, QZSS and COMPASS, making every count 11.
			if (m_enableAllSvs)
			{
				satInfoData.SetNumOfSats(11, 11, 11);
			}
			else
			{
				satInfoData.SetNumOfSats(7, 7, 7);
			}
			gpsSvInfo svInfo = new gpsSvInfo();
			svInfo.SetPrn(1, rtkSvType.svGPS);
			// The arguments are azimuth and elevation in radians, then signal strength, used in
			// position, used in fix and healthy, matching the receiver branch below.
			svInfo.SetSvInfo(NLMath.DEG2RAD(10.0), NLMath.DEG2RAD(30.0), 50.0, true, true, true);
			satInfoData.AddSvInfo(svInfo);
			svInfo = new gpsSvInfo();
			svInfo.SetPrn(20, rtkSvType.svGPS);
			svInfo.SetSvInfo(NLMath.DEG2RAD(50.0), NLMath.DEG2RAD(50.0), 50.0, true, true, true);
			satInfoData.AddSvInfo(svInfo);
			svInfo = new gpsSvInfo();
			svInfo.SetPrn(5, rtkSvType.svGPS);
			svInfo.SetSvInfo(NLMath.DEG2RAD(80.0), NLMath.DEG2RAD(20.0), 50.0, true, true, true);
			satInfoData.AddSvInfo(svInfo);
			svInfo = new gpsSvInfo();
			svInfo.SetPrn(8, rtkSvType.svGPS);
			svInfo.SetSvInfo(NLMath.DEG2RAD(110.0), NLMath.DEG2RAD(50.0), 50.0, true, true, true);
			satInfoData.AddSvInfo(svInfo);
			svInfo = new gpsSvInfo();
			svInfo.SetPrn(11, rtkSvType.svGPS);
			svInfo.SetSvInfo(NLMath.DEG2RAD(140.0), NLMath.DEG2RAD(65.0), 50.0, true, true, true);
			satInfoData.AddSvInfo(svInfo);
			svInfo = new gpsSvInfo();
			svInfo.SetPrn(14, rtkSvType.svGPS);
			svInfo.SetSvInfo(NLMath.DEG2RAD(250.0), NLMath.DEG2RAD(65.0), 50.0, true, true, true);
			satInfoData.AddSvInfo(svInfo);
			svInfo = new gpsSvInfo();
			svInfo.SetPrn(16, rtkSvType.svGPS);
			svInfo.SetSvInfo(NLMath.DEG2RAD(200.0), NLMath.DEG2RAD(50.0), 50.0, true, true, true);
			satInfoData.AddSvInfo(svInfo);
			if (m_enableAllSvs)
			{
				svInfo = new gpsSvInfo();
				svInfo.SetPrn(60, rtkSvType.svGLONASS);
				svInfo.SetSvInfo(NLMath.DEG2RAD(160.0), NLMath.DEG2RAD(65.0), 50.0, true, true, true);
				satInfoData.AddSvInfo(svInfo);
				svInfo = new gpsSvInfo();
				svInfo.SetPrn(51, rtkSvType.svGALILEO);
				svInfo.SetSvInfo(NLMath.DEG2RAD(180.0), NLMath.DEG2RAD(65.0), 50.0, true, true, true);
				satInfoData.AddSvInfo(svInfo);
				svInfo = new gpsSvInfo();
				svInfo.SetPrn(193, rtkSvType.svQZSS);
				svInfo.SetSvInfo(NLMath.DEG2RAD(220.0), NLMath.DEG2RAD(50.0), 50.0, true, true, true);
				satInfoData.AddSvInfo(svInfo);
				svInfo = new gpsSvInfo();
				svInfo.SetPrn(10, rtkSvType.svCOMPASS);
				svInfo.SetSvInfo(NLMath.DEG2RAD(30.0), NLMath.DEG2RAD(50.0), 50.0, true, true, true);
				satInfoData.AddSvInfo(svInfo);
			}
			satInfoData.m_bValidData = true;
		}
		else
		{
			int iNumSatLock = 0;
			int iNumSatAvail = 0;
			int iNumSatsUsedInPos = 0;
			if (GpsAPIWrapper.rtkReturnNumOfSats(m_hReceiver, ref iNumSatLock, ref iNumSatAvail, ref iNumSatsUsedInPos))
			{
				satInfoData.SetNumOfSats(iNumSatLock, iNumSatAvail, iNumSatsUsedInPos);
				// Iterates over the locked count only. A satellite whose details cannot be fetched
				// is skipped, so the list can be shorter than the count.
				for (int i = 0; i < iNumSatLock; i++)
				{
					GpsAPIWrapper.RTK_SVINFO rTK_SVINFO = default(GpsAPIWrapper.RTK_SVINFO);
					if (GpsAPIWrapper.rtkReturnOneSatInfo(m_hReceiver, i, ref rTK_SVINFO))
					{
						gpsSvInfo svInfo = new gpsSvInfo();
						svInfo.SetPrn(rTK_SVINFO.iPrn, rTK_SVINFO.eSvType);
						svInfo.SetSvInfo(rTK_SVINFO.dAzi, rTK_SVINFO.dElev, rTK_SVINFO.dSnr, rTK_SVINFO.bUsedInPos == 1, rTK_SVINFO.bUsedInFix == 1, rTK_SVINFO.bHealthy == 1);
						satInfoData.AddSvInfo(svInfo);
					}
				}
				satInfoData.m_bValidData = true;
			}
		}
		gpsSvOutputData lastSatInfoData = LastSatInfoData;
		LastSatInfoData = satInfoData;
		OnNewSatInfoData(satInfoData, lastSatInfoData);
		return true;
	}

	/// <summary>
	/// Skips unless a receiver is attached, no check is already running, and the last position is
	/// valid. When the receiver reports new base info, it fetches that info with up to three
	/// attempts. On a changed name, or always with base anywhere, it fires the new base action and
	/// stores the name and position in ConnectGPSArgs.
	/// </summary>
	public void CheckNewBaseInfo()
	{
		if (m_hReceiver == IntPtr.Zero || s_isCheckingBaseInfo || LastPositionData == null || !((GpsDeviceData)LastPositionData.GetDeviceData(DeviceDataType.GPS)).GPSData.m_bValidData)
		{
			return;
		}
		s_isCheckingBaseInfo = true;
		if (GpsAPIWrapper.rtkReceiverHasNewBaseInfo(m_hReceiver))
		{
			m_logger.Log((LoggingLevels)4, SCS900Strings.KM0);
			int attempts = 0;
			bool baseInfoReceived = true;
			GpsAPIWrapper.RTK_BASEINFO baseInfo = default(GpsAPIWrapper.RTK_BASEINFO);
			// Blocks the caller, which is the timer tick, for up to about three seconds. Three
			// failed fetches are each followed by a one second sleep, then attempts reaches 3 and
			// the loop gives up.
			while (!GpsAPIWrapper.rtkBrimetoGetBaseInfoFromRover(m_hReceiver, ref baseInfo) || baseInfo.bBaseInfoReceived == 0)
			{
				System.Threading.Thread.Sleep(1000);
				attempts++;
				if (attempts > 2)
				{
					baseInfoReceived = false;
					m_logger.Log((LoggingLevels)4, StringDecryptor.Decrypt("", 61488));
					break;
				}
			}
			if (baseInfoReceived)
			{
				string baseName = baseInfo.strBaseName;
				m_logger.Log((LoggingLevels)4, SCS900Strings.Key_Received_BaseName_ + baseName);
				m_logger.Log((LoggingLevels)4, StringDecryptor.Decrypt("", 57535) + Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.LastBaseName.StringValue);
				// With base anywhere, every received base counts as new, even when the name
				// matches LastBaseName.
				if (baseName != Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.LastBaseName.StringValue || GPSInterface.TheReceivers.UsingBaseAnywhere)
				{
					if (m_newBaseAction != null)
					{
						m_newBaseAction(baseName);
					}
					// Longitude, latitude and height come from the received base position. The
					// name is written to both LastBaseName and ReceivedBaseName.
					WorkflowArgsQuickModifier argsModifier = WorkflowManager.Instance.CreateWorkflowArgsQuickModifier(typeof(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs));
					argsModifier.SetValue(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.LastBaseName, NLSmartString.FromFixedText(baseInfo.strBaseName));
					argsModifier.SetDoubleValue(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.ReceivedBaseLongitude, baseInfo.basePosition.dLng);
					argsModifier.SetValue(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.ReceivedBaseName, NLSmartString.FromFixedText(baseInfo.strBaseName));
					argsModifier.SetDoubleValue(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.ReceivedBaseLatitude, baseInfo.basePosition.dLat);
					argsModifier.SetDoubleValue(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.ReceivedBaseHeight, baseInfo.basePosition.dHt);
				}
				GpsAPIWrapper.rtkReceiverHasNewBaseInfo(m_hReceiver);
			}
			else
			{
				// On failure, the name is logged as not available, and only base anywhere mode
				// passes it to the new base action.
				string baseName = SCS900Strings.Value_N_A.ToString();
				m_logger.Log((LoggingLevels)4, SCS900Strings.Key_Received_BaseName_ + baseName);
				if (GPSInterface.TheReceivers.UsingBaseAnywhere && m_newBaseAction != null)
				{
					m_newBaseAction(baseName);
				}
			}
		}
		s_isCheckingBaseInfo = false;
	}

	/// <summary>
	/// Does nothing unless a position is held, so repeated calls raise a single event. Otherwise it
	/// invalidates the last map location and position data, creating an empty record if none
	/// exists. It then raises the position event with the same object as both new and previous.
	/// </summary>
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

	/// <summary>
	/// Add and remove are synchronized on the instance.
	/// </summary>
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

	/// <summary>
	/// Raises the event only when there are subscribers. The sender is always this manager.
	/// </summary>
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

	/// <summary>
	/// Whenever the receiver is cleared or changed, this releases the radio and NTRIP server, and
	/// stops the NTRIP client in IBSS mode. Setting the same handle again then returns. Otherwise
	/// the old receiver is stopped, optionally powered down and released before the new one is
	/// stored and its timer started.
	/// </summary>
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
		// StopTimer runs while m_hReceiver still holds the old handle, so asynchronous output
		// stops on that receiver. The loss flags are set so that a later successful read fires the
		// recovered action.
		if (m_hReceiver != IntPtr.Zero)
		{
			m_powerLowWarned = false;
			m_connectionLostNotified = false;
			m_connectionLost = true;
			StopTimer(bIsEmulator: false);
			if (bPowerDown)
			{
				// Before power off, these receiver models are switched to access point mode unless
				// WiFi is already in client or access point mode.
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
		// A new timer starts only for a real receiver. Clearing to zero leaves polling stopped.
		m_hReceiver = hReceiver;
		if (m_hReceiver != IntPtr.Zero)
		{
			StartTimer();
		}
		// Cleared on every receiver change, so an IBSS setting made before this call does not
		// carry over.
		m_isIbss = false;
	}

	/// <summary>
	/// Releases the previous radio handle when a different one arrives. Passing IntPtr.Zero only
	/// releases.
	/// </summary>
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

	/// <summary>
	/// Before the old server is released, its correction stream is detached from the current
	/// receiver and its connection is ended, in that order.
	/// </summary>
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

	/// <summary>
	/// PRNs from 120 through 137 count as WAAS satellites. For example, 119 and 138 do not.
	/// </summary>
	public bool IsWAASSatellite(int iPrn)
	{
		if (iPrn > 119)
		{
			return iPrn < 138;
		}
		return false;
	}

	/// <summary>
	/// Scans locked satellites in list order and returns true for the first healthy WAAS satellite
	/// whose mode lookup succeeds. It returns false when data is missing or invalid, or when no
	/// satellite qualifies.
	/// </summary>
	public bool GetWAASMode(ref GpsAPIWrapper.rtkWAASMode emode)
	{
		gpsSvOutputData lastSatInfoData = LastSatInfoData;
		if (lastSatInfoData == null || !lastSatInfoData.m_bValidData)
		{
			return false;
		}
		int svIndex = 0;
		if (lastSatInfoData.m_iNumSatsLocked != 0)
		{
			while (svIndex < lastSatInfoData.m_iNumSatsLocked)
			{
				if (IsWAASSatellite(lastSatInfoData.m_svList[svIndex].m_iPrn))
				{
					if (lastSatInfoData.m_svList[svIndex].m_bHealthy && GpsAPIWrapper.rtkGetWAASMode(lastSatInfoData.m_svList[svIndex].m_iPrn, ref emode))
					{
						return true;
					}
				}
				svIndex++;
			}
		}
		return false;
	}

	/// <summary>
	/// Maps four WAAS-type modes to job precision types. Any other mode returns false and leaves
	/// eType untouched.
	/// </summary>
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

	/// <summary>
	/// For XYZ input, it derives geodetic values from the plane coordinates. Otherwise the inputs
	/// are DMS values converted to radians and projected to plane coordinates, with no antenna
	/// adjustment. The result carries fixed quality values and goes to ApplyNewPosition.
	/// </summary>
	public bool AddManualPosition(bool isXYZ, double xOrLatitude, double yOrLongitude, double zOrHeight, bool adjustForAntennaHeight)
	{
		double elevation = GpsAPIWrapper.MISSING_VALUE;
		double easting = elevation;
		double northing = elevation;
		double lat = GpsAPIWrapper.MISSING_VALUE;
		double lon = lat;
		double height = lat;
		if (isXYZ)
		{
			easting = xOrLatitude;
			northing = yOrLongitude;
			elevation = zOrHeight;
			// The elevation is lowered only when asked and when both values are present. For
			// example, 102.0 with a 2.0 m antenna becomes 100.0.
			if (adjustForAntennaHeight && NLConstants.IsValuePresent(elevation) && NLConstants.IsValuePresent(m_antennaHeight))
			{
				elevation -= m_antennaHeight;
			}
			m_theShapeObjectDB.GetProjectionEngine().PlaneToGeodeticCoordinate(northing, easting, elevation, out lat, out lon, out height);
		}
		else
		{
			lat = NLFormat.DmsToGeodRad(xOrLatitude);
			lon = NLFormat.DmsToGeodRad(yOrLongitude);
			height = zOrHeight;
			m_theShapeObjectDB.GetProjectionEngine().GeodeticToPlaneCoordinate(lat, lon, height, out northing, out easting, out elevation);
		}
		NLLocation location = new NLLocation(easting, northing, elevation);
		gpsRawData rawData = new gpsRawData(lat, lon, height);
		rawData.SetPrecisions(0.008, 0.015);
		rawData.m_bValidData = true;
		rawData.SetSolutionType(rtkSolutionType.FixedSolution);
		rawData.SetSatInfo(11, 11, 11);
		// The GPS time fields are zero, and only the tick count is filled.
		rawData.SetGpsTime(0, 0, 0, (uint)Environment.TickCount);
		rawData.SetDopValues(0.6, 1.0, 1.2);
		return ApplyNewPosition(location, rawData);
	}

	/// <summary>
	/// iIndex is 1-based, so index 1 reads parts[0]. Out-of-range, null and blank fields give the
	/// missing value, while non-numeric text throws and ends log playback in the caller.
	/// </summary>
	private double ParseField(string[] parts, int iIndex)
	{
		if (iIndex - 1 >= parts.Length)
		{
			return GpsAPIWrapper.MISSING_VALUE;
		}
		if (parts[iIndex - 1] == null)
		{
			return GpsAPIWrapper.MISSING_VALUE;
		}
		string field = parts[iIndex - 1].Trim();
		if (field.Length == 0)
		{
			return GpsAPIWrapper.MISSING_VALUE;
		}
		return Convert.ToDouble(field, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// A null or empty path turns log playback off. A file name ending in "_2" before its
	/// extension, such as track_2.csv, is read as easting, northing and elevation. Any other file
	/// is read as DMS latitude, longitude and height.
	/// </summary>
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

	/// <summary>
	/// True when any locked satellite in the last valid data is a healthy WAAS satellite.
	/// </summary>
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

	/// <summary>
	/// Counts as tracked only when the last Omnistar reading is valid and reports Omnistar on.
	/// </summary>
	public bool IsOmnistarTracked()
	{
		if (m_lastOmnistarInfo.bValidData == 1)
		{
			return m_lastOmnistarInfo.bIsOmnistarOn == 1;
		}
		return false;
	}

	/// <summary>
	/// Fills m_lastOmnistarInfo from the receiver, and returns false when there is no receiver.
	/// </summary>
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

	/// <summary>
	/// While this is disabled, failed position reads never mark the connection lost, though
	/// replacing a receiver still does.
	/// </summary>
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

	/// <summary>
	/// Forwards the timer's Tick event to ProcessTimerTick.
	/// </summary>
	private void OnTimerTick(object sender, EventArgs e)
	{
		ProcessTimerTick(sender, e);
	}
}

/// <summary>The GPS service in use; no service is named yet.</summary>
public enum GPS_SERVICE
{
}
