using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Application;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Utilities;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;
using WorkflowArgs = Brimeto.TELMELIX.Framework.WorkflowArgs;

namespace Brimeto.TELMELIX.Driver.GPS
{
	#region - GPS Interface -
	/// <summary>
	///  A GPS Interface class - Implements Position information through GPS or Fake GPS classes depending on connection
	///  Used by both TDC and TSCe and uses the scale conversion from the driver
	///  GPS interface is the interface accessed by the application
	/// </summary>
    public partial class GPSInterface : IComponentObject, IPositionInterface
    {
		#region - Internal Variables -
		internal static GPSManager          ReceiverManager            = null;
        static GPSConnectionManager         connectionManager          = null;		                                        // Connection points to GPS - could be Mouse

        private bool                fallbackResult      = false;         // if true - No actual GPS
		private bool                fakeRocky           = false;       // if true - No actual GPS
        private bool                fakeChinstrap       = false;   // if true - No actual GPS
        private bool                fakeTennisball      = false;  // if true - No actual GPS

        private SUPPORTEDANTENNAS                       antennaType;                // Rover antenna type
        private GpsAPIWrapper.RTK_ANTENNAINFO           antennaInfo;
        private SUPPORTEDANTENNAS                       baseAntenna;                // Base antenna type
        private GpsAPIWrapper.RTK_ANTENNAINFO           baseAntennaInfo;
        private NLLocation                              lastLocation;
        private IDeviceData                             deviceData;
        private int                                     roverWirelessMode;
        private int                                     baseWirelessMode;
        private GpsAPIWrapper.APPLICATION_LOGGER_HOOK   applicationLoggerHook;
        private static GPSInterface                     instance;
        internal GCSToSCSConnection                     gcsConnection;
        private GpsAPIWrapper.TILT_DATA_FILTERED_PROC   tiltDataFilteredCallback;
        private GpsAPIWrapper.TILT_COMPENSATED_POS_PROC tiltCompensatedPosCallback;
        private GpsAPIWrapper.TILT_INS_SOLUTION_PROC    tiltInsSolutionCallback;
        private byte[]                                  softPanelBuffer;
        private MEASUREMODE                             measureMode;
        private bool                                    multiBaseEnabled;
        private List<MultiBaseInfo>                     multiBaseList;
        protected NLSmartString[]                       m_DirectionStrings;
        public double                                   ELLIPSOID_A;
        public double                                   ELLIPSOID_F;
        private INSstate                                InsState;
        public static bool                              isOutOfTiltTolerance;
        private int                                     bubbleDiameter;
        public IntPtr                                   m_activeUtilityLocator;
        private GpsAPIWrapper.UTILITY_LOCATOR_PROC      utilityLocatorCallback;
        private NewRadioDetectionDataDelegate           radioDetectionCallback;
        private IApplication                            application;                // The application object pointer
        private bool                                    isBnaBuild;
		#endregion - Internal Variables -

        [DllImport("Yuma2Api.dll", EntryPoint = "SetXBayStatus")]
        public static extern int SetXBayStatus(byte byteStatus);

