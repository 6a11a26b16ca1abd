using System;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Utilities;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.Framework;

namespace Brimeto.TELMELIX.Driver.GPS
{
    public partial class GPSInterface :
        IComponentObject,
        IPositionInterface
    {
        // NOTE: This class provides the GUI interface wrapper around the GPS Preprocessor...

        #region IPositionInterface Members

        // This routine returns the user readable and localized version of the precision type...
        public string GetPrecisionTypeName(jobPrecisionType precisionType)
        {
            switch (precisionType)
            {
                case jobPrecisionType.jobPrecisionRTK:
                    return DriversStrings.GPS_PRECISION_TYPE_RTK;

                case jobPrecisionType.jobPrecisionFloatRTK:
                    return DriversStrings.GPS_PRECISION_TYPE_FLOATRTK;

                case jobPrecisionType.jobPrecisionIBSS:
                case jobPrecisionType.jobPrecisionOmniSTAR_HP:
                    return DriversStrings.GPS_PRECISION_TYPE_OMNISTAR;

                case jobPrecisionType.jobPrecisionDGPS:
                    return DriversStrings.GPS_PRECISION_TYPE_DGPS;

                case jobPrecisionType.jobPrecisionRTCM:
                    return DriversStrings.GPS_PRECISION_TYPE_RTCM;

                case jobPrecisionType.jobPrecisionDSNP:
                    return DriversStrings.GPS_PRECISION_TYPE_DSNP;

                case jobPrecisionType.jobPrecisionATOB:
                    return DriversStrings.GPS_PRECISION_TYPE_ATOB;

                case jobPrecisionType.jobPrecisionMBGPS:
                    return DriversStrings.GPS_PRECISION_TYPE_MBGPS;

                case jobPrecisionType.jobPrecisionBEACON:
                    return DriversStrings.GPS_PRECISION_TYPE_BEACON;

                case jobPrecisionType.jobPrecisionSBAS:
                    return DriversStrings.GPS_PRECISION_TYPE_SBAS;

                case jobPrecisionType.jobPrecisionAutonomous:
                    return DriversStrings.GPS_PRECISION_TYPE_AUTON;

                case jobPrecisionType.jobPrecisionRTKInitializing:
                    return DriversStrings.GPS_PRECISION_TYPE_RTKINITIALIZING;

                case jobPrecisionType.jobPrecisionDngNetwork:
                    return DriversStrings.GPS_PRECISION_TYPE_DNGNETWORK;

                case jobPrecisionType.jobPrecisionCMRInput:
                    return DriversStrings.GPS_PRECISION_TYPE_CMRINPUT;

                case jobPrecisionType.jobPrecisionCMRPlusInput:
                    return DriversStrings.GPS_PRECISION_TYPE_CMRPLUSINPUT;

                case jobPrecisionType.jobPrecisionRTCMVRSInput:
                    return DriversStrings.GPS_PRECISION_TYPE_RTCMVRSINPUT;

                case jobPrecisionType.jobPrecisionRTCM2_3Input:
                    return DriversStrings.GPS_PRECISION_TYPE_RTCM2_3INPUT;

                case jobPrecisionType.jobPrecisionRTCM3_1Input:
                    return DriversStrings.GPS_PRECISION_TYPE_RTCM3_1INPUT;

                case jobPrecisionType.jobPrecisionRTKBaseSideMeasurement:
                    return DriversStrings.GPS_PRECISION_TYPE_RTKBASESIDEMEASUREMENT;

                case jobPrecisionType.jobPrecisionNone:
                    return DriversStrings.GPS_PRECISION_TYPE_NONE;

                case jobPrecisionType.jobPrecisionP2P:
                    return DriversStrings.GPS_PRECISION_TYPE_P2P;

                case jobPrecisionType.jobPrecisionG4H:
                    return DriversStrings.GPS_PRECISION_TYPE_G4H;

                case jobPrecisionType.jobPrecisionG4HBooster:
                    return DriversStrings.GPS_PRECISION_TYPE_G2BOOST;

                case jobPrecisionType.jobPrecisionXFillSBAS:
                    return DriversStrings.GPS_PRECISION_TYPE_XFILLSBAS;

                case jobPrecisionType.jobPrecisionInvalid:
                default:
                    return "";  // IE: Unable To Acquire Precision...
            }
        }

        /// <summary>
        /// Retrieve the signal latency in seconds.
        /// </summary>
        /// <param name="dSignalLatency">returns the signal latency in seconds</param>
        /// <returns>false if the signal latency data is not available.</returns>
        public bool GetGpsSignalLatency(out double dSignalLatency)
        {
            if (IsFakeGPS)
            {
                // So we can see Map Centering for testing/debugging...
                dSignalLatency = 1.0;
                return true;
            }

            dSignalLatency = 0.0;

            if (ReceiverManager.GetActiveReceiver() == IntPtr.Zero ||
                ReceiverManager.LastStatusData == null ||
                ReceiverManager.LastStatusData.m_bValidData == false)
            {
                return false;
            }

            dSignalLatency = ReceiverManager.LastStatusData.m_dSignalLatency;
            return true;
        }

        protected string ConvertInternalRadioModelToExternalName(string internalName)
        {
            if (internalName.ToUpper() == "TSip2100-1".ToUpper())
            {
                return "TSIP 2100 900MHz Radio";
            }
            else if (internalName.ToUpper() == "TSip2102".ToUpper())
            {
                return "TSIP 2100 2400MHz Radio";
            }
            else
            {
                return internalName; // default to the raw api radio name
            }
        }

        /// <summary>
        /// Retrieve information about the current radio in active usage.
        /// </summary>
        /// <param name="strModel">The model of the active radio.</param>
        /// <param name="strChannel">The channel the active radio is configured for.</param>
        /// <returns>False if no active radio information can be retrieved</returns>
        public bool GetRadioInfo(ref string strModel, ref string strChannel)
        {
            if (IsFakeGPS)
            {
                // Set the models in the "not configured" format...
                strModel = DriversStrings.GPS_NOT_CONFIGURED;
                strChannel = DriversStrings.GPS_NA_NOT_AVAILABLE;
                return true;
            }

            bool noReceiver = ReceiverManager.GetActiveReceiver() == IntPtr.Zero;

            // Make sure we have a receiver that is ready to be queried first...
            if (noReceiver ||
                ReceiverManager.LastStatusData == null ||
                ReceiverManager.LastPositionData == null ||
                (ReceiverManager.LastStatusData.m_bValidData == false &&
                ReceiverManager.LastPositionData.Location.IsValid() == false))
            {
                return false;
            }

            IntPtr pRadio = ReceiverManager.GetActiveRadio();
            if (pRadio == IntPtr.Zero)
            {
                // For now we just exit.  We could consider putting up a "No Radio Exists" from GPS API...
                return false;
            }

            // Retrieve the radio information, up to 350ms locked in an API call...
            GpsAPIWrapper.RTK_RADIOINFO RadioInfo;
            if (GpsAPIWrapper.rtkGetRadioInfo(pRadio, out RadioInfo) == false)
            {
                return false;
            }

            if (RadioInfo.bIsSupportedBrimetoRadio != 0)
            {
                strModel = ConvertInternalRadioModelToExternalName(RadioInfo.strRadioId);

                if (RadioInfo.bIsInternalToReceiver != 0)
                {
                    strModel = "JCS!Internal";
                }
                else if (RadioInfo.bIsInternalToController != 0)
                {
                    strModel = "Internal";
                }

                if (RadioInfo.eRadioSpeed == GpsAPIWrapper.rtkRadioSpeed.rtk450MHz)
                {
                    UInt32 channel = 0;
                    UInt32 frequency = 0;
                    if (GpsAPIWrapper.rtkGetCurrentRadioChannel(pRadio, ref channel, ref frequency))
                    {
                        strChannel = String.Format("{0}Mhz", frequency / 1E6);
                    }
                    else
                    {
                        strChannel = DriversStrings.GPS_NOT_AVAILABLE;
                    }
                }
                else
                {
                    UInt32 dwRadioNetworkNumber = 0;
                    switch (RadioInfo.eRadioSpeed)
                    {
                        case GpsAPIWrapper.rtkRadioSpeed.rtk900MHz:
                        case GpsAPIWrapper.rtkRadioSpeed.rtk2400MHz:
                            if (GpsAPIWrapper.rtkGetCurrentRadioNetworkNumber(pRadio, ref dwRadioNetworkNumber))
                            {
                                strChannel = String.Format("Frequency ID {0} Selected", dwRadioNetworkNumber);
                            }
                            else
                            {
                                strChannel = DriversStrings.GPS_NOT_AVAILABLE;
                            }
                            break;

                        default:
                            strChannel = DriversStrings.GPS_UNKNOWN;
                            break;
                    }
                }
            }
            else if (RadioInfo.bIsPacCrestRadio != 0)
            {
                strModel = RadioInfo.strRadioId;
                strChannel = String.Format("{0} kHz", ConnectGPSArgs.LastRadioChannel.IntValue);
            }
            else if (RadioInfo.strRadioId != String.Empty)
            {
                strModel = RadioInfo.strRadioId;
                strChannel = DriversStrings.GPS_NOT_AVAILABLE;
            }
            else
            {
                // This case happens for some 3d party radios (that we do not know and that GPS API does not know),
                // after they are turned on or setup and a positions are being received...
                strModel = DriversStrings.GPS_UNKNOWN;
                strChannel = DriversStrings.GPS_NOT_AVAILABLE;
            }

            return true;
        }

        /// <summary>
        /// This retrieves the base info from the rover connection.  
        /// This should only be called when the receiver type is TSIPGPSRover
        /// </summary>
        /// <param name="strBaseName">The name of the base station to which we are connected.</param>
        /// <returns>False if it is not possible to retrieve information.</returns>
        public bool GetBaseInfo(ref string strBaseName)
        {
            GpsAPIWrapper.RTK_BASEINFO baseInfo = new GpsAPIWrapper.RTK_BASEINFO();


            if (IsFakeGPS)
            {
                // So the app has a non-empty base name (during PAC CREST Startup)...
                strBaseName = "(Unavailable)";
                return true;
            }


            // Make sure we have a receiver that is ready to be queried first...
            if (ReceiverManager.LastStatusData == null ||
                ReceiverManager.LastPositionData == null ||
                (ReceiverManager.LastStatusData.m_bValidData == false &&
                ReceiverManager.LastPositionData.Location.IsValid() == false))
            {
                return false;
            }


            IntPtr pReceiver = ReceiverManager.GetActiveReceiver();
            if (pReceiver == IntPtr.Zero)
            {
                return false;
            }

            if (GpsAPIWrapper.rtkBrimetoGetBaseInfoFromRover(pReceiver, ref baseInfo) == false)
            {
                return false;
            }


            if (baseInfo.bBaseInfoReceived == 0)
            {
                return false;
            }

            strBaseName = baseInfo.strBaseName;

            return true;
        }

        /// <summary>
        /// This retrieves the data stream settings.
        /// </summary>
        /// <param name="streamName">The name of the NTRIP stream (if Active).</param>
        /// <param name="isVRSStream">True if using an NTRIP server set to "server-generated".</param>
        /// <param name="isFeeBased">True if dealing with a subscription or fee based stream.</param>
        /// <returns>True if data can be retrieved.</returns>
        public bool GetCorrectionStreamSettings(
            ref string streamName,
            ref bool isVRSStream,
            ref bool isFeeBased)
        {
            if (IsFakeGPS)
            {
                streamName = "Fake Mode";
                isVRSStream = true;
                isFeeBased = false;
                return true;
            }

            // Retrieve the details of the NTRIP stream being queried...
            IntPtr pReceiver = ReceiverManager.GetActiveReceiver();
            if(pReceiver == IntPtr.Zero)
            {
                return false;
            }

            IntPtr pNtripServer = ReceiverManager.GetActiveNtripServer();
            if (pNtripServer == IntPtr.Zero)
            {
                return false;
            }

            IntPtr ntripConnectSettings = GpsAPIWrapper.rtkGetDeviceConnection(pNtripServer);
            GpsAPIWrapper.RTK_NTRIPSETTINGS NtripSettings = new GpsAPIWrapper.RTK_NTRIPSETTINGS();

            if (false == GpsAPIWrapper.rtkGetNtripSettings(ntripConnectSettings, ref NtripSettings))
            {
                return false;
            }

            streamName = NtripSettings.sStream;

            GpsAPIWrapper.RTK_STREAMINFO streamInfo = new GpsAPIWrapper.RTK_STREAMINFO();

            if (true != GpsAPIWrapper.rtkGetNtripStreamInfo(pNtripServer, streamName, ref streamInfo))
            {
                return false;
            }

            isVRSStream = (streamInfo.bIsVrs != 0);
            isFeeBased = (streamInfo.bFeeBased != 0);
            
            return true;
        }

        /// <summary>
        /// Retrieve information about the active correction stream.
        /// </summary>
        /// <param name="isStreamOpened">True if the stream is open.</param>
        /// <param name="isStreamPaused">True if the stream is paused.</param>
        /// <param name="streamReadCount">The total stream bytes read by the GPS provider.</param>
        /// <returns>False if it was not possible to determine.</returns>
        public bool GetCorrectionStreamStatus(
            ref bool isStreamOpened,
            ref bool isStreamPaused,
            ref UInt32 streamReadCount)
        {
            if (IsFakeGPS)
            {
                isStreamOpened = true;
                streamReadCount = 0;
                return true;
            }

            // We get the status of the active NTRIP correction stream...
            IntPtr pReceiver = ReceiverManager.GetActiveReceiver();
            if(pReceiver == IntPtr.Zero)
            {
                return false;
            }

            IntPtr pCurrentStream = ReceiverManager.GetActiveNtripServer();
            if (pCurrentStream == IntPtr.Zero)
            {
                return false;
            }

            IntPtr ntripConnection = GpsAPIWrapper.rtkGetDeviceConnection(pCurrentStream);
            if (ntripConnection == IntPtr.Zero)
            {
                return false;
            }

            GpsAPIWrapper.RTK_CONNECTIONSTATUS connectStatus = new GpsAPIWrapper.RTK_CONNECTIONSTATUS();
            if (false == GpsAPIWrapper.rtkGetConnectionStatus(ntripConnection, ref connectStatus))
            {
                return false;
            }

            isStreamOpened = (connectStatus.bOpen != 0);
            isStreamPaused = (connectStatus.bPaused != 0);
            streamReadCount = connectStatus.dwBytesRead;

            return true;
        }

        /// <summary>
        /// Unpause the correction stream.
        /// </summary>
        /// <returns>False if it is not possible to unpause the stream.</returns>
        public bool ResumeStream()
        {
            IntPtr pReceiver = ReceiverManager.GetActiveReceiver();
            if(pReceiver == IntPtr.Zero)
            {
                return false;
            }

            IntPtr pCurrentStream = ReceiverManager.GetActiveNtripServer();
            if (pCurrentStream == IntPtr.Zero)
            {
                return false;
            }

            IntPtr ntripConnection = GpsAPIWrapper.rtkGetDeviceConnection(pCurrentStream);
            if (ntripConnection == IntPtr.Zero)
            {
                return false;
            }

            return GpsAPIWrapper.rtkResumeDataStream(ntripConnection);
        }

        /// <summary>
        /// Pause the correction stream.
        /// </summary>
        /// <returns>False if it is not possible to pause the stream.</returns>
        public bool PauseStream()
        {
            IntPtr pReceiver = ReceiverManager.GetActiveReceiver();
            if(pReceiver == IntPtr.Zero)
            {
                return false;
            }

            IntPtr pCurrentStream = ReceiverManager.GetActiveNtripServer();
            if (pCurrentStream == IntPtr.Zero)
            {
                return false;
            }

            IntPtr ntripConnection = GpsAPIWrapper.rtkGetDeviceConnection(pCurrentStream);
            if (ntripConnection == IntPtr.Zero)
            {
                return false;
            }

            return GpsAPIWrapper.rtkPauseDataStream(ntripConnection);
        }

        /// <summary>
        /// Determines if the GPS defined correction stream is currently connected.
        /// </summary>
        /// <returns>True if active, or false otherwise.</returns>
        public bool IsCorrectionStreamConnected()
        {
            IntPtr pReceiver = ReceiverManager.GetActiveReceiver();
            if(pReceiver == IntPtr.Zero)
            {
                return false;
            }

            IntPtr pNtripServer = ReceiverManager.GetActiveNtripServer();
            if (pNtripServer == IntPtr.Zero)
            {
                return false;
            }

            // This call is made automatically by the GPS providers and NTRIP streams, by
            // setting pCorrectionStream to zero we'll get back the active stream if connected...
            IntPtr pCorrectionStream = IntPtr.Zero;
            if (false == GpsAPIWrapper.rtkGetRoverIncomingCorrectionStream(pReceiver, ref pCorrectionStream))
            {
                return false;
            }

            if (pCorrectionStream == IntPtr.Zero)
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
