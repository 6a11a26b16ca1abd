using Brimeto.TELMELIX.Driver.GPS;

namespace Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt
{
	/// <summary>
	/// Not a GSOF packet, just use this class to bundle the three different packets per computed sensor
	/// </summary>
	public class GSOF_GSOFTiltInfo
	{
		public GnssOrientSensorStates AccelFlags;	// Bits 0 and 1 of Sensor Status flag byte (ADNU and OVRRNG respectively)
		public GnssEBubbleFlags EBubbleFlags; // Added in 7.80, Actually in the GSOF43 Packet

		public double AccelX;		// Acceleration - X axis	metres per sec2	4 x 8 IEEE754
		public double AccelY;       // Acceleration – Y axis		metres per sec2	4 x 8 IEEE754
		public double Res_XX;       // Residual – 1st Element 1/4V Float
		public double Res_YY;       // Residual – 2nd Element 1/4V Float
		public double Res_XY;       // Residual – 3rd Element 1/4V Float
		public double TiltX;		// Tilt – Roll from local vertical		degrees	4 x 8 IEEE754
		public double TiltY;		// Tilt – Pitch from local vertical		degrees	4 x 8 IEEE754
		public double Tilt;			// Tilt – angle from local vertical		degrees	4 x 8 IEEE754
		public double Residual;		// Maximum residual		metres per sec2	4 x 8 IEEE754
	}
}
