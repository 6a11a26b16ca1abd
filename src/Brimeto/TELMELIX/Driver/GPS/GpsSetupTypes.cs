using System;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources;

using static Brimeto.TELMELIX.Driver.GPS.GpsAPIWrapper;
using Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt;

namespace Brimeto.TELMELIX.Driver.GPS
{
	#region Public enumerations

	/// <summary>
	/// GPS Connection types, used for GPS connection setup
	/// </summary>
	public enum GPSConnectionTypes
	{
		/// <summary>
		/// Communication through Bluetooth connection.
		/// </summary>
		Bluetooth = 0,
		/// <summary>
		/// Communication through cable connection.
		/// </summary>
		Cable,
		/// <summary>
		/// Communication through internal GPS receiver.
		/// </summary>
		Internal,
		/// <summary>
		/// Communication through emulator.
		/// </summary>
		Emulator,	
		/// <summary>
		/// Communication through 'Rocky emulator',  an emulator that simulates the
		/// movements of the instrument's antenna in the bubble.
		/// </summary>
		RockyEmulator,		
		/// <summary>
		/// Communication through 'Tennis ball emulator',  an emulator that simulates the
		/// movements of the instrument's antenna in the bubble.
		/// </summary>
		TennisballEmulator,	
		/// <summary>
		/// Communication through GCS900_to_TELMELIX,  an external application for setting up an instrument
		/// </summary>
		GSCStoSCS,	
		/// <summary>
		/// Communication through 'Chinstrap emulator',  an emulator that simulates the
		/// movements of a chinstrap antenna in the bubble.
		/// </summary>
		ChinstrapEmulator,		
		/// <summary>
		/// Communication through an internet receiver.
		/// </summary>
		InternetReceiver,		
		/// <summary>
		/// For testing purposes only.
		/// </summary>
		LastValue
	}

	/// <summary>
	/// Base location types used for GPS setup
	/// </summary>
	public enum BaseLocationTypes
	{
		/// <summary>
		/// Base location is control point.
		/// </summary>
		UseControlPoint = 0,
		/// <summary>
		/// Base location is unknown point.
		/// </summary>
		UseUnknownPoint,
		/// <summary>
		/// Base point with known N-E-Z coordinates.
		/// </summary>
		EnterNEZ,
		/// <summary>
		/// Base point with known Latitude-Longitude-Height coordinates.
		/// </summary>
		EnterLLH,
		/// <summary>
		/// Base anywhere.
		/// </summary>
		BaseAnywhere
	}

	/// <summary>
	/// How the base position is obtained; stored in the same place as BaseLocationTypes
	/// (ConnectGPSArgs.LastBaseLocationOption), so each method has that option's value.
	/// </summary>
	public enum RefPositionCalcMethodEnum
	{
		/// <summary>
		/// The base sends its own (unknown) position.
		/// </summary>
		DIRECT_RTCM = BaseLocationTypes.UseUnknownPoint,
		/// <summary>
		/// Base position entered as N-E-Z coordinates.
		/// </summary>
		SCLIB_BASE = BaseLocationTypes.EnterNEZ,
		/// <summary>
		/// Base position entered as Latitude-Longitude-Height coordinates.
		/// </summary>
		RADIO_CALCULATED = BaseLocationTypes.EnterLLH,
		/// <summary>
		/// Base position read from the receiver (base anywhere).
		/// </summary>
		READ_FROM_RECEIVER = BaseLocationTypes.BaseAnywhere
	}

	/// <summary>
	/// Base differential methods; stored in ConnectGPSArgs.LastBaseCorrectionMethod.
	/// </summary>
	public enum GPSDifferentialMethod
	{
		/// <summary>
		/// Variable range: corrections sent over the internet (IBSS).
		/// </summary>
		VariableRange = ReceiverSetupParameters.BaseCorrectionOptions.InternetRadio
	}

