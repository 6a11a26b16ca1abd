using System;

namespace Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt
{
    /// <summary>
    /// Electronic bubble state flags
    /// </summary>
    [Flags]
    public enum GnssEBubbleFlags
    {
    	DataValid = 1,
    	NotCalibrated = 2,
    	TimeNotKnown = 4,
    	FilterNotConverged = 8,
    	/// <summary>Time base field (mask); TimeGPS is its GPS-time value.</summary>
    	Timebase = 0x30,
    	TimeGPS = 0
    }
}

internal enum RadioModeFlags
{
	Primary = 1,
	Secondary = 2,
	Tertiary = 4,
	Quaternary = 8,
	tfVersionParameterClass3 = 16
}
