// Stand-in for the host application's position data model (Brimeto.TELMELIX.Framework.Position).
// Written from the driver's calls; not the host's own code.
using System;
using System.Collections.Generic;
using Brimeto.Notelib;

namespace Brimeto.TELMELIX.Framework.Position
{
    /// <summary>
    /// Solution types. The driver casts the receiver library's solution type (GpsAPIWrapper.rtkSolutionType,
    /// ordinals 0-19) straight into this enum and uses the ordinals 20 (RTX), 21 (xFill) and 22 (RTX in a
    /// land-use-only area) of its own; so where a name means one of those, it has that ordinal. The names
    /// of GPSInterface.RoverAntenna take the ordinal whose meaning matches the precision GetPrecisionType gives them.
    /// Names without a counterpart get ordinals from 23 on.
    /// </summary>
    public enum rtkSolutionType
    {
        rtkSOLUTIONINDECODEABLE = 0,                // rtkSolutionUnknown
        rtkFLOAT = 2,                               // rtkSolutionAutonomous (precision: single point)
        NetRTKDgps = 3,                             // rtkSolutionCode
        FloatSolution = 4,                          // rtkSolutionFloat
        rtkFLOATNORM = 4,
        rtk_solution_type_L1_Float = 4,
        rtk_solution_type_Narrow_Lane_Float = 4,
        FixedSolution = 5,                          // rtkSolutionFixed
        rtk_solution_type_Narrow_Lane_Fixed = 5,
        NetRTKfloat = 10,                           // rtkSolutionWideAreaFloat
        NetRTKfixed = 11,                           // rtkSolutionWideAreaFix
        eWAAS = 14,                                 // rtkSolutionWAASFixed, the WAAS solution of GpsWaasStatusTask
        rtkFLOATPOSNEW = 14,                        // (precision: SBAS)
        rtkOMNISTARHPEXCELLENT = 15,                // rtkSolutionOmnistarFixed
        rtkFIXED = 16,                              // rtkSolutionRTCMDGPSFixed (precision: DGPS)
        rtkRTXFIXED = 20,                           // the driver's RTX solution (RTX datum shift applies)
        RTK_SOLN_RTX = 22,                          // the driver's RTX in a land-use-only (wet) area
        NetRTKDoubleDifFixed = 23,
        NetRTKIfOrLocalDiff,
        NetRTKWideLaneFloat,
        NetRTKIonoFree,
        NetRTKicon,
        NetRTKMinConstraint,
        rtkCOAST,
        rtkDEGENERATED,
        rtkDONORM,
        rtkFLOATPOSNBY,
        rtkFLOATPOSMOV,
        rtkFLOATPOSMOVMEM,
        rtkOMNISTARHPDEGEN,
        rtkOMNISTARXP2,
        rtkDONORESTARTLL,
        rtkDONORESTARTL,
        rtkFLOATRESTARTL,
        rtkRTXFLOAT,
        rtkRTXRESTART
    }

    /// <summary>
    /// Precision types. The jobPrecision* names (one switch in GPSInterface.CorrectionStream) are distinct; the short
    /// names that GetPrecisionType returns equal the jobPrecision* name of the same precision, so that
    /// GetPrecisionTypeName names them; the SBAS systems of GetWAASModeType stay apart.
    /// </summary>
    public enum jobPrecisionType
    {
        jobPrecisionNone,
        jobPrecisionInvalid,
        jobPrecisionAutonomous,
        jobPrecisionSBAS,
        jobPrecisionDGPS,
        jobPrecisionRTCM,
        jobPrecisionBEACON,
        jobPrecisionFloatRTK,
        jobPrecisionRTK,
        jobPrecisionRTKInitializing,
        jobPrecisionIBSS,
        jobPrecisionOmniSTAR_HP,
        jobPrecisionXFillSBAS,
        jobPrecisionDSNP,
        jobPrecisionATOB,
        jobPrecisionMBGPS,
        jobPrecisionDngNetwork,
        jobPrecisionCMRInput,
        jobPrecisionCMRPlusInput,
        jobPrecisionRTCMVRSInput,
        jobPrecisionRTCM2_3Input,
        jobPrecisionRTCM3_1Input,
        jobPrecisionRTKBaseSideMeasurement,
        jobPrecisionP2P,
        jobPrecisionG4H,
        jobPrecisionG4HBooster,
        Unknown = jobPrecisionInvalid,
        SinglePoint = jobPrecisionAutonomous,
        SBAS = jobPrecisionSBAS,
        DGPS = jobPrecisionDGPS,
        NormalFloat = jobPrecisionFloatRTK,
        OmniHP = jobPrecisionOmniSTAR_HP,
        Coast = 26,
        Degraded,
        DonorRestart,
        Indecodeable,
        OmniXP,
        RTXFloat,
        WAAS,
        EGNOS,
        MSAS,
        GAGAN
    }

