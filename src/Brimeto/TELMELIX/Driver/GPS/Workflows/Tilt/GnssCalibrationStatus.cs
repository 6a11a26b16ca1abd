using System;

namespace Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt
{
	/// <summary>
	/// This is a computed class, not a direct GSOF packet
	/// </summary>
	public class GnssCalibrationStatus
	{
		public bool Naked;
		public byte ProgressPercent;
		public GnssOrientSensorStates AccelCalibStatus;
		public byte GyroCalibStatus;
		public byte CompassCalibStatus;
		public UInt16 CalibrationHours;
		public System.Nullable<System.DateTime> GPSTime; // Added in 7.80
		public byte Viscosity;
	}
}
