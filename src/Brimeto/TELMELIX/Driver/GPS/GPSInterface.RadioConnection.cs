using System;
using System.Collections.Generic;
using System.Text;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Utilities;
using Brimeto.TELMELIX.Framework.Position;

namespace Brimeto.TELMELIX.Driver.GPS
{
    public partial class GPSInterface : IComponentObject, IPositionInterface
    {
        #region Methods
        
        //
        // method      : ReceiverConnectToBtDevice
        //
        // description : connect to a bluetooth device to establish a communication with a receiver
        //
        // input       : pAddress --> blue tooth address of the device.
        //             : pin      --> The pincode to authenticate the bluetooth link.
        //
        // output      : True if we succeed creating bluetooth connection
        //
        // return      : True if we succeed creating bluetooth connection, False otherwise
        //
        public bool ReceiverConnectToBtDevice(bool bRover, ref UInt64 pAddress, String pin, ref String radioId, bool bIsPacCrestRadio)
        {
            IntPtr receiver = ReceiverManager.GetActiveReceiver();
            if (receiver == IntPtr.Zero)
                return fallbackResult;

            IntPtr btRadio = GpsAPIWrapper.rtkReceiverConnectToBtDevice(bRover, receiver, ref pAddress, pin);
            if (btRadio == IntPtr.Zero)
                return false;

            IntPtr radio = GpsAPIWrapper.rtkConnectToRadio(btRadio, false, bIsPacCrestRadio);
            // Once the radio has been opened from it, the Bluetooth link object is released. Only
            // the radio handle is kept.
            GpsAPIWrapper.rtkUnUseObject(btRadio);

            // A radio that fails the firmware check is released. The handle is then set to zero,
            // so a zero handle is recorded as the active radio and false is returned.
            if (!CheckBtRadioFirmware(bRover, radio))
            {
                GpsAPIWrapper.rtkUnUseObject(radio);
                radio = IntPtr.Zero;
            }

            GpsAPIWrapper.RTK_RADIOINFO radioInfo;

            // radioId stays unchanged whenever radio info cannot be read. This includes a zero
            // handle after a failed firmware check.
            if (GpsAPIWrapper.rtkGetRadioInfo(radio, out radioInfo))
                radioId = radioInfo.strRadioId;

            // The active radio is set even when the handle is zero, which clears any earlier
            // active radio.
            ReceiverManager.SetActiveRadio(radio);

            return radio != IntPtr.Zero;
        }

        //
        // method      : ReceiverConnectedToBtRadio 
        //
        // description : check if there is a connection between rover/base receiver and a bluetooth radio.
        //
        // input       : radioId --> The radio id if connected to a bt device.
        //
        // output      : True if a connection exists.
        //
        // return      : True if a connection exists.
        public bool ReceiverConnectedToBtRadio(bool bRover, ref string radioId, ref int iPort, ref String btDeviceName)
        {
            IntPtr btRadio = IntPtr.Zero;

            IntPtr receiver = ReceiverManager.GetActiveReceiver();
            if (receiver == IntPtr.Zero)
                return fallbackResult;

            StringBuilder sb = new StringBuilder(50);
            // The device name is copied out even when no radio is found, so btDeviceName holds
            // whatever the call wrote into the 50-character buffer.
            btRadio = GpsAPIWrapper.rtkCheckReceiverConnectedBTPortsForRadio(bRover, receiver, ref iPort, sb);
            btDeviceName = sb.ToString();

            if (btRadio == IntPtr.Zero)
                return false;

            if (!CheckBtRadioFirmware(bRover, btRadio))
            {
                GpsAPIWrapper.rtkUnUseObject(btRadio);
                btRadio = IntPtr.Zero;
            }

            GpsAPIWrapper.RTK_RADIOINFO radioInfo;

            if (GpsAPIWrapper.rtkGetRadioInfo(btRadio, out radioInfo))
                radioId = radioInfo.strRadioId;

            // As in ReceiverConnectToBtDevice, a zero handle is stored when the firmware check
            // fails, so the active radio is cleared.
            ReceiverManager.SetActiveRadio(btRadio);

            return btRadio != IntPtr.Zero;
        }