	/// <summary>
	/// Auto base flag values of the receiver.
	/// </summary>
	public enum AutoSetBaseFlag
	{
		/// <summary>
		/// The receiver does not start as a base by itself.
		/// </summary>
		Unused = 0,
		/// <summary>
		/// The receiver starts as a base at its autonomous position.
		/// </summary>
		EGNOS = 1
	}

	/// <summary>
	/// Options of the receiver setup. The correction options are stored in the same places as the
	/// GPSCorrectionTypes (ConnectGPSArgs.LastCorrectionMethod, LastBaseCorrectionMethod), so each has
	/// the value of its correction type.
	/// </summary>
	public static class ReceiverSetupParameters
	{
		/// <summary>
		/// The connection type (ConnectGPSArgs.LastConnectionType) of a receiver that is used as it is:
		/// the controller's internal GPS.
		/// </summary>
		public const int ConnectLastUsedReceiver = (int)GPSConnectionTypes.Internal;

		public enum BaseCorrectionOptions
		{
			InternalRadio = Framework.Position.GPSCorrectionTypes.Internal,
			SerialCable = Framework.Position.GPSCorrectionTypes.Wire,
			BluetoothRadio = Framework.Position.GPSCorrectionTypes.BlueTooth,
			InternetRadio = Framework.Position.GPSCorrectionTypes.IBSSHead,
			ThirdPartyRadio = Framework.Position.GPSCorrectionTypes.IP,
			WLANRadio = Framework.Position.GPSCorrectionTypes.WiFi,
			GeoRadio = Framework.Position.GPSCorrectionTypes.GeoRadio
		}

		public enum ReceiverCorrectionOptions
		{
			InternalRadio = Framework.Position.GPSCorrectionTypes.Internal,
			SerialCable = Framework.Position.GPSCorrectionTypes.Wired,
			BluetoothRadio = Framework.Position.GPSCorrectionTypes.Bluetooth,
			IBSS = Framework.Position.GPSCorrectionTypes.IBSS,
			TCC = Framework.Position.GPSCorrectionTypes.Tccmobile,
			VRS = Framework.Position.GPSCorrectionTypes.Vrs,
			ThirdPartyRadio = Framework.Position.GPSCorrectionTypes.SpecialRadio,
			WLANRadio = Framework.Position.GPSCorrectionTypes.NetworkRTKiWLAN,
			RTX = Framework.Position.GPSCorrectionTypes.RTXandxFill,
			ControllersRadio = Framework.Position.GPSCorrectionTypes.ControllerRadio,
			EGNOS = Framework.Position.GPSCorrectionTypes.Sbas,
			BaseAnywhere = Framework.Position.GPSCorrectionTypes.Basemark,
			Static = Framework.Position.GPSCorrectionTypes.RTKCorrectionStatic
		}
	}

	/// <summary>
	/// GPS/GUS900 Setup mode used in GPS setup
	/// </summary>
	public enum GpsSetupMode
	{
		/// <summary>
		/// Instrument is set as base station.
		/// </summary>
		Base = 0,
		/// <summary>
		/// Instrument is set as rover station.
		/// </summary>
		Rover = 1
	}

	/// <summary>
	/// Omnistar initialization types
	/// </summary>
	public enum OmnistarInitType
	{
		/// <summary>
		/// No initialisation option chosen.
		/// </summary>
		NOT_SET = -1,
		/// <summary>
		/// Use last logged location.
		/// </summary>
		UseLastLocation = 0,
		/// <summary>
		/// Use known location.
		/// </summary>
		UseKnownPoint,
		/// <summary>
		/// Use first measured location.
		/// </summary>
		UseUnknownPoint,
		/// <summary>
		/// Initialize while measuring points.
		/// </summary>
		InitWhileMoving,
	}

