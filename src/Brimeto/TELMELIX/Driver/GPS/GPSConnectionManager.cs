/*
 * Connects to GPS receivers over serial, TCP/IP and Bluetooth through the native rtk API wrapper,
 * then sets up the correction radio. The constructor initializes the native library and loads the
 * antenna file, and the finalizer cleans the library up. ConnectReceiver, ConnectInternetReceiver,
 * ConnectBTReceiver and ConnectInternalGps each build a connection handle and pass it to
 * rtkConnectToReceiver. Each then releases its own use of the connection and returns the receiver
 * handle, or IntPtr.Zero on failure. Bluetooth scans fill two list fields that the Get methods
 * hand back. For a connected rover, the correction methods poll a radio connection until it
 * streams, route that stream to the receiver and may restart its RTK engine.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using Brimeto.Notelib;

namespace Brimeto.TELMELIX.Driver.GPS
{
    /// <summary>
    /// Holds no receiver handle itself. Callers keep the IntPtr handles returned here and pass them
    /// back into the query and radio methods.
    /// </summary>
    public class GPSConnectionManager
    {
        /// <summary>
        /// Results of the controller's own Bluetooth scan. ScanForBtDevices and
        /// ScanForBtUtiltiyLocator both clear and refill this one list, so the later scan replaces
        /// the earlier one's results. Null until the first scan.
        /// </summary>
        List<BtDevice> foundBtDevices;
        /// <summary>
        /// Radios found through a connected receiver's Bluetooth scan, filled by
        /// ReceiverScanForBtRadios. Null until that runs.
        /// </summary>
        List<BtDevice> foundBtRadios;
        /// <summary>
        /// Initializes the native library before any other call can use it, and loads the antenna
        /// parameters that GetAntennaInfoParameters later reads.
        /// </summary>
        public GPSConnectionManager()
        {
            GpsAPIWrapper.rtkInitializeDLL();
            Antenna.LoadAntennaIniFile();
        }


        /// <summary>
        /// Runs the native cleanup only when the garbage collector finalizes this instance, so its
        /// timing is not tied to any call made here.
        /// </summary>
        ~GPSConnectionManager()
        {
            GpsAPIWrapper.rtkCleanupDLL();
        }


        public void ConnectBase()
        {
        }


        public void ConnectRover()
        {
        }


        /// <summary>
        /// Returns the part of a coordinate below ten metres, in millimetres, ignoring sign. For
        /// example 12345.6789 / 10 = 1234.56789; its fraction .56789 times 10000 is 5678.9,
        /// truncated to 5678. The result ranges from 0 to 9999.
        /// </summary>
        public int rtk_MillimetersOf(double coordinate)
        {
            double tensOfMetres = Math.Abs(coordinate / 10);
            return (int)((tensOfMetres - Math.Floor(tensOfMetres)) * 10000);
        }


        /// <summary>
        /// Concatenates the three millimetre values with no separator. For example x 12345.6789, y
        /// 2.5 and z 0 give 5678, 2500 and 0, so the id is 567825000.
        /// </summary>
        public string rtk_MakePRSPointId(NLLocation loc)
        {
            string id = string.Format("{0}{1}{2}", rtk_MillimetersOf(loc.x), rtk_MillimetersOf(loc.y), rtk_MillimetersOf(loc.z));
            return id;
        }


        public IntPtr ConnectReceiver(int iComPort, NLManualResetEvent cancelEvent, ref GpsAPIWrapper.rtkReceiverError errorCode)
        {
            // Opens the serial connection at 38400 baud with no parity and bNMEA off, unlike
            // ConnectInternalGps, which turns it on.
            GpsAPIWrapper.RTK_COMSETTINGS comSettings = new GpsAPIWrapper.RTK_COMSETTINGS();
            comSettings.iPort = iComPort;
            comSettings.iParity = 0;
            comSettings.bNMEA = 0;
            comSettings.iBaudRate = 38400;
            IntPtr hConnection = GpsAPIWrapper.rtkCreateComConnection(ref comSettings);
            // errorCode is left as passed in on this path, since only rtkConnectToReceiver writes
            // it.
            if (hConnection == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            IntPtr hReceiver = GpsAPIWrapper.rtkConnectToReceiver(0, 0, hConnection, cancelEvent.Handle, ref errorCode);
            // Drops this method's use of the connection object once the receiver attempt is done,
            // whether it succeeded or failed. The returned receiver handle is the caller's to
            // manage.
            GpsAPIWrapper.rtkUnUseObject(hConnection);
            return hReceiver;
        }


        public IntPtr ConnectInternetReceiver(string ipaddress, uint portnumber, NLManualResetEvent cancelEvent, ref GpsAPIWrapper.rtkReceiverError errorCode)
        {
            // Same flow as ConnectReceiver, with a TCP/IP connection in place of a serial port.
            IntPtr hConnection = GpsAPIWrapper.rtkCreateTcpIpConnection(ipaddress, portnumber);
            if (hConnection == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            IntPtr hReceiver = GpsAPIWrapper.rtkConnectToReceiver(0, 0, hConnection, cancelEvent.Handle, ref errorCode);
            GpsAPIWrapper.rtkUnUseObject(hConnection);
            return hReceiver;
        }


        public IntPtr ConnectBTReceiver(ulong address, NLManualResetEvent cancelEvent, bool bRover, ref GpsAPIWrapper.rtkReceiverError errorCode)
        {
            // Counts retries after the first rtkConnectToReceiver call. With the limit of 2, there
            // are at most three attempts.
            int attempt = 0;
            IntPtr hConnection = GpsAPIWrapper.rtkCreateBtConnection(ref address, false);
            if (hConnection == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            // The Bluetooth link must be up before the receiver handshake. If it fails, the
            // connection created above is released before returning.
            if (!GpsAPIWrapper.rtkConnectToBtDevice(hConnection))
            {
                GpsAPIWrapper.rtkUnUseObject(hConnection);
                return IntPtr.Zero;
            }

            IntPtr hReceiver = GpsAPIWrapper.rtkConnectToReceiver(0, 0, hConnection, cancelEvent.Handle, ref errorCode);
            // Retries only while the handle is zero, waiting one second between tries. A receiver
            // that answers on the second try costs about one extra second; one that never answers
            // costs about two. errorCode holds the result of the last attempt.
            while ((hReceiver == IntPtr.Zero) && (attempt < 2))
            {
                Thread.Sleep(1000);
                hReceiver = GpsAPIWrapper.rtkConnectToReceiver(0, 0, hConnection, cancelEvent.Handle, ref errorCode);
                attempt++;
            }

            GpsAPIWrapper.rtkUnUseObject(hConnection);
            return hReceiver;
        }


        /// <summary>
        /// Opens each COMn port at 9600 baud in the order GetPortNames returns them. Returns the
        /// first COM number whose port emits text containing "$GP", or -1 when none does. Ports
        /// that fail to open are skipped.
        /// </summary>
        int ProbeComPortsForGps()
        {
            SerialPort serialPort = new SerialPort();
            serialPort.BaudRate = 9600;
            serialPort.Parity = Parity.None;
            serialPort.StopBits = StopBits.One;
            string[] portNames = SerialPort.GetPortNames();
            int portNum = 0;
            int comNumber;

            while (portNum < portNames.Length)
            {
                string portName = portNames[portNum];
                // The pattern is not anchored, so any name containing COM followed by a number
                // from 1 up matches. Names without one are skipped.
                Match portNumMatch = Regex.Match(portName, "(COM)([1-9][0-9]*)");
                if (!portNumMatch.Success)
                {
                    portNum++;
                    continue;
                }

                serialPort.PortName = portName;

                try
                {
                    serialPort.Open();
                }
                catch
                {
                    portNum++;
                    continue;
                }

                // Waits two seconds so a receiver streaming NMEA sentences has time to fill the
                // input buffer before it is read.
                Thread.Sleep(2000);

                string input = serialPort.ReadExisting();
                serialPort.Close();

                // NMEA sentences from GPS talkers start with "$GP", so any such fragment in the
                // buffer marks this port.
                if (input.IndexOf("$GP") >= 0)
                {
                    try
                    {
                        // Match.Value starts with "COM", so Substring(3) leaves the digits; for
                        // example "COM12" gives 12.
                        comNumber = int.Parse(portNumMatch.Value.Substring(3));
                    }
                    catch
                    {
                        portNum++;
                        continue;
                    }

                    return comNumber;
                }

                portNum++;
            }

            return -1;
        }


        /// <summary>
        /// Resolves the internal receiver's COM port number by trying sources in order and
        /// returning the first that yields one. -1 means none was usable.
        /// </summary>
        int GetInternalReceiverPort()
        {
            #region Interpret InternalReceiver Option
            // An emulated application always probes the ports, and one specific platform name maps
            // straight to port 2. Both skip the option and registry lookups.
            if (GPSInterface.TheReceivers.Application.Emulated)
            {
                return ProbeComPortsForGps();
            }
            else if (GPSInterface.TheReceivers.Application.PlatformInternalName == "SCS900TC")
            {
                return 2;
            }
            #endregion

            string strPort = string.Empty;
            int port = -1;

            #region Use cached option values
            // Sources in order: the InternalReceiver option value, a registry string, then a
            // virtual port name from the application. Each is tried only if the one before gave
            // null or empty.
            if (GPSInterface.TheReceivers.Application.IsOptionInstalled(InstrumentOptions.InternalReceiver))
            {
                strPort = GPSInterface.TheReceivers.Application.GetOptionValue(InstrumentOptions.InternalReceiver).Trim();
            }

            if (string.IsNullOrEmpty(strPort))
            {
                strPort = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Brimeto", @"TELMELIX\HWServices\InternalReceiver1", string.Empty) as string;
            }

            if (string.IsNullOrEmpty(strPort))
            {
                strPort = GPSInterface.TheReceivers.Application.GetUbloxVirtualPortName();
            }
            #endregion

            // Failing that, fall back to interrogation
            if (string.IsNullOrEmpty(strPort))
            {
                return ProbeComPortsForGps();
            }

            // A value that is present but has no COMn inside also falls back to probing.
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(strPort, "(COM)([1-9][0-9]*)");
            if (!match.Success)
            {
                return ProbeComPortsForGps();
            }

            // If the digits do not parse as an int, for example because there are too many to fit,
            // the method returns -1 rather than probing.
            port = -1;
            try
            {
                port = int.Parse(match.Value.Substring(3));
            }
            catch (Exception)
            {
            }
            return port;
        }


        public IntPtr ConnectInternalGps(NLManualResetEvent cancelEvent, ref GpsAPIWrapper.rtkReceiverError errorCode)
        {
            GpsAPIWrapper.RTK_COMSETTINGS comSettings = new GpsAPIWrapper.RTK_COMSETTINGS();
            // The port is resolved first, which can take two seconds per opened port when probing.
            // A negative result stops the method below, before any native connection is made.
            comSettings.iPort = GetInternalReceiverPort();
            comSettings.iParity = 0;
            // bNMEA is 1 here, unlike the external serial connection. The baud rate is 115200 for
            // one platform name and 9600 for all others.
            comSettings.bNMEA = 1;
            if (GPSInterface.TheReceivers.Application.PlatformInternalName == "TELMELIX")
            {
                comSettings.iBaudRate = 9600;
            }
            else if (GPSInterface.TheReceivers.Application.PlatformInternalName == "SCS900TC")
            {
                comSettings.iBaudRate = 115200;
            }
            else
            {
                comSettings.iBaudRate = 9600;
            }

            if (comSettings.iPort < 0)
            {
                return IntPtr.Zero;
            }

            IntPtr hConnection = GpsAPIWrapper.rtkCreateComConnection(ref comSettings);
            if (hConnection == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            // Passed as the second argument of rtkConnectToReceiver: 4 by default, and 5 or 6
            // depending on the platform name. An installed InternalReceiver option sets it to 5
            // regardless of platform, so the platform that would give 6 gets 5 when the option is
            // installed.
            int baseNumber = 4;
            if (GPSInterface.TheReceivers.Application.PlatformInternalName == "TELMELIX")
            {
                baseNumber = 5;
            }
            else if (GPSInterface.TheReceivers.Application.PlatformInternalName == "SCS900TC")
            {
                baseNumber = 6;
            }
            if (GPSInterface.TheReceivers.Application.IsOptionInstalled(InstrumentOptions.InternalReceiver))
            {
                baseNumber = 5;
            }

            IntPtr hReceiver = GpsAPIWrapper.rtkConnectToReceiver(0, baseNumber, hConnection, cancelEvent.Handle, ref errorCode);
            GpsAPIWrapper.rtkUnUseObject(hConnection);
            return hReceiver;
        }


        /// <summary>
        /// Scans for nearby Bluetooth devices, keeping only names FilterRtkReceiver accepts, and
        /// stores them in foundBtDevices. Returns false only when the native scan call fails; a
        /// scan that finds nothing returns true with an empty list.
        /// </summary>
        public bool ScanForBtDevices(NLManualResetEvent cancelEvent)
        {
            if (foundBtDevices == null)
            {
                foundBtDevices = new List<BtDevice>();
            }
            else
            {
                foundBtDevices.Clear();
            }

            System.Text.StringBuilder strBuilder = new System.Text.StringBuilder(GpsAPIWrapper.MAX_RTK_BT_DEVICE_NAME_SIZE);
            // Makes up to two scan passes, clearing the list before each. The second pass runs
            // only when the first found no devices.
            for (int attempt = 0; attempt < 2; attempt++)
            {
                int nDevs = 0;
                foundBtDevices.Clear();
                // The method group converts to the callback the native scan uses to filter device
                // names.
                if (!GpsAPIWrapper.rtkScanForBluetoothDevicesInfo(cancelEvent.Handle, FilterRtkReceiver, ref nDevs))
                {
                    return (false);
                }
                if ((nDevs > 0))
                {
                    for (int nDev = 0; (nDev < nDevs); nDev++)
                    {
                        ulong address = new ulong();
                        // One StringBuilder, sized to the wrapper's maximum device name, is reused
                        // for each index. ToString copies the name before the next call overwrites
                        // it.
                        GpsAPIWrapper.rtkGetBluetoothDeviceInfo(nDev, ref address, strBuilder);
                        BtDevice device = new BtDevice(address, strBuilder.ToString());
                        foundBtDevices.Add(device);
                    }
                    return (true);
                }
            }
            return (true);
        }


        /// <summary>
        /// Same two-pass scan as ScanForBtDevices but filtered by FilterUtilityLocator. It writes
        /// to the same foundBtDevices list, replacing any receiver results.
        /// </summary>
        public bool ScanForBtUtiltiyLocator(NLManualResetEvent cancelEvent)
        {
            if (foundBtDevices == null)
            {
                foundBtDevices = new List<BtDevice>();
            }
            else
            {
                foundBtDevices.Clear();
            }

            System.Text.StringBuilder strBuilder = new System.Text.StringBuilder(GpsAPIWrapper.MAX_RTK_BT_DEVICE_NAME_SIZE);
            for (int attempt = 0; attempt < 2; attempt++)
            {
                int nDevs = 0;
                foundBtDevices.Clear();
                if (!GpsAPIWrapper.rtkScanForBluetoothDevicesInfo(cancelEvent.Handle, FilterUtilityLocator, ref nDevs))
                {
                    return (false);
                }
                if ((nDevs > 0))
                {
                    for (int nDev = 0; (nDev < nDevs); nDev++)
                    {
                        ulong address = new ulong();
                        GpsAPIWrapper.rtkGetBluetoothDeviceInfo(nDev, ref address, strBuilder);
                        BtDevice device = new BtDevice(address, strBuilder.ToString());
                        foundBtDevices.Add(device);
                    }
                    return (true);
                }
            }
            return (true);
        }


        /// <summary>
        /// Always returns true. After a scan, devices is the field's own list rather than a copy,
        /// so a later scan or ClearBtDevicesList empties the list the caller holds. Before any
        /// scan, it is a new empty list.
        /// </summary>
        public bool GetFoundBtDevices(out List<BtDevice> devices)
        {
            devices = new List<BtDevice>();
            if ((foundBtDevices != null))
            {
                devices = foundBtDevices;
            }
            return true;
        }


        /// <summary>
        /// Empties both lists in place, which also empties any list reference previously handed out
        /// by the Get methods.
        /// </summary>
        public void ClearBtDevicesList()
        {
            if ((foundBtDevices != null))
            {
                foundBtDevices.Clear();
            }
            if ((foundBtRadios != null))
            {
                foundBtRadios.Clear();
            }
        }


        /// <summary>
        /// Asks a connected receiver to scan for Bluetooth devices and keeps only names
        /// IsValidBtRadio accepts. Unlike the controller scans, it makes one pass and returns false
        /// when the receiver found no devices. It can return true with an empty list if every name
        /// was rejected.
        /// </summary>
        public bool ReceiverScanForBtRadios(IntPtr hReceiver, NLManualResetEvent cancelEvent)
        {
            if (foundBtRadios == null)
            {
                foundBtRadios = new List<BtDevice>();
            }
            else
            {
                foundBtRadios.Clear();
            }

            int nDevs = 0;

            if (!GpsAPIWrapper.rtkReceiverScanForBtDevicesInfo(hReceiver, cancelEvent.Handle, ref nDevs))
            {
                return (false);
            }

            if (nDevs > 0)
            {
                for (int nDev = 0; (nDev < nDevs); nDev++)
                {
                    System.Text.StringBuilder strBuilder = new System.Text.StringBuilder(GpsAPIWrapper.MAX_RTK_BT_DEVICE_NAME_SIZE);
                    ulong address = new ulong();
                    var name = "";

                    GpsAPIWrapper.rtkReceiverGetBtDeviceInfo(nDev, ref address, strBuilder);
                    name = strBuilder.ToString();

                    if (IsValidBtRadio(name) == true)
                    {
                        BtDevice device = new BtDevice(address, name);
                        foundBtRadios.Add(device);
                    }
                }
                return (true);
            }
            return (false);
        }


        /// <summary>
        /// Same contract as GetFoundBtDevices, for foundBtRadios.
        /// </summary>
        public bool GetFoundBtRadios(out List<BtDevice> devices)
        {
            devices = new List<BtDevice>();
            if ((foundBtRadios != null))
            {
                devices = foundBtRadios;
            }
            return true;
        }


        public bool DoesReceiverSupportBluetooth(IntPtr hReceiver)
        {
            return GpsAPIWrapper.rtkDoesReceiverSupportOption(hReceiver, GpsAPIWrapper.rtkReceiverOption.rtkReceiverSupportsBluetooth);
        }


        public bool DoesRecieverSupportVRS(IntPtr hReceiver)
        {
            return GpsAPIWrapper.rtkDoesReceiverSupportOption(hReceiver, GpsAPIWrapper.rtkReceiverOption.rtkReceiverSupportsVRS);
        }


        public bool DoesReceiverSupportWifi(IntPtr hReceiver)
        {
            return GpsAPIWrapper.rtkDoesReceiverSupportOption(hReceiver, GpsAPIWrapper.rtkReceiverOption.rtkReceiverSupportsWifi);
        }


        /// <summary>
        /// Reports Bluetooth support for the controller without querying anything.
        /// </summary>
        public bool DoesControllerSupportBluetooth()
        {
            return true;
        }

        
        public bool DoesReceiverHaveInternalRadio(IntPtr hReceiver)
        {
            return GpsAPIWrapper.rtkBrimetoHasInternalRadio(hReceiver);
        }


        public IntPtr ConnectInternalRadio(IntPtr hReceiver)
        {
            IntPtr pRadio = GpsAPIWrapper.rtkGetInternalRadio(hReceiver);
            return pRadio;
        }


        public bool GetRadioInfo(IntPtr hRadio, out GpsAPIWrapper.RTK_RADIOINFO radioInfo)
        {
            // C# requires an out parameter to be assigned on every path, so the struct is set
            // first; the native call then fills it.
            radioInfo = new GpsAPIWrapper.RTK_RADIOINFO();
            return GpsAPIWrapper.rtkGetRadioInfo(hRadio, out radioInfo);
        }


        public bool SetCurrentRadioBaseMode(IntPtr hRadio, int iMode)
        {
            return GpsAPIWrapper.rtkSetCurrentRadioBaseMode(hRadio, iMode);
        }


        public bool GetCurrentRadioNetwork(IntPtr hRadio, ref uint iCurrentNetwork)
        {
            return GpsAPIWrapper.rtkGetCurrentRadioNetworkNumber(hRadio, ref iCurrentNetwork);
        }


        public bool SetCurrentRadioNetwork(IntPtr hRadio, uint iNetwork)
        {
            return GpsAPIWrapper.rtkSetCurrentRadioNetworkNumber(hRadio, iNetwork);
        }


        public bool GetCurrentRadioChannel(IntPtr hRadio, ref uint iCurrentChannel, ref uint frequency)
        {
            return GpsAPIWrapper.rtkGetCurrentRadioChannel(hRadio, ref iCurrentChannel, ref frequency);
        }


        public bool SetCurrentRadioChannel(IntPtr hRadio, uint iChannel)
        {
            return GpsAPIWrapper.rtkSetCurrentRadioChannel(hRadio, iChannel);
        }


        public bool GetBrimetoRadioVersion(IntPtr hRadio, ref string sVersion)
        {
            bool bRes = false;
            // Reads the version into a 100-character buffer. sVersion is set from it even when
            // bRes is false.
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(100);

            bRes = GpsAPIWrapper.rtkGetBrimetoRadioVersion(hRadio, stringBuilder);
            sVersion = stringBuilder.ToString();

            return bRes;
        }


        #region Antenna Info Parameters
        public bool GetAntennaInfoParameters(IntPtr hReceiver, ref GpsAPIWrapper.RTK_ANTENNAINFO antenna)
        {
            // Fills antenna from the parameters loaded from the antenna file in the constructor,
            // and always returns true.
            Antenna.GetAntennaParameters(ref antenna);
            return true;
        }
        #endregion


        public bool IsRTCMRover(IntPtr hRadioConnection)
        {
            GpsAPIWrapper.rtkStreamTypes corrType = GpsAPIWrapper.rtkGetCorrectionsType(hRadioConnection);

            // True only for the four RTCM 2.x stream types listed. Any other corrections type,
            // including unlisted values, gives false.
            switch (corrType)
            {
                case GpsAPIWrapper.rtkStreamTypes.rtkRTCM20:
                case GpsAPIWrapper.rtkStreamTypes.rtkRTCM21:
                case GpsAPIWrapper.rtkStreamTypes.rtkRTCM22:
                case GpsAPIWrapper.rtkStreamTypes.rtkRTCM23:
                    return true;
                default:
                    return false;
            }
        }


        public bool IsRTCMDGPSRover(IntPtr hReceiver, IntPtr hRadioConnection)
        {
            // Neither RTCM nor DGPS, NOT OK
            if (!GpsAPIWrapper.rtkSupportsRTCMInput(hReceiver) && !GpsAPIWrapper.rtkSupportsDGPSInput(hReceiver))
            {
                return false;
            }
            else // We have either RTCM or DGPS input
            {
                // Is it RTCM, DGPS? If no then NOT OK
                if (!GpsAPIWrapper.rtkIsRTCMDGPS(hRadioConnection))
                {
                    return false;
                }
            }
            return true;
        }


        public bool MakeupBaseName(GpsAPIWrapper.RTK_BASEINFO baseInfo)
        {
            string strPointName = string.Empty;

            // Only when no base info has arrived but a base position has does it build a name from
            // the position with rtk_MakePRSPointId and store it in baseInfo.strBaseName. Every
            // path returns true.
            if (baseInfo.bBaseInfoReceived == 0)
            {
                if (baseInfo.bBasePosReceived == 1)
                {
                    NLLocation loc = new NLLocation(baseInfo.dX, baseInfo.dY, baseInfo.dZ);
                    strPointName = rtk_MakePRSPointId(loc);
                    baseInfo.strBaseName = strPointName;
                    baseInfo.bBasePosReceived = 1;
                    return true;
                }
            }

            return true;
        }


        public bool HaveReceivedCorrectionsFromControllerRadio(IntPtr hReceiver, IntPtr hRadio, ref GpsAPIWrapper.RTK_ANTENNAINFO roverAntenna, NLManualResetEvent cancelEvent, ref bool bFound)
        {
            IntPtr hRadioConnection;
            bool isStreaming;
            int timeoutMs;
            uint startTick;

            // Polls the radio's connection for up to 20 seconds until it reports streaming
            // corrections. Returns false only on cancellation. A timeout returns true with bFound
            // still false, so callers need bFound to tell success from timeout.
            bFound = false;

            hRadioConnection = GpsAPIWrapper.rtkGetDeviceConnection(hRadio);

            isStreaming = false;
            timeoutMs = 20000;

            startTick = Brimeto.Notelib.NLHelpers.SafeGetTickCount();
            // The tick values are unsigned, so the subtraction still gives the elapsed time when
            // the counter wraps between readings.
            while ((Brimeto.Notelib.NLHelpers.SafeGetTickCount() - startTick) < timeoutMs)
            {
                // WaitOne(0) checks the cancel event without blocking, so cancellation is seen on
                // each pass of the poll.
                if (cancelEvent.WaitOne(0))
                {
                    return false;
                }

                GpsAPIWrapper.rtkIsStreamingCorrections(hRadioConnection, ref isStreaming, cancelEvent.Handle);
                if (isStreaming == true)
                {
                    break;
                }
            }

            if (isStreaming == false)
            {
                return true; // timeout
            }

            bFound = true;

            // Once streaming is seen, the receiver takes this connection as its correction input,
            // and its RTK engine is restarted with the rover antenna.
            GpsAPIWrapper.rtkSetRoverIncomingCorrectionStream(hReceiver, hRadioConnection);
            GpsAPIWrapper.rtkRestartRoverRtkEngine(hReceiver, ref roverAntenna);

            return true;
        }


        public bool HaveFoundCorrectChannel(IntPtr hReceiver, IntPtr hRadio, ref GpsAPIWrapper.RTK_ANTENNAINFO roverAntenna, ref bool bFound, bool bReinitRtkEngine, bool bIs900mhzRadio,
            NLManualResetEvent cancelEvent, ref bool bMultipleBases)
        {
            IntPtr hRadioConnection;
            bool isStreaming = false;
            int timeoutMs;
            uint startTick;
            bool bRTCMRover;
            bool bRTCMDGPSRover;

            // Same polling as HaveReceivedCorrectionsFromControllerRadio, with a 10-second limit,
            // or 60 seconds for a 900 MHz radio. It then sets the receiver up as a rover for the
            // stream it found. Returns false only on cancellation; bFound and bMultipleBases tell
            // the caller what happened.
            bMultipleBases = false;
            bFound = false;

            hRadioConnection = GpsAPIWrapper.rtkGetDeviceConnection(hRadio);

            timeoutMs = 10000;
            if (bIs900mhzRadio)
            {
                timeoutMs = 60000;
            }

            startTick = Brimeto.Notelib.NLHelpers.SafeGetTickCount();
            while ((Brimeto.Notelib.NLHelpers.SafeGetTickCount() - startTick) < timeoutMs)
            {
                if (cancelEvent.WaitOne(0))
                {
                    return false;
                }

                GpsAPIWrapper.rtkIsStreamingCorrections(hRadioConnection, ref isStreaming, cancelEvent.Handle);
                if (isStreaming == true)
                {
                    break;
                }
            }

            if (isStreaming == false)
            {
                return true; // Timed out
            }

            bFound = true;

            // This tells the receiver to look for input on
            // the currently selected port

            GpsAPIWrapper.rtkSetRoverIncomingCorrectionStream(hReceiver, hRadioConnection);

            GpsAPIWrapper.rtkGetCorrectionsType(hRadioConnection);

            // Both checks use the connection just routed to the receiver.
            bRTCMRover = IsRTCMRover(hRadioConnection);

            bRTCMDGPSRover = IsRTCMDGPSRover(hReceiver, hRadioConnection);

            // For non-RTCM corrections on a radio that is not 900 MHz, more than one base stops
            // the setup here with bMultipleBases set, skipping the DGPS setup and engine restart
            // below. A failed rtkGetMultipleBases call, or a single base, continues.
            if (!bRTCMRover)
            {
                if (!bIs900mhzRadio)
                {
                    int numBases = 0;
                    int connType = 0;
                    if (GpsAPIWrapper.rtkGetMultipleBases(hReceiver, ref numBases, ref connType) && (numBases > 1))
                    {
                        bMultipleBases = true;
                        return true;
                    }
                }
            }

            if (bRTCMDGPSRover)
            {
                // Omnistar is switched off before DGPS rover mode is set, but only if the receiver
                // supports it and it is on.
                if (GpsAPIWrapper.rtkSupportsOmnistar(hReceiver) && GpsAPIWrapper.rtkIsOmnistarEnabled(hReceiver))
                {
                    GpsAPIWrapper.rtkEnableOmnistar(hReceiver, false);
                }

                GpsAPIWrapper.rtkSetRTCMDGPSRover(hReceiver);
            }

            // Here the engine restart is up to the caller, unlike
            // HaveReceivedCorrectionsFromControllerRadio, which always restarts.
            if (bReinitRtkEngine)
            {
                GpsAPIWrapper.rtkRestartRoverRtkEngine(hReceiver, ref roverAntenna);
            }

            return true;
        }


        public bool HaveGotBaseName(IntPtr hReceiver, bool bIs900mhzRadio, NLManualResetEvent cancelEvent, out GpsAPIWrapper.RTK_BASEINFO baseInfo)
        {
            // Polls the rover for base info until its flag is set or the limit passes: 180 seconds
            // for a 900 MHz radio, 60 otherwise. Returns true when base info arrived or, failing
            // that, when a base position did. Returns false on cancellation or when neither came.
            baseInfo = new GpsAPIWrapper.RTK_BASEINFO();
            int timeoutMs = 180000;
            int startTick, secondsWaited;

            startTick = Environment.TickCount;

            if (!bIs900mhzRadio)
            {
                timeoutMs = 60000;
            }

            while (GpsAPIWrapper.rtkBrimetoGetBaseInfoFromRover(hReceiver, ref baseInfo) != true || baseInfo.bBaseInfoReceived == 0)
            {
                secondsWaited = 0;

                // Waits ten seconds between polls in one-second steps, so cancellation is noticed
                // within about a second.
                while (secondsWaited < 10)
                {
                    System.Threading.Thread.Sleep(1000);
                    if (cancelEvent.WaitOne(0))
                    {
                        return false;
                    }
                    secondsWaited++;
                }

                // The limit is checked only after each full ten-second wait, so the method can run
                // up to about ten seconds past it before giving up. The int subtraction stays
                // correct across a TickCount wrap.
                if ((Environment.TickCount - startTick) > timeoutMs)
                {
                    break;
                }
            }

            if (baseInfo.bBaseInfoReceived == 1)
            {
                return true;
            }

            // Without full base info, a received base position is enough; MakeupBaseName derives a
            // name from it.
            if (baseInfo.bBasePosReceived == 1)
            {
                MakeupBaseName(baseInfo);
                return true;
            }

            return false;
        }


        /// <summary>
        /// Check if a enough satellites will be enough for a good fix
        /// </summary>
        /// <param name="hReceiver"></param>
        /// <returns></returns>
        public bool CheckIfSVsEnough(IntPtr hReceiver)
        {
            GpsAPIWrapper.RTK_SVOUTPUTDATA svOutputData = new GpsAPIWrapper.RTK_SVOUTPUTDATA();
            if (!GpsAPIWrapper.rtkReturnSatInfo(hReceiver, ref svOutputData))
            {
                return false;
            }

            // A position fix solves for three coordinates and the receiver clock offset, so it
            // needs at least four satellites. Fewer, or a failed query, gives false.
            if (svOutputData.iNumSatsUsedInPos < 4)
            {
                return false;
            }
            else
            {
                return true;
            }

        }


        public bool IsValidBtNMEAReceiver(string strBtDevice)
        {
            // Accepts names starting with "SPPRx". The check uses >= 5, so a name of exactly five
            // characters can match.
            if (string.IsNullOrEmpty(strBtDevice))
            {
                return false;
            }

            if (strBtDevice.Length >= 5 && strBtDevice.Substring(0, 5) == "SPPRx")
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        public bool IsValidBtUtilityLocator(string strBtDevice)
        {
            // Accepts names starting with "SPPM". As with "SPPRx", a name of exactly four
            // characters can match.
            if (string.IsNullOrEmpty(strBtDevice))
            {
                return false;
            }

            if (strBtDevice.Length >= 4 && strBtDevice.Substring(0, 4) == "SPPM")
            {
                return true;
            }
            else
            {
                return false;
            }

        }


        public bool IsValidBtRtkReceiver(string strBtDevice)
        {
            // Accepts a device name if it starts with any of the listed model prefixes. Each
            // prefix is taken only when the name is strictly longer than it, so "Cont" alone
            // leaves prefix4 empty and fails, while "Cont1" matches.
            if (string.IsNullOrEmpty(strBtDevice))
            {
                return false;
            }

            string prefix4 = string.Empty;
            if (strBtDevice.Length > 4)
            {
                prefix4 = strBtDevice.Substring(0, 4);
            }

            string prefix2 = string.Empty;
            if (strBtDevice.Length > 2)
            {
                prefix2 = strBtDevice.Substring(0, 2);
            }

            string prefix6 = string.Empty;
            if (strBtDevice.Length > 6)
            {
                prefix6 = strBtDevice.Substring(0, 6);
            }

            string prefix7 = string.Empty;
            if (strBtDevice.Length > 7)
            {
                prefix7 = strBtDevice.Substring(0, 7);
            }

            string prefix3 = string.Empty;
            if (strBtDevice.Length > 3)
            {
                prefix3 = strBtDevice.Substring(0, 3);
            }

            // CompareTo returns 0 only when the prefix equals the literal exactly, so a difference
            // in letter case does not match.
            if (
                    prefix4.CompareTo("Cont") == 0 ||
                    prefix2.CompareTo("GM") == 0 ||
                    prefix6.CompareTo("GRN-35") == 0 ||
                    prefix7.CompareTo("DL-V3-B") == 0 ||
                    prefix6.CompareTo("R8-BT1") == 0 ||
                    prefix6.CompareTo("R8-BT2") == 0 ||
                    prefix6.CompareTo("R8-BT3") == 0 ||
                    prefix6.CompareTo("R8-BT4") == 0 ||
                    prefix6.CompareTo("R8-BT6") == 0 ||
                    prefix6.CompareTo("R8-BT7") == 0 ||
                    prefix6.CompareTo("R8-BT8") == 0 ||
                    prefix6.CompareTo("R8-BT9") == 0 ||
                    prefix6.CompareTo("R8G-BT") == 0 ||
                    prefix6.CompareTo("R8-WH1") == 0 ||
                    prefix7.CompareTo("NS-501N") == 0 ||
                    prefix7.CompareTo("MC-800N") == 0 ||
                    prefix7.CompareTo("MC-501N") == 0 ||
                    prefix2.CompareTo(StringDecryptor.Decrypt("", 58537)) == 0 ||
                    prefix2.CompareTo(StringDecryptor.Decrypt("", 62571)) == 0 ||
                    prefix7.CompareTo("GS-G6IT") == 0 ||
                    prefix6.CompareTo("F3-BT1") == 0 ||
                    prefix7.CompareTo("NS-601N") == 0 ||
                    prefix6.CompareTo(StringDecryptor.Decrypt("", 60640)) == 0 ||
                    prefix3.CompareTo("IDS") == 0 ||
                    prefix2.CompareTo("NP") == 0 ||
                    prefix3.CompareTo(StringDecryptor.Decrypt("", 60700)) == 0 ||
                    prefix6.CompareTo("GS-52N") == 0 ||
                    prefix6.CompareTo("CZ-500") == 0
                )
            {
                return true;
            }

            return false;
        }


        public bool IsValidBtRadio(string strBtDevice)
        {
            // Accepts names starting with "Trm" or "ATM". The name must be longer than three
            // characters, so "ATM" alone is rejected; an empty name returns false early.
            int namesize = strBtDevice.Length;

            if (namesize == 0)
            {
                return false;
            }

            string prefix3 = string.Empty;
            if (strBtDevice.Length > 3)
            {
                prefix3 = strBtDevice.Substring(0, 3);
            }

            if ((prefix3.CompareTo("Trm") == 0) || (prefix3.CompareTo("ATM") == 0))
            {
                return true;
            }

            return false;
        }


        public bool IsValidReceiverModel(IntPtr hReceiver)
        {
            // The result depends only on the model number: -1 is rejected whether or not the
            // receiver uses NMEA, and any other model is accepted.
            int receiverModel = GpsAPIWrapper.rtkGetReceiverModel(hReceiver);

            if (GpsAPIWrapper.rtkIsUsingNMEA(hReceiver) == true)
            {
                if (receiverModel == -1)
                {
                    return false;
                }
            }
            else
            {
                if (receiverModel == -1)
                {
                    return false;
                }
            }
            return true;
        }


        int FilterRtkReceiver(string devicename, IntPtr user)
        {
            // Scan callback that turns the IsValidBtRtkReceiver result into 1 or 0 for the native
            // scan.
            if (IsValidBtRtkReceiver(devicename) == false)
            {
                return (0);
            }
            else
            {
                return (1);
            }
        }


        int FilterUtilityLocator(string devicename, IntPtr user)
        {
            // Scan callback that turns the IsValidBtUtilityLocator result into 1 or 0 for the
            // native scan.
            if (IsValidBtUtilityLocator(devicename) == false)
            {
                return (0);
            }
            else
            {
                return (1);
            }
        }
    }
}
