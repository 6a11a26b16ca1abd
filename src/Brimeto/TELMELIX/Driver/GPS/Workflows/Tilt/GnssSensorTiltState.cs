/*
 * Holds the tilt and eBubble sensor state for one GNSS receiver connection. It turns incoming
 * tilt, tilt-compensated position, sensor-calibration and INS packets into derived values, display
 * texts and events. NewTiltData is the main path: it copies the sensor flags, checks calibration
 * through TiltCalibrated, shifts the rolling tilt-distance history and the per-point-type plumb
 * flags, refreshes the static texts and raises NewTilt. Plumb, BeenPlumb and
 * ExceededTiltedPointLimit then judge that history against the per-type limits that Reset fills
 * in, so Reset must have run before any lookup; the constructor calls it. Calibration expiry lives
 * in the static eBubbleCalibrationExpired flag, which GetEbubbleCalibrationStatus and
 * eBubbleIsCalibrated overwrite and TiltCalibrated only reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Brimeto.Notelib;
using Brimeto.Notelib.Units;
using Brimeto.TELMELIX.Framework.Converter;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Resources;

namespace Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt
{
  /// <summary>
  /// The packet handlers change instances in place, while the tilt texts, the tilt values and the
  /// expiry flag are static and so are shared by every instance.
  /// </summary>
  public class GnssSensorTiltState : INotifyPropertyChanged
  {
    /// <summary>
    /// Payload for CalibrationChanged. The constructor is protected internal, so code elsewhere in
    /// the assembly obtains instances through CreateCalibrationChanged.
    /// </summary>
    public class CalibrationEventArgs : EventArgs
    {
      protected internal CalibrationEventArgs(EventTypes eventType, Nullable<DateTime> calibrationTime, Nullable<DateTime> calibrationTimeout)
      {
        this.CalibrationTime = calibrationTime;
        this.CalibrationTimeout = calibrationTimeout;
        this.EventType = eventType;
      }

      internal static CalibrationEventArgs CreateCalibrationChanged(Nullable<DateTime> calibrationTime, Nullable<DateTime> calibrationTimeout)
      {
        return new CalibrationEventArgs(EventTypes.CalibrationChanged, calibrationTime, calibrationTimeout);
      }

      public enum EventTypes
      {
        CalibrationChanged = 0,
      }

      /// <summary>
      /// TiltCalibrated fills these with CalibrationTime and MaxAcceptableAge, and either one is
      /// null when the receiver supplied no such data.
      /// </summary>
      public Nullable<DateTime> CalibrationTime;

      public Nullable<DateTime> CalibrationTimeout;

      public CalibrationEventArgs.EventTypes EventType;
    }

    /// <summary>
    /// Snapshot passed to NewTilt. The tilt components are null when the latest packet failed
    /// TiltCalibrated, because NewTiltData clears LastTiltX and LastTiltY in that branch.
    /// </summary>
    public class TiltEventData
    {
      public readonly Nullable<double> NewTiltX;

      public readonly Nullable<double> NewTiltY;

      public readonly Nullable<double> AntennaHeight;

      public TiltEventData(Nullable<double> newTiltX, Nullable<double> newTiltY, Nullable<double> antennaHeight)
      {
        this.NewTiltX = newTiltX;
        this.NewTiltY = newTiltY;
        this.AntennaHeight = antennaHeight;
      }
    }

    /// <summary>
    /// Same shape as TiltEventData, raised by NewTiltCompPosition after a valid compensated
    /// position, carrying the tilt from the most recent tilt packet.
    /// </summary>
    public class TiltCompEventData
    {
      public readonly Nullable<double> NewTiltX;

      public readonly Nullable<double> NewTiltY;

      public readonly Nullable<double> AntennaHeight;

      public TiltCompEventData(Nullable<double> newTiltX, Nullable<double> newTiltY, Nullable<double> antennaHeight)
      {
        this.NewTiltX = newTiltX;
        this.NewTiltY = newTiltY;
        this.AntennaHeight = antennaHeight;
      }
    }

    /// <summary>
    /// eBubble Calibration Status
    /// </summary>
    public enum eBubbleCalibrationStatus
    {
      /// <summary>
      /// GetEbubbleCalibrationStatus returns this when a receiver query gives -1, when the reported
      /// age is below the minimum, or when no valid raw position exists.
      /// </summary>
      DataNotAvailable,
      CalibrationExpired,
      Calibrated,
    }

    /// <summary>
    /// The values index TiltHistory and TiltLimit, and Reset, WipeTiltHistory and NewTiltData loop
    /// over them by casting 0 through MAX_POINT_TYPES - 1, so the values must stay contiguous from
    /// zero with MAX_POINT_TYPES last.
    /// </summary>
    public enum pointType
    {
      Topo,
      Quick,
      Control,
      Cont,
      Tilted,

      // number of enum values
      MAX_POINT_TYPES
    }

    /// <summary>
    /// NewTiltCompPosition compares the larger of the magnetometer strength and direction qualities
    /// with this value, and anything above 50 sets MagneticFieldDisturbance.
    /// </summary>
    public const int MagneticDisturbanceStatlineThreashold = 50;
    /// <summary>
    /// Serves both as the plumb limit for Control and for any type without its own case in Reset,
    /// and as the tilt-distance threshold below which NewTiltCompPosition clears the disturbance
    /// flag.
    /// </summary>
    public const double MagneticDisturbanceLevelEnough = 0.01;
    /// <summary>
    /// Length of every history array; the quick and normal window sizes are read from the front of
    /// those arrays and so must not exceed it.
    /// </summary>
    public const int MAX_COMP_TILT_HISTORY = 15;
    public const int MAX_NORMAL_TILT_HISTORY = 10;
    public const int MAX_QUICK_TILT_HISTORY = 5;

    /// <summary>
    /// Lowest seconds-since-calibration count that GetEbubbleCalibrationStatus accepts; smaller
    /// reported ages are treated as no data.
    /// </summary>
    private const int EarliestValidEbubbleCalibrationSeconds = 1172252333;

    /// <summary>
    /// For each point type, element 0 holds the newest Plumb result and older results sit at higher
    /// indices, shifted by NewTiltData.
    /// </summary>
    readonly public Dictionary<pointType, bool[]> TiltHistory =
      new Dictionary<pointType, bool[]>();

    /// <summary>
    /// Per-type plumb threshold in the unit of TiltDistHistory (the sine of the tilt times the
    /// antenna height), compared with a strict less-than in Plumb.
    /// </summary>
    public readonly Dictionary<pointType, double> TiltLimit = new Dictionary<pointType, double>();

    public pointType CurrentTopoPointType;

    /// <summary>
    /// One history shared by all point types, newest at index 0; an entry is null when that packet
    /// had no tilt or no antenna height.
    /// </summary>
    public readonly Nullable<double>[] TiltDistHistory = new Nullable<double>[MAX_COMP_TILT_HISTORY];

    /// <summary>
    /// Accumulates TiltInfo.Residual over static measurements. While SumVarianceN is 0 the sum is
    /// set to 0 rather than adding the residual, so residuals 0.3 then 0.2 give sums 0 then 0.2
    /// with counts 1 then 2.
    /// </summary>
    public double SumVariance;
    public int SumVarianceN;
    public byte ProgressPercent;
    public NLLocation TiltedApc;
    public AttitudeInfo_type TiltCompensationData;

    /// <summary>
    /// Static, so one value serves all instances. Reset, UpdateEbubleCalibrationFlag,
    /// eBubbleIsCalibrated and IsEbubbleCalibrationExpired write it, and TiltCalibrated reads it
    /// without recomputing.
    /// </summary>
    public static bool eBubbleCalibrationExpired;

    /// <summary>
    /// Baseline captured by RecordTiltPos; Moving measures the current tilt against it, and
    /// TiltCompMoving requires it to be set.
    /// </summary>
    Nullable<double> _RecordedTiltX;
    Nullable<double> _RecordedTiltY;

    /// <summary>
    /// Centre values set by SetEmulatedTiltFocal, around which PerformEmulatedTilt builds synthetic
    /// packets.
    /// </summary>
    double emulatedTiltX;
    double emulatedTiltY;

    /// <summary>
    /// Default tilt-limit for GNSS levelling function
    /// </summary>
    public const double Default_GNSSLEVEL_TiltMeasureLimit = 15.0 * (Math.PI / 180.0);
    /// <summary>
    /// In radians; Reset restores the 15 degree default, and ExceededTiltedPointLimit compares it
    /// with the raw tilt angle, not with a distance.
    /// </summary>
    public double GNSSLEVEL_TiltMeasureLimit
    {
      get { return this._GNSSLEVEL_TiltMeasureLimit; }
      set { this._GNSSLEVEL_TiltMeasureLimit = value; }
    }
    double _GNSSLEVEL_TiltMeasureLimit;

    /// <summary>
    /// Raw tilt from every packet, set even when calibration fails, unlike LastTilt.
    /// </summary>
    public Nullable<double> UnreliableTilt
    {
      get { return this._UnreliableTilt; }
      private set { this._UnreliableTilt = value; }
    }
    Nullable<double> _UnreliableTilt;

    /// <summary>
    /// Null whenever the latest tilt packet failed TiltCalibrated.
    /// </summary>
    public Nullable<double> LastTilt
    {
      get { return this._LastTilt; }
      private set { this._LastTilt = value; }
    }
    Nullable<double> _LastTilt;

    public Nullable<double> LastTiltX
    {
      get { return this._LastTiltX; }
      private set { this._LastTiltX = value; }
    }
    Nullable<double> _LastTiltX;

    public Nullable<double> LastTiltY
    {
      get { return this._LastTiltY; }
      private set { this._LastTiltY = value; }
    }
    Nullable<double> _LastTiltY;

    public Nullable<double> Xacc
    {
      get { return this._Xacc; }
      private set { this._Xacc = value; }
    }
    Nullable<double> _Xacc;

    public Nullable<double> Yacc
    {
      get { return this._Yacc; }
      private set { this._Yacc = value; }
    }
    Nullable<double> _Yacc;

    public void UpdateEbubleCalibrationFlag(bool bFlag) { eBubbleCalibrationExpired = bFlag; }

    /// <summary>
    /// True after Reset and after an uncalibrated packet, false after a calibrated one; while it is
    /// true, BeenPlumb returns false and GetMaxTiltFromHistory returns null.
    /// </summary>
    public bool TiltOld
    {
      get { return this._TiltOld; }
      private set { this._TiltOld = value; }
    }
    bool _TiltOld;

    public GnssEBubbleFlags EBubbleFlags
    {
      get { return this._EBubbleFlags; }
      private set { this._EBubbleFlags = value; }
    }
    GnssEBubbleFlags _EBubbleFlags;

    public GnssOrientSensorStates AccelSensorStatus
    {
      get { return this._AccelSensorStatus; }
      private set { this._AccelSensorStatus = value; }
    }
    GnssOrientSensorStates _AccelSensorStatus;

    public byte GyroSensorStatus
    {
      get { return this._GyroSensorStatus; }
      private set { this._GyroSensorStatus = value; }
    }
    byte _GyroSensorStatus;

    public byte MagnetometerSensorStatus
    {
      get { return this._MagnetometerSensorStatus; }
      private set { this._MagnetometerSensorStatus = value; }
    }
    byte _MagnetometerSensorStatus;

    /// <summary>
    /// Ground position from the last valid compensated packet; GPSweek and GPStime are overwritten
    /// by both compensation and INS packets.
    /// </summary>
    public Nullable<double> ECEFgroundX;
    public Nullable<double> ECEFgroundY;
    public Nullable<double> ECEFgroundZ;
    public int GPSweek = 0;
    public int GPStime = 0;
    /// <summary>
    /// Taken from the GPSTime of the last sensor info packet that passed the Naked check.
    /// </summary>
    public Nullable<DateTime> CalibrationTime = null;
    /// <summary>
    /// Calibration time plus the allowed calibration hours, or null when the hours are 0 or 0xffff
    /// or no calibration time is known.
    /// </summary>
    public Nullable<DateTime> MaxAcceptableAge
    {
      get { return this._MaxAcceptableAge; }
      set { this._MaxAcceptableAge = value; }
    }
    Nullable<DateTime> _MaxAcceptableAge = null;
    public Nullable<double> SecondsSinceLastCal
    {
      get { return this._SecondsSinceLastCal; }
      private set { this._SecondsSinceLastCal = value; }
    }
    Nullable<double> _SecondsSinceLastCal = null;

    public Nullable<double> LastStationaryTiltCompX
    {
      get { return this._LastStationaryTiltCompX; }
      private set { this._LastStationaryTiltCompX = value; }
    }
    Nullable<double> _LastStationaryTiltCompX;
    public Nullable<double> LastStationaryTiltCompY
    {
      get { return this._LastStationaryTiltCompY; }
      private set { this._LastStationaryTiltCompY = value; }
    }
    Nullable<double> _LastStationaryTiltCompY;

    /// <summary>
    /// Set true by the first sensor info packet that passes the Naked check; Reset does not clear
    /// it.
    /// </summary>
    public bool StatusValid
    {
      get { return this._StatusValid; }
      private set { this._StatusValid = value; }
    }
    bool _StatusValid = false;

    /// <summary>
    /// Latched true the first time TiltCalibrated passes; no member here sets it back to false.
    /// </summary>
    public bool wasCalibrated
    {
      get { return this._WasCalibrated; }
      private set { this._WasCalibrated = value; }
    }
    bool _WasCalibrated = false;

    public GSOF_GSOFTiltINSdata.IMUstatus insIMUstatus;
    public GSOF_GSOFTiltINSdata.GPSqualityIndicator insGPSquality;

    /// <summary>
    /// Counts magnetometer excess-motion packets since the last valid compensated packet, which
    /// resets it to 0.
    /// </summary>
    public int MagneticInterferenceCounter
    {
      get { return this._MagneticInterferenceCounter; }
      private set { this._MagneticInterferenceCounter = value; }
    }
    int _MagneticInterferenceCounter = 0;

    public bool MagneticFieldDisturbance
    {
      get { return this._MagneticFieldDisturbance; }
      private set { this._MagneticFieldDisturbance = value; }
    }
    bool _MagneticFieldDisturbance = false;

    public bool TiltCompNotPossible
    {
      get { return this._TiltCompNotPossible; }
      private set { this._TiltCompNotPossible = value; }
    }
    bool _TiltCompNotPossible = false;

    /// <summary>
    /// Latched true on accelerometer excess motion; no member here clears it.
    /// </summary>
    public bool SetExcessCompMovement
    {
      get { return this._ExcessCompMovement; }
      private set { this._ExcessCompMovement = value; }
    }
    bool _ExcessCompMovement = false;

    /// <summary>
    /// When true, NewTiltCompPosition accepts a packet only if its E_Compass flag is also set.
    /// </summary>
    public bool bStaticCompensation
    {
      get { return this._StaticCompensation; }
      set { this._StaticCompensation = value; }
    }
    bool _StaticCompensation;

    /// <summary>
    /// Event indicating changed calibration details or expired calibration
    /// </summary>
    public event EventHandler<CalibrationEventArgs> CalibrationChanged;

    #region INotifyPropertyChanged Members

    /// <summary>
    /// A property value has changed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged
    {
      // Synchronized locks the accessor for each add and remove, so concurrent subscriptions do
      // not lose handlers stored in m_propertyChanged.
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add { this.m_propertyChanged += value; }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove { this.m_propertyChanged -= value; }
    }
    PropertyChangedEventHandler m_propertyChanged;

    #endregion

    /// <summary>
    /// Reset fills TiltHistory and TiltLimit; without it the dictionary lookups in Plumb, BeenPlumb
    /// and NewTiltData would throw KeyNotFoundException.
    /// </summary>
    public GnssSensorTiltState()
    {
      this.Reset();
    }

    /// <summary>
    /// Reset state after new connection.
    /// </summary>
    public void Reset()
    {
      // Clears the static flag, which affects every instance, not only this one.
      eBubbleCalibrationExpired = false;
      for (int i = 0; i < Convert.ToInt32(pointType.MAX_POINT_TYPES); i++)
      {
        {
          // Each type gets a fresh all-false array of the full length, whatever its BeenPlumb
          // window.
          TiltHistory[(pointType)i] = new bool[MAX_COMP_TILT_HISTORY];
          // Gives limits of Topo 0.020, Quick 0.030, Tilted 0.050 and Cont 0.060, and Control gets
          // MagneticDisturbanceLevelEnough (0.01) through the default branch.
          switch (i)
          {
            case (int)pointType.Cont:
              TiltLimit[pointType.Cont] = 0.060;
              break;
            case (int)pointType.Topo:
              TiltLimit[pointType.Topo] = 0.020;
              break;
            case (int)pointType.Quick:
              TiltLimit[pointType.Quick] = 0.030;
              break;
            case (int)pointType.Tilted:
              TiltLimit[pointType.Tilted] = 0.050;
              break;
            default:
              TiltLimit[(pointType)i] = MagneticDisturbanceLevelEnough;
              break;
          }
        }
        // Repeats the value the default branch already gave Control, so Control ends at 0.01
        // either way.
        TiltLimit[pointType.Control] = MagneticDisturbanceLevelEnough;

        this.GNSSLEVEL_TiltMeasureLimit = GnssSensorTiltState.Default_GNSSLEVEL_TiltMeasureLimit;
      }

      // TiltHistory is all false at this point, but TiltDistHistory is not reallocated, so its
      // newest entry is spread over all slots.
      this.WipeTiltHistory();
      // Makes BeenPlumb return false until a calibrated packet arrives.
      this.TiltOld = true;
    }

    public bool Healthy
    {
      // Unhealthy only when every bit of the Faulty mask is set in the accelerometer status.
      get { return (this.AccelSensorStatus & GnssOrientSensorStates.GPS4000_OrientSensorStateFaulty) != GnssOrientSensorStates.GPS4000_OrientSensorStateFaulty; }
    }

    public bool Initialised
    {
      get
      {
        // Requires the Timebase bits to equal exactly TimeGPS; any other timebase, including none,
        // is not initialised.
        switch (this.EBubbleFlags & GnssEBubbleFlags.Timebase)
        {
          default:
            return false;

          case GnssEBubbleFlags.TimeGPS:
            break;
        }

        if ((this.EBubbleFlags & GnssEBubbleFlags.TimeNotKnown) == GnssEBubbleFlags.TimeNotKnown)
        {
          return false;
        }

        if ((this.AccelSensorStatus & GnssOrientSensorStates.GPS4000_OrientSensorStateInitialised) !=
            GnssOrientSensorStates.GPS4000_OrientSensorStateInitialised)
        {
          return false;
        }

        return true;
      }
    }

    /// <summary>
    /// Returns whether/not eBubble is (still) calibrated.
    /// True indicates eBubble is calibrated, false indicates that eBubble calibration has expired.
    /// If no calibration time is known, the calibration is treated as not expired.
    /// </summary>
    /// <returns></returns>
    public bool eBubbleIsCalibrated()
    {
      // With the fake receiver the flag is forced to not expired, whatever the stored timeout.
      if (GPSInterface.TheReceivers.IsFakeChinstrap)
      {
        eBubbleCalibrationExpired = false;
      }
      else if (this._EbubbleCalibrationTimeout.Year < 2017)
      {
        // A timeout still before the year threshold, such as the initial GPS-epoch value, means
        // GetEbubbleCalibrationStatus has not computed one, so calibration counts as not expired.
        eBubbleCalibrationExpired = false;
      }
      else
      {
        // A negative remaining time means expired; a timeout of 10:00 UTC checked at 10:05 gives
        // minus five minutes.
        TimeSpan t = this._EbubbleCalibrationTimeout - DateTime.Now.ToUniversalTime();
        eBubbleCalibrationExpired = t < System.TimeSpan.FromMinutes(0.0);
      }

      return !eBubbleCalibrationExpired;
    }

    public bool TiltCalibrated()
    {
      // The fake receiver passes before any flag is checked, so Initialised and Healthy are
      // ignored.
      if (GPSInterface.TheReceivers.IsFakeChinstrap)
      {
        return true;
      }

      // Reads the static flag as last written; call eBubbleIsCalibrated or
      // IsEbubbleCalibrationExpired first for a fresh value.
      if (eBubbleCalibrationExpired)
      {
        return false;
      }

      // Needs Initialised, Healthy and at least one CalCompleteOk bit present.
      if (!this.Initialised || !this.Healthy || ((this.AccelSensorStatus & GnssOrientSensorStates.GPS4000_OrientSensorStateCalCompleteOk) == 0))
      {
        return false;
      }

      // When the calibration bits are not exactly CalCompleteOk, CalibrationChanged is raised but
      // the method still returns true.
      if ((this.AccelSensorStatus & GnssOrientSensorStates.GPS4000_OrientSensorStateCalMask) != GnssOrientSensorStates.GPS4000_OrientSensorStateCalCompleteOk)
      {
        if (CalibrationChanged != null)
          CalibrationChanged(this, CalibrationEventArgs.CreateCalibrationChanged(this.CalibrationTime, this.MaxAcceptableAge));
      }

      // Side effect of every passing check, including calls made only to query state.
      this.wasCalibrated = true;

      return true;
    }

    /// <summary>
    /// Plumb tests only the newest tilt distance against the type's limit. With an antenna height
    /// of 2.0 and a tilt of 0.02 rad the distance is about 0.040, which fails Topo and Quick and
    /// passes Tilted and Cont.
    /// </summary>
    public bool Plumb(pointType pointType)
    {
      {
        {
          // TiltCalibrated may raise CalibrationChanged, and NewTiltData calls Plumb once per
          // point type, so one packet can raise that event several times.
          if (!this.TiltCalibrated())
          {
            return false;
          }

          if (this.TiltDistHistory[0] == null)
          {
            return false;
          }

          // Throws if Reset has not filled TiltLimit for this type.
          double level = this.TiltLimit[pointType];

          return (double)(this.TiltDistHistory[0]) < level;
        }
      }
    }

    /// <summary>
    /// BeenPlumb is true only when the newest N stored Plumb flags are all true, where N is 5 for
    /// Quick, 15 for Tilted and 10 otherwise; after Reset, Quick needs five consecutive plumb
    /// calibrated packets.
    /// </summary>
    public bool BeenPlumb(pointType pt)
    {
      if (!this.TiltOld)
      {
        if (!this.TiltCalibrated())
        {
          return false;
        }

        int thisPointTypeHistoryLen;

        // Must keep the same window sizes as GetMaxTiltFromHistory so both judge the same span of
        // packets.
        switch (pt)
        {
          case pointType.Quick:
            thisPointTypeHistoryLen = MAX_QUICK_TILT_HISTORY;
            break;

          case pointType.Tilted:
            thisPointTypeHistoryLen = MAX_COMP_TILT_HISTORY;
            break;

          default:
            thisPointTypeHistoryLen = MAX_NORMAL_TILT_HISTORY;
            break;
        }

        // Each flag is the Plumb result recorded when that packet arrived, not a fresh check
        // against current limits.
        for (int i = 0; i < thisPointTypeHistoryLen; ++i)
        {
          if (!this.TiltHistory[pt][i])
            return false;
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Return the largest tilt distance found in the
    /// history entries kept for the point type.
    /// </summary>
    /// <returns></returns>
    private Nullable<double> GetMaxTiltFromHistory(
      pointType pointType)
    {
      // Scans the first N entries of the shared distance history with the same window as
      // BeenPlumb, skipping nulls. It returns 0.0 when all are null and ignores negative
      // distances, since the maximum starts at 0.0.
      if (!this.TiltOld && this.TiltCalibrated())
      {
        int thisPointTypeHistoryLen;
        switch (pointType)
        {
          case pointType.Quick:
            thisPointTypeHistoryLen = MAX_QUICK_TILT_HISTORY;
            break;

          case pointType.Tilted:
            thisPointTypeHistoryLen = MAX_COMP_TILT_HISTORY;
            break;

          default:
            thisPointTypeHistoryLen = MAX_NORMAL_TILT_HISTORY;
            break;
        }

        double maxTilt = 0.0;

        for (int i = 0; i < thisPointTypeHistoryLen; ++i)
        {
          if (this.TiltDistHistory[i].HasValue && this.TiltDistHistory[i].Value > maxTilt)
          {
            maxTilt = (double)this.TiltDistHistory[i];
          }
        }

        return maxTilt;
      }
      return null;
    }

    /// <summary>
    /// Moving compares the current tilt components with the recorded baseline, in radians. For
    /// example dX 0.03 and dY 0.02 give about 0.0361, above 2 degrees (about 0.0349), so the result
    /// is moving.
    /// </summary>
    public bool Moving()
    {
      // An uncalibrated packet nulls LastTiltX and LastTiltY, so Moving then reports not moving.
      if (this.LastTiltX == null ||
          this.LastTiltY == null)
      {
        return false;
      }

      if (this._RecordedTiltX == null ||
          this._RecordedTiltY == null)
      {
        return false;
      }

      double dX = (double)this._RecordedTiltX - (double)this.LastTiltX;
      double dY = (double)this._RecordedTiltY - (double)this.LastTiltY;

      // Treats the X and Y tilt changes as orthogonal and combines them as a vector length.
      double maxChangeInRadians = Math.Sqrt(dX * dX + dY * dY);
      if (maxChangeInRadians > NLMath.DEG2RAD(2.0))
        return true;
      return false;
    }

    /// <summary>
    /// If the tilt is null when this runs, the baseline becomes null and Moving returns false until
    /// it is recorded again.
    /// </summary>
    public void RecordTiltPos()
    {
      this._RecordedTiltX = this.LastTiltX;
      this._RecordedTiltY = this.LastTiltY;
    }

    /// <summary>
    /// Does not clear the histories; it copies the newest entry into every older slot, so BeenPlumb
    /// at once reflects only the latest result over its whole window.
    /// </summary>
    public void WipeTiltHistory()
    {
      for (int typeIndex = 0; typeIndex < Convert.ToInt32(pointType.MAX_POINT_TYPES); typeIndex++)
      {
        // If the newest flag is true, every slot becomes true, so BeenPlumb can pass right after
        // this call when calibrated and TiltOld is false.
        bool latest = this.TiltHistory[(pointType)typeIndex][0];
        for (int i = 1; i < MAX_COMP_TILT_HISTORY; i++)
        {
          this.TiltHistory[(pointType)typeIndex][i] = latest;
        }
      }

      Nullable<double> latestDist = this.TiltDistHistory[0];
      for (int x = 1; x < MAX_COMP_TILT_HISTORY; x++)
      {
        TiltDistHistory[x] = latestDist;
      }
    }

    /// <summary>
    /// Return true if the tilt is greater than the PlumbLimit.
    /// </summary>
    /// <returns></returns>
    public bool ExceededTiltedPointLimit()
    {
      // An uncalibrated sensor counts as exceeded, while a missing tilt counts as not exceeded.
      if (!this.TiltCalibrated())
      {
        return true;
      }

      if (this.LastTilt == null)
      {
        return false;
      }

      double level = this.GNSSLEVEL_TiltMeasureLimit;

      return this.LastTilt.HasValue && this.LastTilt.Value > level;
    }

    private bool CheckCompTiltLimit()
    {
      return true;
    }

    /// <summary>
    /// With the baseline null, TiltCompMoving returns false until the baseline is set again.
    /// </summary>
    public void ClearTiltCompPos() { this.LastStationaryTiltCompX = null; this.LastStationaryTiltCompY = null; }

    /// <summary>
    /// TiltCompMoving turns the angular change from the stationary baseline into an arc length at
    /// the antenna height. With a height of 2.0 and a change of 0.025 rad the movement is 0.05,
    /// above 0.04, so the result is moving.
    /// </summary>
    public bool TiltCompMoving(double antennaHeight)
    {
      if (this.LastStationaryTiltCompX == null ||
          this.LastStationaryTiltCompY == null)
      {
        return false;
      }

      if (this._RecordedTiltX == null ||
          this._RecordedTiltY == null)
      {
        return false;
      }

      if (this.LastTiltX == null || this.LastTiltY == null)
      {
        return false;
      }

      double dX = (double)this.LastTiltX - (double)this.LastStationaryTiltCompX;
      double dY = (double)this.LastTiltY - (double)this.LastStationaryTiltCompY;

      // Angle times height is the small-angle arc length swept by the top of the pole.
      double movementInMetres = Math.Sqrt(dX * dX + dY * dY) * antennaHeight;

      return movementInMetres > 0.04;
    }

    private void WipeCompTiltHistory()
    {
      this.WipeTiltHistory();
    }

    /// <summary>
    /// Values in radians, since PerformEmulatedTilt adds radian offsets to them.
    /// </summary>
    public void SetEmulatedTiltFocal(double tiltX, double tiltY)
    {
      this.emulatedTiltX = tiltX;
      this.emulatedTiltY = tiltY;
    }

    /// <summary>
    /// PerformEmulatedTilt builds a synthetic tilt packet around the emulated centre and feeds it
    /// through NewTiltData as a non-static measurement, so NewTilt fires as for real data. The
    /// antenna height passed on comes from GetAPCHeight on the receiver interface.
    /// </summary>
    public void PerformEmulatedTilt(bool allowVariance, Nullable<double> antennaHeight)
    {
      Random r = new System.Random();
      double newTiltX = emulatedTiltX;
      double newTiltY = emulatedTiltY;
      double newInternalTilt = 0.0;
      double newTilt = 0.0;

      if (allowVariance)
      {
        // -0.5 to +0.5 degrees
        newTiltX += (r.NextDouble() * 0.5 * 2 * (Math.PI / 180.0)) - (0.5 * (Math.PI / 180.0));
        newTiltY += (r.NextDouble() * 0.5 * 2 * (Math.PI / 180.0)) - (0.5 * (Math.PI / 180.0));

        // NextDouble times 0.1 degree minus 0.005 degree gives values from -0.005 to +0.095
        // degrees, expressed in radians.
        newInternalTilt += (r.NextDouble() * 0.1 * (0.01745329251994329500 * 1)) - (0.005 * (0.01745329251994329500 * 1));
        newTilt += (r.NextDouble() * 0.1 * (0.01745329251994329500 * 1)) - (0.005 * (0.01745329251994329500 * 1));
      }

      GSOF_GSOFTiltInfo tilt = new GSOF_GSOFTiltInfo();
      tilt.TiltX = newTiltX;
      tilt.TiltY = newTiltY;

      tilt.AccelX = newInternalTilt;
      tilt.AccelY = newTilt;

      // Sets the initialised and calibration-complete bits that Initialised and TiltCalibrated
      // test.
      tilt.AccelFlags = GnssOrientSensorStates.GPS4000_OrientSensorStateInitialised | GnssOrientSensorStates.GPS4000_OrientSensorStateCalCompleteOk | GnssOrientSensorStates.GPS4000_OrientSensorState3DCalOk;

      tilt.Res_XX = 0;
      tilt.Res_XY = 0;
      tilt.Residual = 0;
      tilt.EBubbleFlags = GnssEBubbleFlags.DataValid;
      tilt.Res_YY = 0;

      // Magnitude of the X and Y components, the same combination Moving uses.
      tilt.Tilt = Math.Sqrt(tilt.TiltX * tilt.TiltX + tilt.TiltY * tilt.TiltY);

      // Passes false for static, so SumVariance is not touched by emulated packets.
      this.NewTiltData(tilt, GPSInterface.TheReceivers.GetAPCHeight(), false);

    }

    /// <summary>
    /// Static, so every instance writes the same display values; GetTiltValueText and the
    /// uncalibrated branch of NewTiltData reset them.
    /// </summary>
    static public Brimeto.Notelib.NLSmartString TiltAngleText = Brimeto.Notelib.NLSmartString.Empty;
    static public Brimeto.Notelib.NLSmartString TiltErrorText = Brimeto.Notelib.NLSmartString.Empty;
    static public double TiltAngleInRadians = GpsAPIWrapper.MISSING_VALUE;
    static public double TiltErrorInMeters = GpsAPIWrapper.MISSING_VALUE;

    public static NLSmartString CalibrationStatusUnavailable = NLSmartString.FromFixedText("N/A");

    /// <summary>
    /// Updates the tilt angle and tilt error values and texts
    /// from the tilt and the antenna height.
    /// </summary>
    /// <param name="Tilt"></param>
    /// <param name="dAntennaHeight"></param>
    public void GetTiltValueText(Nullable<double> Tilt, Nullable<double> dAntennaHeight)
    {
      // default
      TiltAngleText = Brimeto.Notelib.NLSmartString.Empty;
      TiltErrorText = Brimeto.Notelib.NLSmartString.Empty;
      TiltAngleInRadians = GpsAPIWrapper.MISSING_VALUE;
      TiltErrorInMeters = GpsAPIWrapper.MISSING_VALUE;

      // With no tilt, all four values keep their empty and missing defaults.
      if (!Tilt.HasValue)
      {
        return;
      }

      TiltAngleInRadians = (double)Tilt;

      // A tilt without antenna height sets TiltAngleInRadians but leaves both texts empty and the
      // error missing. With a tilt of 0.01 rad and a height of 2.0 the error is about 0.0200,
      // shown to three decimals.
      if (dAntennaHeight.HasValue)
      {
        TiltErrorInMeters = Math.Sin(TiltAngleInRadians) * (double)dAntennaHeight;
      }
      else
      {
        return;
      }

      // Texts are built only when both tilt and height are known.
      TiltAngleText = RadToDecimalAngle(TiltAngleInRadians, true, true);

      TiltErrorText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Distance_L)
                        .ToString(TiltErrorInMeters, false, false, 3);
    }

    /// <summary>
    /// RadToDecimalAngle converts through the default angle display unit and formats with three or
    /// four decimals. 0.01 rad gives "0.573°" in degrees or "0.637" in gons, and a missing value
    /// gives "N/A".
    /// </summary>
    static public NLSmartString RadToDecimalAngle(double AngleInRad, bool ThreeDecimalPlaces, bool bAppendDegreeSign)
    {
      if (NLConstants.IsMissingValue(AngleInRad))
      {
        return NLSmartString.FromFixedText("N/A");
      }

      AngleUnits unit = Formatters.FormatX.DefaultAngleDisplayUnit;
      // Any unit other than DegDotDecimal is shown in gons, without a unit sign.
      double convValue = (unit == AngleUnits.DegDotDecimal) ? NLMath.RAD2DEG(AngleInRad) : NLMath.RAD2GON(AngleInRad);
      string sDegSign = (unit == AngleUnits.DegDotDecimal) ? "\u00B0" : "";
      string szFormat = "f4";

      if (ThreeDecimalPlaces)
      {
        szFormat = "f3";
      }
      if (bAppendDegreeSign)
      {
        return NLSmartString.FromFixedText(convValue.ToString(szFormat) + sDegSign);
      }
      return NLSmartString.FromFixedText(convValue.ToString(szFormat));
    }

    /// <summary>
    /// on this same thread, process the tilt data, raise an event, and return.
    /// </summary>
    /// <param name="TiltInfo"></param>
    public void NewTiltData(GSOF_GSOFTiltInfo TiltInfo, Nullable<double> antennaHeight, bool isStaticMeasurement)
    {
      int i;

      // These are stored before the calibration check because TiltCalibrated and Initialised read
      // AccelSensorStatus and EBubbleFlags from this same packet.
      this.UnreliableTilt = TiltInfo.Tilt;

      this.AccelSensorStatus =
        TiltInfo.AccelFlags;
      this.EBubbleFlags =
        TiltInfo.EBubbleFlags;

      // The calibrated branch updates the values and histories; the other branch clears the values
      // but leaves the histories as they are.
      if (this.TiltCalibrated())
      {
        this.LastTilt = TiltInfo.Tilt;

        this.TiltOld = false;
        this.Xacc = TiltInfo.AccelX;
        this.Yacc = TiltInfo.AccelY;
        this.LastTiltY = TiltInfo.TiltY;
        this.LastTiltX = TiltInfo.TiltX;

        // Shifts toward the end, dropping the oldest of the 15 entries, before the new distance
        // goes into index 0.
        i = MAX_COMP_TILT_HISTORY - 1;
        while (i > 0)
        {
          TiltDistHistory[i] = TiltDistHistory[i - 1];
          i--;
        }

        // The distance is the sine of the tilt times the antenna height, or null when either is
        // missing.
        if ((this.LastTilt != null))
        {
          if (antennaHeight != null)
          {
            TiltDistHistory[0] = Math.Sin(
                (double)(this.LastTilt)) *
                antennaHeight;
          }
          else
          {
            TiltDistHistory[0] = null;
          }
        }
        else
          TiltDistHistory[0] = null;

        // This must follow the distance update, because Plumb reads TiltDistHistory[0] just
        // written.
        for (i = 0; i < Convert.ToInt32(pointType.MAX_POINT_TYPES); i++)
        {
          pointType tt = (pointType)i;
          {
            {
              {
                for (int x = MAX_COMP_TILT_HISTORY - 1; x > 0; --x)
                {
                  this.TiltHistory[tt][x] =
                    this.TiltHistory[tt][x - 1];
                }

                // Plumb re-runs TiltCalibrated, which passes here because the flags have not
                // changed since the check above.
                this.TiltHistory[tt][0] = this.Plumb(
                    (pointType)i);
              }
            }
          }
        }

        // Only static measurements feed the residual sum.
        if (isStaticMeasurement)
        {
          SumVariance = SumVarianceN == 0 ? 0 : SumVariance + TiltInfo.Residual;
          SumVarianceN++;
        }

        GetTiltValueText(
          this.LastTilt,
          antennaHeight);
      }
      else
      {
        // The histories are not shifted here, so old entries stay and TiltOld stops BeenPlumb from
        // using them.
        this.LastTilt =
          null;
        this.TiltOld =
          true;
        this.Xacc = null;
        this.Yacc = null;
        this.LastTiltX =
          null;
        this.LastTiltY =
          null;
        TiltAngleText =
          NLSmartString.Empty;
        TiltAngleInRadians =
          GpsAPIWrapper.MISSING_VALUE;
        TiltErrorText =
          NLSmartString.Empty;
        TiltErrorInMeters =
          GpsAPIWrapper.MISSING_VALUE;
      }

      {
        // Raised for every packet, calibrated or not, with null tilts when calibration failed.
        if (this.NewTilt != null)
        {
          TiltEventData e = new TiltEventData(
            this.LastTiltX,
            this.LastTiltY,
            antennaHeight);

          this.NewTilt(e);
        }
      }
    }

    public event Action<TiltEventData> NewTilt;

    public event Action<TiltCompEventData> NewTiltComp;

    /// <summary>
    /// NewTiltCompPosition reads the flags of a compensated-position packet, updates the
    /// magnetic-interference and excess-motion state, and if the packet is valid copies its
    /// position and attitude data. It then raises NewTiltComp.
    /// </summary>
    public void NewTiltCompPosition(GSOF_GSOFTiltCompPosition compPos, Nullable<double> dAntennaHeight)
    {
      // Replaced before the validity check, so an invalid packet leaves both empty.
      this.TiltedApc = new NLLocation();
      this.TiltCompensationData = new AttitudeInfo_type();

      bool compError = (compPos.CompPositionFlags & GSOF_GSOFTiltCompPosition.Flags.RtkError) != 0;
      bool RtkError = compError;
      bool compassExcessMove = (compPos.CompPositionFlags & GSOF_GSOFTiltCompPosition.Flags.AccExcessMotion) != 0;
      // Magnetometer excess motion counts only when neither RTK error nor accelerometer excess
      // motion is set; three such packets with no valid packet between them latch the disturbance
      // flag.
      bool magExcessMove = (compassExcessMove || RtkError) ? false : (compPos.CompPositionFlags & GSOF_GSOFTiltCompPosition.Flags.MagExcessMotion) != 0;
      if (magExcessMove)
      {
        MagneticInterferenceCounter++;
        if (MagneticInterferenceCounter >= 3)
        {
          MagneticFieldDisturbance = true;
        }
      }

      if (compassExcessMove)
      {
        this.SetExcessCompMovement = true;
      }

      bool dataValid = false;
      // Static compensation also needs the E_Compass flag; both modes reject PosInvalid.
      if (bStaticCompensation)
        dataValid = compPos.CompPositionFlags.HasFlag(GSOF_GSOFTiltCompPosition.Flags.E_Compass) && !(compPos.CompPositionFlags.HasFlag(GSOF_GSOFTiltCompPosition.Flags.PosInvalid));
      else
        dataValid = !(compPos.CompPositionFlags.HasFlag(GSOF_GSOFTiltCompPosition.Flags.PosInvalid));

      // Returning here skips the counter reset and the event, so invalid packets raise no
      // NewTiltComp.
      if (!dataValid)
      {
        return;
      }

      MagneticInterferenceCounter = 0;
      this.TiltCompNotPossible = false;
      // ApcX, ApcY and ApcZ must hold values on a valid packet, since Value on a null one throws
      // InvalidOperationException.
      this.TiltedApc = new NLLocation(compPos.ApcX.Value, compPos.ApcY.Value, compPos.ApcZ.Value);
      this.TiltCompensationData.Attitude.Yaw = compPos.attitude.Yaw;
      this.TiltCompensationData.Attitude.Pitch = compPos.attitude.Pitch;
      this.TiltCompensationData.Attitude.Roll = compPos.attitude.Roll;
      // Standard deviations are square roots of the diagonal variances of the attitude covariance.
      this.TiltCompensationData.AttitudeStdDev.Yaw = Math.Sqrt(compPos.attitude_vcv.yaw_yaw);
      this.TiltCompensationData.AttitudeStdDev.Pitch = Math.Sqrt(compPos.attitude_vcv.pitch_pitch);
      this.TiltCompensationData.AttitudeStdDev.Roll = Math.Sqrt(compPos.attitude_vcv.roll_roll);
      this.TiltCompensationData.MagDirectionDisturbance = compPos.MagnetometerDirectionQuality;
      this.TiltCompensationData.MagStrengthDisturbance = compPos.MagnetometerStrengthQuality;
      this.ECEFgroundX = compPos.GroundX; // in Metres
      this.ECEFgroundY = compPos.GroundY;
      this.ECEFgroundZ = compPos.GroundZ;
      this.GPSweek = compPos.GPSweek;
      this.GPStime = compPos.GPStimeMsec;
      // Recomputed on every valid packet, replacing any value latched by the counter.
      this.MagneticFieldDisturbance = Math.Max(compPos.MagnetometerStrengthQuality, compPos.MagnetometerDirectionQuality) > MagneticDisturbanceStatlineThreashold ? true : false;

      // A small tilt distance clears the disturbance: a height of 2.0 and a tilt of 0.004 rad give
      // 0.008, below 0.01; a null height gives a null product and leaves the flag as it was.
      if (this.LastTilt != null)
      {
        Nullable<double> tilt = Math.Sin((double)this.LastTilt) * dAntennaHeight;

        if (tilt.HasValue && tilt < MagneticDisturbanceLevelEnough)
        {
          this.MagneticFieldDisturbance = false;
        }
      }

      // The event carries the tilt of the latest tilt packet, not the attitude from this packet.
      if (this.NewTiltComp != null)
      {
        TiltCompEventData e = new TiltCompEventData(this.LastTiltX, this.LastTiltY, dAntennaHeight);

        this.NewTiltComp(e);
      }
    }

    /// <summary>
    /// NewTiltSensorInfo copies the sensor statuses and progress, derives MaxAcceptableAge and
    /// SecondsSinceLastCal from the calibration time, and marks StatusValid.
    /// </summary>
    public void NewTiltSensorInfo(GnssCalibrationStatus SensorInfo, Nullable<DateTime> timeOfLastPos)
    {
      // When SensorInfo.Naked is true, no state changes at all.
      if (!SensorInfo.Naked)
      {
        this.AccelSensorStatus = SensorInfo.AccelCalibStatus;
        this.ProgressPercent = SensorInfo.ProgressPercent;
        this.GyroSensorStatus = SensorInfo.GyroCalibStatus;
        this.MagnetometerSensorStatus = SensorInfo.CompassCalibStatus;

        this.CalibrationTime = SensorInfo.GPSTime;

        // 0xffff and 0 both give a null limit; otherwise, for example, a calibration at 08:00 with
        // 24 hours gives 08:00 the next day.
        if (SensorInfo.CalibrationHours != 0xffff)
        {
          if (SensorInfo.CalibrationHours == 0 || !this.CalibrationTime.HasValue)
          {
            this.MaxAcceptableAge = null;
          }
          else
          {
            DateTime calTime = (DateTime)this.CalibrationTime;
            this.MaxAcceptableAge = calTime.AddHours((double)SensorInfo.CalibrationHours);
          }
        }
        else
        {
          this.MaxAcceptableAge = null; // no calibration data available
        }

        // The result is negative when the last position predates the calibration time.
        if (timeOfLastPos.HasValue && CalibrationTime.HasValue)
        {
          TimeSpan d = (DateTime)timeOfLastPos - (DateTime)CalibrationTime;
          this.SecondsSinceLastCal = d.TotalSeconds;
        }
        else
        {
          this.SecondsSinceLastCal = null;
        }

        this.StatusValid = true;
      }
    }

    /// <summary>
    /// Register a method for NewTiltINSData events.
    /// </summary>
    public event Action NewTiltINS;

    /// <summary>
    /// on this same thread, process the tilt data, raise an event, and return.
    /// </summary>
    /// <param name="insData"></param>
    public void NewTiltINSdata(GSOF_GSOFTiltINSdata insData)
    {
      // These overwrite the GPSweek and GPStime written by NewTiltCompPosition.
      this.insIMUstatus = insData.IMUalignmentStatus;
      this.insGPSquality = insData.GPSquality;
      this.GPSweek = insData.GPSweek;
      this.GPStime = insData.GPStimeMsec;

      {
        // Copying the delegate first means a handler removed after the null check cannot leave a
        // null to invoke.
        Action insTiltingEvent = this.NewTiltINS;
        if (insTiltingEvent != null)
        {
          insTiltingEvent();
        }
      }
    }

    /// <summary>
    /// Starts at the GPS epoch, below the year threshold used in eBubbleIsCalibrated, until
    /// GetEbubbleCalibrationStatus computes a real timeout.
    /// </summary>
    private DateTime _EbubbleCalibrationTimeout = new DateTime(1980, 1, 6, 0, 0, 0);

    private NLSmartString _EbubbleCalibrationStatusText = CalibrationStatusUnavailable;

    /// <summary>
    /// The fake check here uses IsFakeGPS, while TiltCalibrated and eBubbleIsCalibrated use
    /// IsFakeChinstrap. Every exit also sets the status text that GetEbubbleCalibrationStatusText
    /// returns.
    /// </summary>
    public eBubbleCalibrationStatus GetEbubbleCalibrationStatus()
    {
      if (GPSInterface.TheReceivers.IsFakeGPS)
      {
        this._EbubbleCalibrationStatusText = NLSmartString.FromFixedText("N/A");
        return eBubbleCalibrationStatus.Calibrated;
      }

      // -1 from the receiver interface means the age is unknown.
      int age = GPSInterface.TheReceivers.GetSecondsSinceLastEbubbleCal();
      if (age == -1)
      {
        this._EbubbleCalibrationStatusText = CalibrationStatusUnavailable;
        return eBubbleCalibrationStatus.DataNotAvailable;
      }

      // Ages below the minimum count are treated as not available rather than as a calibration
      // time.
      if (age < EarliestValidEbubbleCalibrationSeconds)
      {
        this._EbubbleCalibrationStatusText = CalibrationStatusUnavailable;
        return eBubbleCalibrationStatus.DataNotAvailable;
      }

      int calHrs = GPSInterface.TheReceivers.GetEbubbleCalibExpiry();
      if (calHrs == -1)
      {
        this._EbubbleCalibrationStatusText = CalibrationStatusUnavailable;
        return eBubbleCalibrationStatus.DataNotAvailable;
      }

      DateTime utcNow = System.DateTime.Now.ToUniversalTime();
      IDeviceData rawData;
      GPSInterface.TheReceivers.GetLastRawPosition(out rawData);

      if (rawData == null)
      {
        this._EbubbleCalibrationStatusText = CalibrationStatusUnavailable;
        return eBubbleCalibrationStatus.DataNotAvailable;
      }

      DateTime gpsTimeFromReceiver;
      // The receiver's GPS time is preferred; non-GPS data falls back to system UTC.
      if (rawData.GetDataType() == DeviceDataType.GPS)
      {
        GpsDeviceData gpsData = (GpsDeviceData)rawData;
        if (!gpsData.GPSData.m_bValidData)
        {
          this._EbubbleCalibrationStatusText = CalibrationStatusUnavailable;
          return eBubbleCalibrationStatus.DataNotAvailable;
        }

        gpsTimeFromReceiver = GPSInterface.TheReceivers.ConvertGPStimetoUTC(gpsData.GPSData.m_iGpsWeek, gpsData.GPSData.m_lGpsTime);
      }
      else
      {
        gpsTimeFromReceiver = utcNow;
      }

      // The age counts seconds from the GPS epoch, so the calibration time is the epoch plus the
      // age and the timeout adds the allowed hours.
      DateTime baseTime = new System.DateTime(1980, 1, 6, 0, 0, 0);
      DateTime calTime = baseTime.AddSeconds(age);
      this._EbubbleCalibrationTimeout = calTime.AddHours(calHrs);

      // For example, 1 day 3 hours 20 minutes remaining yields the texts "1", "3" and "20".
      TimeSpan ts = this._EbubbleCalibrationTimeout - gpsTimeFromReceiver;

      // Exactly zero remaining still counts as calibrated.
      if (ts < System.TimeSpan.FromMinutes(0.0))
      {
        this._EbubbleCalibrationStatusText = Brimeto.TELMELIX.Resources.SCS900Strings.Value_Expired;
        return eBubbleCalibrationStatus.CalibrationExpired;
      }

      int days = ts.Days;
      NLSmartString daysText = NLSmartString.FromFixedText(days.ToString());
      int hours = ts.Hours;
      NLSmartString hoursText = NLSmartString.FromFixedText(hours.ToString());
      int minutes = ts.Minutes;
      NLSmartString minutesText = NLSmartString.FromFixedText(minutes.ToString());

      this._EbubbleCalibrationStatusText = SCS900Strings.Info_DaysHoursMinutesFormat(daysText, hoursText, minutesText);
      return eBubbleCalibrationStatus.Calibrated;
    }

    /// <summary>
    /// Each call re-runs the full status query so that the text is current.
    /// </summary>
    public NLSmartString GetEbubbleCalibrationStatusText()
    {
      GetEbubbleCalibrationStatus();
      return this._EbubbleCalibrationStatusText;
    }

    /// <summary>
    /// if the eBubble Calibration has expired it displays the tilt bubble status for 
    /// topo point and stake point tilt indication 
    /// </summary>
    public bool IsEbubbleCalibrationExpired()
    {
      // Updates the shared static flag that TiltCalibrated reads afterwards.
      eBubbleCalibrationExpired = GetEbubbleCalibrationStatus() == eBubbleCalibrationStatus.CalibrationExpired;
      return eBubbleCalibrationExpired;
    }
  }
}
