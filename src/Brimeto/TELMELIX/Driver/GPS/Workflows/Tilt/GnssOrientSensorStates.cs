using System;

namespace Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt
{
	/// <summary>
	/// Orientation sensor State masks
	/// </summary>
	[Flags]
	public enum GnssOrientSensorStates
	{
        /// <summary>
        /// Sensor State Initialized 1
        /// </summary>
		GPS4000_OrientSensorStateInitialised = 1,
        /// <summary>
        /// Sensor State Calibrated mask 2 + 4 + 8
        /// </summary>
		GPS4000_OrientSensorStateCalMask = 2 /* Mask specifying a calibration */
				+ 4 /* Mask */
				+ 8, /* Mask */
        /// <summary>
        /// Sensor State Calibrated not 0
        /// </summary>
		GPS4000_OrientSensorStateNotCalibrated = 0,
        /// <summary>
        /// Sensor State Calibrated Ok 2
        /// </summary>
		GPS4000_OrientSensorStateCalCompleteOk = 2,
        /// <summary>
        /// Sensor State Calibrated In Progress 4
        /// </summary>
		GPS4000_OrientSensorStateCalInProgress = 4,
        /// <summary>
        /// Sensor State Calibrated Failed 
        /// </summary>
		GPS4000_OrientSensorStateCalFailed = 2 /* Mask */
											+ 4, /* Mask */
        /// <summary>
        /// Sensor State Calibrated Expired 8
        /// </summary>
		GPS4000_OrientSensorStateCalExpired = 8,
        /// <summary>
        /// Sensor State Faulty 16
        /// </summary>
		GPS4000_OrientSensorStateFaulty = 16,
        /// <summary>
        /// Sensor State 3D mask 2 + 8 + 32
        /// </summary>
		GPS4000_OrientSensorState3DMask = 2 /* Mask specifying a calibration */ 
										+  GPS4000_OrientSensorStateCalExpired 
										+ 32, /* Mask */
        /// <summary>
        /// Sensor State 3D cal ok 32
        /// </summary>
		GPS4000_OrientSensorState3DCalOk = 32
	}
}

internal enum ConnectionState
{
	Idle = 0,
	Connecting = 1,
	Connected = 2,
	Paused = 4,
	Failed = 8
}
