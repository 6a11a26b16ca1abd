/*
 * Queries and configures the active data radio, and waits for RTK corrections and base information
 * on behalf of the GPS interface. Nearly every method first checks IsFakeGPS and returns a fixed
 * result without touching hardware. It then asks ReceiverManager for the active radio or receiver
 * handle and returns false when that handle is zero. Radio properties come from
 * GpsAPIWrapper.rtkGetRadioInfo, while channel, network and correction searches go to
 * connectionManager. HaveReceivedCorrections ties these together: it loads antenna data, tries the
 * current channel, then cycles through base modes, updating the shared baseWirelessMode field as
 * it goes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.Instrument;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Utilities;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;

namespace Brimeto.TELMELIX.Driver.GPS
{
    public partial class GPSInterface : IComponentObject, IPositionInterface
    {
        /// <summary>
        /// Returns true when the active radio runs at either 900 MHz or 2.4 GHz. bIPRadio is set
        /// only when the radio reports itself as a supported model whose ID contains the IP-radio
        /// marker string.
        /// </summary>
        public bool Is900MhzRadio(ref bool bIPRadio)
        {
            // Cleared first so that every false return leaves bIPRadio false.
            bIPRadio = false;
            // In fake mode the answer depends only on an installed option: true when the 900 MHz
            // radio option is absent, false when it is present.
            if (IsFakeGPS)
            {
                if (OptionRegistry.IsOptionInstalled(Strings.GetString(StringID.strGPS900Radio)))
                {
                    return false;
                }
                return true;
            }
            IntPtr hRadio = ReceiverManager.GetActiveRadio();
            if (hRadio == IntPtr.Zero)
            {
                return false;
            }
            GpsAPIWrapper.RTK_RADIOINFO radioInfo;
            GpsAPIWrapper.rtkGetRadioInfo(hRadio, out radioInfo);
            // A 2.4 GHz radio also passes this test, so this method alone does not separate the
            // two bands; Is24GHzRadio checks for 2.4 GHz only.
            if (radioInfo.eRadioSpeed != GpsAPIWrapper.rtkRadioSpeed.rtk900MHz && radioInfo.eRadioSpeed != GpsAPIWrapper.rtkRadioSpeed.rtk2400MHz)
            {
                return false;
            }
            // IndexOf is a substring search, so the marker may appear anywhere in the radio ID; a
            // radio that also needs bIsSupportedBrimetoRadio set to 1 qualifies only when both
            // hold.
            if (radioInfo.bIsSupportedBrimetoRadio == 1 && radioInfo.strRadioId.IndexOf(Strings.GetString(StringID.strIPRadioID)) >= 0)
            {
                bIPRadio = true;
                return true;
            }
            bIPRadio = false;
            return true;
        }

        /// <summary>
        /// Reads the bIsPacCrestRadio flag of the active radio; fake mode and a missing radio both
        /// give false.
        /// </summary>
        public bool IsPacCrestRadio()
        {
            if (IsFakeGPS)
            {
                return false;
            }
            IntPtr hRadio = ReceiverManager.GetActiveRadio();
            if (hRadio == IntPtr.Zero)
            {
                return false;
            }
            GpsAPIWrapper.RTK_RADIOINFO radioInfo;
            GpsAPIWrapper.rtkGetRadioInfo(hRadio, out radioInfo);
            if (radioInfo.bIsPacCrestRadio == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same flag check for a handle supplied by the caller, without the fake-mode or
        /// zero-handle guards of the parameterless overload.
        /// </summary>
        public bool IsPacCrestRadio(IntPtr hRadio)
        {
            GpsAPIWrapper.RTK_RADIOINFO radioInfo;
            GpsAPIWrapper.rtkGetRadioInfo(hRadio, out radioInfo);
            if (radioInfo.bIsPacCrestRadio == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only for the 2400 MHz speed value; fake mode and a missing radio give false.
        /// </summary>
        public bool Is24GHzRadio()
        {
            if (IsFakeGPS)
            {
                return false;
            }
            IntPtr hRadio = ReceiverManager.GetActiveRadio();
            if (hRadio == IntPtr.Zero)
            {
                return false;
            }
            GpsAPIWrapper.RTK_RADIOINFO radioInfo;
            GpsAPIWrapper.rtkGetRadioInfo(hRadio, out radioInfo);
            if (radioInfo.eRadioSpeed == GpsAPIWrapper.rtkRadioSpeed.rtk2400MHz)
            {
                return true;
            }
            return false;
        }

        public bool DisconnectRadio()
        {
            if (IsFakeGPS)
            {
                return true;
            }
            // The active radio is cleared by storing a zero handle, and the method reports success
            // whether or not a radio was active.
            ReceiverManager.SetActiveRadio(IntPtr.Zero);
            return true;
        }

        public bool GetCurrentRadioNetwork(ref uint iNetwork)
        {
            // In fake mode iNetwork is left unchanged yet true is returned, so the caller's
            // initial value is what it sees.
            if (IsFakeGPS)
            {
                return true;
            }
            IntPtr hRadio = ReceiverManager.GetActiveRadio();
            if (hRadio == IntPtr.Zero)
            {
                return false;
            }
            return connectionManager.GetCurrentRadioNetwork(hRadio, ref iNetwork);
        }

        public bool GetCurrentRadioChannel(ref uint iChannel, ref uint ifrequency)
        {
            // As with the network query, fake mode returns true and leaves both iChannel and
            // ifrequency as the caller passed them.
            if (IsFakeGPS)
            {
                return true;
            }
            IntPtr hRadio = ReceiverManager.GetActiveRadio();
            if (hRadio == IntPtr.Zero)
            {
                return false;
            }
            return connectionManager.GetCurrentRadioChannel(hRadio, ref iChannel, ref ifrequency);
        }

        public bool SetRadioMode(bool bRoverRadio, int iNumOfRepeaters)
        {
            if (IsFakeGPS)
            {
                return true;
            }
            IntPtr hRadio = ReceiverManager.GetActiveRadio();
            if (hRadio == IntPtr.Zero)
            {
                return false;
            }
            // Radios flagged by IsPacCrestRadio skip the mode command and report success.
            // Otherwise the rover/base flag and repeater count go straight to rtkSetRadioMode.
            if (IsPacCrestRadio())
            {
                return true;
            }
            return GpsAPIWrapper.rtkSetRadioMode(hRadio, bRoverRadio, iNumOfRepeaters);
        }

        public bool SetCurrentRadioNetwork(uint iNetwork)
        {
            if (IsFakeGPS)
            {
                return true;
            }
            IntPtr hRadio = ReceiverManager.GetActiveRadio();
            return connectionManager.SetCurrentRadioNetwork(hRadio, iNetwork);
        }

        public bool SetCurrentRadioChannel(uint iChannel)
        {
            if (IsFakeGPS)
            {
                return true;
            }
            IntPtr hRadio = ReceiverManager.GetActiveRadio();
            if (hRadio == IntPtr.Zero)
            {
                return false;
            }
            // Success depends only on connectionManager accepting the channel for the active
            // radio.
            if (connectionManager.SetCurrentRadioChannel(hRadio, iChannel))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Restarts the rover RTK engine with fresh antenna data. GetAntenna fills the structure,
        /// then GetAntennaParameters receives it by reference, and only then is it passed to
        /// rtkRestartRoverRtkEngine.
        /// </summary>
        public bool ReinitRTKEngine()
        {
            GpsAPIWrapper.RTK_ANTENNAINFO antennaInfo = default(GpsAPIWrapper.RTK_ANTENNAINFO);
            if (IsFakeGPS)
            {
                return true;
            }
            IntPtr hReceiver = ReceiverManager.GetActiveReceiver();
            GetAntenna(true, out antennaInfo);
            GetAntennaParameters(ref antennaInfo);
            return GpsAPIWrapper.rtkRestartRoverRtkEngine(hReceiver, ref antennaInfo);
        }

        /// <summary>
        /// Returns true only when a search call succeeds and bCorrections is also set, since a
        /// completed search can still report no corrections. Both a receiver and a radio must be
        /// active.
        /// </summary>
        public bool HaveReceivedCorrections(NLManualResetEvent cancelEvent, bool b900MhzRadio, bool bReinitRtkEngine, ref bool bMultipleBases, bool b3rdPartyRadio, bool bControllersRadio)
        {
            if (IsFakeGPS)
            {
                return true;
            }
            IntPtr hReceiver = ReceiverManager.GetActiveReceiver();
            bool bCorrections = false;
            if (hReceiver == IntPtr.Zero)
            {
                return false;
            }
            IntPtr hRadio = ReceiverManager.GetActiveRadio();
            if (hRadio == IntPtr.Zero)
            {
                return false;
            }
            GpsAPIWrapper.RTK_ANTENNAINFO antennaInfo = default(GpsAPIWrapper.RTK_ANTENNAINFO);
            GetAntenna(true, out antennaInfo);
            GetAntennaParameters(ref antennaInfo);
            // Controller-radio mode uses its own search and returns directly, never reaching the
            // base-mode cycling below.
            if (bControllersRadio)
            {
                if (!connectionManager.HaveReceivedCorrectionsFromControllerRadio(hReceiver, hRadio, ref antennaInfo, cancelEvent, ref bCorrections))
                {
                    return false;
                }
                if (!bCorrections)
                {
                    return false;
                }
                return true;
            }
            // For the internal-radio case, the radio's current base mode is read and stored in
            // baseWirelessMode before the first search.
            if (!b3rdPartyRadio && !b900MhzRadio && !ConnectGPSArgs.LastRadioPacCrest.BoolValue && !bControllersRadio)
            {
                int iBaseMode = 0;
                GpsAPIWrapper.rtkGetCurrentRadioBaseMode(hRadio, ref iBaseMode);
                baseWirelessMode = iBaseMode;
            }
            // The first attempt honours the caller's bReinitRtkEngine and b900MhzRadio flags.
            if (connectionManager.HaveFoundCorrectChannel(hReceiver, hRadio, ref antennaInfo, ref bCorrections, bReinitRtkEngine, b900MhzRadio, cancelEvent, ref bMultipleBases) && bCorrections)
            {
                return true;
            }
            // WaitOne(0) polls the cancel event without blocking, so cancellation stops the method
            // before any base-mode cycling.
            if (cancelEvent.WaitOne(0))
            {
                return false;
            }
            if (b3rdPartyRadio)
            {
                return false;
            }
            bool bIPRadio = false;
            // Is900MhzRadio is also true for 2.4 GHz radios, so both bands skip the cycling, as
            // does an explicitly set wireless mode.
            if (Is900MhzRadio(ref bIPRadio) || WirelessModeArgs.HasSetMode.BoolValue)
            {
                return false;
            }
            List<int> iModeList;
            GetAndGenerateBaseModeList(true, out iModeList);
            // Each base mode is applied to the radio and recorded in baseWirelessMode before
            // another search, with reinit and the 900 MHz flag forced off. For example, with modes
            // A, B, C and corrections first found under B, the loop returns at index 1 and leaves
            // B active.
            for (int iBaseIndex = 0; iBaseIndex < iModeList.Count; iBaseIndex++)
            {
                SetRadioBaseMode(iModeList[iBaseIndex]);
                baseWirelessMode = iModeList[iBaseIndex];
                if (connectionManager.HaveFoundCorrectChannel(hReceiver, hRadio, ref antennaInfo, ref bCorrections, false, false, cancelEvent, ref bMultipleBases) && bCorrections)
                {
                    return true;
                }
                if (cancelEvent.WaitOne(0))
                {
                    break;
                }
            }
            // When no mode produced corrections, including after a cancellation break, the radio
            // goes back to the first listed mode. An empty list leaves the radio mode and
            // baseWirelessMode as they were.
            if (iModeList.Count > 0)
            {
                SetRadioBaseMode(iModeList[0]);
                baseWirelessMode = iModeList[0];
            }
            return false;
        }

        /// <summary>
        /// Fake mode fills baseInfo with a test base name and position and marks the position and
        /// both received flags as valid. Otherwise the search goes to connectionManager for the
        /// active receiver, and baseInfo stays default when no receiver is active.
        /// </summary>
        public bool HaveReceivedBaseName(NLManualResetEvent cancelEvent, bool bIs900mhzRadio, out GpsAPIWrapper.RTK_BASEINFO baseInfo)
        {
            baseInfo = default(GpsAPIWrapper.RTK_BASEINFO);
            if (IsFakeGPS)
            {
                baseInfo.strBaseName = Strings.GetString(StringID.strTestGPSBase);
                baseInfo.basePosition.dLat = TESTLAT();
                baseInfo.basePosition.dLng = TESTLNG();
                baseInfo.basePosition.dHt = TESTHT();
                baseInfo.basePosition.bValidData = 1;
                baseInfo.bBaseInfoReceived = 1;
                baseInfo.bBasePosReceived = 1;
                return true;
            }
            IntPtr hReceiver = ReceiverManager.GetActiveReceiver();
            if (hReceiver != IntPtr.Zero)
            {
                return connectionManager.HaveGotBaseName(hReceiver, bIs900mhzRadio, cancelEvent, out baseInfo);
            }
            return false;
        }

        /// <summary>
        /// Always returns true, so the result does not show whether a location was ever recorded.
        /// </summary>
        public bool GetLastMapLocation(ref NLLocation loc)
        {
            loc = ReceiverManager.LastMapLocation;
            return true;
        }

        /// <summary>
        /// Returns false with a null posData when no position has been stored; otherwise the stored
        /// data is converted to ECEF form through GetDeviceData.
        /// </summary>
        public bool GetLastRawPosition(out IDeviceData posData)
        {
            if (ReceiverManager.LastPositionData == null)
            {
                posData = null;
                return false;
            }
            posData = ReceiverManager.LastPositionData.GetDeviceData(DeviceDataType.POSITIONTYPE_ECEF);
            return true;
        }

        /// <summary>
        /// Maps each listed antenna enum value to a fixed numeric index. Any value not listed,
        /// including enum members added later, falls to the default index 85.
        /// </summary>
        public int GetAntennaTypeIndex(SUPPORTEDANTENNAS eType)
        {
            switch (eType)
            {
                case SUPPORTEDANTENNAS.BluetoothHemisphereA220:
                    return 567;
                case SUPPORTEDANTENNAS.CompassROX2_10:
                    return 249;
                case SUPPORTEDANTENNAS.CrescentA100:
                    return 194;
                case SUPPORTEDANTENNAS.CrescentA200:
                    return 470;
                case SUPPORTEDANTENNAS.DopplerNavCore:
                    return 40;
                case SUPPORTEDANTENNAS.GeneoBluetooth:
                    return 184;
                case SUPPORTEDANTENNAS.HydrographicSurvey900MHzDownlink:
                    return 317;
                case SUPPORTEDANTENNAS.HV902Bluetooth:
                    return 570;
                case SUPPORTEDANTENNAS.LD1Bluetooth:
                    return 47;
                case SUPPORTEDANTENNAS.LegacyCompassMark5_10:
                    return 86;
                case SUPPORTEDANTENNAS.NovatelPDLHemisphere:
                    return 250;
                case SUPPORTEDANTENNAS.R6Internal915MHz:
                    return 513;
                case SUPPORTEDANTENNAS.ROX1Aerial900MHz:
                    return 39;
                case SUPPORTEDANTENNAS.ROX1Terrestrial900MHz:
                    return 185;
                case SUPPORTEDANTENNAS.ROX2Bluetooth:
                    return 512;
                case SUPPORTEDANTENNAS.Brimeto900MHzOneWatt:
                    return 193;
                default:
                    return 85;
            }
        }
    }
}
