/*
 * Answers questions about the connected receiver's model, antenna and capabilities. The answers
 * come either from simulation flags on this instance or from the active receiver handle that
 * ReceiverManager supplies, queried through GpsAPIWrapper. Model checks cast the wrapper's numeric
 * model code to BrimetoModel and test it against exact models or variant helpers. GetAntenna
 * combines the resolved model with settings saved in ConnectGPSArgs to fill an RTK_ANTENNAINFO.
 * Most capability checks return early on fallbackResult or a zero receiver handle before calling
 * connectionManager or HasReceiverOption.
 */
#define TRACE
#region

using System;
using System.Collections.Generic;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Utilities;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;
using static Brimeto.TELMELIX.Driver.GPS.GpsAPIWrapper;

#endregion

namespace Brimeto.TELMELIX.Driver.GPS
{
    public partial class GPSInterface : IComponentObject, IPositionInterface
    {
        /// <summary>
        /// Returns false for models in the Apollo, 5800, Rocky or Tennisball variant groups and
        /// true for any other model. In simulated mode it instead returns true only when none of
        /// the Rocky, Tennisball or Chinstrap flags is set.
        /// </summary>
        public bool ReceiverNeedsExternalAntenna()
        {

            if (this.IsFakeGPS)
            {
                return !this.IsFakeRocky && !this.IsFakeTennisball && !this.IsFakeChinstrap;
            }

            // The cast takes the wrapper's code as a BrimetoModel member, so a code that matches
            // no variant group falls through to true.
            BrimetoModel brimetoModel =
                (BrimetoModel)GpsAPIWrapper.rtkGetReceiverModel(GPSInterface.ReceiverManager.GetActiveReceiver());
            if (IsReceiverApolloVariant(brimetoModel) 
                || IsReceiver5800Variant(brimetoModel) 
                || IsReceiverRockyVariant(brimetoModel) 
                || IsReceiverTennisballVariant(brimetoModel))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check order matters: a simulated Rocky or a simulated Chinstrap counts as Rocky, and any
        /// other simulated setup returns false before the hardware is queried.
        /// </summary>
        public bool IsCurrentReceiverRocky()
        {
            
            if (this.IsFakeGPS && this.fakeRocky)
            {
                return true;
            }
            if (this.IsFakeChinstrap)
            {
                return true;
            }
            if (this.IsFakeGPS)
            {
                return false;
            }
            BrimetoModel brimetoModel =
                (BrimetoModel)GpsAPIWrapper.rtkGetReceiverModel(GPSInterface.ReceiverManager.GetActiveReceiver());
            return IsReceiverRockyVariant(brimetoModel);
        }

        /// <summary>
        /// A simulated Chinstrap wins first and every other simulated mode returns false. Otherwise
        /// only the exact SPS986 model counts, not a variant group.
        /// </summary>
        public bool IsCurrentReceiverChinstrap()
        {
            
            if (this.IsFakeChinstrap)
            {
                return true;
            }
            if (this.IsFakeGPS || this.IsFakeTennisball || this.IsFakeRocky)
            {
                return false;
            }
            BrimetoModel brimetoModel =
                (BrimetoModel)GpsAPIWrapper.rtkGetReceiverModel(GPSInterface.ReceiverManager.GetActiveReceiver());
            if (brimetoModel == BrimetoModel.rtkBrimetoSPS986)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// In simulated mode the fakeTennisball field alone decides the answer; IsFakeTennisball is
        /// not consulted here.
        /// </summary>
        public bool IsCurrentReceiverTennisball()
        {
            
            if (this.IsFakeGPS)
            {
                return this.fakeTennisball;
            }
            BrimetoModel brimetoModel =
                (BrimetoModel)GpsAPIWrapper.rtkGetReceiverModel(GPSInterface.ReceiverManager.GetActiveReceiver());
            return IsReceiverTennisballVariant(brimetoModel);
        }

        /// <summary>
        /// NMEA receivers never qualify; otherwise the mode code must be exactly 255. With
        /// IsFakeGPS set, GetSupportedRtkMode returns 65 or 597, so the result is false.
        /// </summary>
        public bool IsHighPrecisionRtkReceiver()
        {
            if (!this.IsUsingNmea())
            {
                return this.GetSupportedRtkMode() == 255;
            }
            return false;
        }

        /// <summary>
        /// Mirrors IsUsingNmea, so for the same IsUsingNmea result this and
        /// IsHighPrecisionRtkReceiver are never both true.
        /// </summary>
        public bool IsInternalGps
        {
            get
            {
                return this.IsUsingNmea();
            }
        }

        /// <summary>
        /// Resolves a model first, then maps known models to a fixed antenna type index and name.
        /// Models outside the table use the configured rover or base antenna, chosen by bRover. The
        /// measure-to point is chosen separately, and notch, measured height, radius and offset are
        /// always reset to zero.
        /// </summary>
        public void GetAntenna(bool bRover, out RTK_ANTENNAINFO antennaInfo)
        {
            BrimetoModel brimetoModel;
            // In fallback mode the model comes from the simulation fields, checked in the order
            // Chinstrap, Rocky, Tennisball, with SPS851 as the default, and no receiver handle is
            // read.
            if (this.fallbackResult)
            {
                if (this.fakeChinstrap)
                {
                    brimetoModel = BrimetoModel.rtkBrimetoSPS986;
                }
                else if (this.fakeRocky)
                {

                    brimetoModel = BrimetoModel.rtkBrimetoSPS985;
                }
                else if (this.fakeTennisball)
                {

                    brimetoModel = BrimetoModel.rtkBrimetoSPS585;
                }
                else
                {
                    brimetoModel = BrimetoModel.rtkBrimetoSPS851;
                }
            }
            else
            {
                // With no active receiver, a base lookup reuses the model saved from the last base
                // connection. A rover lookup still calls the wrapper with the zero handle.
                if (GPSInterface.ReceiverManager.GetActiveReceiver() == IntPtr.Zero && !bRover)
                {

                    brimetoModel = (BrimetoModel)ConnectGPSArgs.LastBaseReceiverModel.IntValue;
                }
                else
                {

                    brimetoModel =
                        (BrimetoModel)GpsAPIWrapper.rtkGetReceiverModel(GPSInterface.ReceiverManager.GetActiveReceiver());
                }
            }
            // Starting from default leaves every field not assigned below at its zero value.
            antennaInfo = default(RTK_ANTENNAINFO);
            // Exact models are tested before the 5800 and Apollo variant helpers. A model matching
            // both an exact entry and a helper therefore gets the exact entry.
            if (brimetoModel == BrimetoModel.rtkBrimetoSPS985 || brimetoModel == BrimetoModel.rtkBrimetoSPS985L)
            {
                antennaInfo.iType = 147;
                antennaInfo.strName = GPS.rtkGPS985AntennaName;
            }
            else if (brimetoModel == BrimetoModel.rtkBrimetoSPS986)
            {
                antennaInfo.iType = 569;
                antennaInfo.strName = GPS.rtkGPS986AntennaName;
            }
            else if (brimetoModel == BrimetoModel.rtkBrimetoSPS585)
            {
                antennaInfo.iType = 379;
                antennaInfo.strName = GPS.rtkGPS585AntennaName;
            }
            else if (brimetoModel == BrimetoModel.rtkBrimetoR6)
            {
                antennaInfo.iType = 199;
                antennaInfo.strName = GPS.rtkGPSR6AntennaName;
            }
            else if (brimetoModel == BrimetoModel.rtkBrimetoR6_2)
            {
                // All four R6 models share one display name but each has its own type index.
                antennaInfo.iType = 253;
                antennaInfo.strName = GPS.rtkGPSR6AntennaName;
            }
            else if (brimetoModel == BrimetoModel.rtkBrimetoR6_3)
            {
                antennaInfo.iType = 381;
                antennaInfo.strName = GPS.rtkGPSR6AntennaName;
            }
            else if (brimetoModel == BrimetoModel.rtkBrimetoR6_4)
            {
                antennaInfo.iType = 438;
                antennaInfo.strName = GPS.rtkGPSR6AntennaName;
            }
            else if (brimetoModel == BrimetoModel.rtkBrimetoR8_4)
            {
                antennaInfo.iType = 272;
                antennaInfo.strName = GPS.rtkGPSR8AntennaName;
            }
            else if (brimetoModel == BrimetoModel.rtkBrimetoR4_3)
            {
                antennaInfo.iType = 439;
                antennaInfo.strName = GPS.rtkGPSR4AntennaName;
            }
            else if (brimetoModel == BrimetoModel.rtkBrimetoR10)
            {
                antennaInfo.iType = 146;
                antennaInfo.strName = GPS.rtkGPSR10AntennaName;
            }
            else if (brimetoModel == BrimetoModel.rtkBrimetoR8s)
            {
                antennaInfo.iType = 527;
                antennaInfo.strName = GPS.rtkGPSR8sAntennaName;
            }
            else if (IsReceiver5800Variant(brimetoModel))
            {
                antennaInfo.iType = 97;
                antennaInfo.strName = GPS.rtkGPS5800AntennaName;
            }
            else if (IsReceiverApolloVariant(brimetoModel))
            {
                antennaInfo.iType = 186;
                antennaInfo.strName = GPS.rtkGPSR8GNSSAntennaName;
            }
            else if (bRover)
            {
                antennaInfo.iType = GetAntennaTypeIndex(this.antennaType);
                antennaInfo.strName = GetAntennaName(this.antennaType).ToString();
            }
            else
            {
                antennaInfo.iType = GetAntennaTypeIndex(this.baseAntenna);
                antennaInfo.strName = GetAntennaName(this.baseAntenna).ToString();
            }
            // Quick release applies only to a rover on a Rocky receiver with the saved
            // quick-release setting on. IsCurrentReceiverRocky reads the model again, so in
            // simulated mode it follows the fake flags, not fallbackResult.
            if (bRover && IsCurrentReceiverRocky() && ConnectGPSArgs.LastUseQuickRelease.BoolValue)
            {
                antennaInfo.strMeasureTo = GPS.rtkGPSQuickReleaseMeasureToText;
                antennaInfo.iMeasureTo = 1;
            }
            else if (bRover && IsCurrentReceiverTennisball())
            {
                // For a Tennisball rover, the saved pole-mount setting picks between the two mount
                // texts and sets iMeasureTo to 1 when on and 0 when off.
                if (ConnectGPSArgs.LastUsePoleMount.BoolValue)
                {
                    antennaInfo.strMeasureTo = GPS.rtkGPSROPMountAntennaMeasureToText;
                    antennaInfo.iMeasureTo = 1;
                }
                else
                {
                    antennaInfo.strMeasureTo = GPS.rtkGPSPoleMountAntennaMeasureToText;
                    antennaInfo.iMeasureTo = 0;
                }
            }
            else
            {
                antennaInfo.strMeasureTo = GPS.rtkGPSStandardAntennaMeasureToText;
                antennaInfo.iMeasureTo = 0;
            }
            antennaInfo.iNotch = 0;
            antennaInfo.dMeasured = 0.0;
            antennaInfo.dRadius = 0.0;
            antennaInfo.dOffset = 0.0;
        }

        /// <summary>
        /// With no active receiver the wrapper is skipped and receiverInfo is left as passed in.
        /// fallbackResult is then returned as the success flag.
        /// </summary>
        public bool GetReceiverInfo(ref RTK_RECEIVERINFO receiverInfo)
        {
            if (GPSInterface.ReceiverManager.GetActiveReceiver() == IntPtr.Zero)
            {
                return this.fallbackResult;
            }
            return GpsAPIWrapper.rtkGetReceiverInfo(GPSInterface.ReceiverManager.GetActiveReceiver(), ref receiverInfo);
        }

        public bool GetRadioChannels(out List<RTK_RADIOCHANNELINFO> channelList, out uint iCurrentChannel)
        {
            // Both out values are set before any check, so callers always get a list and a current
            // channel of 0 unless the wrapper supplies one.
            channelList = new List<RTK_RADIOCHANNELINFO>();
            iCurrentChannel = 0u;
            // Without both a receiver and a radio handle, one simulated transmit channel on
            // channel 0 is returned. The list holds that entry even when fallbackResult, the
            // returned flag, is false.
            if (GPSInterface.ReceiverManager.GetActiveReceiver() == IntPtr.Zero || GPSInterface.ReceiverManager.GetActiveRadio() == IntPtr.Zero)
            {
                RTK_RADIOCHANNELINFO simulatedChannel = default(RTK_RADIOCHANNELINFO);
                simulatedChannel.iChannel = 0;
                simulatedChannel.bTx = 1;
                simulatedChannel.dwFrequency = 464500000u;
                channelList.Add(simulatedChannel);
                return this.fallbackResult;
            }
            int channelCount = 0;
            int iChannelIndex = 0;
            // The wrapper reports the channel count and the current index together. Each channel
            // is then read by index from 0 to count minus 1, and every index adds one entry, since
            // the per-channel call's result is not checked.
            if (GpsAPIWrapper.rtkGetNumOfRadioChannels(GPSInterface.ReceiverManager.GetActiveRadio(), ref channelCount, ref iChannelIndex))
            {
                iCurrentChannel = (uint)iChannelIndex;
                for (int i = 0; i < channelCount; i++)
                {
                    RTK_RADIOCHANNELINFO item = default(RTK_RADIOCHANNELINFO);
                    GpsAPIWrapper.rtkGetRadioChannel(GPSInterface.ReceiverManager.GetActiveRadio(), i, ref item);
                    channelList.Add(item);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Real receivers report their mode through the wrapper. Simulated mode returns fixed
        /// codes: 65 for a simulated Tennisball and 597 for any other.
        /// </summary>
        internal int GetSupportedRtkMode()
        {
            if (!this.IsFakeGPS)
            {
                return GpsAPIWrapper.rtkBrimetoGetSupportedLocationRTKMode(GPSInterface.ReceiverManager.GetActiveReceiver());
            }
            if (this.IsFakeTennisball)
            {
                return 65;
            }
            return 597;
        }

        /// <summary>
        /// Returns true at once without using either handle.
        /// </summary>
        public bool WaitForCorrectionsToBeProcessed(IntPtr hReceiver, IntPtr hConnection)
        {
            return true;
        }

        /// <summary>
        /// The GLONASS and L5 checks have no fallbackResult or zero-handle guard and pass the
        /// active handle straight to the wrapper.
        /// </summary>
        public bool DoesReceiverSupportGLONASS()
        {
            return GpsAPIWrapper.rtkSupportsGlonass(GPSInterface.ReceiverManager.GetActiveReceiver());
        }

        public bool DoesReceiverSupportL5_Brimeto()
        {
            return GpsAPIWrapper.rtkBrimetoSupportsL5(GPSInterface.ReceiverManager.GetActiveReceiver());
        }

        /// <summary>
        /// fallbackResult forces true before any handle check, and a zero handle returns false;
        /// otherwise connectionManager decides. DoesReceiverSupportBluetooth follows the same
        /// order.
        /// </summary>
        public bool DoesReceiverSupportVRS()
        {
            if (this.fallbackResult)
            {
                return true;
            }
            IntPtr activeReceiver = GPSInterface.ReceiverManager.GetActiveReceiver();
            if (activeReceiver == IntPtr.Zero)
            {
                return false;
            }
            return GPSInterface.connectionManager.DoesRecieverSupportVRS(activeReceiver);
        }

        public bool DoesReceiverSupportBluetooth()
        {
            if (this.fallbackResult)
            {
                return true;
            }
            IntPtr activeReceiver = GPSInterface.ReceiverManager.GetActiveReceiver();
            if (activeReceiver == IntPtr.Zero)
            {
                return false;
            }
            return GPSInterface.connectionManager.DoesReceiverSupportBluetooth(activeReceiver);
        }

        /// <summary>
        /// In fallback mode Wi-Fi support follows the simulated Rocky, Tennisball and Chinstrap
        /// fields, so a plain simulated receiver reports none.
        /// </summary>
        public bool DoesReceiverSupportWifi()
        {
            if (this.fallbackResult)
            {
                return this.fakeRocky || this.fakeTennisball || this.fakeChinstrap;
            }
            IntPtr activeReceiver = GPSInterface.ReceiverManager.GetActiveReceiver();
            if (activeReceiver == IntPtr.Zero)
            {
                return false;
            }
            return GPSInterface.connectionManager.DoesReceiverSupportWifi(activeReceiver);
        }

        public bool DoesReceiverSupportRTXAndxFill()
        {
            if (this.fallbackResult)
            {
                return true;
            }
            IntPtr activeReceiver = GPSInterface.ReceiverManager.GetActiveReceiver();
            // A zero handle makes the && short-circuit, so HasReceiverOption is never called
            // without a receiver.
            return activeReceiver != IntPtr.Zero && this.HasReceiverOption(GpsAPIWrapper.rtkReceiverOption.rtkReceiverSupportsRtxAndxFill);
        }

        /// <summary>
        /// In fallback mode this defers to DoesReceiverSupportRTXAndxFill, which then also sees
        /// fallbackResult and returns true. Otherwise either of the two subscription options is
        /// enough.
        /// </summary>
        public bool DoesReceiverHaveValidRTXSubscription()
        {
            if (this.fallbackResult)
            {
                return this.DoesReceiverSupportRTXAndxFill();
            }
            IntPtr activeReceiver = GPSInterface.ReceiverManager.GetActiveReceiver();
            return activeReceiver != IntPtr.Zero && (this.HasReceiverOption(GpsAPIWrapper.rtkReceiverOption.rtkReceiverHasValidRtxSubscription) || this.HasReceiverOption(GpsAPIWrapper.rtkReceiverOption.rtkReceiverHasValidRtxRAMSubscription));
        }
    }
}