    // GPSCorrectionTypes: the correction method, persisted as an int in ConnectGPSArgs.LastCorrectionMethod
    // (rover), LastBaseCorrectionMethod (base) and LastCorrectionType, and compared with raw numbers.
    // Each value is one correction source; every spelling of that source has its value.
    //  - Base (BaseCorrectionTask.Is*Selected): 0 internal radio, 1 cable, 2 Bluetooth, 3 IBSS, 5 third-party
    //    radio, 8 WLAN, 11 GeoRadio; the combo's spellings follow from its labels and from the connect command.
    //  - Rover: 5 third-party radio and 12 controller's radio (WaitForCorrectionsTask, RadioBaudRateTask),
    //    0 internal radio (autoscan buttons), 10 RTX (ReceiverSetupWorkflow LandUseCheckCorrectionType),
    //    9 Beacon (IsNine*), 14 Autonomous (IsFourteenMethod). Autonomous leads to GpsConnectTask, whose
    //    choice becomes the correction type when the method is "base anywhere": 14 is base anywhere (Basemark).
    //    TCC mobile connects to an IBSS base: 3. VRS 4, SBAS 13, OmniSTAR 15: free numbers.
    //  - GpsConnectTask: GPS_None is the internal radio (0), GPS_WiFi the WLAN (8).
    //  - CorrectionTypeChecks.IsCorrectionTypeN compares gct* with N: gctNone 0 .. gctSBAS 8. Its radio checks
    //    (None, Beacon, RTK = internal, cable, Bluetooth radio) agree with 0, 1, 2.
    //  - GPSInterface.WiFi (TurnOffUnusedDevices, called with the rover method): None, L1 and SBAS as their gct*
    //    namesakes; RTCM is the beacon's format (9), RTCM_3_CMR the VRS stream (4), RTX 10, WAAS the SBAS
    //    method (13); the other formats name no source and have their own numbers.
    //  Values are distinct within each switch (GpsCorrectionTypeNameFormatter, BaseCorrectionTask, GPSInterface.WiFi)
    //  and within each combo (rover and base correction methods).
    public enum GPSCorrectionTypes
    {
        Internal = 0,
        InternalRadio = 0,
        GPS_None = 0,
        gctNone = 0,
        None = 0,
        Wired = 1,
        Wire = 1,
        Cable = 1,
        gctBeacon = 1,
        Bluetooth = 2,
        BlueTooth = 2,
        gctRTK = 2,
        IBSS = 3,
        IBSSHead = 3,
        Tccmobile = 3,
        gctRTKNetwork = 3,
        Vrs = 4,
        RTKCorrectionVRS = 4,
        RTCM_3_CMR = 4,
        gct3G = 4,
        SpecialRadio = 5,
        IP = 5,
        ThirdPartyRadio = 5,
        gctL1 = 5,
        L1 = 5,
        gctL1Network = 6,
        gctUnknown = 7,
        WiFi = 8,
        WLAN = 8,
        NetworkRTKiWLAN = 8,
        GPS_WiFi = 8,
        gctSBAS = 8,
        SBAS = 8,
        Beacon = 9,
        RTCM = 9,
        RTXandxFill = 10,
        RTX = 10,
        GeoRadio = 11,
        Geoexplorer = 11,
        ControllerRadio = 12,
        ControllersRadio = 12,
        Sbas = 13,
        WAAS = 13,
        Autonomous = 14,
        Basemark = 14,
        Omnistar = 15,
        RTKCorrectionStatic = 16,
        VRSNow = 17,
        SmartStation = 18,
        GNOEM = 19,
        CMR = 20,
        CMR_Plus = 21,
        PRO_CMR = 22,
        L1_RTK = 23
    }

