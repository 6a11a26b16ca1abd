/*
 * Finds, opens and uses a radio reachable from the controller, and also converts positions for an
 * RTX quick start and loads saved Bluetooth devices. DoesControllerhaveRadio and
 * ConnectToControllersRadio check the platform in the same order: emulator, then M3/F5, then the
 * Empower module port, then YA58 or Tablet. On YA58, WaitForRadioPort powers the X-bay through
 * TryEnableXBay and then polls ReadRadioPortFromRegistry. QuickStartRtx chains LatLngHtToECEFXYZ,
 * PrimeVerticalRadius and FlatteningTerm to turn a latitude/longitude/height into ECEF
 * coordinates. LoadBtDeviceList reloads a stored XML parameter and rebuilds the caller's list from
 * it.
 */
using System;
using Brimeto.TELMELIX.Framework.Settings;

namespace Brimeto.TELMELIX.Driver.GPS
{
    public partial class GPSInterface : Brimeto.TELMELIX.Framework.Utilities.IComponentObject, Brimeto.TELMELIX.Framework.Position.IPositionInterface
    {
        const string CONTROLLER_MODEL_TABLET = "Tablet";
        const string CONTROLLER_MODEL_YA58 = "YA58";
        const string CONTROLLER_MODEL_M3 = "M3";
        const string CONTROLLER_MODEL_F5 = "F5";
        /// <summary>
        /// The emulator always reports a radio, while M3 and F5 never do. On other platforms, an
        /// Empower module port wins. After that, YA58 blocks on WaitForRadioPort (up to about 60 s,
        /// because this cancel event is never set), and Tablet asks the API about port 4.
        /// </summary>
        public bool DoesControllerhaveRadio()
        {
            uint uiCom = 4;//Specific to brimeto slate device.   This may not be the valid port for other controllers.
            if (instance.Application.Emulated)
            {
                return true;
            }
            else if (instance.Application.PlatformInternalName == CONTROLLER_MODEL_M3)
            {
                return false;
            }
            else if (instance.Application.PlatformInternalName == CONTROLLER_MODEL_F5)
            {
                return false;
            }

            //check xbar is connected here
            int com_connected;
            if (GpsAPIWrapper.rtkGetEmpowerModuleRadioPort(out com_connected))
                return true;

            if (instance.Application.PlatformInternalName == CONTROLLER_MODEL_YA58)
            {
                uiCom = 0;
                Brimeto.Notelib.NLManualResetEvent cancelEvent = new Brimeto.Notelib.NLManualResetEvent(false);
                return WaitForRadioPort(out uiCom, cancelEvent);
            }
            else if (instance.Application.PlatformInternalName == CONTROLLER_MODEL_TABLET)
            {
                uiCom = 4;//Specific to brimeto slate device.   This may not be the valid port for other controllers.
                return GpsAPIWrapper.rtkIsBrimetoTabletRadioConnected(uiCom);
            }
            else
                return false;
        }

        /// <summary>
        /// A zero return from SetXBayStatus counts as success; any other value stops
        /// WaitForRadioPort before it polls.
        /// </summary>
        bool TryEnableXBay()
        {
            //SetXBayStatus() On YA58 machine. it turns on the Xbay power
            return SetXBayStatus(1) == 0;
        }

        const int MAX_WAIT_PROC_TIMES = 30;
        /// <summary>
        /// Polls up to MAX_WAIT_PROC_TIMES (30) times with a 2000 ms sleep between tries, so it
        /// gives up after roughly 60 s. The cancel event is tested without blocking, and a null
        /// event means the loop cannot be cancelled.
        /// </summary>
        bool WaitForRadioPort(out uint uiCom, Brimeto.Notelib.NLManualResetEvent cancelEvent)
        {
            uiCom = 0;

            if (!TryEnableXBay())
                return false;

            for (int retry = 0; retry < MAX_WAIT_PROC_TIMES; retry++)
            {
                if (ReadRadioPortFromRegistry(out uiCom))
                    return true;
                if (cancelEvent != null && cancelEvent.WaitOne(0))
                {
                    return false;
                }
                System.Threading.Thread.Sleep(2000);
            }
            return false;
        }