        //
        // method      : GetIbssSourceTable
        //
        // description : gets the stream list from the receiver.
        //
        // output      : A list of RTK_STREAMINFO structure which contains information about a specific stream.
        //
        // return      : True if the stream list was retrieved.
        public bool GetIbssSourceTable(ref GpsAPIWrapper.RTK_NTRIPSETTINGS settings, ref List<GpsAPIWrapper.RTK_STREAMINFO> steamInfoList)
        {
            //clear it just in case we have anything.
            steamInfoList.Clear();

            //first call to see if we are connected to a receiver.
            IntPtr receiver = ReceiverManager.GetActiveReceiver();
            if (receiver == IntPtr.Zero)
                return fallbackResult;

            uint streamCount = 0;

            if (!GpsAPIWrapper.rtkGetKnexNtripStreamCount(receiver, ref streamCount))
                return false;

            // One struct is reused for every stream. Because it is a value type, each Add stores a
            // copy of the current values.
            GpsAPIWrapper.RTK_STREAMINFO streamInfo = new GpsAPIWrapper.RTK_STREAMINFO();

            for (uint s = 0; s < streamCount; ++s)
            {
                // A new 100-character buffer is made for each stream. The name written into it is
                // not copied into the list.
                StringBuilder strName = new StringBuilder(100);

                //get the steam name
                GpsAPIWrapper.rtkGetKnexNtripStreamName(receiver, s, strName, ref streamInfo);

                // Entries of type RTK_NETWORK_INFO are left out, so the list can be shorter than
                // streamCount. If the count is zero, the result is true with an empty list.
                if (streamInfo.eStreamType != GpsAPIWrapper.RTK_STREAMTYPE.RTK_NETWORK_INFO)
                {
                    steamInfoList.Add(streamInfo);
                }
            }

            return true;
        }

        //
        // method      : StartNtripClient
        //
        // description : starts the ntrip client on the active receiver
        //
        // input       : client --> connection setting to access the stream.
        //
        // output      : True if we successfully started the ntrip client.
        //
        // return      : True if we successfully started the ntrip client.
        public bool StartNtripClient(GpsAPIWrapper.RTK_NTRIPCLIENT_SETTINGS client, bool bSetInfoOnly)
        {
            IntPtr receiver = ReceiverManager.GetActiveReceiver();
            if (receiver == IntPtr.Zero)
                return fallbackResult;

            // The start call's result is ignored. Success is judged only by the status that
            // CheckNtripStatus reports afterwards.
            GpsAPIWrapper.rtkStartNtripClient(receiver, ref client, bSetInfoOnly);

            GpsAPIWrapper.NTRIP_STATUS status = GpsAPIWrapper.NTRIP_STATUS.NTRIP_NOT_RUNNING;
            bool bStarted = CheckNtripStatus(false, ref status);

            //this is used to keep track of whether we are using the IBSS server for connection.
            if (bStarted)
                ReceiverManager.SetIBSS(true);

            return bStarted;
        }

        //
        // method      : CheckInternetConnection
        //
        // description : Checks if there is an internet connection.
        //
        // return      : True if there is a connection, false otherwise.
        public bool CheckInternetConnection(string url)
        {
            // The url argument is never used. Only the Win32 connected-state check decides the
            // result, and the flags it writes into description are discarded.
            int description;
            return InternetGetConnectedState(out description, 0);
        }
        #endregion

        #region API's

