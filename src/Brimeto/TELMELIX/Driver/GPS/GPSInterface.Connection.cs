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
    public DateTime ConvertGPStimetoUTC(int wGPSweek, int GPSmillisec)
    {
      var TheGPSStartTime = new DateTime(1980, 1, 6, 0, 0, 0);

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

    private void UpdateTiltInsData(ref RTK_TILT_INS_SOLUTION_DATA i)
    {
      var y = new GSOF_GSOFTiltINSdata();

      y.AltitudeMeters = i.dAltitudeMeters;
      y.TrackAngleDegrees = i.dTrackAngleDegrees;
      y.EastVelocityMperS = i.fEastVelocityMperS;
      y.NorthVelocityMperS = i.fNorthVelocityMperS;
      y.TotalSpeedMperS = i.fTotalSpeedMperS;
      y.LatitudeDegrees = i.dLatitudeDegrees;
      y.LongitudeDegrees = i.dLongitudeDegrees;
      y.AngularRateXdegPerS = i.fAngularRateXdegPerS;
      y.AngularRateYdegPerS = i.fAngularRateYdegPerS;
      y.AngularRateZdegPerS = i.fAngularRateZdegPerS;
      y.LongitudinalAccelX = i.fLongitudinalAccelX;
      y.TraverseAccelY = i.fTraverseAccelY;
      y.DownAccelZ = i.fDownAccelZ;
      y.IMUalignmentStatus = (GSOF_GSOFTiltINSdata.IMUstatus)i.bIMUalignmentStatus;
      y.GPSquality = (GSOF_GSOFTiltINSdata.GPSqualityIndicator)i.bGPSquality;
      y.RollDegrees = i.dRollDegrees;
      y.PitchDegrees = i.dPitchDegrees;
      y.HeadingDegrees = i.dHeadingDegrees;
      y.DownVelocityMperS = i.fDownVelocityMperS;
      y.UTCOffset = i.iUTCOffset;
      y.GPSweek = i.iGpsWeek;
      y.GPStimeMsec = i.lGpsTime;
      y.dwTickCount = (int)i.dwTickCount;

      ReceiverManager.TiltState.NewTiltINSdata(y);
    }

    private void UpdateTiltCompPosition(ref RTK_TILT_COMPENSATED_POS_DATA i)
    {
      var y = new GSOF_GSOFTiltCompPosition();

      y.attitude.Yaw = i.dRotationZ;
      y.attitude.Pitch = i.dRotationX;
      y.attitude.Roll = i.dRotationY;
      y.attitude_vcv.roll_roll = i.fRotationY2;
      y.attitude_vcv.roll_yaw = i.fRotationYZ;
      y.attitude_vcv.yaw_yaw = i.fRotationZZ;
      y.attitude_vcv.pitch_roll = i.fRotationXY;
      y.attitude_vcv.pitch_yaw = i.fRotationXZ;
      y.attitude_vcv.pitch_pitch = i.fRotationX2;
      y.CovarianceXX = i.fVarianceX2;
      y.CovarianceXY = i.fVarianceXY;
      y.CovarianceXZ = i.fVarianceXZ;
      y.CovarianceYY = i.fVarianceY2;
      y.CovarianceYZ = i.fVarianceYZ;
      y.CovarianceZZ = i.fVarianceZZ;
      y.GPStimeMsec = i.lGpsTime;
      y.AccelFlags = i.bAccelerometerStatus;
      y.GyroFlags = i.bGyroStatus;
      y.MagnetometerFlags = i.bMagnetometerStatus;
      y.CompPositionFlags = (GSOF_GSOFTiltCompPosition.Flags)i.bCompensatedPosFlags;
      y.ApcX = i.dEcefApcX;
      y.ApcY = i.dEcefApcY;
      y.ApcZ = i.dEcefApcZ;
      y.GPSTime = ConvertGPStimetoUTC(i.iGpsWeek, i.lGpsTime);
      y.GPSweek = i.iGpsWeek;
      y.GroundX = i.dEcefGroundX;
      y.GroundY = i.dEcefGroundY;
      y.GroundZ = i.dEcefGroundZ;
      y.MagnetometerDirectionQuality = i.bMagnetometerDirectionQuality;
      y.MagnetometerStrengthQuality = i.bMagnetometerStrengthQuality;

      ReceiverManager.TiltState.NewTiltCompPosition(y, GetAPCHeight());
    }

    private void UpdateTiltData(ref RTK_TILT_DATA_FILTERED i)
    {
      var y = new GSOF_GSOFTiltInfo();

      y.AccelX = i.dAccelX_Pitch;
      y.AccelY = i.dAccelY_Roll;
      y.Res_XX = i.dResidualX2;
      y.Res_XY = i.dResidualXY;
      y.Res_YY = i.dResidualY2;
      y.EBubbleFlags = (GnssEBubbleFlags)i.bBubbleFlags;
      y.Tilt = i.dTilt;
      y.TiltX = i.dTiltX;
      y.TiltY = i.dTiltY;
      y.Residual = i.dResidual;
      y.AccelFlags = (GnssOrientSensorStates)i.bAccelerometerStatus;

      ReceiverManager.TiltState.NewTiltData(y, GetAPCHeight(), false);
    }

    public double GetAPCHeight()
    {
      return this.antennaInfo.dMeasured + this.antennaInfo.dOffset;
    }

    private void LogMessage(rtkLoggerType lvl, string tg)
    {
      Log.RTKDriver(lvl, tg);
    }

    #region // IPositionInterface interface
    #region // Connection methods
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
      rtkEnableBTOnController(true);
      IntPtr rec = IntPtr.Zero;
      this.fallbackResult = false;

      rec = connectionManager.ConnectBTReceiver(address, cancelEvent, bRover, ref error);
      SetReceiverCallbacks(rec);

      return rec;
    }

    public IntPtr ConnectToInternetReceiver(string ipAddress, uint port, NLManualResetEvent cancelEvent, ref rtkReceiverError error)
    {
      this.fallbackResult = false;
      IntPtr rec = IntPtr.Zero;


      rec = connectionManager.ConnectInternetReceiver(ipAddress, port, cancelEvent, ref error);

      SetReceiverCallbacks(rec);

      return rec;
    }

    public IntPtr ConnectInternalGps(NLManualResetEvent cancelEvent, ref rtkReceiverError error)
    {
      this.fallbackResult = false;
      IntPtr rec = IntPtr.Zero;

      rec = connectionManager.ConnectInternalGps(cancelEvent, ref error);

      SetReceiverCallbacks(rec);

      return rec;
    }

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
        SetRoverAntennaType(Framework.Position.SUPPORTEDANTENNAS.EXTERNAL_HELICAL_UHF);
        SetRoverAntennaHeight(0, measureMode);
        ReceiverManager.NewPositionData += TheGPSManager_NewDataEvent;
        ReceiverManager.NewSatInfoData += TheGPSManager_NewSatInfo;
        ReceiverManager.NewStatusData += TheGPSManager_NewStatusData;
      }

      ReceiverManager.SetActiveReciever(hReceiver, false);
    }

    public bool ReceiverHasBaseRoverOptions(bool bRover)
    {
      var hRec = ReceiverManager.GetActiveReceiver();

      if (hRec == IntPtr.Zero)
        return this.fallbackResult;

      if (bRover)
      {
        if (!rtkDoesReceiverSupportOption(hRec, rtkReceiverOption.rtkReceiverSupportsCMRInput) && !rtkDoesReceiverSupportOption(hRec, rtkReceiverOption.rtkReceiverSupportsRTCMInput))
        {
          return false;
        }
      }
      else
      {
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
        return hRad != IntPtr.Zero && rtkBrimetoRadioCanTransmit(hRad);
      }

      return true;
    }

    public bool HasActiveRadio()
    {
      if (!IsFakeGPS)
      {
        var hRad = ReceiverManager.GetActiveRadio();
        if (hRad == IntPtr.Zero)
          return false;
      }

      return true;
    }

    public string GetRadioId()
    {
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
