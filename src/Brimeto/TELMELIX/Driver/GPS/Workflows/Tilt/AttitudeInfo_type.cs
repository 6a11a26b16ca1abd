namespace Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt
{
	/// <summary>
	/// Yaw, pitch and roll values
	/// </summary>
	public struct GSOF_YPR
	{
		/// <summary>
		/// Pitch
		/// </summary>
		public double Pitch;
		/// <summary>
		/// Roll
		/// </summary>
		public double Roll;
		/// <summary>
		/// Yaw
		/// </summary>
		public double Yaw;
	}

	/// <summary>
	/// Yaw, pitch and roll variance-covariance values
	/// </summary>
	public struct GSOF_YPR_VCV
	{
		/// <summary>
		/// Pitch-pitch
		/// </summary>
		public double pitch_pitch;
		/// <summary>
		/// Pitch-roll
		/// </summary>
		public double pitch_roll;
		/// <summary>
		/// Pitch-yaw
		/// </summary>
		public double pitch_yaw;
		/// <summary>
		/// Roll-roll
		/// </summary>
		public double roll_roll;
		/// <summary>
		/// Roll-yaw
		/// </summary>
		public double roll_yaw;
		/// <summary>
		/// Yaw-yaw
		/// </summary>
		public double yaw_yaw;
	}

	/// <summary>
	/// Attitude information
	/// </summary>
	public struct AttitudeInfo_type
	{
		/// <summary>
		/// Attitude
		/// </summary>
		public GSOF_YPR Attitude;
		/// <summary>
		/// Attitude standard deviation
		/// </summary>
		public GSOF_YPR AttitudeStdDev;
		/// <summary>
		/// Magnetic direction disturbance
		/// </summary>
		public double MagDirectionDisturbance;
		/// <summary>
		/// Magnetic strength disturbance
		/// </summary>
		public double MagStrengthDisturbance;
	}
}
