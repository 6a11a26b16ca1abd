using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.Driver.Instrument;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Utilities;



namespace Brimeto.TELMELIX.Driver.GPS
{
    public partial class GPSInterface : IComponentObject, IPositionInterface
    {
        /// <summary>
        /// Connect to the VRS Correction stream (using data from the Ntrip Server) and send
        /// these corrections to the GPS receiver.  This is typically used when the GPS
        /// receiver does not have its own dedicated connection to the Ntrip server (via a cell
        /// modem)
        /// </summary>
        /// <returns></returns>
        public bool ConnectVRSCorrectionStream()
        {
            nint receiverHandle = ReceiverManager.GetActiveReceiver();
            if (receiverHandle == IntPtr.Zero)
                return (false);
            nint serverHandle = ReceiverManager.GetActiveNtripServer();
            if (serverHandle == IntPtr.Zero)
                return (false);
            nint connectionHandle = GpsAPIWrapper.rtkGetDeviceConnection(serverHandle);
            if (connectionHandle == IntPtr.Zero)
                return (false);
            if (!GpsAPIWrapper.rtkOpenConnection(connectionHandle))
                return (false);
            PositionData positionData = ReceiverManager.LastPositionData;
            double lat = NLMath.DEG2RAD(44.55), lon = -NLMath.DEG2RAD(123.27), hgt = 50, hdop = 0;
            int nsat = 7;
            if (positionData.GetDeviceData(DeviceDataType.GPS) != null)
            {
                GpsDeviceData gps = (GpsDeviceData)positionData.GetDeviceData(DeviceDataType.GPS);
                hgt = gps.GPSData.m_dHt;
                lat = gps.GPSData.m_dLat;
                lon = gps.GPSData.m_dLng;
                hdop = gps.GPSData.m_dHdop;
                nsat = gps.GPSData.m_iNumSatLock;
            }
            if (!GpsAPIWrapper.rtkInitializeNonRadioConnection(connectionHandle, lat, lon, hgt, hdop, nsat, false))
            {
                GpsAPIWrapper.rtkCloseConnection(connectionHandle);
                return (false);
            }
            GpsAPIWrapper.rtkSetRoverIncomingCorrectionStream(receiverHandle, connectionHandle);
            return (true);
        }
        /// <summary>
        /// Disconnect from the VRS
        /// </summary>
        /// <returns></returns>
        public bool DisconnectVRSCorrectionStream()
        {
            nint receiverHandle = ReceiverManager.GetActiveReceiver();
            if (receiverHandle == IntPtr.Zero)
                return (true);
            nint serverHandle = ReceiverManager.GetActiveNtripServer();
            if (serverHandle == IntPtr.Zero)
                return (true);
            nint connectionHandle = GpsAPIWrapper.rtkGetDeviceConnection(serverHandle);
            if (connectionHandle == IntPtr.Zero)
                return (true);
            nint streamHandle = IntPtr.Zero;
            if (GpsAPIWrapper.rtkGetRoverIncomingCorrectionStream(receiverHandle, ref streamHandle))
            {
                if (streamHandle != connectionHandle)
                    return (true);
            }
            GpsAPIWrapper.rtkSetRoverIncomingCorrectionStream(receiverHandle, IntPtr.Zero);
            GpsAPIWrapper.rtkEndNonRadioConnection(connectionHandle);
            GpsAPIWrapper.rtkCloseConnection(connectionHandle);
            return (true);
        }
        /// <summary>
        /// Fill in the supplied list with a collection of base station names
        /// </summary>
        /// <param name="multiBasesList"></param>
        /// <returns></returns>
        public bool GetMultipleBaseList(ref List<MultiBaseInfo> multiBasesList)
        {
            multiBasesList = multiBaseList;
            return (true);
        }
        /// <summary>
        /// Explicitly select a base for use
        /// </summary>
        /// <param name="iStationId"></param>
        /// <returns></returns>
        public bool SelectBase(int iStationId)
        {
            nint receiverHandle = ReceiverManager.GetActiveReceiver();
            if (receiverHandle == IntPtr.Zero)
                return (false);
            GpsAPIWrapper.rtkGetSpecifiedBase(receiverHandle, ref antennaInfo, iStationId);
            return (true);
        }
        /// <summary>
        /// Tell the receiver to check for a list of available bases
        /// </summary>
        /// <param name="cancelEvent"></param>
        /// <returns></returns>
        public bool CheckMultipleBaseList(NLManualResetEvent cancelEvent, ref List<MultiBaseInfo> multiBasesList)
        {
            int baseCount = 0;
            var selectedStationId = default(int);
            multiBaseList.Clear();
            if (IsFakeGPS)
            {
                // simulate the list of available bases
                MultiBaseInfo mb = new MultiBaseInfo("RTX BASE", 100, 1);
                multiBaseList.Add(mb);
                mb = new MultiBaseInfo("KEOPS BASE", 100, 2);
                multiBaseList.Add(mb);
                return true;
            }
            // what is the active receiver
            nint handle = ReceiverManager.GetActiveReceiver();
            if (handle == IntPtr.Zero)
                return false;
            uint tickCount;
            List<GpsAPIWrapper.RTK_BASESTATIONINFO> availableBases = new List<GpsAPIWrapper.RTK_BASESTATIONINFO>();
            // get the list of available bases from the GPS receiver
            if (!GpsAPIWrapper.rtkGetMultipleBases(handle, ref baseCount, ref selectedStationId))
                return false;
            for (int j = 0; j < baseCount; j++)
            {
                GpsAPIWrapper.RTK_BASESTATIONINFO baseInfo = new GpsAPIWrapper.RTK_BASESTATIONINFO();
                GpsAPIWrapper.rtkGetBaseInfoByIndex(handle, j, ref baseInfo);
                availableBases.Add(baseInfo);
            }
            GpsAPIWrapper.rtkGetSpecifiedBase(handle, ref antennaInfo, selectedStationId);
            GpsAPIWrapper.RTK_BASEINFO mbInfo = new GpsAPIWrapper.RTK_BASEINFO();
            tickCount = NLHelpers.SafeGetTickCount();
            while (true)
            {
                if (GpsAPIWrapper.rtkBrimetoGetBaseInfoFromRover(handle, ref mbInfo) && mbInfo.bBaseInfoReceived == 1)
                    break;
                if ((NLHelpers.SafeGetTickCount() - tickCount) > 45000 || mbInfo.bBaseStationIndex == selectedStationId)
                    break;
                if (cancelEvent.WaitOne(0))
                    return false;
            }
            for (int j = 0; j < baseCount; j++)
            {
                if (selectedStationId == availableBases[j].iBaseStationId)
                {
                    var m = new MultiBaseInfo(mbInfo.strBaseName, availableBases[j].iReceptionPercentage, availableBases[j].iBaseStationId);
                    multiBaseList.Add(m);
                    break;
                }
            }
            for (int j = 0; j < baseCount; j++)
            {
                if (selectedStationId != availableBases[j].iBaseStationId)
                {
                    GpsAPIWrapper.rtkGetSpecifiedBase(handle, ref antennaInfo, availableBases[j].iBaseStationId);
                    mbInfo = new GpsAPIWrapper.RTK_BASEINFO();
                    tickCount = NLHelpers.SafeGetTickCount();
                    while (true)
                    {
                        if (GpsAPIWrapper.rtkBrimetoGetBaseInfoFromRover(handle, ref mbInfo) && mbInfo.bBaseInfoReceived == 1 && mbInfo.bBaseStationIndex == availableBases[j].iBaseStationId)
                            break;
                        if ((NLHelpers.SafeGetTickCount() - tickCount) > 45000)
                            break;
                        if (cancelEvent.WaitOne(0))
                            return false;
                    }
                    if (mbInfo.bBaseStationIndex == availableBases[j].iBaseStationId)
                    {
                        if (mbInfo.strBaseName.Length > 0)
                        {
                            var m = new MultiBaseInfo(mbInfo.strBaseName, availableBases[j].iReceptionPercentage, availableBases[j].iBaseStationId);
                            multiBaseList.Add(m);
                        }
                    }
                }
            }
            if (multiBaseList.Count > 0)
            {
                baseCount = 0;
                selectedStationId = 0;
                if (!GpsAPIWrapper.rtkGetMultipleBases(handle, ref baseCount, ref selectedStationId))
                    return false;
                availableBases.Clear();
                for (int j = 0; j < baseCount; j++)
                {
                    GpsAPIWrapper.RTK_BASESTATIONINFO baseInfo = new GpsAPIWrapper.RTK_BASESTATIONINFO();
                    GpsAPIWrapper.rtkGetBaseInfoByIndex(handle, j, ref baseInfo);
                    availableBases.Add(baseInfo);
                }
                for (int j = 0; j < multiBaseList.Count; j++)
                {
                    for (int k = 0; k < baseCount; k++)
                    {
                        if (multiBaseList[j].iStationIndex == availableBases[k].iBaseStationId)
                        {
                            // reset the reception percentage
                            MultiBaseInfo b = multiBaseList[j];
                            b.iReception = availableBases[k].iReceptionPercentage;
                            multiBaseList[j] = b;
                        }
                    }
                }
            }
            if (cancelEvent.WaitOne(0))
                return false;
            else
            {
                // assign the return value
                multiBasesList = multiBaseList;
                return true;
            }
        }
        /// <summary>
        /// Start a static measurement (enter static mode).  If bDataLogging is true, the
        /// GPS receiver also starts recording a survey
        /// </summary>
        /// <returns></returns>
        public bool StartStaticMeasurement(bool bDataLogging, GpsAPIWrapper.RTK_STATICRECORDINFO info)
        {
            // attempt to start static operation
            nint handle = ReceiverManager.GetActiveReceiver();
            if (handle == IntPtr.Zero)
                return (IsFakeGPS);
            if (!(GpsAPIWrapper.rtkStartStaticMode(handle)))
                return (false);
            GpsAPIWrapper.rtkSetShouldBeRoving(handle, false);
            // if the user wants to record data, tell the GPS receiver to start a job
            if (bDataLogging)
                GpsAPIWrapper.rtkStartSurvey(handle, ref info);
            return (true);
        }
        /// <summary>
        /// End a static measurement (back to rover mode)
        /// </summary>
        /// <returns></returns>
        public bool EndStaticMeasurement(bool bDataLogging)
        {
            nint handle = ReceiverManager.GetActiveReceiver();
            if (handle == IntPtr.Zero)
                return (IsFakeGPS);
            if (!(GpsAPIWrapper.rtkStartRovingMode(handle)))
                return (false);
            GpsAPIWrapper.rtkSetShouldBeRoving(handle, true);
            // if data logging was supporting, stop the job now
            if (bDataLogging)
                GpsAPIWrapper.rtkEndSurvey(handle);
            return (true);
        }
        /// <summary>
        /// Cache the last reading of the static measurement for use later
        /// </summary>
        /// <returns></returns>
        public bool RecordStaticMeasurement()
        {
            nint handle = ReceiverManager.GetActiveReceiver();
            if (handle == IntPtr.Zero && !IsFakeGPS)
                return (false);
            deviceData = ReceiverManager.LastPositionData.GetDeviceData(DeviceDataType.GPS);
            lastLocation = ReceiverManager.LastMapLocation;
            return (true);
        }
        /// <summary>
        /// Get the last static recorded position
        /// </summary>
        /// <param name="loc"></param>
        /// <returns></returns>
        public bool GetLastStaticMapLocation(ref NLLocation loc)
        {
            nint handle = ReceiverManager.GetActiveReceiver();
            if (handle == IntPtr.Zero && !ReceiverManager.IsUsingLogFile)
            {
                if (IsFakeGPS)
                    loc = ReceiverManager.LastMapLocation;
                return (IsFakeGPS);
            }
            loc = lastLocation;
            return (true);
        }
        /// <summary>
        /// Get the last static raw data position
        /// </summary>
        /// <param name="posData"></param>
        /// <returns></returns>
        public bool GetLastStaticRawPosition(out IDeviceData posData)
        {
            nint handle = ReceiverManager.GetActiveReceiver();

            if (handle == IntPtr.Zero && !IsFakeGPS)
            {
                posData = null;
                return (false);
            }
            posData = deviceData;
            return (true);
        }
        /// <summary>
        /// Explicitley set the name of a file that contains GPS position data.  The GPS data logic will
        /// read this file as if it were connected to a live GPS receiver.
        /// </summary>
        /// <param name="logfile"></param>
        /// <returns></returns>
        public bool SetGpsLogFile(string logfile)
        {
            ReceiverManager.SetGPSLogFile(logfile);
            return (true);
        }
        public bool IsVrsConnectionInError()
        {
            nint handle = ReceiverManager.GetActiveReceiver();
            if (handle == IntPtr.Zero)
                return (false);
            nint serverHandle = ReceiverManager.GetActiveNtripServer();
            if (serverHandle == IntPtr.Zero)
                return (false);
            nint connectionHandle = GpsAPIWrapper.rtkGetDeviceConnection(serverHandle);
            if (connectionHandle == IntPtr.Zero)
                return (false);
            nint vrsConnectionHandle = IntPtr.Zero;
            if (GpsAPIWrapper.rtkGetRoverIncomingCorrectionStream(handle, ref vrsConnectionHandle))
            {
                if (vrsConnectionHandle != connectionHandle)
                    return (true);
            }
            // it could be a network conneciton.  in this case we need to make sure it is valid
            Brimeto.TELMELIX.Framework.Position.gpsRtkStatusData stat = ReceiverManager.LastStatusData;
            if (stat.m_bValidData == false || stat.m_dSignalLatency < 9.0)
                return (false);
            connectionHandle = GpsAPIWrapper.rtkGetDeviceConnection(serverHandle);
            if (connectionHandle == IntPtr.Zero)
                return (false);
            GpsAPIWrapper.RTK_CONNECTIONSTATUS status = new GpsAPIWrapper.RTK_CONNECTIONSTATUS();
            if (!GpsAPIWrapper.rtkGetConnectionStatus(connectionHandle, ref status))
                return (false);
            // check to see if it is paused
            if (status.bPaused == 1)
                return (false);
            return (true);
        }
        public bool IsRadioConnectionInError()
        {
            nint handle = ReceiverManager.GetActiveReceiver();
            if (handle == IntPtr.Zero)
                return (false);
            nint radioHandle = ReceiverManager.GetActiveRadio();
            if (radioHandle == IntPtr.Zero)
                return (false);
            Brimeto.TELMELIX.Framework.Position.gpsRtkStatusData stat = ReceiverManager.LastStatusData;
            // if it is not a fixed solution and the latency is very large,
            // assume a radio failure
            if (IsFixedSolution(stat.SolutionType) == false && stat.m_dSignalLatency >= 9.99)
                return (true);
            return (false);
        }
        public bool IsRtxInWetArea()
        {
            nint handle = ReceiverManager.GetActiveReceiver();
            if (handle == IntPtr.Zero)
                return (false);
            Brimeto.TELMELIX.Framework.Position.gpsRtkStatusData stat = ReceiverManager.LastStatusData;
            if (!stat.m_bValidData)
                return (false);
            return (stat.SolutionType == Brimeto.TELMELIX.Framework.Position.rtkSolutionType.RTK_SOLN_RTX);
        }
        public bool IsWiFiConnectionInError()
        {
            nint handle = ReceiverManager.GetActiveReceiver();
            if (handle == IntPtr.Zero)
                return (false);
            Brimeto.TELMELIX.Framework.Position.gpsRtkStatusData stat = ReceiverManager.LastStatusData;
            if (!stat.m_bValidData)
                return (false);
            // if it is not a fixed solution and the latency is very large,
            // assume a failure
            if (IsFixedSolution(stat.SolutionType) == false && stat.m_dSignalLatency >= 9.99)
                return (true);
            return (false);
        }
    }
}