    /// <summary>
    /// Antenna types, persisted in ConnectGPSArgs.LastAntennaType/LastBaseAntennaType. All distinct; the
    /// antennas GetAntennaName names come first, so that their combo index is their value.
    /// </summary>
    public enum SUPPORTEDANTENNAS
    {
        ANT_2700LGG,
        ANT_2700LK,
        ANT_2700LS,
        ANT_4000ST,
        ANT_4000ST_GBB,
        ANT_5800GRE3MMGG,
        ANT_5800MGPSAdvSLASA,
        ANT_5800MGPSStdSLASA,
        ANT_GPS800LGG,
        ANT_GPS800LK,
        ANT_GPS800LS,
        ANT_GPS900LGG,
        ANT_GPS900LK,
        ANT_GPS900LS,
        ANT_R6_INTEGRATED,
        ANT_RECEIVER9,
        ANT_SPSX85_INTEGRATED,
        AT_SURVEYPRO_L2,
        AT_SURVEYPRO_GEODETIC2,
        AT_SIGMA_L2,
        AT_SIGMA_XL2,
        AT_ZEPHYR_XL2,
        HIPER,
        EXTERNAL_HELICAL_UHF,
        BluetoothHemisphereA220,
        Brimeto900MHzOneWatt,
        CompassROX2_10,
        CrescentA100,
        CrescentA200,
        DopplerNavCore,
        GeneoBluetooth,
        HV902Bluetooth,
        HydrographicSurvey900MHzDownlink,
        LD1Bluetooth,
        LegacyCompassMark5_10,
        NovatelPDLHemisphere,
        R6Internal915MHz,
        ROX1Aerial900MHz,
        ROX1Terrestrial900MHz,
        ROX2Bluetooth
    }

    /// <summary>
    /// Where the antenna height is measured to. MM_STATIC is MEASURE_TO_PLATE: the static settings pass
    /// MM_STATIC, and SetRoverAntennaHeight applies the static method and slope height under MEASURE_TO_PLATE.
    /// </summary>
    public enum MEASUREMODE
    {
        MEASURED_ARP,
        MeasuredToAPC,
        MEASURE_TO_SLOPE,
        MEASURE_TO_LINING,
        MEASURE_TO_PLATE,
        MM_STATIC = MEASURE_TO_PLATE,
        AutomaticDynamic
    }

    /// <summary>Kinds of device data. Every GPS spelling is one value (the driver's (DeviceDataType)0).</summary>
    public enum DeviceDataType
    {
        GPS = 0,
        Gps = GPS,
        GPSDevice = GPS,
        GPS_DEVICE_DATA_TYPE = GPS,
        DDT_GPSDATA = GPS,
        POSITIONTYPE_ECEF
    }

    /// <summary>A position source (the driver's GPSInterface).</summary>
    public interface IPositionInterface
    {
    }

    public interface IDeviceData
    {
        DeviceDataType GetDataType();
    }

    public interface IPosition
    {
        NLLocation Location { get; }

        IDeviceData GetDeviceData(DeviceDataType type);
    }

    /// <summary>What a position and a status report share: solution, precisions, DOPs, sigmas, satellites, time.</summary>
    public abstract class gpsSolutionData
    {
        public bool m_bValidData;
        public rtkSolutionType SolutionType;
        public double m_dHRms;
        public double m_dVRms;
        public double m_dHdop;
        public double m_dVdop;
        public double m_dPdop;
        public float m_fSigmaN;
        public float m_fSigmaE;
        public float m_fSigmaU;
        public int m_iNumSatLock;
        public int m_iNumSatAvail;
        public int m_lGpsTime;
        public int m_iGpsWeek;
        public int m_iUTCOffset;

        public void SetSolutionType(rtkSolutionType solutionType)
        {
            SolutionType = solutionType;
        }

        public void SetPrecisions(double hRms, double vRms)
        {
            m_dHRms = hRms;
            m_dVRms = vRms;
        }

        public void SetDopValues(double hdop, double vdop, double pdop)
        {
            m_dHdop = hdop;
            m_dVdop = vdop;
            m_dPdop = pdop;
        }