        bool ReadRadioPortFromRegistry(out uint uiCom)
        {
            uiCom = 0;
            //[HKEY_LOCAL_MACHINE\HARDWARE\DEVICEMAP\SERIALCOMM]
            //"Comm29:"="Bluetooth ComPort (188)"
	
            Microsoft.Win32.RegistryKey regkey = null, key = null;
            regkey = Microsoft.Win32.Registry.LocalMachine;
            key = regkey.OpenSubKey("HARDWARE\\DEVICEMAP\\SERIALCOMM");

            if (key == null)
                return false;


            // Reads the value named "Comm29:" and looks inside it for "Comm" followed by one to
            // three digits and a colon.
            string sValue = (string)key.GetValue("Comm29:");
            if (string.IsNullOrEmpty(sValue))
                return false;

            System.Text.RegularExpressions.Match rm = System.Text.RegularExpressions.Regex.Match(sValue, "Comm[0-9]{1,3}:");

            if(!rm.Success)
                return false;

            try
            {
                // Drops the four letters "Comm" and the trailing colon, so a match "Comm7:" gives
                // port 7. A parse error returns false instead of throwing.
                uiCom = UInt32.Parse(rm.Value.Substring(4).TrimEnd(':'));
            }
            catch (System.Exception )
            {
                return false;
            }
            return true;
        }