        [DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState")]
        private static extern bool InternetGetConnectedState(out int description, int reservedValue);

        public  bool                IsFakeGPS
        {
            get { return fallbackResult; }
        }
        public bool IsFakeRocky
        {
            get { return fakeRocky; }
        }
        public bool IsFakeChinstrap
        {
            get { return fakeChinstrap; }
        }
        public bool IsFakeTennisball
        {
            get { return fakeTennisball; }
        }
		/// <summary>
		/// The TESTLAT method defines the latitude that the TESTMOUSE connects and defines the initial position of the TESTMOUSE
		/// </summary>
		/// <returns>The test mouse latitude value as a double</returns>
		public static double TESTLAT()
		{
			int LatDeg = 44;																// Start Latitude (degrees) for TESTMOUSE
			int LatMin = 33;																// Start Latitude (minutes) for TESTMOUSE
			int LatSec = 0;																	// Start Latitude (seconds) for TESTMOUSE

			return NLMath.DEG2RAD((double)LatDeg + ((double)LatMin / 60) + ((double)LatSec / 3600));		// Calculate the decimal value in radians
		}

		/// <summary>
		/// The TESTLNG method defines the longitude that the TESTMOUSE connects and defines the initial position of the TESTMOUSE
		/// </summary>
		/// <returns>The test mouse longitude value as a double</returns>
		public static double TESTLNG()
		{
			return NLMath.DEG2RAD(-123.27);													// Start Longitude (degrees) for TESTMOUSE, in radians
		}

		/// <summary>
		/// The TESTHT method defines the height of the TESTMOUSE
		/// </summary>
		/// <returns>The test mouse height value as a double</returns>
		public static double TESTHT()
		{
            double testHt = 50; // force height to 50m for better clarity
			return testHt;																	// Return the calculated height value as a double
		}


        internal IApplication       Application
        {
            get { return application; }
            private set { application = value; }
        }

        public GPSCorrectionTypes   CurrentCorrectionType { get; private set; }              // Type of mode we are in
        public bool                 UsingBaseAnywhere { get; private set; }                              // If true - then RoverAnywhere patch is in use
        public bool                 IsBNABuild
        {
            get { return isBnaBuild; }
            set { isBnaBuild = value; }
        }

        internal IApplicationLogger ApplicationLogger { get; private set; }                           // Logger used to log data from current application

        public static void SetShapeObjectDB(IShapeObjectDB db, bool bBNA )
        {
        	ReceiverManager.SetShapeObjectDB( db );
            TheReceivers.IsBNABuild = bBNA;
        }

		#region -- GPS Receiver Singleton Pattern --
		/// <summary>
		/// Gets an gps interface
		/// </summary>
		/// <value>
		/// A gps interface
		/// </value>
		public static GPSInterface	 TheReceivers
		{
			get
			{
				if (instance == null)
				{
					instance = new GPSInterface();
				}
				return instance;
			}
		}

		private GPSInterface()
		{
			baseAntenna = SUPPORTEDANTENNAS.HIPER;                                     // Default Antenna selection
            roverWirelessMode = 1;                         // Default wireless mode
            baseWirelessMode = 1;                        // Default wireless mode
            softPanelBuffer = new byte[160];

            multiBaseList = new List<MultiBaseInfo>();

            m_DirectionStrings = new NLSmartString[]{
													   SCS900Strings.Lbl_North_Abbr,
													   SCS900Strings.Lbl_NorthEast_Abbr,
													   SCS900Strings.Lbl_East_Abbr,
													   SCS900Strings.Lbl_SouthEast_Abbr,
													   SCS900Strings.Lbl_South_Abbr,
													   SCS900Strings.Lbl_SouthWest_Abbr,
													   SCS900Strings.Lbl_West_Abbr,
													   SCS900Strings.Lbl_NorthWest_Abbr
				};

			ELLIPSOID_A = 6378137.0;
			ELLIPSOID_F = 0.003352810681182319;

            InsState = INSstate.INSinvalid;

            bubbleDiameter = 108;

            m_activeUtilityLocator = IntPtr.Zero;
		}
		#endregion

        public bool Initialize(IApplication application)
        {
            Application = application;
            ApplicationLogger = application.GetApplicationLogger("");

            applicationLoggerHook = new GpsAPIWrapper.APPLICATION_LOGGER_HOOK(LogMessage);
            GpsAPIWrapper.rtkSetApplicationLoggerHook(applicationLoggerHook);

            #region Initialize static objects
            if (connectionManager == null)
				connectionManager = new GPSConnectionManager();

			if (ReceiverManager == null)
				ReceiverManager = new GPSManager(application);

			antennaInfo = new GpsAPIWrapper.RTK_ANTENNAINFO();
			antennaInfo.iIniTypeIndex = 185;

            baseAntennaInfo = new GpsAPIWrapper.RTK_ANTENNAINFO();
            baseAntennaInfo.iIniTypeIndex = 185;
			application.ComponentController.RegisterComponent(this);
            #endregion Initialize static objects

            return true;
        }

        public void Destroy()
        {
            ReceiverManager.KillConnection(false);        // Try our best to Disconnect from GPS, if a connection exists
		}

        public List<IGCPoint> GetControlPoints(bool only3dPts)
        {
            return ReceiverManager.GetControlPoints(only3dPts);
        }

		/// <summary>
		/// Set the roverAnt member with the roving receiver antenna type
		/// </summary>
		/// <param name="roverAnt">SUPPORTEDANTENNAS</param>
        public void SetRoverAntennaType(SUPPORTEDANTENNAS roverAnt)
		{
			antennaType = roverAnt;
		}

		/// <summary>
		/// Set the baseAnt member with the base receiver antenna type
		/// </summary>
		/// <param name="baseAnt">SUPPORTEDANTENNAS</param>
        public void SetBaseAntennaType(SUPPORTEDANTENNAS baseAnt)
		{
			baseAntenna = baseAnt;
		}

		/// <summary>
		/// Set the Radio Link Mode, between Direct, CodeHopping and Xchanger
		/// </summary>
		/// <param name="bRover">Boolean value, if true this function sets the option for Rover.
		/// If false it sets the option for this current base station</param>
		/// <param name="iMode">Radio link mode</param>
        public void SetRadioWirlessMode(bool bRover, int iMode)
		{
			if (bRover)
				baseWirelessMode = iMode;
			else
				roverWirelessMode = iMode;
		}

		/// <summary>
		/// Function to Fetch the Radio Link Mode, between Direct, CodeHopping and Xchanger
		/// </summary>
		/// <param name="bRover">Boolean value, if true this function retrieves the option for Rover.
		/// If false it retrieves the option for this current base station</param>
		/// <returns>Radio link mode</returns>
        public int GetRadioWirelessMode(bool bRover)
		{
			if (bRover)
				return baseWirelessMode;
			return roverWirelessMode;
		}

		/// <summary>
		/// Query and return the type of antenna the base is using
		/// </summary>
		/// <returns>SUPPORTEDANTENNAS</returns>
        public SUPPORTEDANTENNAS GetBaseAntennaType()
		{
			return baseAntenna;
		}

        /// <summary>
        /// Set the Antenna Hieght/Type info for to be used for GCS GPS module.
        /// </summary>
        /// <param name="antInfo">RTK_ANTENNAINFO</param>
        public void SetBaseAntennaInfo(GpsAPIWrapper.RTK_ANTENNAINFO antInfo)
        {
            baseAntennaInfo = antInfo;
        }

        /// <summary>
        /// Get the Antenna Hieght/Type info for to be used for GCS GPS module.
        /// </summary>
        /// <param name="baseAnt">RTK_ANTENNAINFO</param>
        public void GetBaseAntennaInfo(out GpsAPIWrapper.RTK_ANTENNAINFO baseAnt)
        {
            baseAnt = baseAntennaInfo;
        }

        /// <summary>
        /// Set Use Bade Anywhere patch in DLL - GCS only
        /// </summary>
        public void SetUsingBaseAnywhere(bool bSet)
        {
            UsingBaseAnywhere = bSet;
        }

        /// <summary>
        /// Set the current correction type.
		/// </summary>
        public void SetCurrentCorrectionType(GPSCorrectionTypes type)
        {
            CurrentCorrectionType = type;
        }

        #region - Events-

        // Define the event handlers

        public event NewPositionDataDelegate		NewPositionData;						// Delegate fires when a new position is recieved from GPS or TESTMOUSE
		public void OnNewPositionData(IPosition data, IPosition lastData, NLLocation newLoc)		// Indirect Delegate to batch/queue NewPositionData events
		{
			if ( NewPositionData != null )
				NewPositionData(this, new PositionUpdateEventArg( data, lastData, newLoc ));
		}

		public event NewSatInfoDelegate			NewSatInfo;                             // Delegate fires when Satellite information is recieved from GPS or TESTMOUSE
		public void OnNewSatInfo(gpsSvOutputData data, gpsSvOutputData lastData)		// Indirect Delegate to batch/queue NewSatInfo events
		{
			if ( NewSatInfo != null )
				NewSatInfo(this, new SatInfoUpdateEventArg( data, lastData ));
		}

		public event NewStatusDataDelegate		NewStatusData;                            // Delegate fires when a new Status is recieved from GPS or TESTMOUSE
		public void OnNewStatusData(gpsRtkStatusData data, gpsRtkStatusData lastData)	// Indirect Delegate to batch/queue NewStatusData events
		{
			if ( NewStatusData != null )
				NewStatusData(this, new StatusUpdateEventArg( data, lastData ));
		}
        #endregion	- GPS Positions and Status Events
        #region - Connection -

        public void ConnectToMouseAsGps(bool IsRockyEmulator, bool IsTennisballEmulator, bool IsChinstrapEmulator, GCSBladeTypes? bladeType)
        {
            // If it is a gcs build then use the GCSToSCSConnection instance to read the NMEA data from hardware.
            // Otherwise use mouse as gps
            if (bladeType.HasValue)
            {
                if (gcsConnection != null)
                {
                    gcsConnection.Dispose();
                }
                gcsConnection = new GCSToSCSConnection();
                string portstring = "";

                if (WorkflowArgs.ConnectGPSArgs.LastUsedComPort.IsValid)
                {
                    portstring = "COM" + WorkflowArgs.ConnectGPSArgs.LastUsedComPort.IntValue;
                }

                if (gcsConnection.Start(Application, portstring, (GCSBladeTypes)bladeType) == false)
                {
                    gcsConnection.Dispose();
                    gcsConnection = null;
                }
                else
                {
                    ReceiverManager.DisableGpsVariance(true);
                    gcsConnection.NewLine += new Action<GCSToSCSConnection.LineInfo>(AddManualPositionFromLine);
                }
            }
            if(gcsConnection == null)
            {
                if (Application.IsOptionInstalled("Layout_or_Tilt_Option") == true)
                    ReceiverManager.DisableGpsVariance(true);
                else
                    ReceiverManager.DisableGpsVariance(false);
            }

            // Allocate GPS Events to handle any recieved GPS information
            ReceiverManager.NewPositionData += new GPSManager.NewPositionDataDelegate(TheGPSManager_NewDataEvent);
            ReceiverManager.NewSatInfoData += new GPSManager.NewSatInfoDelegate(TheGPSManager_NewSatInfo);
            ReceiverManager.NewStatusData += new GPSManager.NewStatusDataDelegate(TheGPSManager_NewStatusData);
            fallbackResult = true;

            fakeRocky = IsRockyEmulator;

            fakeTennisball = IsTennisballEmulator;

            fakeChinstrap = IsChinstrapEmulator;
            ReceiverManager.StartTimer();

            SetReceiverCallbacks(IntPtr.Zero);

            return;
        }

        private void AddManualPositionFromLine(GCSToSCSConnection.LineInfo i)
        {
            ReceiverManager.AddManualPosition(true, i.Location.x, i.Location.y, i.Location.z, false);
        }

        public bool AddManualPosition(bool isXYZ, double val1, double val2, double val3, bool adjustForAntennaHeight)
        {
            return ReceiverManager.AddManualPosition(isXYZ, val1, val2, val3, adjustForAntennaHeight);
        }

        public void DisconnectGps()
        {
            DisconnectGps(false);
        }

        public void DisconnectGps(bool bGpsDisconnected)
        {
            if(IsFakeGPS)
            {
                if (gcsConnection != null)
                {
                    this.gcsConnection.Dispose();
                    gcsConnection = null;
                }

                // Removed the event handlers
                ReceiverManager.NewPositionData -= new GPSManager.NewPositionDataDelegate(TheGPSManager_NewDataEvent);
                ReceiverManager.NewSatInfoData -= new GPSManager.NewSatInfoDelegate(TheGPSManager_NewSatInfo);
                ReceiverManager.NewStatusData -= new GPSManager.NewStatusDataDelegate(TheGPSManager_NewStatusData);

                ReceiverManager.StopTimer(IsFakeGPS); //Tell Timer to either Pause or Stop
                fallbackResult = false;
                fakeRocky = false;
                fakeTennisball = false;
                fakeChinstrap = false;
            }
            else
            {
                if(!bGpsDisconnected)
                {
                    ReceiverManager.KillConnection(false);
                }
            }
            #region HACK: fake position, needed to update views correctly
            gpsRawData rawData = new gpsRawData();
            GpsDeviceData gpsData = new GpsDeviceData(rawData);

            PositionData data = new PositionData(gpsData, NLLocation.GetInvalidLoc());
            this.OnNewPositionData(data, data, NLLocation.GetInvalidLoc());
            #endregion
        }

        /// <summary>
		/// This method Powers down the physical connected device.
		/// </summary>
		public void PowerDownDevice()
		{
			// Power Down device
			IntPtr activeReceiver = ReceiverManager.GetActiveReceiver();
            if (activeReceiver != IntPtr.Zero)
            {
                ReceiverManager.KillConnection(true);
            }
		}


        /// <summary>
        /// Method IsReceiverConnected to Validate if the rover receiver is connected
        /// </summary>
        /// <returns></returns>
        public bool IsReceiverConnected()
        {
            return ReceiverManager.IsTimerRunning();
        }

        #endregion  - Connection -

        public void UpdateMouseClickedPosition(NLLocation loc)
        {
            ReceiverManager.SetCurrentMouseLoc(loc);
        }

        #region -- On Receiving GPS Data --

		/// <summary>
		///  When new gps position data arrives
		///  we Catch Event and Relay it to new GPS position Event
		/// </summary>
		/// <param name="NewSPositionDataArgs">
		/// Event Argument of the New Position
		/// </param>
        public void TheGPSManager_NewDataEvent(object sender, PositionUpdateEventArg NewSPositionDataArgs)  // TDC-TSCE GPS has a position NOTE: gpsPos header has extra baggoge about quality
		{
            this.OnNewPositionData(NewSPositionDataArgs.Data, NewSPositionDataArgs.LastData, NewSPositionDataArgs.NewLoc);
		}

        /// <summary>
		/// When new satellite information data arrives
		/// we Catch the Event and Relay it to new SatInfo position Event
		///
		/// </summary>
		/// <param name="NewSatInfoArgs">
		/// Event Argument of the New Sat Information
		/// </param>
        public void TheGPSManager_NewSatInfo(object sender, SatInfoUpdateEventArg NewSatInfoArgs)    // SatInfo has useful info for SkyView
        {
            this.OnNewSatInfo(NewSatInfoArgs.Data, NewSatInfoArgs.LastData);
        }

        /// <summary>
		/// When new gps DOP data arrives
		/// we Catch the Event and Relay it to new GPS Status Event
		///
		/// </summary>
		/// <param name="NewStatusDataArgs">
		/// Event Argument of the New Status Information
		/// </param>
        public void TheGPSManager_NewStatusData(object sender, StatusUpdateEventArg NewStatusDataArgs)
        {
            this.OnNewStatusData(NewStatusDataArgs.Data, NewStatusDataArgs.LastData);
        }

		private void SetReceiverCallbacks(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero && !IsFakeGPS)
                return;

            //initialise the call backs
            if (!GpsAPIWrapper.rtkDoesReceiverSupportOption(ptr, GpsAPIWrapper.rtkReceiverOption.rtkReceiverSupportsElectronicBubble))
                return;

            tiltDataFilteredCallback = new GpsAPIWrapper.TILT_DATA_FILTERED_PROC(UpdateTiltData);
            GpsAPIWrapper.rtkSetFilteredTiltDataCallback(ptr, tiltDataFilteredCallback);

            if (!GpsAPIWrapper.rtkDoesReceiverSupportOption(ptr, GpsAPIWrapper.rtkReceiverOption.rtkReceiverSupportsDynamicTiltCompensation))
                return;

            tiltCompensatedPosCallback = new GpsAPIWrapper.TILT_COMPENSATED_POS_PROC(UpdateTiltCompPosition);
            GpsAPIWrapper.rtkSetTiltCompensatedPosDataCallback(ptr, tiltCompensatedPosCallback);

            tiltInsSolutionCallback = new GpsAPIWrapper.TILT_INS_SOLUTION_PROC(UpdateTiltInsData);
            GpsAPIWrapper.rtkSetTiltINSsolutionCallback(ptr, tiltInsSolutionCallback);
        }

		#endregion -- On Receiving GPS Data --
    }
	#endregion
}