        public void SetSigmaValues(float sigmaN, float sigmaE, float sigmaU)
        {
            m_fSigmaN = sigmaN;
            m_fSigmaE = sigmaE;
            m_fSigmaU = sigmaU;
        }

        public void SetSatInfo(int numSatLock, int numSatAvail)
        {
            m_iNumSatLock = numSatLock;
            m_iNumSatAvail = numSatAvail;
        }
    }

    /// <summary>A position fix: latitude and longitude in radians, height in metres.</summary>
    public class gpsData : gpsSolutionData
    {
        public double m_dLat;
        public double m_dLng;
        public double m_dHt;
        public double m_dEcefX;
        public double m_dEcefY;
        public double m_dEcefZ;
        public int m_iNumSatsUsedInPos;
        public uint m_dwTickCount;
        public double m_dBaseAntennaHeight;
        public double m_dHeading;
        public double m_dSpeed;
        public int m_iElevationCutoff;
        /// <summary>The receiver library's quality indicator (GpsAPIWrapper.rtkQualityIndicator).</summary>
        public Enum eQuality;
        public int iReceiverOperationMode;
        public int iOmnistarOperationMode;

        public void SetSatInfo(int numSatLock, int numSatAvail, int numSatsUsedInPos)
        {
            SetSatInfo(numSatLock, numSatAvail);
            m_iNumSatsUsedInPos = numSatsUsedInPos;
        }

        public void SetGpsTime(int gpsTime, int gpsWeek, int utcOffset, uint tickCount)
        {
            m_lGpsTime = gpsTime;
            m_iGpsWeek = gpsWeek;
            m_iUTCOffset = utcOffset;
            m_dwTickCount = tickCount;
        }

        public void SetBaseAntHt(double height)
        {
            m_dBaseAntennaHeight = height;
        }

        public void SetHeadingSpeed(double heading, double speed, int elevationCutoff)
        {
            m_dHeading = heading;
            m_dSpeed = speed;
            m_iElevationCutoff = elevationCutoff;
        }

        public void SetEcefValues(double x, double y, double z)
        {
            m_dEcefX = x;
            m_dEcefY = y;
            m_dEcefZ = z;
        }
    }

    /// <summary>A fix as the receiver reports it. Made with coordinates it is a valid fix; made empty, an invalid one.</summary>
    public class gpsRawData : gpsData
    {
        public gpsRawData()
        {
        }

        public gpsRawData(double latitude, double longitude, double height)
        {
            m_dLat = latitude;
            m_dLng = longitude;
            m_dHt = height;
            m_bValidData = true;
        }
    }

    /// <summary>The receiver's status report.</summary>
    public class gpsRtkStatusData : gpsSolutionData
    {
        public int m_iBattery;
        public int m_iReception;
        public double m_dSignalLatency;
        public double m_dFreeMemoryInDecHrs;
        public bool m_iPortStatus;
        /// <summary>The receiver library's receiver mode (GpsAPIWrapper.rtkReceiverMode).</summary>
        public Enum m_receiverMode;
    }

    public class gpsSvInfo
    {
        public int m_iPrn;
        /// <summary>The receiver library's satellite system (GpsAPIWrapper.SV_SYSTEM) as its ordinal.</summary>
        public int m_iSvType;
        public double m_dAzimuth;
        public double m_dElevation;
        public double m_dSnr;
        public bool m_bUsedInPos;
        public bool m_bUsedInFix;
        public bool m_bHealthy;

        public void SetPrn(int prn, Enum svType)
        {
            m_iPrn = prn;
            m_iSvType = Convert.ToInt32(svType);
        }

        public void SetSvInfo(double azimuth, double elevation, double snr, bool usedInPos, bool usedInFix, bool healthy)
        {
            m_dAzimuth = azimuth;
            m_dElevation = elevation;
            m_dSnr = snr;
            m_bUsedInPos = usedInPos;
            m_bUsedInFix = usedInFix;
            m_bHealthy = healthy;
        }
    }