        public IntPtr ConnectToControllersRadio()
        {
                               
            GpsAPIWrapper.RTK_COMSETTINGS comSettings = new GpsAPIWrapper.RTK_COMSETTINGS();
            IntPtr hComCon = new IntPtr();
            
            IntPtr hPosition = ReceiverManager.GetActiveReceiver();
            if (hPosition == IntPtr.Zero)
                return IntPtr.Zero;

            // Passing IntPtr.Zero detaches any incoming correction stream from the rover before
            // the radio is reconnected.
            GpsAPIWrapper.rtkSetRoverIncomingCorrectionStream(hPosition, IntPtr.Zero);

            // Only support one Radio Device
            if (ReceiverManager.GetActiveRadio() != IntPtr.Zero)
            {
                ReceiverManager.SetActiveRadio(IntPtr.Zero);
            }


            int iCom = -1;
            if(instance.Application.Emulated)//Runs on Desktop PC with GPS Emulator
            {
                iCom = 1;
            }
            else if (instance.Application.PlatformInternalName == CONTROLLER_MODEL_M3)
            {
                iCom = 0;
            }
            else if (!GpsAPIWrapper.rtkGetEmpowerModuleRadioPort(out iCom))
            {
                if (TheReceivers.Application.PlatformInternalName == CONTROLLER_MODEL_YA58)
                {
                    uint uiCom = 0;
                    // wait for the user to complete setting Base/Rover ralated mode on LCD. else 
                    // rtkRemoteControlDevice connection may fail.
                    WaitForRadioPort(out uiCom, null);
                    iCom = (int)uiCom;
                }
                else if (TheReceivers.Application.PlatformInternalName == CONTROLLER_MODEL_TABLET)
                {
                    //Empower module is permanently wired to Port 4 of the OneRadio hardware
                    //therefore always use Bluetooth.COM4 to communicate.
                    const uint TabletBluetoothPort = 4;
                    iCom = (int)TabletBluetoothPort;
                    GpsAPIWrapper.rtkIsBrimetoTabletRadioConnected(TabletBluetoothPort);
                }
            }

            // A negative port means no port was chosen, and the method returns without creating a
            // connection.
            if (iCom < 0)
                return IntPtr.Zero;

            comSettings.iPort     = iCom;
            comSettings.iBaudRate = 115200;
            comSettings.bNMEA     = 0;
            comSettings.iParity   = 0;

            hComCon = GpsAPIWrapper.rtkCreateComConnection(ref comSettings);
            if (hComCon == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            // Uses the stored controller radio network number. The com connection is passed to
            // rtkUnUseObject only after this call, and the result, zero or not, becomes the active
            // radio.
            IntPtr retPtr = GpsAPIWrapper.rtkConnectToControllerRadio(hComCon, 
                Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.LastControllerRadioNetwork.IntValue,
                77);
                

            GpsAPIWrapper.rtkUnUseObject(hComCon);

            ReceiverManager.SetActiveRadio(retPtr);
            return retPtr;
        }

        double FlatteningTerm(double F)
        {
            return (2.0f * F - F * F);
        }
        double PrimeVerticalRadius( double e2)
        {
            double ELLIPSOID_A = 6378137.0000f;//Equatorial axis semi major axis
            double ELLIPSOID_B = 6356752.3142;//Semi- minor axis
            double flattening = (ELLIPSOID_A - ELLIPSOID_B) / ELLIPSOID_A;
            // Computes a / sqrt(1 - e²·s²), where e² = 2f - f² comes from the axes above and s is
            // the value passed in (sin of latitude from LatLngHtToECEFXYZ).
            return ELLIPSOID_A / Math.Sqrt(1 - FlatteningTerm(flattening) * e2 * e2);
        }

        /// <summary>
        /// Standard geodetic-to-ECEF conversion with angles in radians. For example, lat = 0, lng =
        /// 0 and ht = 0 give sinP = 0, so Rn = 6378137, X = 6378137, Y = 0 and Z = 0. It always
        /// returns true.
        /// </summary>
        public bool LatLngHtToECEFXYZ(double dLat, double dLng, double dHt,
            out double dX, out double dY, out double dZ)
        {
            double Phi = dLat;
            double sinP = Math.Sin(Phi);
            double cosP = Math.Cos(Phi);
            double Lambda = dLng;
            double sinL = Math.Sin(Lambda);
            double cosL = Math.Cos(Lambda);

            double Rn = PrimeVerticalRadius(sinP) ;

            dX = (Rn + dHt) * cosP * cosL;
            dY = (Rn + dHt) * cosP * sinL;
            dZ = (Rn * (1 - FlatteningTerm(ELLIPSOID_F)) + dHt) * sinP;
            return true;
        }

	    // Quick Start Complete RTX for ultimate pro processing
		// Param: LattitudeInRadians, LongitudeInRadians, HeightInMeter
        public bool QuickStartRtx(double dLat, double dLng, double dHt)
        {

            IntPtr hPosition = ReceiverManager.GetActiveReceiver();
            if (hPosition == IntPtr.Zero)
                return false;

            GpsAPIWrapper.RTK_ANTENNAINFO antenna = antennaInfo;

            // The measured antenna height and its offset are added to the given height before
            // conversion, and the measured height is also passed to the API on its own.
            dHt += antenna.dMeasured + antenna.dOffset;

            double ecefPostionX, ecefPostionY, ecefPostionZ;

            LatLngHtToECEFXYZ(dLat, dLng, dHt, out ecefPostionX, out ecefPostionY, out ecefPostionZ);

            return GpsAPIWrapper.rtkQuickStartRtx(hPosition, ecefPostionX, ecefPostionY, ecefPostionZ,
                                                 antenna.dMeasured);   

        }

    public bool SetBandWidthLimit(int iPort, int iLimit, int iOutputType)
    {
        IntPtr hPosition = ReceiverManager.GetActiveReceiver();
        if (hPosition == IntPtr.Zero)
            return false;

        return GpsAPIWrapper.rtkSetBandWidthLimit(hPosition, iPort, iLimit, iOutputType);
    }

    public bool LoadBtDeviceList(bool bRover, ref System.Collections.Generic.List<BtDevice> savedList)
    {
        // The list is emptied first, so an empty stored string leaves the caller with no devices.
        savedList.Clear();

        string sList;
        if (bRover)
        {
            // Reloads the parameter from site settings so the XML read below reflects what is
            // currently stored.
            Brimeto.TELMELIX.Framework.Workflow.WorkflowManager.Instance.ReloadParams(Brimeto.TELMELIX.Framework.Settings.AllSiteSettings.Instance,
                Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.UsedRoverBtDevices);
            sList = Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.UsedRoverBtDevices.StringValue;
        }
        else
        {
            Brimeto.TELMELIX.Framework.Workflow.WorkflowManager.Instance.ReloadParams(Brimeto.TELMELIX.Framework.Settings.AllSiteSettings.Instance,
                Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.UsedBaseBtDevices);
            sList = Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.UsedBaseBtDevices.StringValue;
        }


        Brimeto.TELMELIX.Framework.WorkflowArgs.BluetoothDeviceList btDeviceDataSet = new Brimeto.TELMELIX.Framework.WorkflowArgs.BluetoothDeviceList();

        if (!string.IsNullOrEmpty(sList))
        {
            System.IO.StringReader reader = new System.IO.StringReader(sList);
            btDeviceDataSet.ReadXml(reader);
            UInt64 address;
            string devName;
            BtDevice device;

            for (int i = 0; i < btDeviceDataSet.BtDeviceDataTable.Count; i++)
            {
                devName = btDeviceDataSet.BtDeviceDataTable[i].DeviceName;
                System.Text.StringBuilder stbAdress = new System.Text.StringBuilder(btDeviceDataSet.BtDeviceDataTable[i].BluetoothAddress);
                address = 0;
                // Converts the stored address text into the 64-bit value BtDevice expects,
                // starting from 0.
                GpsAPIWrapper.rtkStringToBTDevice(ref address, stbAdress.ToString());
                device = new BtDevice(address, devName);
                // Inserting at the front reverses the stored order, so the last row in the XML
                // comes first.
                savedList.Insert(0, device);
            }

        }

        return true;
    }



    }

}