	/// <summary>
	/// Blade type.
	/// </summary>
	public enum GCSBladeTypes
	{
		/// <summary>
		/// Left blade.
		/// </summary>
		Left = 0,
		/// <summary>
		/// Center blade.
		/// </summary>
		Center,
		/// <summary>
		/// Right blade.
		/// </summary>
		Right
	}

	/// <summary>
	/// RTX condition fences.
	/// </summary>
	public enum RTX_Condition
	{
		/// <summary>
		/// All fences.
		/// </summary>
		RTXFence_All = 0,
		/// <summary>
		/// High latitude fence.
		/// </summary>
		RTXFence_HighLat,
		/// <summary>
		/// Semi wet fence.
		/// </summary>
		RTXFence_SemiWet,
		/// <summary>
		/// Normal fence.
		/// </summary>
		RTXFence_Normal,
		/// <summary>
		/// Wet fence.
		/// </summary>
		RTXFence_Wet
	}

	/// <summary>
	/// RTX service types.
	/// </summary>
	public enum RTX_Type
	{
		/// <summary>
		/// xFill.
		/// </summary>
		RTX_xFill = 0,
		/// <summary>
		/// CenterPoint standard.
		/// </summary>
		RTX_CtrPtStd,
		/// <summary>
		/// CenterPoint RAM.
		/// </summary>
		RTX_CtrPtRAM,
		/// <summary>
		/// FieldPoint.
		/// </summary>
		RTX_FieldPt,
		/// <summary>
		/// RangePoint.
		/// </summary>
		RTX_RangePt,
		/// <summary>
		/// ViewPoint.
		/// </summary>
		RTX_ViewPt
	}

	#endregion

	/// <summary>
	/// Base station stream information with its distance.
	/// </summary>
	public struct IBSS_BASE_INFO
	{
		/// <summary>
		/// Stream information.
		/// </summary>
		public GpsAPIWrapper.RTK_STREAMINFO streamInfo;
		/// <summary>
		/// Distance to the base.
		/// </summary>
		public double dDistance;
	}
}

////////////////////////////////////////////////////////////
////////////////////////////////////////////////////////////
// Statics