        /// <summary>
        /// Returns a list of com ports to which a receiver is connected.
        /// </summary>
        /// <param name="ports">Comlist of com ports</param>
        /// <returns>List of com ports in ports</returns>
        public bool GetRadioPorts(ref List<int> ports)
        {
            IntPtr receiver = ReceiverManager.GetActiveReceiver();

            if (receiver == IntPtr.Zero)
            {
                // With no active receiver, ports 1 and 2 are appended to whatever the caller's
                // list already holds. The list is not cleared first, so the caller sees these
                // defaults along with earlier entries.
                ports.Add(1);
                ports.Add(2);
                return fallbackResult;
            }

            // The list is cleared only when a receiver is present, so it holds only the ports
            // found on this call.
            ports.Clear();

            int portnum = 0;

            // Get first receiver connection
            IntPtr receiverConnection = GpsAPIWrapper.rtkGetFirstReceiverConnection(receiver, GpsAPIWrapper.rtkReceiverConnectedDevice.rtkExternalThirdPartyRadio, ref portnum);

            // Loop until GetNextReceiverConnection returns 0, indicating end of list
            while (receiverConnection != IntPtr.Zero)
            {
                // Release the reference count associated with receiverconnection
                // as just have retrieved the port we want
                GpsAPIWrapper.rtkUnUseObject(receiverConnection);
                ports.Add(portnum);
                receiverConnection = GpsAPIWrapper.rtkGetNextReceiverConnection(receiver, ref portnum);
            }

            // No connections are made on the active receiver
            if (ports.Count == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Connect to the Geo family radio on the radio port of the receiver
        /// </summary>
        /// <returns>
        /// Returns true if a connection is established with Geo family radio
        /// </returns>
        public bool ConnectToGeoRadio()
        {
            IntPtr receiver = ReceiverManager.GetActiveReceiver();

            if (receiver == IntPtr.Zero)
                return fallbackResult;

            int portnum = 0;
            IntPtr radio = IntPtr.Zero;

            // Get first receiver connection
            IntPtr receiverConnection = GpsAPIWrapper.rtkGetFirstReceiverConnection(receiver, GpsAPIWrapper.rtkReceiverConnectedDevice.rtkExternalThirdPartyRadio, ref portnum);

            // Loop until the radio port is found or GetNextReceiverConnection returns 0, indicating end of list
            while (receiverConnection != IntPtr.Zero)
            {
                // Port 44 is compared as a literal. When the loop breaks here, receiverConnection
                // is not released yet; the code after the loop releases it on both the success and
                // failure paths.
                if (portnum == 44)
                    break;

                GpsAPIWrapper.rtkUnUseObject(receiverConnection);

                // Retrieve the next receiver connection
                receiverConnection = GpsAPIWrapper.rtkGetNextReceiverConnection(receiver, ref portnum);
            }

            // Try to connect to a Geo based Radio
            radio = GpsAPIWrapper.rtkConnectToRadio(receiverConnection, true, false);

            // A connection with a Geo radio is not established
            if (radio == IntPtr.Zero)
            {
                GpsAPIWrapper.rtkUnUseObject(receiverConnection);
                return false;
            }

            GpsAPIWrapper.rtkUnUseObject(receiverConnection);

            ReceiverManager.SetActiveRadio(radio);

            return true;
        }

        /// <summary>
        /// Connect to an HPB third party radio available on a port that a receiver is connected to
        /// </summary>
        /// <returns>
        /// Returns true if a connection is established with HPB third party radio
        /// </returns>
        public bool ConnectTo3rdPartyRadio(int iPort, int Baudrate)
        {
            IntPtr receiver = ReceiverManager.GetActiveReceiver();

            if (receiver == IntPtr.Zero)
                return fallbackResult;

            int portnum = 0;
            IntPtr radio = IntPtr.Zero;

            IntPtr receiverConnection = GpsAPIWrapper.rtkGetFirstReceiverConnection(receiver, GpsAPIWrapper.rtkReceiverConnectedDevice.rtkExternalThirdPartyRadio, ref portnum);

            // A first connection reported on port 44 is treated as port 1 when matched against
            // iPort. Connections after the first are compared by their own port number.
            if (portnum == 44)
                portnum = 1;

            // If no connection matches iPort, the loop leaves receiverConnection as IntPtr.Zero
            // and the method returns false.
            while ((receiverConnection != IntPtr.Zero) && (portnum != iPort))
            {
                // Release the reference count associated with receiverconnection
                // as it is not on the port we want
                GpsAPIWrapper.rtkUnUseObject(receiverConnection);

                // Try the next receiver connection
                receiverConnection = GpsAPIWrapper.rtkGetNextReceiverConnection(receiver, ref portnum);
            }

            if (receiverConnection == IntPtr.Zero)
                return false;

            // Output is turned off on the matched port before the baud rate is set and the radio
            // is opened, so the port carries no receiver output while the link is set up.
            GpsAPIWrapper.rtkTurnOffAllOutputOnPort(receiver, portnum);

            GpsAPIWrapper.rtkSetReceiverRadioPortBaudRate(receiver, receiverConnection, Baudrate);

            radio = GpsAPIWrapper.rtkConnectToRadio(receiverConnection, true, false);

            // A connection with the third party radio is not established
            if (radio == IntPtr.Zero)
            {
                GpsAPIWrapper.rtkUnUseObject(receiverConnection);
                return false;
            }

            GpsAPIWrapper.rtkUnUseObject(receiverConnection);

            ReceiverManager.SetActiveRadio(radio);

            return true;
        }

        /// <summary>
        /// Connect to a wired radio available on a port that a receiver is connected to
        /// </summary>
        /// <param name="cancelEvent">
        /// A handle for the cancel event
        /// </param>
        /// <returns>
        /// Returns true if a connection is established with a wired radio
        /// </returns>
        public bool ConnectToWiredRadio(NLManualResetEvent cancelEvent)
        {
            IntPtr receiver = ReceiverManager.GetActiveReceiver();

            if (receiver == IntPtr.Zero)
                return fallbackResult;

            // Pause status thread to make connections faster
            GpsAPIWrapper.rtkPauseStatusThread(receiver);

            try
            {
                bool connectionMade = false;

                int portnum = 0;
                IntPtr radio = IntPtr.Zero;

                // Get the first receiver connection
                IntPtr receiverConnection = GpsAPIWrapper.rtkGetFirstReceiverConnection(receiver, GpsAPIWrapper.rtkReceiverConnectedDevice.rtkExternalBrimetoRadio, ref portnum);

                // Loop until GetNextReceiverConnection returns 0, 
                // indicating end of list or cancel is received
                while (receiverConnection != IntPtr.Zero)
                {
                    // First Try if we can use a connection radio.  
                    // Even if the characteristic says it is, it doesn't guarantee if it is connected 
                    // so we will do try connecting to it.  If the port is not used, we will not care
                    // and move on to the next port
                    radio = GpsAPIWrapper.rtkConnectToRadio(receiverConnection, false, false);

                    // A connection with a radio was made
                    if (radio != IntPtr.Zero)
                    {
                        ReceiverManager.SetActiveRadio(radio);
                        connectionMade = true;
                    }
                    
                    // The connection is released whether or not a radio was opened on it.
                    GpsAPIWrapper.rtkUnUseObject(receiverConnection);
                    
                    // Check if a cancel event was received
                    if (cancelEvent.WaitOne(0))
                    {
                        return false;
                    }

                    // If a connection was made then turn off output on that port to stop blue blinking light
                    if (connectionMade)
                    {
                        // portnum still holds the port of the connection that succeeded, because
                        // the next connection has not been fetched yet.
                        GpsAPIWrapper.rtkTurnOffAllOutputOnPort(receiver, portnum);
                        return true;
                    }

                    // Retrieve the next receiver connection
                    receiverConnection = GpsAPIWrapper.rtkGetNextReceiverConnection(receiver, ref portnum);
                }

                // A connection with a radio was not made
                //instead we will try to reconnect with brimeto radios
                if(radio == IntPtr.Zero)
                {
                    // Get the first receiver connection
                    receiverConnection = GpsAPIWrapper.rtkGetFirstReceiverConnection(receiver, GpsAPIWrapper.rtkReceiverConnectedDevice.rtkExternalBrimetoRadio, ref portnum);

                    // Loop until GetNextReceiverConnection returns 0, indicating end of list
                    while (receiverConnection != IntPtr.Zero)
                    {
                        // indicate that we want to set the mode regardless if it is connected.  we used to figure out
                        //what mode a receiver has to determine the state of connection, but since there is no way
                        //in software to turn off base, we will not be able to determine it.
                        radio = GpsAPIWrapper.rtkConnectToRadio(receiverConnection, false, true);

                        // A connection with a radio was made
                        if (radio != IntPtr.Zero)
                        {
                            ReceiverManager.SetActiveRadio(radio);
                            connectionMade = true;
                        }

                        GpsAPIWrapper.rtkUnUseObject(receiverConnection);

                        // Check if a cancel event was received
                        if (cancelEvent.WaitOne(0))
                        {
                            return false;
                        }

                        // If a connection was made then turn off output on that port to stop blue blinking light
                        if (connectionMade)
                        {
                            GpsAPIWrapper.rtkTurnOffAllOutputOnPort(receiver, portnum);
                            return true;
                        }

                        // Retrieve the next receiver connection
                        receiverConnection = GpsAPIWrapper.rtkGetNextReceiverConnection(receiver, ref portnum);
                    }
                }

                // Reached when both passes run through every connection without opening a radio.
                return false;
            }
            finally
            {
                // Resume status polling now that we are done connecting
                GpsAPIWrapper.rtkResumeStatusThread(receiver);
            }
        }

        #endregion API's
    }
}
