/*
 * Declares the managed side of the native library ConstGpsLib.dll: enums and sequential-layout
 * structs that copy its C types field for field, delegate types for callbacks it invokes, and
 * P/Invoke entry points for receivers, connections, radios, phones, NTRIP, Wi-Fi, Bluetooth and
 * tilt sensors. Calls that create or connect, such as rtkConnectToReceiver, rtkCreateComConnection
 * or rtkConnectToRadio, return IntPtr handles, and later calls take those handles as their first
 * argument. Structs are copied across the boundary by the marshaler, so the order of their fields,
 * their widths and their fixed string and array sizes must match the native definitions exactly. A
 * few managed helpers at the end turn SYSTEMTIME results into DateTime values, treating a zero
 * year as no date. Another maps antenna measure-to labels to translated strings through a static
 * dictionary that is built on first use and then shared.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources;

namespace Brimeto.TELMELIX.Driver.GPS
{
	/// <summary>
	/// Holds only nested types, constants and static members, so callers reach everything through
	/// the class name and never need an instance.
	/// </summary>
	public class GpsAPIWrapper
	{

		/// <summary>
		/// Members take the default zero-based values 0, 1 and 2 in declaration order.
		/// </summary>
		public enum eControlPointMode
		{

			eControlCollection,

			eRemoteElevation,

			eManualLocalization,
		}

		/// <summary>
		/// Passed to rtkDoesReceiverSupportOption, which receives it as its int position, 0 for
		/// rtkReceiverSupportsBluetooth up to 21 for rtkReceiverSupportsDynamicTiltCompensation.
		/// Inserting or reordering members would shift every later value and ask the native side
		/// about the wrong option.
		/// </summary>
		public enum rtkReceiverOption
		{

			rtkReceiverSupportsBluetooth,

			rtkReceiverSupportsVRS,

			rtkReceiverSupportsCMRInput,

			rtkReceiverSupportsCMROutput,

			rtkReceiverSupportsForceFloat,

			rtkReceiverSupportsLocationRTKMode1,

			rtkReceiverSupportsLocationRTKMode2,

			rtkReceiverSupportsRTCM30,

			rtkReceiverSupportsDataLogging,

			rtkReceiverMemoryInstalled,

			rtkReceiverSupportsCMRxInput,

			rtkReceiverSupportsCMRxOutput,

			rtkReceiverDisabledL2Output,

			rtkReceiverSupportsRTCMInput,

			rtkReceiverSupportsRTCMOutput,

			rtkReceiverSupportsWifi,

			rtkReceiverSupportsRtxAndxFill,

			rtkReceiverHasValidRtxSubscription,

			rtkReceiverHasValidXFillSubscription,

			rtkReceiverHasValidRtxRAMSubscription,

			rtkReceiverSupportsElectronicBubble,

			rtkReceiverSupportsDynamicTiltCompensation,
		}

		/// <summary>
		/// Fifteen members numbered 0 to 14 by position; as with the other enums here, any value
		/// that crosses to native code depends on this order staying fixed.
		/// </summary>
		public enum rtkReceiverCaps
		{

			iRTKPARITYISUSERDEFINEABLE,

			iRTKBATTERYAVAILABLE,

			iRTKPOSITIONDATAINCLUDESDOP,

			iRTKREMEMBERSEVENTS,

			iRTKREMEMBERSEVENTSCOUNTSUP,

			iRTKMAXRECORDINGEPOCHS,

			iRTKSETRECEIVERMODE,

			iRTKSUPPORTSPOSTPROCESSING,

			iRTKSUPPORTSSATINFO,

			iRTKSUPPORTSSVHEALTH,

			iRTKSUPPORTSKALMAN,

			iRTKANTENNANOTCH,

			iRTKSUPPORTSINIT,

			iRTKALWAYSPOSTPROCESSINSTATIC,

			iRTKBLUETOOTHPORTNUMBER,
		}

		/// <summary>
		/// The eDeviceType argument of rtkGetFirstReceiverConnection; rtkExternalBrimetoRadio is 0
		/// and rtkCellPhone is 3.
		/// </summary>
		public enum rtkReceiverConnectedDevice
		{

			rtkExternalBrimetoRadio,

			rtkExternalThirdPartyRadio,

			rtkExternalRadio,

			rtkCellPhone,
		}
		
		/// <summary>
		/// Stored in RTK_RADIOINFO.eRadioSpeed as a 4-byte int: 0, 1 or 2.
		/// </summary>
		public enum rtkRadioSpeed
		{

			rtk450MHz,

			rtk900MHz,

			rtk2400MHz,
		}

		/// <summary>
		/// Appears as eQuality in the position and status structs; rtkQualityUnknown is 0, so a
		/// zero-filled struct reads as unknown quality.
		/// </summary>
		public enum rtkQualityIndicator
		{

			rtkQualityUnknown,

			rtkQualityImproving,

			rtkQualityNotImproving,

			rtkQualityStable,
		}

		/// <summary>
		/// Values are declaration positions only, 0 for rtkSolutionUnknown to 19 for
		/// rtkSolutionBeacon. Nothing here orders them by accuracy, so test for specific members
		/// rather than numeric ranges.
		/// </summary>
		public enum rtkSolutionType
		{

			rtkSolutionUnknown,

			rtkSolutionNone,

			rtkSolutionAutonomous,

			rtkSolutionCode,

			rtkSolutionFloat,

			rtkSolutionFixed,

			rtkSolutionUserInput,

			rtkSolutionCopiedPoint,

			rtkSolutionRtcmCode,

			rtkSolutionWass,

			rtkSolutionWideAreaFloat,

			rtkSolutionWideAreaFix,

			rtkSolutionWideLaneFix,

			rtkSolutionOutOfRtkRange,

			rtkSolutionWAASFixed,

			rtkSolutionOmnistarFixed,

			rtkSolutionRTCMDGPSFixed,

			rtkSolutionRTKLocation,

			rtkSolutionOmnistarVBS,

			rtkSolutionBeacon,
		}

		/// <summary>
		/// Returned by rtkGetReceiverMode and carried as eMode in both status structs;
		/// modeUndefined is 0 and modePostProcess is 5.
		/// </summary>
		public enum rtkReceiverMode
		{

			modeUndefined,

			modeBase,

			modeRover,

			modeOff,

			modeNMEA,

			modePostProcess,
		}

		/// <summary>
		/// Used as the ref errorCode of rtkConnectToReceiver, the return of rtkGetLastError and the
		/// eErrorCode field of RTK_ANTENNAINFO. rtkErrorNoError is 0, so a freshly declared
		/// variable or a zero-filled struct already reads as no error before the native side writes
		/// anything.
		/// </summary>
		public enum rtkReceiverError
		{

			rtkErrorNoError,

			rtkError,

			rtkErrorRtcmNotSupported,

			rtkErrorBeQuiet,

			rtkErrorFirmwareNoGood,

			rtkErrorNotEnoughSV,

			rtkErrorRetry,

			rtkErrorParser,

			rtkErrorQuery,

			rtkErrorBaseLine,

			rtkErrorRoverGet,

			rtkErrorMemory,

			rtkErrorNoRtk,

			rtkErrorEnableSv,

			rtkErrorDisableSv,

			rtkErrorSvNotAllowed,

			rtkErrorAntSlantRadius,

			rtkErrorAntNoRadius,

			rtkErrorAntNoMeasured,

			rtkErrorAntNoOffset,

			rtkErrorAntBadValues,

			rtkErrorNoDataLoggingOption,

			rtkErrorCanNotSetChannel,

			rtkErrorDaisyChainOff,

			rtkErrorDaisyChainOn,

			rtkErrorSetPort,

			rtkErrorRadioOnline,

			rtkErrorRadioOffline,

			rtkErrorRadioSet,

			rtkErrorNotOpenRadioComm,

			rtkErrorCanNotGetRadioSettings,

			rtkErrorNoSerialNumber,

			rtkErrorSaveSettings,

			rtkErrorPostProcessingFileWrite,

			rtkErrorBreakFail,

			rtkErrorNoInternalRadio,

			rtkErrorMotionControl,

			rtkErrorStartSurvey,

			rtkErrorSetAntenna,

			rtkErrorNoSetInternalModem,

			rtkModelNotSupported,

			rtkErrorCanNotSetMode,

			rtkErrorRTCM23,

			rtkBrimeto5700NoAnt,

			rtkBaseVRSNotAllowed,

			rtkModemCommandFailed,

			rtkFailedToConnect,

			rtkCheckIPAddress,

			rtkTooManyRings,

			rtkNoDialtone,

			rtkLineIsBusy,

			rtkNoAnswer,

			rtkErrorCanNotSetNetworkNumber,

			rtkErrorDataCollectorBitSet,

			rtkErrorSetCommsGetNacked,

			rtkErrorCmrOutputDisabled,

			rtkErrorBadHandle,

			rtkErrorRTCM30,
		}

		/// <summary>
		/// Only the first member is pinned to -1; the rest count up from 0, so rtkBrimeto5700 is 2
		/// and rtkBrimetoZXG15d is 52. rtkGetReceiverModel returns a plain int, and casting any
		/// other number to this enum succeeds without error but matches no member, which
		/// Enum.IsDefined can detect.
		/// </summary>
		public enum BrimetoModel
		{

			rtkBrimetoUnknownModel = -1,

			rtkBrimeto4700,

			rtkBrimeto4800,

			rtkBrimeto5700,

			rtkBrimeto5800,

			rtkBrimetoMS750,

			rtkBrimetoR7,

			rtkBrimetoR8,

			rtkBrimetoSPS770,

			rtkBrimetoSPS780,

			rtkBrimetoSPS750,

			rtkBrimetoSPS850,

			rtkBrimetoSPS880,

			rtkBrimetoSPS550,

			rtkBrimetoR8Model2,

			rtkBrimetoSPS751,

			rtkBrimetoSPS851,

			rtkBrimetoSPS551,

			rtkBrimetoSPS781,

			rtkBrimetoSPS881,

			rtkBrimetoSPS651,

			rtkBrimetoR7GNSS,

			rtkBrimeto5800II,

			rtkBrimeto5700II,

			rtkBrimetoSPS882,

			rtkBrimetoR8GNSS,

			rtkBrimetoR6,

			rtkBrimetoSPS852,

			rtkBrimetoSPS985,

			rtkBrimetoSPS855,

			rtkBrimetoR6_2,

			rtkBrimetoR6_3,

			rtkBrimetoSPS550H,

			rtkBrimetoSPS551H,

			rtkBrimetoSPS552H,

			rtkBrimetoSPS555H,
			
			rtkBrimetoSPS985L,

			rtkBrimetoR10,

			rtkBrimetoR6_4,

			rtkBrimetoR8_4,

			rtkBrimetoSPS356,

			rtkBrimetoSPS456,

			rtkBrimetoSPS556H,

			rtkBrimetoSPS585,

			rtkBrimetoSPS351,

			rtkBrimetoR4_3,

			rtkBrimetoR8s,

			rtkBrimetoSPS986,
			
			rtkBrimetoR9s,

			rtkBrimetoNetR9,

			rtkBrimetoNetR9Geo,

			rtkBrimetoNetR9TiM,

			rtkBrimetoSPS361,

			rtkBrimetoZXG15d,
		}

		/// <summary>
		/// Crosses to native code in rtkSetCorrectionsType, rtkGetCorrectionsType,
		/// rtkSetBaseOutgoingCorrectionStream, RTK_STREAMINFO and RTK_BASEINPUTDATA_NEW.
		/// rtkUnknownStreamType is 0, which is also what RTK_STREAMTYPE.RTK_NETWORK_INFO stands
		/// for.
		/// </summary>
		public enum rtkStreamTypes
		{

			rtkUnknownStreamType,

			rtkCMR,

			rtkCMRPlus,

			rtkRTCM20,

			rtkRTCM21,

			rtkRTCM22,

			rtkRTCM23,

			rtkRTCM30,

			rtkCMRx,

			rtkCMRx4201,
		}

		/// <summary>
		/// Source-table entry kinds found in the stream type of RTK_STREAMINFO.
		/// </summary>
		public static class RTK_STREAMTYPE
		{
			/// <summary>
			/// A network information entry: it names no correction format.
			/// </summary>
			public const rtkStreamTypes RTK_NETWORK_INFO = rtkStreamTypes.rtkUnknownStreamType;
		}

		public enum rtkWAASMode
		{

			/// <summary>
			/// Written through the ref peMode of rtkGetWAASMode; modeWAAS is 0 and modeGAGAN is 3.
			/// </summary>
			modeWAAS,

			modeEGNOS,

			modeMSAS,

			modeGAGAN,
		}

		public enum OMNISTARSTATUS
		{

			/// <summary>
			/// eStatus of RTK_OMNISTARINFO, numbered 0 (osOff) to 7 (osFullyTracking).
			/// </summary>
			osOff,

			osTestMode_Init,

			osTestMode_Running,

			osSearching_Init,

			osSearching_Running,

			osTracking,

			osVerifying,

			osFullyTracking,
		}

		public enum NTRIP_STATUS
		{
			/// <summary>
			/// Numbered 0 to 16 by position, then jumping to 32 and 33. A status of 17 to 31 read
			/// from RTK_NTRIP_STATUS casts without error but has no name, so switch statements over
			/// this enum need a default branch.
			/// </summary>
			NTRIP_NOT_RUNNING,
			NTRIP_RUNNING,
			NTRIP_UNKNOWN_STREAM,       // connect to caster OK. Stream not found
			NTRIP_UNAUTHORIZED,         // connect to caster OK. Unauthorized (user/pwd) error
			NTRIP_SERVER_ERROR,         // connect to caster OK. Server error 500
			NTRIP_BAD_GATEWAY,          // connect to caster OK. Bad gateway 502
			NTRIP_STREAM_UNAVAILABLE,   // connect to caster OK. Stream unavailable 503
            NTRIP_TERMINATED_UNEXPECTEDLY,
            NTRIP_DISABLED_BY_USER,
			NTRIP_UNSOLVED_DOMAIN,
			NTRIP_TIMEOUT,    //timeout
			NTRIP_CASTER_UNAVAILABLE,
			NTRIP_NO_ICY200OK,
			NTRIP_ALREADY_CONNECTED,
			NTRIP_NO_OUTPUT_STREAM,
			NTRIP_NOT_IMPLEMENTED,
			NTRIP_BAD_REQUEST,
			NTRIP_CONNECTION_IN_PROGRESS = 32,
			NTRIP_UNKNOWN_ERROR = 33
		}

		public enum PPP_STATUS
		{
			/// <summary>
			/// Numbered 0 to 11; read from the ppp field of both RTK_KNEX_STATUS and
			/// RTK_NTRIP_STATUS.
			/// </summary>
			PPP_NOT_RUNNING,
			PPP_STARTING,
			PPP_WAITING_FOR_GPRS,
			PPP_GOING_UP,
			PPP_STARTING_FOR_BT,
			PPP_SHUTTING_DOWN,
			PPP_LINK_IS_UP,
			PPP_CHECKING_CREG,
			PPP_CHECKING_CPIN,
			PPP_SETTING_CPIN,
			PPP_CHECKING_OPERATOR,
            PPP_DOWN_GOOD_LINK_QUALITY,
		}

		public enum SIM_STATUS
		{
			/// <summary>
			/// ssNoSim is 0, so an RTK_KNEX_STATUS left zero-filled reports no SIM.
			/// </summary>
			ssNoSim, 
			ssCPIN_Entered, 
			ssNeedSimPIN1,
			ssNeedSimPUK1,
			ssNeedSimPIN2,
			ssNeedSimPUK2,
		}

		//Enumeration to indicate network registration status
		public enum NETWORK_REGISTRATION
		{
			/// <summary>
			/// nrNotRegistered is 0 and nrRegisteredRoaming is 5; read from
			/// RTK_KNEX_STATUS.network.
			/// </summary>
			nrNotRegistered, 
			nrRegisteredToHomeNetwork, 
			nrSearching,
			nrRegistrationDenied,
			nrUnknown,
			nrRegisteredRoaming,
		}

		public enum SEEDQUALITY
		{

			/// <summary>
			/// eSeedQuality of RTK_OMNISTARSTATUSINFO, numbered 0 (sqUnknown) to 7
			/// (sqSBASWithHighVariance).
			/// </summary>
			sqUnknown,

			sqGood,

			sqLowConfidenceLevel,

			sqHighVariance,

			sqPositionOff,

			sqNoThreshold,

			sqNoSeed,

			sqSBASWithHighVariance,
		}


		public enum OMNISTAR_ENGINE_MODE
		{

			/// <summary>
			/// Used for both eEngineModeUsed and eSubscribedEngineMode; emNotReady is 0.
			/// </summary>
			emNotReady,

			emHP,

			emXP,

			emVBS,
		}

		public enum rtkBaseQualityIndicator
		{

			/// <summary>
			/// Explicit values skip 3: rtkBaseQualityRtkFixed is 4 and rtkBaseQualityLocation is 5,
			/// so a native value of 3 in eBaseQuality casts to an unnamed value.
			/// </summary>
			rtkBaseQualityUnknown,

			rtkBaseQualityAutonomous = 1,

			rtkBaseQualitySBAS = 2,

			rtkBaseQualityRtkFixed = 4,

			rtkBaseQualityLocation = 5,

		}


		public enum rtkConnectionError
		{

			/// <summary>
			/// Returned by rtkGetLastConnectionError. The first three values are explicit (0, 1,
			/// 2), and the rest continue implicitly, from 3 for rtkConnErrBadUserNameOrPassword to
			/// 7 for rtkConnErrReceiverDoesNotSupportVRS.
			/// </summary>
			rtkNoConnErr = 0,

			rtkConnErr = 1,

			rtkConnErrUnknownVrsStream = 2,

			rtkConnErrBadUserNameOrPassword,

			rtkConnErrBadHandle,

			rtkConnErrNoData,

			rtkConnErrBadServerPort,

			rtkConnErrReceiverDoesNotSupportVRS,
		}


		public enum rtkDialError
		{

			/// <summary>
			/// Written through the ref pDialError of rtkDialPhone. Values 0 to 3 are explicit and
			/// the rest continue implicitly, so rtkDialCancelled is 7.
			/// </summary>
			rtkDialSuccess = 0,

			rtkDialUnknownError = 1,

			rtkDialBadCommunication = 2,

			rtkDialLineIsBusy = 3,

			rtkDialNoDialTone,

			rtkDialNoAnswer,

			rtkDialNoCarrier,

			rtkDialCancelled,
		}


		public enum rtkPhoneType
		{

			/// <summary>
			/// The only member, value 0; the private ePhoneType field of RTK_PHONESETTINGS starts
			/// out as this value.
			/// </summary>
			rtkGenericCell,
		}


		public enum rtkLoggerType
		{

			/// <summary>
			/// First argument of APPLICATION_LOGGER_HOOK; Off is 0 and Warning is 5, in declaration
			/// order rather than by severity.
			/// </summary>
			Off,

			Debug,

			Error,

			Fatal,

			Info,

			Warning,
		}

		public enum WLAN_MODE
		{

			/// <summary>
			/// Read and written by rtkGetWiFiMode and rtkSetWiFiMode as an int from 0 (wlanOff) to
			/// 3 (wlanAPClient).
			/// </summary>
			wlanOff,

			wlanAccessPoint,

			wlanClient,

			wlanAPClient,
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct POINT
		{
			public long x;
			public long y;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct MSG
		{
			public IntPtr hwnd;
			public uint message;
			public IntPtr wParam;
			public IntPtr lParam;
			public uint time;
			public POINT pt;
		}

		/// <summary>
		/// CharSet.Unicode makes every ByValTStr field an inline buffer of UTF-16 characters.
		/// SizeConst counts the terminating null, so strIdentity holds at most 19 characters and
		/// longer strings are cut when copied to native memory. This struct is embedded by value in
		/// several others, so any change to it changes their sizes too.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct RTK_ANTENNAINFO
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
			public string strIdentity;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
			public string strName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 120)]
			public string strMeasureTo;
			public int iType;
			public int iMeasureTo;
			public int iNotch;
			/// <summary>
			/// The three doubles start on 8-byte boundaries, so the marshaler may pad after the
			/// preceding ints; the native struct must use the same default packing.
			/// </summary>
			public double dMeasured;
			public double dRadius;
			public double dOffset;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
			public string strCharCode;
			public int iIniTypeIndex;
			public double dTrueVerticalOffset;
			/// <summary>
			/// An enum field is marshaled as a 4-byte int, so its value is whatever number the
			/// native side stores, named or not.
			/// </summary>
			public rtkReceiverError eErrorCode;
		};

		/// <summary>
		/// Embeds RTK_POSITIONOUTPUTDATA by value, which in turn embeds RTK_ANTENNAINFO, so this
		/// struct carries two nested inline layouts. Its size follows any change to either of them.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct RTK_BASEINFO
		{

			/// <summary>
			/// The b-prefixed members here and in other structs are declared int, so they keep a
			/// fixed 4-byte width and arrive as raw numbers; callers compare them with zero.
			/// </summary>
			public int bBaseInfoReceived;
			public int bBasePosReceived;
			public double dX;
			public double dY;
			public double dZ;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
			public string strBaseName;
			public byte bBaseStationIndex;
			public RTK_POSITIONOUTPUTDATA basePosition;
		};

		/// <summary>
		/// Has no string fields, so no CharSet is needed. It is passed by ref to
		/// rtkCreateComConnection and filled back by rtkGetComSettings.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct RTK_COMSETTINGS
		{
			public int iBaudRate;
			public int iParity;
			public int iPort;
			public int bNMEA;
		};

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct RTK_CONNECTIONSTATUS
		{
			public int bOpen;
			public int bPaused;
			/// <summary>
			/// Unsigned 32-bit count; values above int.MaxValue need uint arithmetic to read
			/// correctly.
			/// </summary>
			public UInt32 dwBytesRead;
		};

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct RTK_DISPLAYCONTROLRECORD
		{
			public int iDisplayUnit;
			public int iTestMode;
			public int iLanguage;
			public int iOpMode;
		};

		/// <summary>
		/// Three enum fields follow two ints, each 4 bytes, for a total of 20 bytes with no
		/// padding.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct RTK_KNEX_STATUS
		{
			public int bPresent;
			public int bPower;
			public SIM_STATUS sim;
			public NETWORK_REGISTRATION network;
			public PPP_STATUS ppp;
		};

		/// <summary>
		/// Passed to rtkSetNtripCaster. iCMRType and iRTCMType are plain ints here, and nothing in
		/// this struct ties them to ntripCmrTypeEnum or ntripRtcmTypeEnum.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct RTK_NTRIPCASTER_SETTINGS
		{
			public int bUseReceiverSettings;
			public int iCasterNumber;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
			public string strMountPoint;
			public int iPort;
			public int iCMRType;
			public int iRTCMType;
		};

		/// <summary>
		/// Starts with the same five fields as RTK_NTRIPSETTINGS but adds iIBSSMode at the end, so
		/// the two are different sizes and cannot be swapped. This one goes to rtkStartNtripClient.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct RTK_NTRIPCLIENT_SETTINGS
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
			public string sServerName;
			public UInt32 iPort;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
			public string sUserName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
			public string sPassword;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
			public string sStream;
			public int iIBSSMode;
		};

		/// <summary>
		/// CMR input of an NTRIP server (RTK_NTRIPSERVER_SETTINGS.iCMRType).
		/// </summary>
		public enum ntripCmrTypeEnum
		{
			/// <summary>
			/// To fill iCMRType, cast a member to int: (int)ntripCmrTypeEnum.NTRIP_CMR_INPUT_CMRX
			/// gives 2, and NTRIP_CMR_INPUT_DISABLED gives 0.
			/// </summary>
			NTRIP_CMR_INPUT_DISABLED,
			NTRIP_CMR_INPUT_CMRPLUS,
			NTRIP_CMR_INPUT_CMRX,
		}

		/// <summary>
		/// RTCM input of an NTRIP server (RTK_NTRIPSERVER_SETTINGS.iRTCMType).
		/// </summary>
		public enum ntripRtcmTypeEnum
		{
			/// <summary>
			/// Two values, so (int)NTRIP_RTCM_INPUT_RTCM_V2_1_OR_V3_1 is 1 in
			/// RTK_NTRIPSERVER_SETTINGS.iRTCMType.
			/// </summary>
			NTRIP_RTCM_INPUT_DISABLED,
			NTRIP_RTCM_INPUT_RTCM_V2_1_OR_V3_1,
		}

		/// <summary>
		/// Goes to rtkStartNtripServer. Each of the four strings is a 50-character inline buffer,
		/// so at most 49 characters of a caster address or password survive the copy.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct RTK_NTRIPSERVER_SETTINGS
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
			public string strCasterAddress;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
			public string strMountPoint;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
			public string sUserName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
			public string sPassword;
			public int iPort;
			public int iCMRType;
			public int iRTCMType;

		};

		/// <summary>
		/// The settings struct for rtkConnectToNtripServer, rtkGetNtripSettings and
		/// rtkSetNtripSettings. Passing it by ref copies it into native memory and then back out,
		/// so the Get call overwrites whatever the caller put in it.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct RTK_NTRIPSETTINGS
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
			public string sServerName;
			public UInt32 iPort;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
			public string sUserName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
			public string sPassword;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
			public string sStream;
		};

		/// <summary>
		/// Reported as a unit by rtkReturnNtripStatus: one PPP state and separate client and server
		/// NTRIP states, each a 4-byte enum.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct RTK_NTRIP_STATUS
		{
			public PPP_STATUS ppp;
			public NTRIP_STATUS client;
			public NTRIP_STATUS server;
		}

		/// <summary>
		/// strOmnistarSv is a 20-character inline buffer, up to 19 characters; eStatus uses
		/// OMNISTARSTATUS.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct RTK_OMNISTARINFO
		{
			public int bValidData;
			public int bIsOmnistarOn;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
			public string strOmnistarSv;
			public double dEbNo;
			public double dCNo;
			public OMNISTARSTATUS eStatus;
		};

		/// <summary>
		/// Start and expiry dates arrive as separate year, month and day ints rather than as
		/// SYSTEMTIME, so the SYSTEMTIME-based helpers at the end of the class do not cover them.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct RTK_OMNISTARSTATUSINFO
		{
			public int bActive;
			public OMNISTAR_ENGINE_MODE eEngineModeUsed;
			public int iStartingYear;
			public int iStartingMonth;
			public int iStartingDate;
			public int iExpirationYear;
			public int iExpirationMonth;
			public int iExpirationDate;
			public OMNISTAR_ENGINE_MODE eSubscribedEngineMode;
			public double dThresholdH;
			public double dThresholdV;
			public int iReceiverOperationMode;
			public int iOmnistarOperationMode;
			public int bAutoSeeding;
			public int bDynamicSeeding;
			public SEEDQUALITY eSeedQuality;
			public int bValidData;
		};

		/// <summary>
		/// Only date parts, six ints in a row with no padding; filled by rtkGetOmnistarVBSInfo.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct RTK_OMNISTARVBSINFO
		{

			public int iStartingYear;
			public int iStartingMonth;
			public int iStartingDate;
			public int iExpirationYear;
			public int iExpirationMonth;
			public int iExpirationDate;
		};

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct RTK_PHONESETTINGS
		{

			/// <summary>
			/// Private, so managed code outside the struct cannot set it, but native code still
			/// reads and writes it through the ref calls. A new instance starts at 0,
			/// rtkGenericCell, which is the only value rtkPhoneType defines.
			/// </summary>
			private rtkPhoneType ePhoneType;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
			public string sPhoneNumber;
			/// <summary>
			/// The three command buffers hold up to 199 characters each, and the phone number up to
			/// 49.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 200)]
			public string sInitCommand;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 200)]
			public string sAnswerCommand;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 200)]
			public string sDialCommand;
			public int iBaudRate;
		};

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct RTK_PHONESTATUS
		{

			public int bConnected;
		};

		/// <summary>
		/// Filled by rtkReturnGpsPosition and rtkGetOmnistarLastKnownPosition, and embedded inside
		/// RTK_BASEINFO. The leading int is followed by doubles, so the default 8-byte packing
		/// leaves 4 bytes of padding before dLat. The native struct must match this layout,
		/// including the embedded SYSTEMTIME of 16 bytes and the full RTK_ANTENNAINFO at the end.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct RTK_POSITIONOUTPUTDATA
		{

			public int bValidData;
			public double dLat;
			public double dLng;
			public double dHt;
			public double dEcefX;
			public double dEcefY;
			public double dEcefZ;
			public double dHdop;
			public double dVdop;
			public double dPdop;
			public double dHRms;
			public double dVRms;
			public float fSigmaN;
			public float fSigmaE;
			public float fSigmaU;
			public int iNumSatLock;
			public int iNumSatAvail;
			/// <summary>
			/// A 4-byte int despite the l prefix, matching the int width used for the other time
			/// fields.
			/// </summary>
			public int lGpsTime;
			public int iGpsWeek;
			public int iUTCOffset;
			public SYSTEMTIME gpsTimeInUTC;
			public UInt32 dwTickCount;
			public rtkQualityIndicator eQuality;
			public rtkSolutionType eSolutionType;
			public double dHeading;
			public double dSpeed;
			public double dLocalHeading;
			public double dVelocity;
			public double dVerticalVelocity;
			public double dBaseLatitude;
			public double dBaseLongitude;
			public double dBaseHeight;
			public rtkBaseQualityIndicator eBaseQuality;
			public int iReceiverOperationMode;
			public int iOmnistarOperationMode;
			public int iElevCutoff;
			public int iNumSatsUsedInPos;
			public RTK_ANTENNAINFO RoverBaseAntenna;
		};
		/// <summary>
		/// Field for field the same as RTK_POSITIONOUTPUTDATA, except that the final member is a
		/// single double instead of a whole embedded RTK_ANTENNAINFO. The struct is therefore much
		/// smaller, and the two cannot be swapped between their respective entry points.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct RTK_POSITIONOUTPUTDATA_V3
		{

			public int bValidData;
			public double dLat;
			public double dLng;
			public double dHt;
			public double dEcefX;
			public double dEcefY;
			public double dEcefZ;
			public double dHdop;
			public double dVdop;
			public double dPdop;
			public double dHRms;
			public double dVRms;
			public float fSigmaN;
			public float fSigmaE;
			public float fSigmaU;
			public int iNumSatLock;
			public int iNumSatAvail;
			public int lGpsTime;
			public int iGpsWeek;
			public int iUTCOffset;
			public SYSTEMTIME gpsTimeInUTC;
			public UInt32 dwTickCount;
			public rtkQualityIndicator eQuality;
			public rtkSolutionType eSolutionType;
			public double dHeading;
			public double dSpeed;
			public double dLocalHeading;
			public double dVelocity;
			public double dVerticalVelocity;
			public double dBaseLatitude;
			public double dBaseLongitude;
			public double dBaseHeight;
			public rtkBaseQualityIndicator eBaseQuality;
			public int iReceiverOperationMode;
			public int iOmnistarOperationMode;
			public int iElevCutoff;
			public int iNumSatsUsedInPos;
			public double RoverBaseAntenna_Ht;
		};

		/// <summary>
		/// Passed to rtkStartPPP; three 50-character inline strings, 49 usable each, followed by an
		/// int.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct RTK_PPP_SETTINGS
		{

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
			public string strCPN;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
			public string strUsername;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
			public string strPassword;
			public int iCID;
		}

		/// <summary>
		/// Single channel entry: an index, a 32-bit unsigned frequency and a transmit flag;
		/// rtkGetRadioChannel fills one of these by index.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct RTK_RADIOCHANNELINFO
		{

			public int iChannel;
			public UInt32 dwFrequency;
			public int bTx;
		};

		/// <summary>
		/// The array is a fixed inline block of 100 entries, so the marshaler always produces 100
		/// elements. dwNumChannels says how many are filled, so read only indices below that count.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct RTK_RADIOCHANNELS
		{

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
			public RTK_RADIOCHANNELINFO[] channels;
			public UInt32 dwNumChannels;
		};

		/// <summary>
		/// bIsPacCrestRadio comes after the 100-character strRadioId buffer, so resizing that
		/// buffer would shift it.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct RTK_RADIOINFO
		{

			public int bIsSupportedBrimetoRadio;
			public int bIsInternalToReceiver;
			public int bIsInternalToController;
			public rtkRadioSpeed eRadioSpeed;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
			public string strRadioId;
			public int bIsPacCrestRadio;
		};

		/// <summary>
		/// Three 100-character buffers, each with room for 99 characters, filled by
		/// rtkGetReceiverInfo.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct RTK_RECEIVERINFO
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
			public string strSerialNumber;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
			public string strFirmwareVersion;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
			public string strModelName;
		};

		/// <summary>
		/// Embeds a full RTK_ANTENNAINFO ahead of the two ints; passed by ref to
		/// rtkReceiverSetRoverMode.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct RTK_ROVERINPUTDATA
		{

			public RTK_ANTENNAINFO Antenna;
			public int iSelectedStationIndex;
			public int bOmnistar;
		};

		/// <summary>
		/// ByValTStr reserves a slot for the terminator, so sFileName keeps at most 8 characters
		/// and the station name and code at most 15 each. A longer value is cut, not rejected.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct RTK_STATICRECORDINFO
		{

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
			public string sFileName;
			public int iRecordInterval;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
			public string sStationName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
			public string sStationCode;
		};

		/// <summary>
		/// Filled by rtkReturnReceiverStatus. Unlike the position struct, it has no ECEF
		/// coordinates or SYSTEMTIME but adds mode, battery, memory, reception, latency and port
		/// status.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct RTK_STATUSOUTPUTDATA
		{

			public int bValidData;
			public double dLat;
			public double dLng;
			public double dHt;
			public double dHdop;
			public double dVdop;
			public double dPdop;
			public double dHRms;
			public double dVRms;
			public float fSigmaN;
			public float fSigmaE;
			public float fSigmaU;
			public int iNumSatLock;
			public int iNumSatAvail;
			public int lGpsTime;
			public int iGpsWeek;
			public int iUTCOffset;
			public rtkQualityIndicator eQuality;
			public rtkSolutionType eSolutionType;
			public rtkReceiverMode eMode;
			public int iBattery;
			public double dFreeMemoryInDecHrs;
			public int iReception;
			public double dSignalLatency;
			public int iPortStatus;
		};

		/// <summary>
		/// Its field list is identical to RTK_STATUSOUTPUTDATA; it exists as a separate type so
		/// that rtkReturnReceiverStatusV3 has its own signature.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct RTK_STATUSOUTPUTDATA_V3
		{

			public int bValidData;
			public double dLat;
			public double dLng;
			public double dHt;
			public double dHdop;
			public double dVdop;
			public double dPdop;
			public double dHRms;
			public double dVRms;
			public float fSigmaN;
			public float fSigmaE;
			public float fSigmaU;
			public int iNumSatLock;
			public int iNumSatAvail;
			public int lGpsTime;
			public int iGpsWeek;
			public int iUTCOffset;
			public rtkQualityIndicator eQuality;
			public rtkSolutionType eSolutionType;
			public rtkReceiverMode eMode;
			public int iBattery;
			public double dFreeMemoryInDecHrs;
			public int iReception;
			public double dSignalLatency;
			public int iPortStatus;
		};

		/// <summary>
		/// sName holds up to 99 characters and sDescription up to 199. An eStreamType of
		/// rtkUnknownStreamType marks a network information entry, as
		/// RTK_STREAMTYPE.RTK_NETWORK_INFO records.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct RTK_STREAMINFO
		{

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
			public string sName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 200)]
			public string sDescription;
			public rtkStreamTypes eStreamType;
			public int bFeeBased;
			public int bIsVrs;
			public int bNeedNMEAPosition;
			public int cAuthenticationType;
			public double dLat;
			public double dLng;
		};

		/// <summary>
		/// Contains no strings, so no CharSet is given; eSvType is a 4-byte SV_SYSTEM.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
		public struct RTK_SVINFO
		{

			public int iPrn;
			public double dAzi;
			public double dElev;
			public double dSnr;
			public int bUsedInPos;
			public int bUsedInFix;
			public int bHealthy;
			public SV_SYSTEM eSvType;
		};

		/// <summary>
		/// SvList is always a 50-slot inline array, the same number as MAX_CHANNELS, whatever the
		/// counts say. The three counts are separate fields and must be used to decide how many
		/// slots hold real data.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
		public struct RTK_SVOUTPUTDATA
		{

			public int bValidData;
			public int iNumSatsLocked;
			public int iNumSatsUsedInPos;
			public int iNumSatsUsedInFix;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
			public RTK_SVINFO[] SvList;
		};

		/// <summary>
		/// MAX_CHANNELS matches the SvList size in RTK_SVOUTPUTDATA. The two Bluetooth limits match
		/// the 50 devices in RTK_BLUETOOTHDEVICES and the 50-character sName in
		/// RTK_BLUETOOTHDEVICE.
		/// </summary>
		public const int MAX_CHANNELS = 50;
		public const int MAX_RTK_BT_DEVICE_NUMBER = 50;
		public const int MAX_RTK_BT_DEVICE_NAME_SIZE = 50;
		/// <summary>
		/// Bit flags that can be combined with |. For example, RTK_ASYNC_POSITION |
		/// RTK_ASYNC_SAT_INFO is 0x05, and RTK_ASYNC_ALL sets all 32 bits, so it includes the other
		/// three.
		/// </summary>
		public const uint RTK_ASYNC_POSITION = 0x01;
		public const uint RTK_ASYNC_STATUS = 0x02;
		public const uint RTK_ASYNC_SAT_INFO = 0x04;
		public const uint RTK_ASYNC_ALL = 0xFFFFFFFF;
		/// <summary>
		/// A fixed double sentinel; since it is a literal, comparing with == against a field that
		/// carries it matches exactly.
		/// </summary>
		public const double MISSING_VALUE = -9.99e27;

		public enum NMEAModel
		{
			/// <summary>
			/// Pinned at -1 for the unknown case, so nmeaHOLUX is 0 and nmeaBRIMETO_INTERNAL is 4.
			/// </summary>
			nmeaUnknownNMEA = -1,
			nmeaHOLUX,
			nmeaGENERIC,
			nmeaBRIMETO_XB,
			nmeaBRIMETO_CABLE2,
			nmeaBRIMETO_INTERNAL,
		}

		public enum SV_SYSTEM
		{
			/// <summary>
			/// eSvType of RTK_SVINFO, numbered 0 (svGPS) to 5 (svCOMPASS).
			/// </summary>
			svGPS,
			svSBAS,
			svGLONASS,
			svGALILEO,
			svQZSS,
			svCOMPASS
		}




		public enum ENCRYPTION_TYPE
		{
			/// <summary>
			/// Explicit values 0 to 4, used in WLAN_AP_CONFIGURATION, SSID_INFO and
			/// rtkSetWiFiSSIDAndEncryption.
			/// </summary>
			enNone = 0,
			enWEP64 = 1,
			enWEP128 = 2,
			enWPA = 3,
			enWPA2 = 4
		}

 

 
  
		/// <summary>
		/// The older base-mode input for rtkReceiverSetBaseMode. It ends with the int bCMRx,
		/// whereas RTK_BASEINPUTDATA_NEW ends with a stream type and a station id; every field
		/// before that point is identical in the two structs.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
		public struct RTK_BASEINPUTDATA
		{

			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=100)]
			public string strName;

			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=200)]
			public string strDescription;

			public double dLat;

			public double dLng;

			public double dHt;

			public RTK_ANTENNAINFO Antenna;

			public int iTimeDelay;

			public int iNumOfBases;

			public int iIndexOfBase;

			/// <summary>
			/// The only field that differs in type from the _NEW layout at this position.
			/// </summary>
			public int bCMRx;
		}
		/// <summary>
		/// Input for rtkReceiverSetBaseModeNew. correctionType replaces the old flag with an
		/// rtkStreamTypes value, and iStationId extends the struct by 4 bytes.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
		public struct RTK_BASEINPUTDATA_NEW
		{

			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=100)]
			public string strName;

			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=200)]
			public string strDescription;

			public double dLat;

			public double dLng;

			public double dHt;

			public RTK_ANTENNAINFO Antenna;

			public int iTimeDelay;

			public int iNumOfBases;

			public int iIndexOfBase;

			public rtkStreamTypes correctionType;

			public int iStationId;
		}

		/// <summary>
		/// Three ints, 12 bytes; rtkGetBaseInfoByIndex fills one of these at a time.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
		public struct RTK_BASESTATIONINFO
		{
			public int iBaseStationId;
			public int iReceptionPercentage;
			public int iLastHeardTime;
		}

		/// <summary>
		/// baseList is a fixed 10-entry inline array; iNumOfBasesReported gives how many entries
		/// are filled.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
		public struct RTK_BASESTATIONLIST
		{

			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst=10)]
			public RTK_BASESTATIONINFO[] baseList;

			public int iNumOfBasesReported;

			public int iCurrentSelectedStationId;
		}

		/// <summary>
		/// The address is a 64-bit value; rtkStringToBTDevice and rtkBTDeviceToString convert
		/// between it and text.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
		public struct RTK_BLUETOOTHDEVICE
		{

			public ulong address;

			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=50)]
			public string sName;
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
		public struct RTK_BLUETOOTHDEVICES
		{

			/// <summary>
			/// Always 50 inline entries, MAX_RTK_BT_DEVICE_NUMBER; numDevices gives how many are
			/// filled.
			/// </summary>
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst=50)]
			public RTK_BLUETOOTHDEVICE[] devices;

			public uint numDevices;
		}

		/// <summary>
		/// ipAddress holds up to 19 characters and ssid up to 39; filled by
		/// rtkGetWiFiAccessPointConfig.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
		public struct WLAN_AP_CONFIGURATION
		{

			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=20)]
			public string ipAddress;

			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=40)]
			public string ssid;

			public ENCRYPTION_TYPE eEncryptionType;

			public int iAuthenticationType;

			public int ChannelNumber;

			public int iBroadcastSSID;

			public int iTransmittPower;

			public int iBeaconPeriod;
		}

		/// <summary>
		/// Checked by rtkIsConnectionOfType; values 0 (rtkUnknownConnection) to 6
		/// (rtkTcpIpConnection).
		/// </summary>
		public enum RTK_CONNECTIONTYPE
		{

			rtkUnknownConnection,

			rtkNtripConnection,

			rtkReceiverConnection,

			rtkComConnection,

			rtkBluetoothConnection,

			rtkConnection,

			rtkTcpIpConnection,
		}

		/// <summary>
		/// With the default 8-byte packing, the four 4-byte fields end at 16 and the four status
		/// bytes end at 20, so 4 bytes of padding put dEcefGroundX at 24. The two magnetometer
		/// quality bytes sit at 120 and 121, followed by 6 bytes of padding so that dEcefApcX
		/// starts at 128.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
		public struct RTK_TILT_COMPENSATED_POS_DATA
		{

			public int lGpsTime;

			public int iGpsWeek;

			public int iUTCOffset;

			public uint dwTickCount;

			public byte bAccelerometerStatus;

			public byte bGyroStatus;

			public byte bMagnetometerStatus;

			public byte bCompensatedPosFlags;

			public double dEcefGroundX;

			public double dEcefGroundY;

			public double dEcefGroundZ;

			public float fVarianceX2;

			public float fVarianceXY;

			public float fVarianceXZ;

			public float fVarianceY2;

			public float fVarianceYZ;

			public float fVarianceZZ;

			public double dRotationX;

			public double dRotationY;

			public double dRotationZ;

			public float fRotationX2;

			public float fRotationXY;

			public float fRotationXZ;

			public float fRotationY2;

			public float fRotationYZ;

			public float fRotationZZ;

			public byte bMagnetometerStrengthQuality;

			public byte bMagnetometerDirectionQuality;

			public double dEcefApcX;

			public double dEcefApcY;

			public double dEcefApcZ;
		}

		/// <summary>
		/// The two status bytes at offsets 16 and 17 are followed by 6 bytes of padding, so
		/// dAccelX_Pitch starts at 24.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
		public struct RTK_TILT_DATA_FILTERED
		{

			public int lGpsTime;

			public int iGpsWeek;

			public int iUTCOffset;

			public uint dwTickCount;

			public byte bAccelerometerStatus;

			public byte bBubbleFlags;

			public double dAccelX_Pitch;

			public double dAccelY_Roll;

			public double dResidualX2;

			public double dResidualY2;

			public double dResidualXY;

			public double dTiltX;

			public double dTiltY;

			public double dTilt;

			public double dResidual;
		}

		/// <summary>
		/// The first four fields come in a different order from the other two tilt structs, with
		/// iUTCOffset first, so values must be read by name rather than by copying between the
		/// structs. The two bytes at 16 and 17 are padded to 24 before the first double.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
		public struct RTK_TILT_INS_SOLUTION_DATA
		{

			public int iUTCOffset;

			public uint dwTickCount;

			public int lGpsTime;

			public int iGpsWeek;

			public byte bIMUalignmentStatus;

			public byte bGPSquality;

			public double dLatitudeDegrees;

			public double dLongitudeDegrees;

			public double dAltitudeMeters;

			public float fNorthVelocityMperS;

			public float fEastVelocityMperS;

			public float fDownVelocityMperS;

			public float fTotalSpeedMperS;

			public double dRollDegrees;

			public double dPitchDegrees;

			public double dHeadingDegrees;

			public double dTrackAngleDegrees;

			public float fAngularRateXdegPerS;

			public float fAngularRateYdegPerS;

			public float fAngularRateZdegPerS;

			public float fLongitudinalAccelX;

			public float fTraverseAccelY;

			public float fDownAccelZ;
		}

		/// <summary>
		/// One 100-character inline buffer, up to 99 characters, handed to UTILITY_LOCATOR_PROC by
		/// reference.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
		public struct RTK_UTILITY_LOCATOR_DATA
		{

			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=100)]
			public string utilityLocatorString;
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
		public struct SSID_INFO
		{

			/// <summary>
			/// Up to 39 characters of network name, followed by the encryption type and a signal
			/// strength int.
			/// </summary>
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=40)]
			public string ssid;

			public GpsAPIWrapper.ENCRYPTION_TYPE eType;

			public int RSSI;
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
		public struct SSID_LIST
		{

			int networkCount;

			System.Collections.Generic.List<SSID_INFO> networkList;
		}

		/// <summary>
		/// Eight 16-bit fields, 16 bytes in total, in the order of the Win32 SYSTEMTIME. The
		/// helpers below treat wYear 0 as a date that was not set.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
		public struct SYSTEMTIME
		{

			public ushort wYear;

			public ushort wMonth;

			public ushort wDayOfWeek;

			public ushort wDay;

			public ushort wHour;

			public ushort wMinute;

			public ushort wSecond;

			public ushort wMilliseconds;
		}
		#region DLLImports

		/// <summary>
		/// Native code calls back through this delegate. The caller must keep a reference to the
		/// delegate instance for as long as the hook is installed, or the garbage collector can
		/// free it while native code still holds its pointer.
		/// </summary>
		public delegate void APPLICATION_LOGGER_HOOK([System.Runtime.InteropServices.InAttribute()] rtkLoggerType loggerType, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string message);

		/// <summary>
		/// Invoked for each Bluetooth device name during rtkScanForBluetoothDevicesInfo, with the
		/// caller's context pointer passed through unchanged.
		/// </summary>
		public delegate int FILTER_BT_DEVICE_PROC([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string deviceName, System.IntPtr context);

		/// <summary>
		/// The three tilt callbacks receive their data by reference with InAttribute, so the struct
		/// is only copied in from native memory. Each delegate passed to the matching
		/// rtkSet...Callback must stay referenced while it is registered.
		/// </summary>
		public delegate void TILT_COMPENSATED_POS_PROC([System.Runtime.InteropServices.InAttribute()] ref GpsAPIWrapper.RTK_TILT_COMPENSATED_POS_DATA data);

		public delegate void TILT_DATA_FILTERED_PROC([System.Runtime.InteropServices.InAttribute()] ref GpsAPIWrapper.RTK_TILT_DATA_FILTERED data);

		public delegate void TILT_INS_SOLUTION_PROC([System.Runtime.InteropServices.InAttribute()] ref GpsAPIWrapper.RTK_TILT_INS_SOLUTION_DATA data);

		public delegate void UTILITY_LOCATOR_PROC([System.Runtime.InteropServices.InAttribute()] ref GpsAPIWrapper.RTK_UTILITY_LOCATOR_DATA data);

		/// <summary>
		/// Each import below names only the DLL. The default marshaling turns a bool return or
		/// argument into a 4-byte Win32 BOOL, and ref struct arguments are copied in both
		/// directions.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkInitializeDLL();

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkProcessDLLMessage();

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkProcessDLLIdle();

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkCleanupDLL();

		/// <summary>
		/// Stores a function pointer made from the delegate, so the delegate instance passed here
		/// must stay alive while the hook is set.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetApplicationLoggerHook(APPLICATION_LOGGER_HOOK appLoggerHook);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkUseObject(System.IntPtr hObject);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkUnUseObject(System.IntPtr hObject);

		[DllImport("ConstGpsLib.dll")]
		public static extern System.IntPtr rtkGetDeviceConnection(System.IntPtr hObject);

		[DllImport("ConstGpsLib.dll")]
		public static extern int rtkGetNumBrands();

		/// <summary>
		/// The native side writes into the StringBuilder's buffer with no size argument, so its
		/// Capacity must already cover the longest name that can come back.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetReceiverName(System.IntPtr hReceiver, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder receiverName);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSupportsRtkBaseMode(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern int rtkGetNumModels(int iBrand);

		/// <summary>
		/// Returns the receiver handle that most later calls take as hReceiver. errorCode is ref,
		/// so its current value is sent in and then overwritten with the native result.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern System.IntPtr rtkConnectToReceiver(int iBrand, int iModel, System.IntPtr hConnection, System.IntPtr hCancelEvent, ref rtkReceiverError errorCode);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetReceiverInfo(System.IntPtr hReceiver, ref RTK_RECEIVERINFO pInfo);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkDoesReceiverSupportOption(System.IntPtr hReceiver, rtkReceiverOption eOption);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkReceiverHasNewBaseInfo(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetReceiverRadioPortBaudRate(System.IntPtr hReceiver, System.IntPtr hConnection, int iBaudRate);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetPositionDataRate(System.IntPtr hReceiver, ref uint pDataRate);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkEnableECEFPositionOutput(System.IntPtr hReceiver, bool bEnable);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkIsConnectionOfType(System.IntPtr hConnection, RTK_CONNECTIONTYPE eConnectionType);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rktIsReceiverConnection(System.IntPtr hConnection);

		[DllImport("ConstGpsLib.dll")]
		public static extern System.IntPtr rtkCreateConnection(System.IntPtr hReceiver, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string settings);

		/// <summary>
		/// The only string getter here that takes a buffer size; pass the StringBuilder's Capacity
		/// as nBufferSize so the two agree.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetConnectionSettings(System.IntPtr hConnection, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder settings, uint nBufferSize);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetConnectionStatus(System.IntPtr hConnection, ref RTK_CONNECTIONSTATUS pStatus);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkPauseDataStream(System.IntPtr hConnection);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkResumeDataStream(System.IntPtr hConnection);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkInitializeNonRadioConnection(System.IntPtr hConnection, double dLat, double dLng, double dElev, double dHdop, int iSatsTracked, bool bRetry);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkEndNonRadioConnection(System.IntPtr hConnection);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetCorrectionsType(System.IntPtr hConnection, rtkStreamTypes eStreamType);

		[DllImport("ConstGpsLib.dll")]
		public static extern rtkStreamTypes rtkGetCorrectionsType(System.IntPtr hConnection);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkIsRTCMDGPS(System.IntPtr hConnection);

		[DllImport("ConstGpsLib.dll")]
		public static extern System.IntPtr rtkGetFirstReceiverConnection(System.IntPtr hReceiver, rtkReceiverConnectedDevice eDeviceType, ref int piPort);

		[DllImport("ConstGpsLib.dll")]
		public static extern System.IntPtr rtkGetNextReceiverConnection(System.IntPtr hReceiver, ref int piPort);

		[DllImport("ConstGpsLib.dll")]
		public static extern System.IntPtr rtkGetInternalRadio(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern System.IntPtr rtkCreateTcpIpConnection([MarshalAs(UnmanagedType.LPWStr)] string address, UInt32 iPort);

		[DllImport("ConstGpsLib.dll")]
		public static extern System.IntPtr rtkConnectToNtripServer(ref RTK_NTRIPSETTINGS pInfo);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetNtripSettings(System.IntPtr hNtripConnection, ref RTK_NTRIPSETTINGS pInfo);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetNtripSettings(System.IntPtr hNtripConnection, ref RTK_NTRIPSETTINGS pInfo);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetNtripStreamCount(System.IntPtr hNtripServer, ref uint piNumStreams);

		/// <summary>
		/// OutAttribute means the StringBuilder's content is only copied back from native code, not
		/// sent in, so its Capacity alone determines the buffer size.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetNtripStreamName(System.IntPtr hNtripServer, uint streamIndex, [OutAttribute()] [MarshalAs(UnmanagedType.LPWStr)] StringBuilder streamName);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetNtripStreamInfo(System.IntPtr hNtripServer, [MarshalAs(UnmanagedType.LPWStr)] string stream, ref RTK_STREAMINFO pInfo);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkOpenConnection(System.IntPtr hConnection);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkCloseConnection(System.IntPtr hConnection);

		[DllImport("ConstGpsLib.dll")]
		public static extern System.IntPtr rtkCreateComConnection(ref RTK_COMSETTINGS pInfo);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetComSettings(System.IntPtr hComConnection, ref RTK_COMSETTINGS pInfo);

		/// <summary>
		/// pbReceivedCorrections is a ref bool, marshaled as a 4-byte BOOL in both directions; the
		/// return value and this flag are separate results.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkIsStreamingCorrections(System.IntPtr hConnection, ref bool pbReceivedCorrections, System.IntPtr hCancelEvent);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetRoverIncomingCorrectionStream(System.IntPtr hReceiver, System.IntPtr hConnection);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetRoverIncomingCorrectionStream(System.IntPtr hReceiver, ref System.IntPtr phConnection);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetBaseOutgoingCorrectionStream(System.IntPtr hReceiver, System.IntPtr hConnection, rtkStreamTypes eStreamType);

		[DllImport("ConstGpsLib.dll")]
		public static extern System.IntPtr rtkConnectToRadio(System.IntPtr hConnection, bool b3rdPartyRadio, bool bPacCrestRadio);

		/// <summary>
		/// With out, the marshaler does not copy the caller's struct in; RTK_RADIOINFO comes back
		/// entirely from native code.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetRadioInfo(System.IntPtr hRadio, out RTK_RADIOINFO pInfo);

		/// <summary>
		/// RTK_RADIOCHANNELS comes back with a 100-entry array no matter how many channels exist;
		/// piCurrentChannel is a separate out value.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetRadioChannels(System.IntPtr hRadio, out RTK_RADIOCHANNELS pFrequencies, out uint piCurrentChannel);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetCurrentRadioNetworkNumber(System.IntPtr hRadio, uint iNetwork);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetCurrentRadioNetworkNumber(System.IntPtr hRadio, ref uint piCurrentNetwork);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetCurrentRadioChannel(System.IntPtr hRadio, uint iChannel);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetCurrentRadioChannel(System.IntPtr hRadio, ref uint piCurrentChannel, ref uint pdwCurrentFrequency);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetCurrentRadioBaseMode(System.IntPtr hRadio, ref int piCurrentBaseMode);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetCurrentRadioBaseMode(System.IntPtr hRadio, int iBaseMode);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetRadioNumOfBaseModes(System.IntPtr hRadio, out uint NumOfModes);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetRadioCountryCode(System.IntPtr hRadio, ref int iCountryCode);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetBrimetoRadioChannelSpacing(System.IntPtr hRadio, ref int dwChannelSpacing);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetRadioBaseMode(System.IntPtr hRadio, int iIndex, [OutAttribute()] [MarshalAs(UnmanagedType.LPWStr)] StringBuilder mode);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetRadioMode(System.IntPtr hRadio, bool bRoverRadio, int iNumOfRepeaters);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkBrimetoRadioCanTransmit(System.IntPtr hRadio);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetBrimetoRadioVersion(System.IntPtr hRadio, [OutAttribute()] [MarshalAs(UnmanagedType.LPWStr)] StringBuilder version);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetNumOfRadioChannels(System.IntPtr hRadio, ref int iNumOfChannels, ref int iCurrentChannel);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetRadioChannel(System.IntPtr hRadio, int iIndex, ref RTK_RADIOCHANNELINFO info);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetSupportedRadioModes(System.IntPtr hRadio, ref int iNumOfModes);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetSupportedRadioModeByIndex(System.IntPtr hRadio, int iIndex, ref int iMode);

		[DllImport("ConstGpsLib.dll")]
		public static extern System.IntPtr rtkConnectToPhone(System.IntPtr hConnection, ref RTK_PHONESETTINGS pSettings);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetPhoneSettings(System.IntPtr hPhone, ref RTK_PHONESETTINGS pSettings);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetPhoneSettings(System.IntPtr hPhone, ref RTK_PHONESETTINGS pSettings);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkDialPhone(System.IntPtr hPhone, System.IntPtr hCancelEvent, ref rtkDialError pDialError);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkHangUpPhone(System.IntPtr hPhone);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetPhoneToAutoAnswer(System.IntPtr hPhone);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkIsPhoneInCommandMode(System.IntPtr hPhone);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetPhoneStatus(System.IntPtr hPhone, ref RTK_PHONESTATUS pStatus);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkIsPhoneConnected(System.IntPtr hPhone);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetPhoneToCommandMode(System.IntPtr hPhone);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetPhoneToOnlineMode(System.IntPtr hPhone);

		/// <summary>
		/// The filter delegate is only needed during the scan, but it must stay referenced until
		/// this call returns. NumOfDevicesFound is ref, so its current value is also passed in.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkScanForBluetoothDevicesInfo(System.IntPtr hCancelEvent, FILTER_BT_DEVICE_PROC optionalFilterProc, ref int NumOfDevicesFound);

		/// <summary>
		/// Takes an integer index and fills the address and name; the StringBuilder must have room
		/// for the name.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetBluetoothDeviceInfo(int iIndex, ref ulong pAddress, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder btName);

		/// <summary>
		/// pAddress is passed by ref as a pointer to the 64-bit address produced by
		/// rtkStringToBTDevice or the scan calls.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern System.IntPtr rtkCreateBtConnection(ref ulong pAddress, bool bIsNMEA);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkConnectToBtDevice(System.IntPtr hBtConnection);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkIsBTSupportedByController();

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkIsBTEnabledOnController();

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkEnableBTOnController(bool bEnable);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkReceiverScanForBtDevicesInfo(System.IntPtr hReceiver, System.IntPtr hCancelEvent, ref int NumOfDevicesFound);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkReceiverGetBtDeviceInfo(int iIndex, ref ulong pAddress, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder btName);

		[DllImport("ConstGpsLib.dll")]
		public static extern System.IntPtr rtkReceiverConnectToBtDevice(bool bRover, System.IntPtr hReceiver, ref ulong pAddress, [MarshalAs(UnmanagedType.LPWStr)] string pin);

		[DllImport("ConstGpsLib.dll")]
		public static extern System.IntPtr rtkCheckReceiverConnectedBTPortsForRadio(bool bRover, System.IntPtr hReceiver, ref int iPort, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder btName);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkDisconnectBTRadio(System.IntPtr hReceiver, int iPort);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkBrimetoHasInternalRadio(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkBrimetoGetBaseInfoFromRover(System.IntPtr hRover, ref RTK_BASEINFO pInfo);

		/// <summary>
		/// Returns void, so success cannot be seen from the call itself; only the contents of
		/// pAntenna after the call show what was filled.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern void rtkGetAntennaParameters(System.IntPtr hReceiver, ref RTK_ANTENNAINFO pAntenna);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkFindAntennaFromName(System.IntPtr hReceiver, string antennaName, ref RTK_ANTENNAINFO pAntenna);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetRoverAntenna(System.IntPtr hReceiver, ref RTK_ANTENNAINFO pAntenna);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetReceiverAntenna(System.IntPtr hReceiver, ref RTK_ANTENNAINFO pAntenna);

		[DllImport("ConstGpsLib.dll")]
		public static extern rtkReceiverMode rtkGetReceiverMode(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkReceiverSetBaseMode(System.IntPtr hReceiver, ref RTK_BASEINPUTDATA dataIn);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkReceiverSetBaseModeNew(System.IntPtr hReceiver, ref RTK_BASEINPUTDATA_NEW dataIn);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkReceiverSetRoverMode(System.IntPtr hReceiver, ref RTK_ROVERINPUTDATA dataIn);

		/// <summary>
		/// Takes the _V3 position layout together with a separate antenna struct, since
		/// RTK_POSITIONOUTPUTDATA_V3 carries only an antenna height rather than a full
		/// RTK_ANTENNAINFO.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkReceiverGetAutoPosForBaseV3(System.IntPtr hReceiver, int iNumEpochsToMeasure, ref RTK_ANTENNAINFO pBaseAntenna, ref RTK_POSITIONOUTPUTDATA_V3 dataOut);

		/// <summary>
		/// Both StringBuilders are written with no size argument, so each needs enough Capacity for
		/// the base id and name.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetBasePositionFromRoverNoUIV3(System.IntPtr hReceiver, ref RTK_POSITIONOUTPUTDATA_V3 dataOut, [MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder strBaseId, [MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder strBaseName);

		[DllImport("ConstGpsLib.dll")]
		public static extern void rtkForceCloseCom(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetElevationMask(System.IntPtr hReceiver, ref int piElevationCutoff);

		/// <summary>
		/// Returns void, unlike rtkChangeElevationMask, which reports success as a bool.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern void rtkSetElevationMask(System.IntPtr hReceiver, int iElevationCutoff);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkChangeElevationMask(System.IntPtr hReceiver, int iElevaitonMask);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkRestartRoverRtkEngine(System.IntPtr hReceiver, ref RTK_ANTENNAINFO pAntenna);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkStartStaticMode(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkStartRovingMode(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetShouldBeRoving(System.IntPtr hReceiver, bool bRoving);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkTurnOffOutputOnAllPorts(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkTurnOffCMRInputOnAllPorts(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkTurnOffRTCMInputOnAllPorts(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkTurnOffAllOutputOnPort(System.IntPtr hReceiver, int iPort);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkPowerOffReceiver(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkPowerCycleReceiver(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetMultipleBaseList(System.IntPtr hReceiver, ref RTK_BASESTATIONLIST pBaseList);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetSpecifiedBase(System.IntPtr hReceiver, ref RTK_ANTENNAINFO pAnt, int iStationIndex);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetMultipleBases(System.IntPtr hReceiver, ref int NumOfBases, ref int iSelectedStationId);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetBaseInfoByIndex(System.IntPtr hReceiver, int iIndex, ref RTK_BASESTATIONINFO pBaseInfo);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetRtkRtcmAge(System.IntPtr hReceiver, ref double pdAge);

		[DllImport("ConstGpsLib.dll")]
		public static extern void rtkPauseStatusThread(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern void rtkResumeStatusThread(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkHasVersion3Firmware(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetAutoBaseFlag(System.IntPtr hReceiver, bool bEnable);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetAutoBaseFlag(System.IntPtr hReceiver, ref int pOn);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetAutoBaseFlagValue(System.IntPtr hReceiver, int iFlag);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetAutoBaseFlagValue(System.IntPtr hReceiver, ref int iFlag);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetBaseStationInfo(System.IntPtr hReceiver, ref RTK_BASEINFO pInfo);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkStartSurvey(System.IntPtr hReceiver, ref RTK_STATICRECORDINFO pInfo);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkEndSurvey(System.IntPtr hReceiver);

		/// <summary>
		/// The int return and the ref iRemainingMemory are two separate results from one call.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern int rtkGetMemoryUsed(System.IntPtr hReceiver, ref int iRemainingMemory);

		[DllImport("ConstGpsLib.dll")]
		public static extern void rtkSetReceiverOutputTo1Hz(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern void rtkRestoreReceiverOutputRate(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkResendStartDataOutput(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkBrimetoSupportsL5(System.IntPtr hReceiver);

		/// <summary>
		/// Raw entry point behind GetBrimetoWarrantyExpiryDate, which turns the SYSTEMTIME into a
		/// DateTime.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkBrimetoGetWarrantyExpiryDate(System.IntPtr hReceiver, ref SYSTEMTIME date);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkBrimetoIsRtkOn(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkBrimetoSupportsDGPSOutput(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern int rtkBrimetoGetSupportedLocationRTKMode(System.IntPtr hReceiver);

		/// <summary>
		/// The non-V3 and V3 position and status calls differ only in the struct they fill; their
		/// signatures keep the layouts from being mixed up.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkReturnGpsPosition(System.IntPtr hReceiver, ref RTK_POSITIONOUTPUTDATA pDataOut);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkReturnReceiverStatus(System.IntPtr hReceiver, ref RTK_STATUSOUTPUTDATA pDataOut);

		/// <summary>
		/// The marshaler copies the whole struct, including its 50-entry SvList array, in both
		/// directions.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkReturnSatInfo(System.IntPtr hReceiver, ref RTK_SVOUTPUTDATA pDataOut);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkReturnGpsPositionV3(System.IntPtr hReceiver, ref RTK_POSITIONOUTPUTDATA_V3 pDataOut);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkReturnReceiverStatusV3(System.IntPtr hReceiver, ref RTK_STATUSOUTPUTDATA_V3 pDataOut);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkReturnNumOfSats(System.IntPtr hReceiver, ref int iNumSatsLocked, ref int iNumSatsUsedInPos, ref int iNumSatsUsedInFix);

		/// <summary>
		/// Fetches one RTK_SVINFO by index as an alternative to copying the whole 50-entry
		/// RTK_SVOUTPUTDATA.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkReturnOneSatInfo(System.IntPtr hReceiver, int iLockedSatIndex, ref RTK_SVINFO svInfo);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkEnableAllSv(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkDisableSv(System.IntPtr hReceiver, int iUsi);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkEnableSv(System.IntPtr hReceiver, int iUsi);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkEnableGlonassSvs(System.IntPtr hReceiver, bool bEnable);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSupportsGlonass(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkAreGlonassSvsEnabled(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkTrackingGlonass(System.IntPtr hReciever, bool bTrack);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkEnableGalileoSvs(System.IntPtr hReciever, bool bEnable);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkEnableCompassSvs(System.IntPtr hReciever, bool bEnable);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkEnableQZSSSvs(System.IntPtr hReciever, bool bEnable);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkCheckValidSiteId(System.IntPtr hReceiver, [MarshalAs(UnmanagedType.LPWStr)] string strSiteId);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkMakeValidSiteId(System.IntPtr hReceiver, [MarshalAs(UnmanagedType.LPWStr)] string strSiteId, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder validSiteId);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkCheckValidDescription(System.IntPtr hReceiver, [MarshalAs(UnmanagedType.LPWStr)] string strDesc);

		/// <summary>
		/// dwDataToUpdate is a 32-bit mask; the RTK_ASYNC_ constants fit it, for example 0x01 |
		/// 0x02 = 0x03.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkStartAsyncUpdate(System.IntPtr hReceiver, UInt32 dwDataToUpdate);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkStopAsyncUpdate(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkIsAsyncUpdateRunning(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern int rtkGetReceiverModel(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetDitherForSPS985L(System.IntPtr hReceiver, bool bDither);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetDitherFactor(System.IntPtr hReceiver, double dFactor);

		[DllImport("ConstGpsLib.dll")]
		public static extern rtkReceiverError rtkGetLastError(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern rtkConnectionError rtkGetLastConnectionError(System.IntPtr hReceiver);

		/// <summary>
		/// A byte[] is pinned and passed as a pointer to its first element without a length, so the
		/// caller sizes the array; native writes show up directly in it.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkBrimetoGetSoftPanelImage(System.IntPtr hReceiver, System.Byte[] cData, ref System.Byte pCursorIndex);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkBrimetoSendSoftPanelButtonPress(System.IntPtr hReceiver, byte dwKeyId);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetPacCrestRadioMode(System.IntPtr hRadio, bool bRover, int iProtocol, int iLinkSpeed);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetPacCrestCountryCodeChannelSpacing(System.IntPtr hRadio, ref int iCountryCode, ref int iChannelSpacing);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetPacCrestRadioMode(System.IntPtr hRadio, ref int iProtocol, ref int iLinkSpeed);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetPacCrestSensitivity(System.IntPtr hRadio, int iSensitivity, bool bSaveSettings);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkEnableWAAS(System.IntPtr hReceiver, bool bTurnOn);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkIsWAASEnabled(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSupportsWAAS(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll", EntryPoint = "rtkGetWAASMode")]
		public static extern bool rtkGetWAASMode(int iSvNum, ref rtkWAASMode peMode);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkEnableOmnistar(System.IntPtr hReceiver, bool bTurnOn);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkIsOmnistarEnabled(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetOmnistarSv(System.IntPtr hReceiver, ref RTK_OMNISTARINFO pOmnistarSv);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSupportsOmnistar(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetOmnistarSeedingPosition(System.IntPtr hReceiver, double dLat, double dLng, double dHt, double dSigmaN, double dSigmaE, double dSigmaU);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetOmnistarDatumOffset(System.IntPtr hReceiver, double dLat, double dLng, double dHt, double dSigmaN, double dSigmaE, double dSigmaU);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetOmnistarEngineStatus(System.IntPtr hReceiver, ref RTK_OMNISTARSTATUSINFO pInfo);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetOmnistarVBSInfo(System.IntPtr hReceiver, ref RTK_OMNISTARVBSINFO pInfo);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetOmnistarDynamicSeeding(System.IntPtr hReceiver, bool bEnable);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetOmnistarAutoSeeding(System.IntPtr hReceiver, bool bEnable);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetReceiverPrecisionThresholds(System.IntPtr hReceiver, double dHPrecision, double dVPrecision);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkStartOmnistarGSOF(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetReceiverMotion(System.IntPtr hReceiver, bool bStatic);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetOmnistarLastKnownPosition(System.IntPtr hReceiver, ref RTK_POSITIONOUTPUTDATA pData);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkIsUsingNMEA(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkIsUsingGGK(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkHasGGAGGK(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSupportsDGPSInput(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetRTCMDGPSRover(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSupportsRTCMInput(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkNoStaticCMROutputEnabled(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkEnableRtx(System.IntPtr hReceiver, bool bTurnOn);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkIsRtxEnabled(System.IntPtr hReceiver);

		/// <summary>
		/// The three subscription-date imports are private and renamed through EntryPoint, so
		/// public managed wrappers with the native names can return nullable DateTime values
		/// instead of raw SYSTEMTIME.
		/// </summary>
		[DllImport("ConstGpsLib.dll", EntryPoint = "rtkGetRTXSubscriptionDates")]
		private static extern bool rtkGetRTXSubscriptionDatesNative(System.IntPtr hReceiver, ref GpsAPIWrapper.SYSTEMTIME startDate, ref GpsAPIWrapper.SYSTEMTIME endDate);
			
		[DllImport("ConstGpsLib.dll", EntryPoint = "rtkGetRTXRAMSubscriptionDates")]
		private static extern bool rtkGetRTXRAMSubscriptionDatesNative(System.IntPtr hReceiver, ref GpsAPIWrapper.SYSTEMTIME startDate, ref GpsAPIWrapper.SYSTEMTIME endDate);
			
		[DllImport("ConstGpsLib.dll", EntryPoint = "rtkGetxFillSubscriptionDates")]
		private static extern bool rtkGetxFillSubscriptionDatesNative(System.IntPtr hReceiver, ref GpsAPIWrapper.SYSTEMTIME startDate, ref GpsAPIWrapper.SYSTEMTIME endDate);
			
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetRTXFenceControls(System.IntPtr hReceiver, ref ushort rtxFenceControls);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkStartPPP(System.IntPtr hReceiver, ref RTK_PPP_SETTINGS pInfo);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkStopPPP(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkStartNtripClient(System.IntPtr hReceiver, ref RTK_NTRIPCLIENT_SETTINGS pInfo, bool bSetInfoOnly);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkStopNtripClient(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetNtripCaster(System.IntPtr hReceiver, ref RTK_NTRIPCASTER_SETTINGS pInfo);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetKnexStatus(System.IntPtr hReceiver, ref RTK_KNEX_STATUS pStatus);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetKnexLinkQualityThreshold(System.IntPtr hReceiver, ref int iThreshold);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetKnexLinkQualityThreshold(System.IntPtr hReceiver, int iThreshold);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetKnexRSSI(System.IntPtr hReceiver, ref int iRSSI);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetKnexGPRSConnectivity(System.IntPtr hReceiver, int iType);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetKnexNtripStreamCount(System.IntPtr hReceiver, ref uint piNumStreams);

		/// <summary>
		/// Fills both a name buffer and an RTK_STREAMINFO for the given index; the StringBuilder
		/// needs room for the stream name.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetKnexNtripStreamName(System.IntPtr hReceiver, uint streamIndex, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder streams, ref RTK_STREAMINFO pInfo);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetKnexNtripCasterPort(System.IntPtr hReceiver, int iCaster, ref int pPort);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetKnexIpAddress(System.IntPtr hReceiver, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder ip);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkStartNtripServer(System.IntPtr hReceiver, ref RTK_NTRIPSERVER_SETTINGS pInfo, bool bSetInfoOnly);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkStopNtripServer(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkReturnNtripStatus(System.IntPtr hReceiver, ref RTK_NTRIP_STATUS pStatus);

		/// <summary>
		/// Parses text into the 64-bit Bluetooth address; rtkBTDeviceToString goes the other way
		/// into a StringBuilder.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkStringToBTDevice(ref ulong address, [In][MarshalAs(UnmanagedType.LPWStr)]string sDeviceString);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkBTDeviceToString(ref ulong address, [MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder tcDevice);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkNLInitializePhoneSupport();

		[DllImport("ConstGpsLib.dll")]
		public static extern void rtkNLDeinitializePhoneSupport();

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkNLIsPhoneTurnedOn();

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkNLTurnPhoneOn();

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkNLTurnPhoneOff();

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkNLIsPhoneAvailable();

		/// <summary>
		/// Returns the operator name in the StringBuilder and the signal value in dwSignal, a
		/// 32-bit unsigned ref.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkNLGetPhoneSignal([MarshalAs(UnmanagedType.LPWStr)] StringBuilder sOperator, ref UInt32 dwSignal);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetWiFiMode(System.IntPtr hReceiver, ref WLAN_MODE mode);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetWiFiMode(System.IntPtr hReceiver, WLAN_MODE mode);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetWiFiAccessPointConfig(System.IntPtr hReceiver, ref WLAN_AP_CONFIGURATION info);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkStartWiFiNetworkScan(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetWiFiNetworkScanResult(System.IntPtr hReceiver, ref int NumOfSSIDs);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetWiFiScanResultName(System.IntPtr hReceiver, int iIndex, ref SSID_INFO info);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkConnectToAccessPoint(System.IntPtr hReceiver, int iIndex, [MarshalAs(UnmanagedType.LPWStr)] string sKey);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkDisconnectFromAccessPoint(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetTcpIpBase(System.IntPtr hReceiver, int iPort);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetTcpIpRover(System.IntPtr hReceiver, int iPort, [MarshalAs(UnmanagedType.LPWStr)] string remoteIP, int iRemotePort);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetWiFiSSIDAndEncryption(System.IntPtr hReceiver, [MarshalAs(UnmanagedType.LPWStr)] string ssid, ENCRYPTION_TYPE eType, [MarshalAs(UnmanagedType.LPWStr)] string sKey);

		/// <summary>
		/// Gives the RSSI through a ref int and the IP address through a StringBuilder, which needs
		/// room for the address text.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetWiFilClientConnectionStatus(System.IntPtr hReceiver, ref int iRSSI, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder sIPAddress);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkDisableTcpIpBase(System.IntPtr hReceiver, int iPort);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkDisableTcpIpRover(System.IntPtr hReceiver, int iPort);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkReconnectToLastAP(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetWiFiClientConfiguration(System.IntPtr hReceiver, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder sSSID);

		[DllImport("ConstGpsLib.dll")]
		public static extern System.IntPtr rtkConnectToControllerRadio(System.IntPtr hConnection, int network, int channel);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkQuickStartRtx(System.IntPtr hReceiver, double dx, double dy, double dz, double dAntHt);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetBandWidthLimit(System.IntPtr hReceiver, int iPort, int iLimit, int iOutputType);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkIsBrimetoTabletRadioConnected(UInt32 portToCheck);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetEmpowerModuleRadioPort(out int iPort);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkIsEmpowerModuleInstalled();

		/// <summary>
		/// Each tilt callback setter stores a delegate pointer, so the managed delegate must stay
		/// referenced as long as it is registered.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetFilteredTiltDataCallback(System.IntPtr hReceiver, TILT_DATA_FILTERED_PROC pTiltFilteredDataCallback);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetTiltCompensatedPosDataCallback(System.IntPtr hReceiver, TILT_COMPENSATED_POS_PROC pTiltCompensatedPosCallback);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetTiltINSsolutionCallback(System.IntPtr hReceiver, TILT_INS_SOLUTION_PROC pTiltINSsolutionCallback);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkCalibrateTiltEbubble(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkGetEbubbleCalibStatus(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern int rtkGetEbubbleCalibProgress(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkAbortCalibrateEbubble(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSendEbubbleSmoothingDepth(System.IntPtr hReceiver, int iDepth);

		[DllImport("ConstGpsLib.dll")]
		public static extern int rtkGetEbubbleCalibExpiry(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetEbubbleCalibExpiry(System.IntPtr hReceiver, int ExpHours);

		[DllImport("ConstGpsLib.dll")]
		public static extern int rtkGetSecondsSinceLastEbubbleCal(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern int rtkINSenabled(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkEnableINS(System.IntPtr hReceiver, bool Enable);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetINSantennaHeight(System.IntPtr hReceiver, ref RTK_ANTENNAINFO pAntenna);

		[DllImport("ConstGpsLib.dll")]
		public static extern int rtkCurrentDynamicModel(System.IntPtr hReceiver);

		[DllImport("ConstGpsLib.dll")]
		public static extern int rtkSetDynamicModel(System.IntPtr hReceiver, int Model);

		[DllImport("ConstGpsLib.dll")]
		public static extern int rtkEnableStaticBenchTestingINS(System.IntPtr hReceiver, bool Enable, float Heading);

		[DllImport("ConstGpsLib.dll")]
		public static extern int rtkSetOptionFileOutputRate(System.IntPtr hReceiver, int OutputRate);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkUpdateBaseLocation(System.IntPtr hReceiver, double dLat, double dLng, double dHt);

		/// <summary>
		/// Same lifetime rule as the tilt setters: keep the UTILITY_LOCATOR_PROC instance reachable
		/// while it is set.
		/// </summary>
		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkSetUtilityLocatorDataCallback(System.IntPtr hReceiver, UTILITY_LOCATOR_PROC pUtilityLocatorDataCallback);

		[DllImport("ConstGpsLib.dll")]
		public static extern System.IntPtr rtkConnectToUtilityLocator(System.IntPtr hConnection);

		[DllImport("ConstGpsLib.dll")]
		public static extern bool rtkDisconnectUtilityLocator(System.IntPtr hReceiver);

		#endregion
		#region outside of brimeto legacy code

		/// <summary>
		/// Maps each measure-to label from Strings to a case number, 0 to 20 and 22 to 24, for 24
		/// entries in all. It is built on the first non-empty call and kept for the life of the
		/// process, so later changes to what Strings returns do not reach it.
		/// </summary>
		private static Dictionary<string, int> measureToLookup;

		/// <summary>
		/// Looks the text up in measureToLookup and, on a hit, switches on the stored number to
		/// pick the matching SCS900Strings label. Any text that is not in the map comes back
		/// wrapped by NLSmartString.FromFixedText unchanged. For example, text equal to
		/// Strings.Lbl_AntMeasTopOfNotch finds 14 and returns SCS900Strings.Lbl_AntMeas_TopOfNotch.
		/// </summary>
		public static NLSmartString GetTranslatedMeasureToMethodName(string englishText)
		{
			// Null and empty strings return early, before the dictionary is built and before
			// TryGetValue, which would throw on a null key.
			if (String.IsNullOrEmpty(englishText))
			{
				return NLSmartString.Empty;
			}

			if (measureToLookup == null)
			{
				// A collection initializer calls Add, so if any two of these Strings values were
				// equal, building the map would throw ArgumentException on that first call. The
				// capacity of 25 leaves room for the 24 entries.
				measureToLookup = new Dictionary<string, int>(25)
				{
					{Strings.Lbl_AntMeasBottomEdgeChokeRing, 0},
					{Strings.Lbl_AntMeasBottomEdgeGroundPlane, 1},
					{Strings.Lbl_AntMeasBottomFourHoleMount, 2},
					{Strings.Lbl_AntMeasBottomAntenna, 3},
					{Strings.Lbl_AntMeasBottomAntennaMount, 4},
					{Strings.Lbl_AntMeasBottomCenterMount, 5},
					{Strings.Lbl_AntMeasBottomCorner, 6},
					{Strings.Lbl_AntMeasBottomHINotchRtkInit, 7},
					{Strings.Lbl_AntMeasBottomNotch, 8},
					{Strings.Lbl_AntMeasBottomNotchGroundPlane, 9},
					{Strings.Lbl_AntMeasCenterBumper, 10},
					{Strings.Lbl_AntMeasHook4800Tape, 11},
					{Strings.Lbl_AntMeasTopLowerHousingSlope, 12},
					{Strings.Lbl_AntMeasTopLowerHousingVert, 13},
					{Strings.Lbl_AntMeasTopOfNotch, 14},
					{Strings.Lbl_AntMeasVertBottomEdgeGrndPlane, 15},
					{Strings.Lbl_AntMeasVertTopEdgeGrndPlane, 16},
					{Strings.Lbl_AntMeasBottonQuickRelease, 17},
					{Strings.Lbl_AntMeasBottomPoleMount, 18},
					{Strings.Lbl_AntMeasLeverSPS985Extension, 19},
					{Strings.Lbl_AntMeasLeverSPS985ExtensionQR, 20},
					{Strings.Lbl_AntMeasRZ2MatchedBracket, 22},
					{Strings.Lbl_AntMeas5EighthBracket, 23},
					{Strings.Lbl_AntMeasFourHoleBracket, 24}
				};
			}
						
			int index;
			// Uses the dictionary's default comparer, so matching is ordinal and case-sensitive: a
			// label that differs only in case falls through to FromFixedText.
			if (measureToLookup.TryGetValue(englishText, out index))
			{
				// Every number stored in the map has a case here, and 21 is absent from both. A
				// new map entry without a matching case would fall out of the switch and return
				// the untranslated text.
				switch (index)
				{
					case 0:
						return SCS900Strings.Lbl_AntMeas_BottomEdgeChokeRing;
					case 1:
						return SCS900Strings.Lbl_AntMeas_BottomEdgeGroundPlane;
					case 2:
						return SCS900Strings.Lbl_AntMeas_BottomFourHoleMount;
					case 3:
						return SCS900Strings.Lbl_AntMeas_BottomAntenna;
					case 4:
						return SCS900Strings.Lbl_AntMeas_BottomAntennaMount;
					case 5:
						return SCS900Strings.Lbl_AntMeas_BottomCenterMount;
					case 6:
						return SCS900Strings.Lbl_AntMeas_BottomCorner;
					case 7:
						return SCS900Strings.Lbl_AntMeas_BottomHINotchRtkInit;
					case 8:
						return SCS900Strings.Lbl_AntMeas_BottomNotch;
					case 9:
						return SCS900Strings.Lbl_AntMeas_BottomNotchGroundPlane;
					case 10:
						return SCS900Strings.Lbl_AntMeas_CenterBumper;
					case 11:
						return SCS900Strings.Lbl_AntMeas_Hook4800Tape;
					case 12:
						return SCS900Strings.Lbl_AntMeas_TopLowerHousingSlope;
					case 13:
						return SCS900Strings.Lbl_AntMeas_TopLowerHousingVert;
					case 14:
						return SCS900Strings.Lbl_AntMeas_TopOfNotch;
					case 15:
						return SCS900Strings.Lbl_AntMeas_VertBottomEdgeGrndPlane;
					case 16:
						return SCS900Strings.Lbl_AntMeas_VertTopEdgeGrndPlane;
					case 17:
						return SCS900Strings.Lbl_AntMeas_BottonQuickRelease;
					case 18:
						return SCS900Strings.Lbl_AntMeas_BottomPoleMount;
					case 19:
						return SCS900Strings.Lbl_AntMeas_LeverSPS985Extension;
					case 20:
						return SCS900Strings.Lbl_AntMeas_LeverSPS985ExtensionQR;
					case 22:
						return SCS900Strings.Lbl_AntMeas_RZ2MatchedBracket;
					case 23:
						return SCS900Strings.Lbl_AntMeas_5EighthBracket;
					case 24:
						return SCS900Strings.Lbl_AntMeas_FourHoleBracket;

				}
			}
			return NLSmartString.FromFixedText(englishText);
		}

		/// <summary>
		/// Returns false only when the native call fails. A true result with expiryDateSet false
		/// means the receiver answered but reported no date; in both of these cases date is
		/// DateTime.MinValue.
		/// </summary>
		public static bool GetBrimetoWarrantyExpiryDate(IntPtr hReceiver, out bool expiryDateSet, out DateTime date)
		{
			// Starts zero-filled, so if the native call succeeds without writing the struct, wYear
			// stays 0 and the date counts as not set.
			SYSTEMTIME qDate = new SYSTEMTIME();
			bool ret = rtkBrimetoGetWarrantyExpiryDate(hReceiver, ref qDate);
			if (ret == false)
			{
				expiryDateSet = false;
				date = DateTime.MinValue;
				return false;
			}
			// A zero year is the marker for a date that was not set; it returns true because the
			// call itself worked.
			if (qDate.wYear == 0x00)
			{
				expiryDateSet = false;
				date = DateTime.MinValue;
				return true;
			}

			// Only year, month and day are used, so the time parts of the SYSTEMTIME are dropped.
			// A nonzero year with a month of 0 or a day out of range makes this constructor throw
			// ArgumentOutOfRangeException.
			date = new DateTime(qDate.wYear, qDate.wMonth, qDate.wDay);
			expiryDateSet = true;
			return true;
		}

		/// <summary>
		/// Same three outcomes as the warranty helper, but as nullable dates: false with both null
		/// on failure, and otherwise true with each date null only when its own year is 0. A valid
		/// start with an unset end gives a start value and a null end.
		/// </summary>
		public static bool rtkGetRTXSubscriptionDates(IntPtr hReceiver, out DateTime? startDate, out DateTime? endDate)
		{
			GpsAPIWrapper.SYSTEMTIME start = new GpsAPIWrapper.SYSTEMTIME();
			GpsAPIWrapper.SYSTEMTIME end = new GpsAPIWrapper.SYSTEMTIME();

			// The native call fills both SYSTEMTIME values through ref, so they start zero-filled
			// and an unwritten one reads as year 0, which means null.
			bool r = GpsAPIWrapper.rtkGetRTXSubscriptionDatesNative(hReceiver, ref start, ref end);
			if (r == false)
			{
				startDate = null;
				endDate = null;
				return false;
			}

			if (start.wYear == 0)
			{
				startDate = null;
			}
			else
			{
				// Time of day is discarded, and an invalid month or day with a nonzero year throws
				// ArgumentOutOfRangeException rather than returning false.
				startDate = new DateTime(start.wYear, start.wMonth, start.wDay);
			}

			if (end.wYear == 0)
			{
				endDate = null;
			}
			else
			{
				endDate = new DateTime(end.wYear, end.wMonth, end.wDay);
			}

			return true;
		}

		/// <summary>
		/// Identical logic to rtkGetRTXSubscriptionDates, applied to the RTX RAM native entry
		/// point.
		/// </summary>
		public static bool rtkGetRTXRAMSubscriptionDates(IntPtr hReceiver, out DateTime? startDate, out DateTime? endDate)
		{
			GpsAPIWrapper.SYSTEMTIME start = new GpsAPIWrapper.SYSTEMTIME();
			GpsAPIWrapper.SYSTEMTIME end = new GpsAPIWrapper.SYSTEMTIME();

			// Failure of the native call makes both out dates null and returns false before either
			// year is checked.
			bool r = GpsAPIWrapper.rtkGetRTXRAMSubscriptionDatesNative(hReceiver, ref start, ref end);
			if (r == false)
			{
				startDate = null;
				endDate = null;
				return false;
			}

			if (start.wYear == 0)
			{
				startDate = null;
			}
			else
			{
				startDate = new DateTime(start.wYear, start.wMonth, start.wDay);
			}

			if (end.wYear == 0)
			{
				endDate = null;
			}
			else
			{
				endDate = new DateTime(end.wYear, end.wMonth, end.wDay);
			}

			return true;
		}

		/// <summary>
		/// Identical logic again for the xFill native entry point: each date is null when its year
		/// is 0, and false is returned only when the native call fails.
		/// </summary>
		public static bool rtkGetxFillSubscriptionDates(IntPtr hReceiver, out DateTime? startDate, out DateTime? endDate)
		{
			GpsAPIWrapper.SYSTEMTIME start = new GpsAPIWrapper.SYSTEMTIME();
			GpsAPIWrapper.SYSTEMTIME end = new GpsAPIWrapper.SYSTEMTIME();

			// Each end of the range is converted on its own, so either one can be null while the
			// other holds a date.
			bool r = GpsAPIWrapper.rtkGetxFillSubscriptionDatesNative(hReceiver, ref start, ref end);
			if (r == false)
			{
				startDate = null;
				endDate = null;
				return false;
			}

			if (start.wYear == 0)
			{
				startDate = null;
			}
			else
			{
				startDate = new DateTime(start.wYear, start.wMonth, start.wDay);
			}

			if (end.wYear == 0)
			{
				endDate = null;
			}
			else
			{
				endDate = new DateTime(end.wYear, end.wMonth, end.wDay);
			}

			return true;
		}

		#endregion
	}
}