/// <summary>
/// Contains platform related static methods and properties
/// </summary>
internal static class BrimetoModelInfo
{
	internal static string GetModelName(BrimetoModel model)
	{
		switch (model)
		{
			case BrimetoModel.rtkBrimeto5700:		return StringDecryptor.Decrypt("5.64.26", 63331);
			case BrimetoModel.rtkBrimeto5800:		return StringDecryptor.Decrypt("5.59.98", 58196);
			case BrimetoModel.rtkBrimetoR7:			return StringDecryptor.Decrypt("5.59.1", 58537);
			case BrimetoModel.rtkBrimetoR8:			return StringDecryptor.Decrypt("5.61.2", 59982);
			case BrimetoModel.rtkBrimetoSPS770:		return StringDecryptor.Decrypt("5.58.80", 62646);
			case BrimetoModel.rtkBrimetoSPS780:		return StringDecryptor.Decrypt("5.61.72", 62008);
			case BrimetoModel.rtkBrimetoSPS750:		return StringDecryptor.Decrypt("5.56.96", 57467);
			case BrimetoModel.rtkBrimetoSPS850:		return StringDecryptor.Decrypt("5.62.95", 61469);
			case BrimetoModel.rtkBrimetoSPS880:		return StringDecryptor.Decrypt("5.62.33", 61803);
			case BrimetoModel.rtkBrimetoSPS550:		return StringDecryptor.Decrypt("5.61.02", 60286);
			case BrimetoModel.rtkBrimetoSPS356:		return StringDecryptor.Decrypt("5.61.90", 58796);
			case BrimetoModel.rtkBrimetoSPS351:		return StringDecryptor.Decrypt("5.61.45", 59440);
			case BrimetoModel.rtkBrimetoSPS456:		return StringDecryptor.Decrypt("5.63.68", 60938);
			case BrimetoModel.rtkBrimetoR8Model2:	return StringDecryptor.Decrypt("5.61.32", 60616);
			case BrimetoModel.rtkBrimetoSPS751:		return StringDecryptor.Decrypt("5.56.87", 58191);
			case BrimetoModel.rtkBrimetoSPS851:		return StringDecryptor.Decrypt("5.56.30", 58974);
			case BrimetoModel.rtkBrimetoSPS551:		return StringDecryptor.Decrypt("5.58.49", 58515);
			case BrimetoModel.rtkBrimetoSPS781:		return StringDecryptor.Decrypt("5.61.65", 63359);
			case BrimetoModel.rtkBrimetoSPS881:		return StringDecryptor.Decrypt("5.62.18", 58194);
			case BrimetoModel.rtkBrimetoSPS651:		return StringDecryptor.Decrypt("5.56.05", 58757);
			case BrimetoModel.rtkBrimetoR7GNSS:		return StringDecryptor.Decrypt("5.58.62", 58568);
			case BrimetoModel.rtkBrimeto5800II:		return StringDecryptor.Decrypt("5.60.81", 58820);
			case BrimetoModel.rtkBrimeto5700II:		return StringDecryptor.Decrypt("5.64.01", 61719);
			case BrimetoModel.rtkBrimetoSPS882:		return StringDecryptor.Decrypt("5.62.27", 61992);
			case BrimetoModel.rtkBrimetoR8GNSS:		return StringDecryptor.Decrypt("5.60.02", 58018);
			case BrimetoModel.rtkBrimetoR6:			return StringDecryptor.Decrypt("5.58.26", 62571);
			case BrimetoModel.rtkBrimetoSPS852:		return StringDecryptor.Decrypt("5.60.02", 58235);
			case BrimetoModel.rtkBrimetoSPS985:		return StringDecryptor.Decrypt("5.58.21", 60283);
			case BrimetoModel.rtkBrimetoSPS985L:	return StringDecryptor.Decrypt("5.64.81", 60909);
			case BrimetoModel.rtkBrimetoSPS986:		return StringDecryptor.Decrypt("5.59.89", 58849);
			case BrimetoModel.rtkBrimetoSPS585:		return StringDecryptor.Decrypt("5.62.71", 60726);
			case BrimetoModel.rtkBrimetoSPS855:		return StringDecryptor.Decrypt("5.57.09", 60640);
			case BrimetoModel.rtkBrimetoR6_2:		return StringDecryptor.Decrypt("5.58.80", 61602);
			case BrimetoModel.rtkBrimetoR6_3:		return StringDecryptor.Decrypt("5.59.58", 58672);
			case BrimetoModel.rtkBrimetoR6_4:		return StringDecryptor.Decrypt("5.59.32", 58885);
			case BrimetoModel.rtkBrimetoR10:		return StringDecryptor.Decrypt("5.59.49", 60238);
			case BrimetoModel.rtkBrimetoR8_4:		return StringDecryptor.Decrypt("5.63.82", 63111);
			case BrimetoModel.rtkBrimetoR4_3:		return StringDecryptor.Decrypt("5.58.75", 57880);
			case BrimetoModel.rtkBrimetoR8s:		return StringDecryptor.Decrypt("5.57.76", 61155);
			case BrimetoModel.rtkBrimetoR9s:		return StringDecryptor.Decrypt("5.57.53", 60700);
			case BrimetoModel.rtkBrimetoNetR9:      return StringDecryptor.Decrypt("5.62.15", 59109);
			case BrimetoModel.rtkBrimetoNetR9Geo:   return StringDecryptor.Decrypt("5.58.95", 63464);
			case BrimetoModel.rtkBrimetoNetR9TiM:   return StringDecryptor.Decrypt("5.64.32", 62619);
			case BrimetoModel.rtkBrimetoUnknownModel:	// fall through to unknown
			default:								return StringDecryptor.Decrypt("5.63.50", 59947);
		}
	}
	/// <summary>
	/// The version a model's firmware should have, or null when its (hidden) text is no version.
	/// </summary>
	internal static Version GetModelVersion(BrimetoModel model)
	{
		Version ToVersion(string text) => Version.TryParse(text, out Version version) ? version : null;

		switch (model)
		{
			case BrimetoModel.rtkBrimeto5700:
			case BrimetoModel.rtkBrimeto5800:
			case BrimetoModel.rtkBrimetoR7:
			case BrimetoModel.rtkBrimetoR8:
			case BrimetoModel.rtkBrimetoSPS770:
			case BrimetoModel.rtkBrimetoSPS780:
				{
					return ToVersion(StringDecryptor.Decrypt("5.64.15", 62331));
				}
			case BrimetoModel.rtkBrimetoR8Model2:
			case BrimetoModel.rtkBrimetoR7GNSS:
			case BrimetoModel.rtkBrimeto5800II:
			case BrimetoModel.rtkBrimeto5700II:
			case BrimetoModel.rtkBrimetoR8GNSS:
			case BrimetoModel.rtkBrimetoR6:
			case BrimetoModel.rtkBrimetoR6_2:
				{
					return ToVersion(StringDecryptor.Decrypt("5.56.88", 57360));
				}
			case BrimetoModel.rtkBrimetoR6_3:
			case BrimetoModel.rtkBrimetoR10:
			case BrimetoModel.rtkBrimetoR6_4:
			case BrimetoModel.rtkBrimetoR8_4:
			case BrimetoModel.rtkBrimetoR4_3:
			case BrimetoModel.rtkBrimetoR8s:
				{
					return ToVersion(StringDecryptor.Decrypt("5.58.57", 60382));
				}
			case BrimetoModel.rtkBrimetoSPS880:
			case BrimetoModel.rtkBrimetoSPS781:
			case BrimetoModel.rtkBrimetoSPS881:
				{
					return ToVersion(StringDecryptor.Decrypt("5.59.61", 60568));
				}

			case BrimetoModel.rtkBrimetoSPS750:
			case BrimetoModel.rtkBrimetoSPS850:
			case BrimetoModel.rtkBrimetoSPS751:
			case BrimetoModel.rtkBrimetoSPS851:
				{
					return ToVersion(StringDecryptor.Decrypt("5.57.02", 57750));
				}

			case BrimetoModel.rtkBrimetoSPS550:
			case BrimetoModel.rtkBrimetoSPS551:
			case BrimetoModel.rtkBrimetoSPS651:
			case BrimetoModel.rtkBrimetoSPS356:
			case BrimetoModel.rtkBrimetoSPS456:
			case BrimetoModel.rtkBrimetoSPS351:
				{
					return ToVersion(StringDecryptor.Decrypt("5.54.38", 60706));
				}

			case BrimetoModel.rtkBrimetoR9s: 
			case BrimetoModel.rtkBrimetoNetR9:
			case BrimetoModel.rtkBrimetoNetR9Geo:
			case BrimetoModel.rtkBrimetoNetR9TiM:
				return ToVersion(StringDecryptor.Decrypt("5.61.85", 63413));

			case BrimetoModel.rtkBrimetoSPS882:
			case BrimetoModel.rtkBrimetoSPS852:
			case BrimetoModel.rtkBrimetoSPS985:
			case BrimetoModel.rtkBrimetoSPS855:
			case BrimetoModel.rtkBrimetoSPS985L:
			case BrimetoModel.rtkBrimetoSPS585:
			{
				return ToVersion(StringDecryptor.Decrypt("5.63.40", 59759));
			}

			case BrimetoModel.rtkBrimetoSPS986:
			{
				return ToVersion(StringDecryptor.Decrypt("5.56.57", 58167));
			}

			case BrimetoModel.rtkBrimetoUnknownModel:	// fall through to unknown
			default:									return null;
		}
	}
}
