/*
 * Turns native receiver data into managed objects and manages the connection, Bluetooth and radio
 * side of the GPS interface. ConvertGPStimetoUTC turns a GPS week and millisecond count into a
 * DateTime. The three Update methods copy native tilt, INS and compensated-position structs into
 * GSOF objects and pass them to ReceiverManager.TiltState. The Connect methods delegate to
 * connectionManager, reset fallbackResult and attach callbacks. SetActiveReceiver then subscribes
 * or unsubscribes the ReceiverManager events. Later queries use the active receiver or radio
 * handle, fall back to fallbackResult when there is none, and short-circuit when IsFakeGPS is set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Brimeto.Notelib;

using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Utilities;
using Brimeto.TELMELIX.Driver.Instrument;

using Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt;
using Brimeto.TELMELIX.Resources;

namespace Brimeto.TELMELIX.Driver.GPS
{
  using static GpsAPIWrapper;

  public partial class GPSInterface : IComponentObject, IPositionInterface
  {
    #region // Utilities
    #region // ConvertGPStimetoUTC method
    /// <summary>
    /// Adds the week count times seven days, then the milliseconds, to the GPS epoch. For example,
    /// week 2 and 3000 ms give the epoch plus 14 days and 3 seconds.
    /// </summary>
    public DateTime ConvertGPStimetoUTC(int wGPSweek, int GPSmillisec)
    {
      var TheGPSStartTime = new DateTime(1980, 1, 6, 0, 0, 0);

      // Both inputs must be strictly positive. A zero or negative week or millisecond value falls
      // through to a fixed sentinel DateTime that differs from the epoch, so an exact week-0 or 0
      // ms time also yields the sentinel.
      if (GPSmillisec > 0)
      {
        if (wGPSweek > 0)
        {
          return TheGPSStartTime.AddDays(wGPSweek * 7).AddMilliseconds(GPSmillisec);
        }
      }

      return new DateTime(1980, 1, 1);
    }
    #endregion
    #endregion

    /// <summary>
    /// Copies the native INS solution field by field into a new GSOF object, so TiltState never
    /// holds the ref struct itself.
    /// </summary>
    private void UpdateTiltInsData(ref RTK_TILT_INS_SOLUTION_DATA data)
    {
      var insData = new GSOF_GSOFTiltINSdata();

      insData.AltitudeMeters = data.dAltitudeMeters;
      insData.TrackAngleDegrees = data.dTrackAngleDegrees;
      insData.EastVelocityMperS = data.fEastVelocityMperS;
      insData.NorthVelocityMperS = data.fNorthVelocityMperS;
      insData.TotalSpeedMperS = data.fTotalSpeedMperS;
      insData.LatitudeDegrees = data.dLatitudeDegrees;
      insData.LongitudeDegrees = data.dLongitudeDegrees;
      insData.AngularRateXdegPerS = data.fAngularRateXdegPerS;
      insData.AngularRateYdegPerS = data.fAngularRateYdegPerS;
      insData.AngularRateZdegPerS = data.fAngularRateZdegPerS;
      insData.LongitudinalAccelX = data.fLongitudinalAccelX;
      insData.TraverseAccelY = data.fTraverseAccelY;
      insData.DownAccelZ = data.fDownAccelZ;
      // These enum casts do not validate, so a status byte outside the defined values becomes an
      // unnamed enum value rather than an error.
      insData.IMUalignmentStatus = (GSOF_GSOFTiltINSdata.IMUstatus)data.bIMUalignmentStatus;
      insData.GPSquality = (GSOF_GSOFTiltINSdata.GPSqualityIndicator)data.bGPSquality;
      insData.RollDegrees = data.dRollDegrees;
      insData.PitchDegrees = data.dPitchDegrees;
      insData.HeadingDegrees = data.dHeadingDegrees;
      insData.DownVelocityMperS = data.fDownVelocityMperS;
      insData.UTCOffset = data.iUTCOffset;
      insData.GPSweek = data.iGpsWeek;
      insData.GPStimeMsec = data.lGpsTime;
      // Narrows the native tick count to int with an explicit cast.
      insData.dwTickCount = (int)data.dwTickCount;

      ReceiverManager.TiltState.NewTiltINSdata(insData);
    }

    /// <summary>
    /// Builds a tilt-compensated position from the native struct and converts its GPS week and time
    /// into a DateTime along the way.
    /// </summary>
    private void UpdateTiltCompPosition(ref RTK_TILT_COMPENSATED_POS_DATA data)
    {
      var compPosition = new GSOF_GSOFTiltCompPosition();

      // The native rotations are mapped by axis: Z to yaw, X to pitch and Y to roll. The attitude
      // covariance terms follow the same X/Y/Z to pitch/roll/yaw mapping.
      compPosition.attitude.Yaw = data.dRotationZ;
      compPosition.attitude.Pitch = data.dRotationX;
      compPosition.attitude.Roll = data.dRotationY;
      compPosition.attitude_vcv.roll_roll = data.fRotationY2;
      compPosition.attitude_vcv.roll_yaw = data.fRotationYZ;
      compPosition.attitude_vcv.yaw_yaw = data.fRotationZZ;
      compPosition.attitude_vcv.pitch_roll = data.fRotationXY;
      compPosition.attitude_vcv.pitch_yaw = data.fRotationXZ;
      compPosition.attitude_vcv.pitch_pitch = data.fRotationX2;
      compPosition.CovarianceXX = data.fVarianceX2;
      compPosition.CovarianceXY = data.fVarianceXY;
      compPosition.CovarianceXZ = data.fVarianceXZ;
      compPosition.CovarianceYY = data.fVarianceY2;
      compPosition.CovarianceYZ = data.fVarianceYZ;
      compPosition.CovarianceZZ = data.fVarianceZZ;
      compPosition.GPStimeMsec = data.lGpsTime;
      compPosition.AccelFlags = data.bAccelerometerStatus;
      compPosition.GyroFlags = data.bGyroStatus;
      compPosition.MagnetometerFlags = data.bMagnetometerStatus;
      compPosition.CompPositionFlags = (GSOF_GSOFTiltCompPosition.Flags)data.bCompensatedPosFlags;
      compPosition.ApcX = data.dEcefApcX;
      compPosition.ApcY = data.dEcefApcY;
      compPosition.ApcZ = data.dEcefApcZ;
      // Goes through ConvertGPStimetoUTC, so a non-positive week or time here stores the sentinel
      // DateTime, while GPSweek and GPStimeMsec keep the raw values.
      compPosition.GPSTime = ConvertGPStimetoUTC(data.iGpsWeek, data.lGpsTime);
      compPosition.GPSweek = data.iGpsWeek;
      compPosition.GroundX = data.dEcefGroundX;
      compPosition.GroundY = data.dEcefGroundY;
      compPosition.GroundZ = data.dEcefGroundZ;
      compPosition.MagnetometerDirectionQuality = data.bMagnetometerDirectionQuality;
      compPosition.MagnetometerStrengthQuality = data.bMagnetometerStrengthQuality;

      // The antenna phase centre height is read at the moment each sample arrives, so a height
      // change applies from the next sample on.
      ReceiverManager.TiltState.NewTiltCompPosition(compPosition, GetAPCHeight());
    }

    /// <summary>
    /// Copies the filtered tilt-sensor reading, including residuals and bubble and accelerometer
    /// flags, into a GSOF tilt object.
    /// </summary>
    private void UpdateTiltData(ref RTK_TILT_DATA_FILTERED data)
    {
      var tiltInfo = new GSOF_GSOFTiltInfo();

      tiltInfo.AccelX = data.dAccelX_Pitch;
      tiltInfo.AccelY = data.dAccelY_Roll;
      tiltInfo.Res_XX = data.dResidualX2;
      tiltInfo.Res_XY = data.dResidualXY;
      tiltInfo.Res_YY = data.dResidualY2;
      tiltInfo.EBubbleFlags = (GnssEBubbleFlags)data.bBubbleFlags;
      tiltInfo.Tilt = data.dTilt;
      tiltInfo.TiltX = data.dTiltX;
      tiltInfo.TiltY = data.dTiltY;
      tiltInfo.Residual = data.dResidual;
      tiltInfo.AccelFlags = (GnssOrientSensorStates)data.bAccelerometerStatus;

      // Passes the current antenna phase centre height along with the tilt data.
      ReceiverManager.TiltState.NewTiltData(tiltInfo, GetAPCHeight(), false);
    }

    public double GetAPCHeight()
    {
      // Sum of the measured antenna height and its offset; for example, 1.8 measured plus 0.1
      // offset gives 1.9.
      return this.antennaInfo.dMeasured + this.antennaInfo.dOffset;
    }

    private void LogMessage(rtkLoggerType level, string message)
    {
      Log.RTKDriver(level, message);
    }

    #region // IPositionInterface interface
    #region // Connection methods
    /// <summary>
    /// Every connect method resets fallbackResult to false before connecting. It then passes the
    /// returned handle to SetReceiverCallbacks, including when the connection yields IntPtr.Zero.
    /// </summary>
    public IntPtr ConnectViaCable(int iComPort, NLManualResetEvent cancelEvent, ref rtkReceiverError error)
    {
      this.fallbackResult = false;
      var rec = connectionManager.ConnectReceiver(iComPort, cancelEvent, ref error);

      SetReceiverCallbacks(rec);
      return rec;
    }

    /// <summary>
    /// Connect to a Bluetooth-bound receiver.
    /// </summary>
    /// <param name="address">Bluetooth address of receiver</param>
    /// <param name="cancelEvent">Cancellation signal that will be triggered if user wishes to cancel connection attempt.</param>
    /// <param name="bRover">Do we want Base or Rover configuration?</param>
    /// <returns>The Bluetooth receiver, or IntPtr.Zero</returns>
    public IntPtr ConnectToBtReceiver(ulong address, NLManualResetEvent cancelEvent, bool bRover, ref rtkReceiverError error)
    {
      // The controller's Bluetooth is switched on before the connection attempt.
      rtkEnableBTOnController(true);
      this.fallbackResult = false;

      IntPtr rec = connectionManager.ConnectBTReceiver(address, cancelEvent, bRover, ref error);
      SetReceiverCallbacks(rec);

      return rec;
    }

    public IntPtr ConnectToInternetReceiver(string ipAddress, uint port, NLManualResetEvent cancelEvent, ref rtkReceiverError error)
    {
      this.fallbackResult = false;


      IntPtr rec = connectionManager.ConnectInternetReceiver(ipAddress, port, cancelEvent, ref error);

      SetReceiverCallbacks(rec);

      return rec;
    }

    public IntPtr ConnectInternalGps(NLManualResetEvent cancelEvent, ref rtkReceiverError error)
    {
      this.fallbackResult = false;

      IntPtr rec = connectionManager.ConnectInternalGps(cancelEvent, ref error);

      SetReceiverCallbacks(rec);

      return rec;
    }

    /// <summary>
    /// A zero handle removes the three event handlers, and a non-zero handle adds them. Each
    /// non-zero call adds another subscription, so switching receivers should go through a zero
    /// call first or handlers run more than once.
    /// </summary>
    public void SetActiveReceiver(IntPtr hReceiver)
    {
      // register to receive new GPS data notifications.
      var bUnregisterOld = hReceiver == IntPtr.Zero;
      if (bUnregisterOld)
      {
        ReceiverManager.NewPositionData -= TheGPSManager_NewDataEvent;
        ReceiverManager.NewSatInfoData -= TheGPSManager_NewSatInfo;
        ReceiverManager.NewStatusData -= TheGPSManager_NewStatusData;
      }
      else
      {
        // Before subscribing, the rover antenna is reset to the external helical UHF type with
        // height 0 in the current measureMode.
        SetRoverAntennaType(Framework.Position.SUPPORTEDANTENNAS.EXTERNAL_HELICAL_UHF);
        SetRoverAntennaHeight(0, measureMode);
        ReceiverManager.NewPositionData += TheGPSManager_NewDataEvent;
        ReceiverManager.NewSatInfoData += TheGPSManager_NewSatInfo;
        ReceiverManager.NewStatusData += TheGPSManager_NewStatusData;
      }

      // The handle is passed to ReceiverManager in both branches, after the subscriptions have
      // changed.
      ReceiverManager.SetActiveReciever(hReceiver, false);
    }

    public bool ReceiverHasBaseRoverOptions(bool bRover)
    {
      var hRec = ReceiverManager.GetActiveReceiver();

      // With no active receiver the answer is fallbackResult, which each connect method resets to
      // false.
      if (hRec == IntPtr.Zero)
        return this.fallbackResult;

      // A rover needs at least one of CMR or RTCM correction input.
      if (bRover)
      {
        if (!rtkDoesReceiverSupportOption(hRec, rtkReceiverOption.rtkReceiverSupportsCMRInput) && !rtkDoesReceiverSupportOption(hRec, rtkReceiverOption.rtkReceiverSupportsRTCMInput))
        {
          return false;
        }
      }
      else
      {
        // Because && binds tighter than ||, a base qualifies if it supports CMR output with
        // rtkNoStaticCMROutputEnabled false, or if it supports RTCM output at all.
        if (!(rtkDoesReceiverSupportOption(hRec, rtkReceiverOption.rtkReceiverSupportsCMROutput) && !rtkNoStaticCMROutputEnabled(hRec) ||
              rtkDoesReceiverSupportOption(hRec, rtkReceiverOption.rtkReceiverSupportsRTCMOutput)))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Scan for bluetooth ports
    /// </summary>
    /// <param name="cancelEvent">Upon signal, cancels existing connection attempts</param>
    public void ScanForBtDevices(NLManualResetEvent cancelEvent)
    {
      rtkEnableBTOnController(true);
      // The event is kept only while the blocking scan runs, so CancelCommand can signal it from
      // another thread, and it is cleared once the scan returns.
      btScanCancelEvent = cancelEvent;
      connectionManager.ScanForBtDevices(cancelEvent);
      btScanCancelEvent = null;
    }

    private NLManualResetEvent btScanCancelEvent;

    /// <summary>
    /// Signals the running Bluetooth scan to stop.
    /// </summary>
    /// <returns>true if a scan was running and has been asked to stop</returns>
    public bool CancelCommand()
    {
      // Reads the field once so that the null check and Set use the same object even if the scan
      // clears the field in between.
      NLManualResetEvent cancelEvent = btScanCancelEvent;
      if (cancelEvent == null)
        return false;
      cancelEvent.Set();
      return true;
    }

    public void ScanForUtilityLocator(NLManualResetEvent cancelEvent)
    {
      rtkEnableBTOnController(true);
      connectionManager.ScanForBtUtiltiyLocator(cancelEvent);
    }

    public bool GetFoundBtDevices(out List<BtDevice> devices)
    {
      return connectionManager.GetFoundBtDevices(out devices);
    }

    public void ClearBtDevicesList()
    {
      connectionManager.ClearBtDevicesList();
    }

    /// <summary>
    /// Let the active receiver scan for BT radios
    /// </summary>
    public bool ReceiverScanForBtDevices(NLManualResetEvent cancelEvent)
    {
      var hRec = ReceiverManager.GetActiveReceiver();

      // Without an active receiver, fallbackResult is returned instead of asking connectionManager
      // to scan.
      return hRec == IntPtr.Zero ? this.fallbackResult : connectionManager.ReceiverScanForBtRadios(hRec, cancelEvent);
    }

    /// <summary>
    /// Disconnect BT Radio from GPS Engine
    /// </summary>
    public bool ReceiverDisconnectBtRadio(int iPort)
    {
      var hRec = ReceiverManager.GetActiveReceiver();

      return hRec == IntPtr.Zero ? this.fallbackResult : rtkDisconnectBTRadio(hRec, iPort);
    }

    /// <summary>
    /// Get the BT Radios found by a previous scan
    /// </summary>
    public bool GetFoundBtRadios(out List<BtDevice> devices)
    {
      // While fallbackResult is true, a one-element list is returned without consulting
      // connectionManager.
      if (fallbackResult)
      {
        devices = new List<BtDevice>();

        ulong i = 0;
        var curr = new BtDevice(i, "");

        devices.Add(curr);
        return true;
      }

      return connectionManager.GetFoundBtRadios(out devices);
    }

    public bool ConnectToInternalRadio()
    {
      // In fake mode no native radio is connected, and the method reports success in every case.
      if (!IsFakeGPS)
      {
        var theRadio = connectionManager.ConnectInternalRadio(ReceiverManager.GetActiveReceiver());

        ReceiverManager.SetActiveRadio(theRadio);
      }

      return true;
    }

    public bool CanBaseRadioTransmit()
    {
      if (!IsFakeGPS)
      {
        var hRad = ReceiverManager.GetActiveRadio();
        // The transmit check runs only when a radio handle exists; fake mode always answers true.
        return hRad != IntPtr.Zero && rtkBrimetoRadioCanTransmit(hRad);
      }

      return true;
    }

    public bool HasActiveRadio()
    {
      if (!IsFakeGPS)
      {
        var hRad = ReceiverManager.GetActiveRadio();
        // Outside fake mode a zero radio handle means no radio, and in fake mode a radio is always
        // reported.
        if (hRad == IntPtr.Zero)
          return false;
      }

      return true;
    }

    public string GetRadioId()
    {
      // The string returned depends on the state: fake mode gives the unknown-solution string, a
      // missing radio gives the empty smart string, and otherwise the ID comes from the native
      // radio info.
      if (IsFakeGPS)
        return SCS900Strings.Value_Solution_Unknown.ToString();

      var hRad = ReceiverManager.GetActiveRadio();
      if (hRad == IntPtr.Zero)
        return NLSmartString.Empty.ToString();

      rtkGetRadioInfo(hRad, out var theRadio);

      return theRadio.strRadioId;
    }
    #endregion
    #endregion
  }
}
