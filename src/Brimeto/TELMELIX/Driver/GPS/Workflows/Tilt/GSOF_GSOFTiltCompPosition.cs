using System;

namespace Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt
{
	/// <summary>
	/// Not a GSOF packet, just use this class to bundle the three different packets per computed position
	/// </summary>
	public class GSOF_GSOFTiltCompPosition
	{
		public System.Nullable<DateTime> GPSTime;	// Added in 7.80
		public int GPSweek;
		public int GPStimeMsec;

		public byte AccelFlags;
		public byte GyroFlags;
		public byte MagnetometerFlags;

		[Flags]
		public enum Flags : int
		{
			PosInvalid = 0x1,
			E_Compass = 0x2,
			D_Compass = 0x4,
			AccExcessMotion = 0x8,
			MagExcessMotion = 0x10,
			RtkError = 0x20,
			ExcessTiltError = 0x40
		}
		public Flags CompPositionFlags; // Added in 7.80

		public System.Nullable<double> GroundX; // Added in 7.80, older versions wrote NaN instead of null
		public System.Nullable<double> GroundY;
		public System.Nullable<double> GroundZ;

		public System.Nullable<double> CovarianceXX;
		public System.Nullable<double> CovarianceXY;
		public System.Nullable<double> CovarianceXZ;
		public System.Nullable<double> CovarianceYY;
		public System.Nullable<double> CovarianceYZ;
		public System.Nullable<double> CovarianceZZ;

		public GSOF_YPR attitude;
		public GSOF_YPR_VCV attitude_vcv;

		public byte MagnetometerStrengthQuality;
		public byte MagnetometerDirectionQuality;

		// The next few are only sent if antenna offsets are available
		public System.Nullable<double> ApcX;
		public System.Nullable<double> ApcY;
		public System.Nullable<double> ApcZ;

		public bool IsValidPosn
		{
			get { return GroundX.HasValue && GroundY.HasValue && GroundZ.HasValue; }
		}

		public void SetAccExcessMovementFlag()
		{
			CompPositionFlags |= Flags.AccExcessMotion;
		}
	}
}
