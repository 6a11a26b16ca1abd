using System.Runtime.InteropServices;

/*
	Lever Arm data is reported in values measured in metres, defined in an 
	Antenna Specific coordinate system of X positive in the radome direction 
	antenna arrow, Y positive to the right of the arrow and in the same 
	horizontal plane and Z positive downwards.

	To convert the measured lever arm values to the IMU coordinate system, 
	they must be pre-multiplied by the transpose of the IMU not aligned to
	aligned misalignment matrix. This will ensure that the lever arm offsets are 
	applied correctly in the proper direction for the centre of rotation, which 
	is at the IMU.

	The velocities are given in the local navigation frame as defined by the 
	Attitude data. Providing the Attitude data is correct, the operator can 
	resolve the velocities correctly with minimal information.

	Note that in this description the term ‘correct’ means ‘close to 
	actual installation’. In the case of a misalignment estimate, the remaining
	misalignment error is just that, which means that the velocities will 
	appear correct although there may be small differences between these 
	velocities and the installation velocities due to the non-zero amount of 
	misalignment error.
 */

namespace Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt
{
	/// <summary>
	/// Not a GSOF packet, just use this class to bundle the three different packets per computed IMU solution
	/// </summary>
	public class GSOF_GSOFTiltINSdata
	{
		public int GPSweek;
		public int GPStimeMsec;

		public int UTCOffset;	// Added in 7.80

		// Time Stamp: 
		// 32-bit Timestamp in milliseconds. Not guaranteed to line up with any other data times. 
		// This timestamp has an unknown or arbitrary epoch and is intended to track the age of the data.  
		// Note that this timestamp may not have the same resolution as other data items that report time in Integer Units.
		public int dwTickCount;

		// 32-bit value that factors in time since power-up, and shows a GNSS reference. 
		// Not guaranteed to be accurate as rollover can cause a discontinuity. 
		// Hardware GNSS power backup is required for this to be accurate. 
		// Can get within 300 ms in most cases.
		public int lGpsTime;

		// Inits to zero until IMU aligns. 
		// This tag will provide 16-bit, full GPS week
		// number when new data is available from the GNSS solution.
		public int iGpsWeek;

		// uint Contains the state of the IMU alignment state machine as explained in Running the IMU
		public enum IMUstatus : int
		{
			GPSOnly = 0,			// Sys Status – GPS Only
			CoarseLeveling = 1,		// Sys Status – Coarse Leveling
			DegradedSolution = 2,	// Sys Status – Degraded Solution
			Aligned = 3,			// Sys Status – Aligned
			FullNavigationMode = 4	// Sys Status – Full Navigation Mode
		}
		public IMUstatus IMUalignmentStatus;

		// uint8 Integer showing the quality indicator used by the receiver to aid the IMU.
		// Integer is directly related to GPS Quality, Menu 1 6 3.
		public enum GPSqualityIndicator : int
		{
			FixInvalid = 0,		// not valid
			GPS_SPS_FixValid = 1,		// GPS SPS valid
			Diff_GPS_SPS_FixValid = 2,	// Diff GPS SPS valid
			GPS_PPS_FixValid = 3,		// GPS P-Code valid, OmniSTAR, RTK Float
			RTK_FixedInt = 4,			// RTK Fixed Integer
			RTK_FloatInt = 5,			// RTK Float Integer
			Estimated = 6,				// Estimated
			ManualInput = 7,			// Manual Input
			Simulator = 8				// Simulator
		}
		public GPSqualityIndicator GPSquality;

		// float The latitude of the IMU which is translated to the antenna position. Value
		// shown is in degrees.
		public double LatitudeDegrees;

		// float The longitude of the IMU which is translated to the antenna position. Value
		// shown is in degrees.
		public double LongitudeDegrees;

		// float The altitude of the IMU which is translated to the antenna position. Value
		// shown is in meters.
		public double AltitudeMeters;

		// float Filtered IMU velocities expressed in local navigation frame (metres per second).
		public float NorthVelocityMperS;
		// Filtered IMU velocities expressed in local navigation frame (metres per second).
		public float EastVelocityMperS;
		// Filtered IMU velocities expressed in local navigation frame (metres per second).
		public float DownVelocityMperS;

		// float Norm of the 3-D velocities in local navigation metres per second.
		public float TotalSpeedMperS;

		// float Filtered IMU attitudes expressed in local navigation frame. Roll is measured
		// as right side down as positive with the rover pointed North. Value shown is
		// in degrees.
		public double RollDegrees;
		// Filtered IMU attitudes expressed in local navigation frame. Pitch is measured
		// as nose up as positive with the rover pointed North. Value shown is in degrees.
		public double PitchDegrees;
		public double HeadingDegrees;

		// float Filtered IMU attitudes expressed in local navigation frame. Heading is measured
		// as positive towards East with the rover pointed North. Value shown is in
		// degrees.
		public double TrackAngleDegrees;

		// float Filtered IMU angular rates expressed in body frame. X is measured as right side
		// down as positive with the rover pointed North, Y is measured as nose up as
		// positive, Z is measured as positive towards East with the rover pointed North.
		// Rate shown is degrees per second.
		public float AngularRateXdegPerS;
		// as positive towards East with the rover pointed North.
		public float AngularRateYdegPerS;
		// as positive towards East with the rover pointed North.
		public float AngularRateZdegPerS;

		// float Filtered IMU accelerations of the IMU (measured in terms of gravities)
		// expressed in the IMU’s body frame. The X axis reports longitudinal accel
		// (metres per second per second), Y axis provides traverse accel (metres per
		// second per second), and Z axis provides down accel (metres per second per
		// second).
		public float LongitudinalAccelX;
		// expressed in the IMU’s body frame.
		public float TraverseAccelY;
		// expressed in the IMU’s body frame.
		public float DownAccelZ;
	}
}
