/*
 * Answers capability and subscription questions about the active GPS receiver and sets up
 * NTRIP/VRS correction connections, as part of GPSInterface. Most queries follow the same path.
 * When fallbackResult is set they return fixed values at once. Otherwise they fetch the handle
 * from ReceiverManager.GetActiveReceiver, treat a zero handle as "not available", and only then
 * call into GpsAPIWrapper. The feature checks funnel through HasReceiverOption, which has its own
 * shortcut when IsFakeGPS is set. ConnectVRS and GetVrsSourceTable both open an NTRIP server
 * object: the source-table query releases it with rtkUnUseObject before returning, while
 * ConnectVRS releases it on failure and on success hands it to ReceiverManager.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Brimeto.TELMELIX.Framework.Utilities;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Driver.Instrument;
using Brimeto.Notelib;

namespace Brimeto.TELMELIX.Driver.GPS
{
	public partial class GPSInterface : IComponentObject, IPositionInterface 
	{
		#region RTX (Relative Technology 'X')
        /// <summary>
        /// Returns the subscription window for standard RTX, RTX RAM or both, and sets rtxRam when
        /// the reported end date comes from the RAM subscription. The result is false when no
        /// receiver is present, when neither option is present, or when both are present but
        /// neither date query succeeds.
        /// </summary>
        public bool GetRTXSubscriptionDates(out DateTime? startDate, out DateTime? endDate, out bool rtxRam) 
        {
            // rtxRam must be assigned on every path because it is an out parameter, so it starts
            // false and only the RAM branches raise it.
            rtxRam = false;

            // Both option flags are read before the fallbackResult shortcut, so HasReceiverOption
            // runs even when fixed dates are returned.
            bool hasRtxSubscription = HasReceiverOption(GpsAPIWrapper.rtkReceiverOption.rtkReceiverHasValidRtxSubscription);
            bool hasRtxRamSubscription = HasReceiverOption(GpsAPIWrapper.rtkReceiverOption.rtkReceiverHasValidRtxRAMSubscription);

            // With fallbackResult set, fixed dates are returned and rtxRam stays false whatever
            // the option flags say.
            if (fallbackResult)
            {
                DateTime standardMode = new DateTime(2014, 2, 14);
                DateTime ramMode = new DateTime(2021, 10, 30);

                startDate = standardMode;
                endDate = ramMode;
                return true;
            }

            IntPtr rtk = ReceiverManager.GetActiveReceiver();

            if (rtk == IntPtr.Zero)
            {
                startDate = null;
                endDate = null;
				return false;
            }

            if (hasRtxSubscription && !hasRtxRamSubscription)
            {
                return GpsAPIWrapper.rtkGetRTXSubscriptionDates(rtk, out startDate, out endDate);
            }

            if (!hasRtxSubscription && hasRtxRamSubscription)
            {
                rtxRam = true;
                return GpsAPIWrapper.rtkGetRTXRAMSubscriptionDates(rtk, out startDate, out endDate);
            }

            // With both subscriptions, the window is merged: the earlier start and the later end
            // of the two are taken.
            if (hasRtxSubscription && hasRtxRamSubscription)
            {

                bool standardValidity = GpsAPIWrapper.rtkGetRTXSubscriptionDates(rtk, out DateTime? standardStartDate, out DateTime? standardEndDate);
                bool ramValidity = GpsAPIWrapper.rtkGetRTXRAMSubscriptionDates(rtk, out DateTime? ramStartDate, out DateTime? ramEndDate);

                if (!standardValidity && !ramValidity)
                {
                    startDate = null;
                    endDate = null;

					return false; // No standard or RAM subscription date found.
                }

                // Comparisons on DateTime? yield false when either side is null, so a missing
                // standard start makes the RAM start win. If both are present and equal, the RAM
                // value is also taken.
                if(standardStartDate < ramStartDate)
                {
                    startDate = standardStartDate;
                }
                else
                {
                    startDate = ramStartDate;
                }

                // As with the start, a null on either side sends control to the else branch. On a
                // tie the RAM end date is used and rtxRam becomes true.
                if (standardEndDate > ramEndDate)
                {
                    endDate = standardEndDate;
                }
                else
                {
                    endDate = ramEndDate;
                    rtxRam = true;
                }

                return true;

            }

            // Reached only when neither RTX option is reported.
            startDate = null;
            endDate = null;
            return false;
        }

        /// <summary>
        /// Decodes one 2-bit field of the receiver's fence-control word for the requested RTX type.
        /// A missing receiver, a failed read or an unlisted type all give RTXFence_Wet, while
        /// fallbackResult gives RTXFence_SemiWet.
        /// </summary>
        public RTX_Condition GetRTXConditions(RTX_Type type)
        {
            if (fallbackResult)
            {
                return RTX_Condition.RTXFence_SemiWet;
            }

            ushort returnVal = 0;

            IntPtr rtk = ReceiverManager.GetActiveReceiver();
            if (rtk == IntPtr.Zero)
            {
                return RTX_Condition.RTXFence_Wet;
            }

            if (!GpsAPIWrapper.rtkGetRTXFenceControls(rtk, ref returnVal))
            {
                return RTX_Condition.RTXFence_Wet;
            }

            // Field layout in returnVal, low bits first: CtrPtStd bits 0-1, CtrPtRAM 2-3, xFill
            // 4-5, RangePt 6-7, ViewPt 8-9, FieldPt 10-11. For example, 0x0123 gives CtrPtStd 3,
            // CtrPtRAM 0 and xFill 2.
            switch (type)
            {
                case RTX_Type.RTX_xFill:
                    // Shift binds tighter than &, so this equals (returnVal >> 4) & 0x3 like the
                    // other cases.
                    return (RTX_Condition)((returnVal >> 4 & 0x3));

                case RTX_Type.RTX_CtrPtStd:
                    return (RTX_Condition)(returnVal & 0x3);

                case RTX_Type.RTX_CtrPtRAM:
                    return (RTX_Condition)((returnVal >> 2) & 0x3);

                case RTX_Type.RTX_FieldPt:
                    return (RTX_Condition)((returnVal >> 10) & 0x3);

                case RTX_Type.RTX_RangePt:
                    return (RTX_Condition)((returnVal >> 6) & 0x3);

                case RTX_Type.RTX_ViewPt:
                    return (RTX_Condition)((returnVal >> 8) & 0x3);

                default:
                    return RTX_Condition.RTXFence_Wet;
            }
        }
		#endregion

		#region xFill
		/// <summary>
		/// Reports whether the active receiver has a valid xFill subscription, using the receiver
		/// option flag.
		/// </summary>
		public bool DoesReceiverHaveValidXFillSubscription()
		{
            if (fallbackResult)
            {
                // In fallback mode the answer comes from DoesReceiverSupportRTXAndxFill instead of
                // the receiver option.
                return DoesReceiverSupportRTXAndxFill();
            }

            IntPtr rtk = ReceiverManager.GetActiveReceiver();
			if (rtk == IntPtr.Zero) 
			{
				return false;
			}

            return HasReceiverOption(GpsAPIWrapper.rtkReceiverOption.rtkReceiverHasValidXFillSubscription);

		}

		/// <summary>
		/// Get start and end date of xFill subscription
		/// </summary>
		/// <param name="startDate">Start Date</param>
		/// <param name="endDate">End Date</param>
		/// <returns>True if we could obtain the subscription dates, false if not.</returns>
		public bool GetxFillSubscriptionDates(out DateTime? startDate, out DateTime? endDate)
		{
            // Fallback mode always succeeds with fixed dates.
            if (fallbackResult)
            {
                startDate = new DateTime(2014, 3, 12);
                endDate = new DateTime(2021, 9, 20);
            
                return true;
            }

            IntPtr rtk = ReceiverManager.GetActiveReceiver();
			if (rtk == IntPtr.Zero) 
			{
				endDate = null;
                startDate= null;
				return false;
			}

			// The wrapper fills both out parameters and its return value is passed through
			// unchanged.
			return GpsAPIWrapper.rtkGetxFillSubscriptionDates(rtk, out startDate, out endDate);
		}
		#endregion

		#region OmniSTAR
        /// <summary>
        /// Asks the receiver whether it supports OmniSTAR; fallback mode always answers yes.
        /// </summary>
        public	bool DoesReceiverSupportOmniSTAR()
        {
            if (fallbackResult)
            {
                return true;
            }

            IntPtr rtk = ReceiverManager.GetActiveReceiver();
            if (rtk == IntPtr.Zero)
            {
                return false;
            }

            return GpsAPIWrapper.rtkSupportsOmnistar(rtk);
        }
		#endregion

		/// <summary>
		/// Query to check if connected receiver has an internal radio.
		/// </summary>
		public	bool	DoesReceiverHaveInternalRadio()
		{
            // Fallback mode reports an internal radio as present.
            if (fallbackResult)
            {
                return true;
            }

            IntPtr rtk = ReceiverManager.GetActiveReceiver();
			if (rtk == IntPtr.Zero) 
			{ 
				return false;
			}

			return GpsAPIWrapper.rtkBrimetoHasInternalRadio(rtk);
		}

		#region DGPS
		/// <summary>
		/// Check if current receiver supports DGPS output as a rover.
		/// </summary>
		public bool DoesReceiverSupportDGPSOutput_Brimeto()
		{
			// Unlike the neighbouring queries, the handle goes to the wrapper directly, with no
			// zero check and no fallbackResult shortcut.
			return GpsAPIWrapper.rtkBrimetoSupportsDGPSOutput(ReceiverManager.GetActiveReceiver());
		}
		#endregion

		/// <summary>
		/// Shared test for a single receiver option flag, used by most of the feature checks.
		/// </summary>
		private bool HasReceiverOption(GpsAPIWrapper.rtkReceiverOption option)
		{
            // With IsFakeGPS set, every option except RTCM input reports as present. RTCM input
            // falls through to the real query, so with no receiver it reads false.
            if (IsFakeGPS)
            {
                if (option != GpsAPIWrapper.rtkReceiverOption.rtkReceiverSupportsRTCMInput)
                {
                    return true;
                }
            }

            IntPtr rtk = ReceiverManager.GetActiveReceiver();
			if (rtk ==IntPtr.Zero) 
			{
				return false;
			}

			return GpsAPIWrapper.rtkDoesReceiverSupportOption(rtk, option);
		}

		/// <summary>
		/// Reports whether the receiver link uses NMEA. A fake GPS or a missing receiver both give
		/// false.
		/// </summary>
		public bool IsUsingNmea()
		{
            if (IsFakeGPS)
            {
                return false;  
            }

            IntPtr rtk = ReceiverManager.GetActiveReceiver();
            if (rtk == IntPtr.Zero)
            {
                return false; 
            }

            return GpsAPIWrapper.rtkIsUsingNMEA(rtk);
		}

		#region Feature availabilty checks
		/// <summary>
		/// True means the L2 output-disabled option is set, so a true result reports a restriction
		/// rather than a feature.
		/// </summary>
		public bool IsL2OutputDisabled()
		{
			return HasReceiverOption(GpsAPIWrapper.rtkReceiverOption.rtkReceiverDisabledL2Output);
		}

		public bool DoesReceiverSupportCMRInput()
		{
			return HasReceiverOption(GpsAPIWrapper.rtkReceiverOption.rtkReceiverSupportsCMRInput);
		}

		public bool DoesReceiverSupportCMROutput()
		{
			return HasReceiverOption(GpsAPIWrapper.rtkReceiverOption.rtkReceiverSupportsCMROutput);
		}

		/// <summary>
		/// Not an option-flag query: cabled radios are reported as supported for every receiver
		/// except one for which IsCurrentReceiverTennisball is true.
		/// </summary>
		public bool DoesReceiverSupportCabledRadios()
		{
			return !(this.IsCurrentReceiverTennisball());
		}

		public bool DoesReceiverSupportCMRxInput()
		{
			return HasReceiverOption(GpsAPIWrapper.rtkReceiverOption.rtkReceiverSupportsCMRxInput);
		}

		public bool DoesReceiverSupportCMRxOutput()
		{
			return HasReceiverOption(GpsAPIWrapper.rtkReceiverOption.rtkReceiverSupportsCMRxOutput);
		}

		public bool DoesReceiverSupportRTCMInput()
		{
			return HasReceiverOption(GpsAPIWrapper.rtkReceiverOption.rtkReceiverSupportsRTCMInput);
		}

		public bool DoesReceiverSupportRTCMOutput()
		{
			return HasReceiverOption(GpsAPIWrapper.rtkReceiverOption.rtkReceiverSupportsRTCMOutput);
		}

		public bool DoesReceiverSupportDataLogging()
		{
			return HasReceiverOption(GpsAPIWrapper.rtkReceiverOption.rtkReceiverSupportsDataLogging);
		}

		public bool ReceiverMemoryInstalled()
		{
			return HasReceiverOption(GpsAPIWrapper.rtkReceiverOption.rtkReceiverMemoryInstalled);
		}

		public bool IsNoStaticCMROutputEnabled()
		{
			// This goes straight to the wrapper with the current handle, bypassing
			// HasReceiverOption, IsFakeGPS and the zero check.
			return GpsAPIWrapper.rtkNoStaticCMROutputEnabled(ReceiverManager.GetActiveReceiver());
		}

		public bool DoesReceiverSupportElectronicBubble()
		{
            // IsFakeChinstrap forces true before any receiver query. Otherwise the IsFakeGPS rule
            // in HasReceiverOption still applies.
            if (this.IsFakeChinstrap)
            {
                return true;
            }

            return HasReceiverOption(GpsAPIWrapper.rtkReceiverOption.rtkReceiverSupportsElectronicBubble);
		}

		public bool DoesReceiverSupportDynamicTiltCompensation()
		{
			if (this.IsFakeChinstrap) 
				return true;

            return HasReceiverOption(GpsAPIWrapper.rtkReceiverOption.rtkReceiverSupportsDynamicTiltCompensation);
		}


		#endregion  //EOF: Feature availability checks


        /// <summary>
        /// Maps a connection error to a localized message. Only three errors have their own text.
        /// Any other value, including rtkNoConnErr, yields the generic cannot-connect message.
        /// </summary>
        public NLSmartString GetVRSErrorMessage(GpsAPIWrapper.rtkConnectionError error) 
        {
            switch (error)
            {
                case GpsAPIWrapper.rtkConnectionError.rtkConnErrBadUserNameOrPassword:
                    return SCS900Strings.Err_VrsBadPassword;

                case GpsAPIWrapper.rtkConnectionError.rtkConnErrReceiverDoesNotSupportVRS:
                    return SCS900Strings.Err_VrsReceiverDoesNotSupportVRS;

                case GpsAPIWrapper.rtkConnectionError.rtkConnErrUnknownVrsStream:
                    return SCS900Strings.Err_VrsUnknowStream;

                default:
                    return SCS900Strings.Err_VrsCannotConnectToServer;
            }
        }


        /// <summary>
        /// Connects to an NTRIP caster and routes its corrections into the rover. The sequence is:
        /// open the server object, inspect the selected stream, open the connection, initialise it
        /// with a position, then attach it to the receiver. It proceeds with a receiver or when
        /// replaying a log file. On failure it returns false with error set, or with error left at
        /// rtkNoConnErr when neither condition holds.
        /// </summary>
        public bool ConnectVRS(ref GpsAPIWrapper.RTK_NTRIPSETTINGS settings, ref GpsAPIWrapper.rtkConnectionError error) 
        {
            IntPtr rtk = ReceiverManager.GetActiveReceiver();
            error = GpsAPIWrapper.rtkConnectionError.rtkNoConnErr;

            if (rtk != IntPtr.Zero || ReceiverManager.IsUsingLogFile)
            {
                IntPtr ntrip = GpsAPIWrapper.rtkConnectToNtripServer(ref settings);

                // The settings are read back from the device connection so that the stream name
                // checked below is the one the server object actually holds.
                IntPtr connection = GpsAPIWrapper.rtkGetDeviceConnection(ntrip);
                GpsAPIWrapper.RTK_NTRIPSETTINGS ntripSettings = new GpsAPIWrapper.RTK_NTRIPSETTINGS();
                GpsAPIWrapper.rtkGetNtripSettings(connection, ref ntripSettings);
                GpsAPIWrapper.RTK_STREAMINFO streamInfo = new GpsAPIWrapper.RTK_STREAMINFO();

                // Stream checks run only when a stream name is set and its info can be read.
                // Otherwise control goes on to open the connection.
                if (ntripSettings.sStream.Length > 0)
                {
                    if (GpsAPIWrapper.rtkGetNtripStreamInfo(ntrip, ntripSettings.sStream, ref streamInfo))
                    {
                        // A VRS stream is refused when the receiver lacks VRS support. Each early
                        // exit releases the server object first.
                        if (streamInfo.bIsVrs != 0 && (DoesReceiverSupportVRS() == false))
                        {
            			    error = GpsAPIWrapper.rtkConnectionError.rtkConnErrReceiverDoesNotSupportVRS;
                            GpsAPIWrapper.rtkUnUseObject(ntrip);
            			    return false;
                        }
        			    if (streamInfo.eStreamType ==  GpsAPIWrapper.rtkStreamTypes.rtkUnknownStreamType)
                        {
            				error = GpsAPIWrapper.rtkConnectionError.rtkConnErrUnknownVrsStream;
                            GpsAPIWrapper.rtkUnUseObject(ntrip);
            				return false;
                        }
                    }
                }

                // Earlier failure paths return, so error is still rtkNoConnErr here and the test
                // reduces to whether the connection opened.
                if (error == GpsAPIWrapper.rtkConnectionError.rtkNoConnErr && !GpsAPIWrapper.rtkOpenConnection(connection))
                {
        		    error = GpsAPIWrapper.rtkGetLastConnectionError(connection);
                    GpsAPIWrapper.rtkUnUseObject(ntrip);
        		    return false;
                }

                // Default seed position in radians, with longitude negated after conversion. It is
                // used only when no last GPS fix exists.
                double latitude = NLMath.DEG2RAD(44.55);
                double longitude = -NLMath.DEG2RAD(123.27);
                double height = 50;
                double hdop = 0.0;
                int satellites = 7;

                // When a last GPS fix is available, its latitude, longitude, height, HDOP and
                // locked-satellite count replace the defaults as they are.
                PositionData posData = ReceiverManager.LastPositionData;
                if (posData != null)
                {
                    if (posData.GetDeviceData(DeviceDataType.GPSDevice) != null)
                    {
                        GpsDeviceData gpsDeviceData = (GpsDeviceData)posData.GetDeviceData(DeviceDataType.GPSDevice);

                        latitude = gpsDeviceData.GPSData.m_dLat;
                        height = gpsDeviceData.GPSData.m_dHt;
                        longitude = gpsDeviceData.GPSData.m_dLng;
                        hdop = gpsDeviceData.GPSData.m_dHdop;
                        satellites = gpsDeviceData.GPSData.m_iNumSatLock;
                    }
                }

                // The opened connection is closed as well as the server object released, because
                // this failure happens after rtkOpenConnection succeeded.
                if (!GpsAPIWrapper.rtkInitializeNonRadioConnection(connection, latitude, longitude, height, hdop, satellites, false))
                {
                    error = GpsAPIWrapper.rtkGetLastConnectionError(connection);
                    GpsAPIWrapper.rtkCloseConnection(connection);
                    GpsAPIWrapper.rtkUnUseObject(ntrip);
                    return false;
                }

                // When replaying a log file the handle may be zero, and it is passed here
                // unchanged. The server object is not released on success because ReceiverManager
                // now holds it as the active server.
                GpsAPIWrapper.rtkSetRoverIncomingCorrectionStream(rtk, connection);
   			    ReceiverManager.SetActiveNtripServer(ntrip);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Fills streamInfoList with the caster's known-type streams. The list is cleared in place
        /// first, so callers lose earlier entries even when the call fails.
        /// </summary>
        public bool GetVrsSourceTable(ref GpsAPIWrapper.RTK_NTRIPSETTINGS settings, ref List<GpsAPIWrapper.RTK_STREAMINFO> streamInfoList, bool bCheckConnectionOnly) 
        {
            streamInfoList.Clear();

            IntPtr rtk = ReceiverManager.GetActiveReceiver();

            if (rtk != IntPtr.Zero || ReceiverManager.IsUsingLogFile)
            {
                IntPtr ntrip = GpsAPIWrapper.rtkConnectToNtripServer(ref settings);
                
                
                // A zero server object ends the call only in check-only mode. Otherwise the zero
                // handle goes to the stream-count query, whose failure path releases it.
                if (ntrip == IntPtr.Zero && bCheckConnectionOnly == true) 
				{
					return false;
				}

                uint streamCount = 0;
                if (!GpsAPIWrapper.rtkGetNtripStreamCount(ntrip, ref streamCount))
                {
                    GpsAPIWrapper.rtkUnUseObject(ntrip);
                    return false;
                }

                GpsAPIWrapper.RTK_STREAMINFO streamInfo = new GpsAPIWrapper.RTK_STREAMINFO();
                uint i = 0;

				while (i < streamCount)
				{
                    // Each stream name is read into a fresh 100-character buffer by index and then
                    // used to look up that stream's info.
                    StringBuilder sb = new StringBuilder(100);

					GpsAPIWrapper.rtkGetNtripStreamName(ntrip, i, sb);
                    GpsAPIWrapper.rtkGetNtripStreamInfo(ntrip, sb.ToString(), ref streamInfo);

                    // Streams of unknown type are skipped, so the list can be shorter than
                    // streamCount. A caster with no usable streams still returns true.
                    if (streamInfo.eStreamType != GpsAPIWrapper.rtkStreamTypes.rtkUnknownStreamType)
                    {
                        streamInfoList.Add(streamInfo);
                    }
					i++;
				}
				GpsAPIWrapper.rtkUnUseObject(ntrip);
				return true;
			}

            // Without a receiver or log file, a single fixed CMR entry marked VRS and fee-based is
            // appended, and the result is whatever fallbackResult holds.
            GpsAPIWrapper.RTK_STREAMINFO fallbackStream = new GpsAPIWrapper.RTK_STREAMINFO();
            fallbackStream.sName = StringDecryptor.Decrypt("", 61844);
            fallbackStream.eStreamType = GpsAPIWrapper.rtkStreamTypes.rtkCMR;
            fallbackStream.bIsVrs = 1;
            fallbackStream.bFeeBased = 1;
            fallbackStream.sDescription = StringDecryptor.Decrypt("", 61178);
            streamInfoList.Add(fallbackStream);

			return fallbackResult;
    	}
	}

}