    /// <summary>The satellites in view.</summary>
    public class gpsSvOutputData
    {
        public readonly List<gpsSvInfo> m_svList = new List<gpsSvInfo>();
        public bool m_bValidData;
        public int m_iNumSatsLocked;
        public int m_iNumSatsAvail;
        public int m_iNumSatsUsedInPos;

        public void SetNumOfSats(int numSatsLocked, int numSatsAvail, int numSatsUsedInPos)
        {
            m_iNumSatsLocked = numSatsLocked;
            m_iNumSatsAvail = numSatsAvail;
            m_iNumSatsUsedInPos = numSatsUsedInPos;
        }

        public void AddSvInfo(gpsSvInfo info)
        {
            m_svList.Add(info);
        }
    }

    /// <summary>GPS device data; it carries both the geodetic and the ECEF position.</summary>
    public class GpsDeviceData : IDeviceData
    {
        public GpsDeviceData(gpsRawData data)
        {
            GPSData = data;
        }

        public gpsData GPSData { get; }

        public DeviceDataType GetDataType() => DeviceDataType.GPS;
    }

    /// <summary>A position: its plane location and the device data it came from.</summary>
    public class PositionData : IPosition
    {
        private readonly GpsDeviceData m_deviceData;

        public PositionData(GpsDeviceData deviceData, NLLocation location)
        {
            m_deviceData = deviceData;
            Location = location;
        }

        public NLLocation Location { get; private set; }

        /// <summary>The GPS device data serves both the GPS and the ECEF kind.</summary>
        public IDeviceData GetDeviceData(DeviceDataType type) => m_deviceData;

        public void Invalidate()
        {
            Location = NLLocation.GetInvalidLoc();
            m_deviceData.GPSData.m_bValidData = false;
        }
    }

    public class PositionUpdateEventArg : EventArgs
    {
        public PositionUpdateEventArg(IPosition data, IPosition lastData, NLLocation newLoc)
        {
            Data = data;
            LastData = lastData;
            NewLoc = newLoc;
        }

        public IPosition Data { get; }
        public IPosition LastData { get; }
        public NLLocation NewLoc { get; }
    }

    public class StatusUpdateEventArg : EventArgs
    {
        public StatusUpdateEventArg(gpsRtkStatusData data, gpsRtkStatusData lastData)
        {
            Data = data;
            LastData = lastData;
        }

        public gpsRtkStatusData Data { get; }
        public gpsRtkStatusData LastData { get; }
    }

    public class SatInfoUpdateEventArg : EventArgs
    {
        public SatInfoUpdateEventArg(gpsSvOutputData data, gpsSvOutputData lastData)
        {
            Data = data;
            LastData = lastData;
        }

        public gpsSvOutputData Data { get; }
        public gpsSvOutputData LastData { get; }
    }

    /// <summary>A calendar date as the receiver library reports it.</summary>
    public struct SYSTEMTIME
    {
        public short Year;
        public short Month;
        public short Day;

        public DateTime DateTime() => new DateTime(Year, Month, Day);
    }

    /// <summary>A geodetic location (radians, metres); a value, so copies are independent.</summary>
    public struct GeodeticLocation
    {
        public double m_dLatitude;
        public double m_dLongitude;
        public double m_dHeight;

        public GeodeticLocation(double latitude, double longitude, double height)
        {
            m_dLatitude = latitude;
            m_dLongitude = longitude;
            m_dHeight = height;
        }

        public void SetGeoLocation(double latitude, double longitude, double height)
        {
            this = new GeodeticLocation(latitude, longitude, height);
        }

        /// <summary>All three values present: neither NaN nor the driver's missing value (-9.99e27).</summary>
        public bool IsValid3D() => IsPresent(m_dLatitude) && IsPresent(m_dLongitude) && IsPresent(m_dHeight);

        private static bool IsPresent(double value) => !double.IsNaN(value) && Math.Abs(value) < 1e27;
    }

    /// <summary>Standard deviations north, east and up (metres).</summary>
    public struct CVariance
    {
        public double m_dSigmaN;
        public double m_dSigmaE;
        public double m_dSigmaU;

        public void SetVariances(double sigmaN, double sigmaE, double sigmaU)
        {
            m_dSigmaN = sigmaN;
            m_dSigmaE = sigmaE;
            m_dSigmaU = sigmaU;
        }
    }
}
