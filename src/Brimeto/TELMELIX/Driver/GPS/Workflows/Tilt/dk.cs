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
    	FilterNotConverged = 8
    }
}

internal enum RadioModeFlags
{
	Primary = 1,
	Secondary = 2,
	Tertiary = 4,
	Quaternary = 8
}
