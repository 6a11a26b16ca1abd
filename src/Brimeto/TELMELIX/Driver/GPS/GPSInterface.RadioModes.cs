/*
 * Answers position-interface queries about correction tracking (WAAS, Omnistar), precision
 * thresholds and radio base modes. It gets the active receiver or radio handle from
 * ReceiverManager and passes it to GpsAPIWrapper calls. Most methods treat an IntPtr.Zero handle
 * as "no device" and then return false, IsFakeGPS or a fixed default instead of calling the
 * device. For base modes, GetAndGenerateBaseModeList either returns a fixed list for PacCrest
 * radios or reads the radio's supported modes by count and then by index. It passes those to
 * SortSupportedBaseModes, which uses IsSupportedMode to filter them into a preference order.
 * GetBaseModeNames turns any mode number into display text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Utilities;
using Brimeto.TELMELIX.Resources;
using NLSStrings = Brimeto.TELMELIX.Resources.Strings.Properties.Resources;

namespace Brimeto.TELMELIX.Driver.GPS
{
    public partial class GPSInterface : IComponentObject, IPositionInterface
    {
        #region IPositionInterface members

        /// <summary>
        /// Retrieves the connection status for WAAS at the rover.
        /// </summary>
        /// <returns>True if WAAS is not tracked and the solution is not a WAAS solution. False otherwise.</returns>
        public bool IsWAASConnectionInError()
        {
            var receiverHandle = ReceiverManager.GetActiveReceiver();
            // With no active receiver there is nothing to judge, so the connection is reported as
            // not in error rather than as failed.
            if (receiverHandle == IntPtr.Zero)
            {
                return false;
            }
            // Both conditions must hold, so a lost WAAS track still counts as healthy while the
            // last solution type is eWAAS. For example, tracked=false with solution eWAAS gives
            // false, and tracked=false with any other solution gives true. The solution type comes
            // from the cached LastPositionData, cast to GpsDeviceData.
            return !ReceiverManager.IsWAASTracked() &&
                ((GpsDeviceData)ReceiverManager.LastPositionData.GetDeviceData(DeviceDataType.GPS)).GPSData.SolutionType !=
                rtkSolutionType.eWAAS;
        }

        /// <summary>
        /// Retrieves the connection status for Omnistar at the rover.
        /// </summary>
        /// <returns>True if Omnistar is not tracked. False otherwise.</returns>
        public bool IsOmnistarConnectionInError()
        {
            var receiverHandle = ReceiverManager.GetActiveReceiver();
            if (receiverHandle == IntPtr.Zero)
            {
                return false;
            }
            // Unlike the WAAS check, only the tracking state is consulted; the solution type plays
            // no part.
            return !ReceiverManager.IsOmnistarTracked();
        }

        /// <summary>
        /// Returns the latest GPS status data from polling.
        /// </summary>
        /// <returns>The latest ReceiverStatusData from the polling thread.</returns>
        public gpsRtkStatusData GetLastStatusData()
        {
            // Returns the cached status held by ReceiverManager without checking for an active
            // receiver or querying the device.
            return ReceiverManager.LastStatusData;
        }

        /// <summary>
        /// Sets the horizontal and vertical precision threshold for the rover receiver.
        /// </summary>
        /// <param name="dHPrecision">The horizontal precision in meters</param>
        /// <param name="dVPrecision">The vertical precision in meters</param>
        /// <returns>True if the thresholds have been successfully changed, otherwise False.</returns>
        public bool SetReceiverPrecisionThresholds(double dHPrecision, double dVPrecision)
        {
            var receiverHandle = ReceiverManager.GetActiveReceiver();
            if (receiverHandle == IntPtr.Zero)
            {
                // Without a receiver the call reports success only in fake-GPS mode, so simulated
                // setups see the thresholds as accepted even though nothing was sent.
                return IsFakeGPS;
            }
            // The result is whatever the device call reports. The values are passed through
            // without range checks here.
            return GpsAPIWrapper.rtkSetReceiverPrecisionThresholds(receiverHandle, dHPrecision, dVPrecision);
        }

        /// <summary>
        /// Determines if the device mode is supported by GPS/Blade
        /// </summary>
        public bool IsSupportedMode(List<int> modes, int iMode)
        { 
            // A linear scan returning on the first match; an empty list yields false, and
            // duplicate entries make no difference.
            for (var x = 0; x < modes.Count; x++)
            {
                if (modes[x] == iMode)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets a friendly string name for a mode
        /// </summary>
        public NLSmartString GetBaseModeNames(int mode)
        {
            // Only the listed numbers have named resources. Numbers in the gaps (for example 3 or
            // 48) fall to the default and show as their plain digits, so 48 displays as "48".
            switch (mode)
            {
                case 0:
                    return NLSmartString.FromFixedText(NLSStrings.GPSInterface_RTKModeNames_Integrated); 
                case 1:
                    return NLSmartString.FromFixedText(NLSStrings.GPSInterface_RTKModeNames_Freeform); 
                case 2:
                    return NLSmartString.FromFixedText(NLSStrings.GPSInterface_RTKModeNames_Cellular); 
                case 4:
                    return NLSmartString.FromFixedText(NLSStrings.GPSInterface_RTKModeNames_BrimetoConnectMSeries); 
                case 5:
                    return NLSmartString.FromFixedText(NLSStrings.GPSInterface_RTKModeNames_BrimetoConnectRangePDRadio);
                case 37:
                    return NLSmartString.FromFixedText(NLSStrings.GPSInterface_RTKModeNames_Trimtalk_450S); 
                case 38:
                    return NLSmartString.FromFixedText(NLSStrings.GPSInterface_RTKModeNames_Trimmark_II); 
                case 39:
                    return NLSmartString.FromFixedText(NLSStrings.GPSInterface_RTKModeNames_Satelline_3AS_South_Africa); 
                case 40:
                    return NLSmartString.FromFixedText(NLSStrings.GPSInterface_RTKModeNames_Satelline_3AS); 
                case 41:
                    return NLSmartString.FromFixedText(NLSStrings.GPSInterface_RTKModeNames_Satelline_3AS_DeepNet); 
                case 42:
                    return NLSmartString.FromFixedText(NLSStrings.GPSInterface_RTKModeNames_PCCarrier); 
                case 43:
                    return NLSmartString.FromFixedText(NLSStrings.GPSInterface_RTKModeNames_PACCrest); 
                case 44:
                    return NLSmartString.FromFixedText(NLSStrings.GPSInterface_RTKModeNames_MicrohardIP900);
                case 45:
                    return NLSmartString.FromFixedText(NLSStrings.GPSInterface_RTKModeNames_MicrohardPDL);
                case 46:
                    return NLSmartString.FromFixedText(NLSStrings.GPSInterface_RTKModeNames_TrimMark3);
                case 47:
                    return NLSmartString.FromFixedText(NLSStrings.GPSInterface_RTKModeNames_KDL);
                case 49:
                    return NLSmartString.FromFixedText(NLSStrings.GPSInterface_RTKModeNames_Innocomm);
                case 50:
                    return NLSmartString.FromFixedText(NLSStrings.GPSInterface_RTKModeNames_HuskyFSK);
                case 55:
                    return NLSmartString.FromFixedText(NLSStrings.GPSInterface_RTKModeNames_KDL25mWSouthAfrica);
                case 58:
                    return NLSmartString.FromFixedText(NLSStrings.GPSInterface_RTKModeNames_Freewave900);
                case 61:
                    return NLSmartString.FromFixedText(NLSStrings.GPSInterface_RTKModeNames_BetaCDL);
                default:
                    return NLSmartString.FromFixedText(mode.ToString());
            }
        }

        /// <summary>
        /// This method sorts the given unsorted collection of modes,
        /// such that preferred modes come first.
        /// </summary>
        /// <param name="bRover">true if this is the GPS rover</param>
        /// <param name="modes">The GPS modes</param>
        /// <param name="bBladeRadio">true if the attached radio is a blade radio</param>
        /// <param name="modesToSet">An output sorted collection of modes</param>
        public void SortSupportedBaseModes(bool bRover, List<int> modes, bool bBladeRadio, ref List<int> modesToSet)
        {
            // An empty input leaves modesToSet untouched. Entries are only appended and the list
            // is never cleared, so anything the caller already put in stays ahead of the new ones.
            if (modes.Count == 0)
            {
                return;
            }
            var b25kSpacing = false;
            // The preset of 25000 does not by itself mean 25 kHz spacing. The flag is set only
            // when the query returns true and reports 25000, so a failed query counts as not 25k.
            var iCurrentChannelBandwidth = 25000;
            if (GpsAPIWrapper.rtkGetBrimetoRadioChannelSpacing(ReceiverManager.GetActiveRadio(), ref iCurrentChannelBandwidth) &&
                iCurrentChannelBandwidth == 25000)
            {
                b25kSpacing = true;
            }
            var countryCode = 0;
            // The return value is ignored; if countryCode stays 0 after this call, the special
            // case below is skipped.
            GpsAPIWrapper.rtkGetRadioCountryCode(ReceiverManager.GetActiveRadio(), ref countryCode);
            // For country code 11 on a base (not rover) without 25k spacing, mode 5 is the only
            // mode offered. It is added without checking whether the radio listed it.
            if (countryCode == 11 && !b25kSpacing && !bRover)
            {
                modesToSet.Add(5);
                return;
            }
            // Blade radios get a longer preference list. The order of the if blocks is the
            // preference order, and each mode is added at most once and only if the radio reported
            // it. For example, modes {40, 1, 50} with 25k spacing give {1, 50, 40}.
            if (bBladeRadio)
            {
                if (b25kSpacing)
                {
                    if (IsSupportedMode(modes, 1))
                    {
                        modesToSet.Add(1);
                    }
                    if (IsSupportedMode(modes, 4))
                    {
                        modesToSet.Add(4);
                    }
                    if (IsSupportedMode(modes, 0))
                    {
                        modesToSet.Add(0);
                    }
                    if (IsSupportedMode(modes, 50))
                    {
                        modesToSet.Add(50);
                    }
                    if (IsSupportedMode(modes, 38))
                    {
                        modesToSet.Add(38);
                    }
                    if (IsSupportedMode(modes, 61))
                    {
                        modesToSet.Add(61);
                    }
                    if (IsSupportedMode(modes, 49))
                    {
                        modesToSet.Add(49);
                    }
                    if (IsSupportedMode(modes, 58))
                    {
                        modesToSet.Add(58);
                    }
                    if (IsSupportedMode(modes, 47))
                    {
                        modesToSet.Add(47);
                    }
                    if (IsSupportedMode(modes, 40))
                    {
                        modesToSet.Add(40);
                    }
                    if (IsSupportedMode(modes, 46))
                    {
                        modesToSet.Add(46);
                    }
                    if (IsSupportedMode(modes, 45))
                    {
                        modesToSet.Add(45);
                    }
                    if (IsSupportedMode(modes, 55))
                    {
                        modesToSet.Add(55);
                    }
                    if (IsSupportedMode(modes, 41))
                    {
                        modesToSet.Add(41);
                    }
                    if (IsSupportedMode(modes, 44))
                    {
                        modesToSet.Add(44);
                    }
                }
                else
                {
                    // Narrow-spacing blade order starts with 0 and 5 instead of 1 and 4, and
                    // includes 39 and 37, which the 25k list lacks.
                    if (IsSupportedMode(modes, 0))
                    {
                        modesToSet.Add(0);
                    }
                    if (IsSupportedMode(modes, 5))
                    {
                        modesToSet.Add(5);
                    }
                    if (IsSupportedMode(modes, 58))
                    {
                        modesToSet.Add(58);
                    }
                    if (IsSupportedMode(modes, 47))
                    {
                        modesToSet.Add(47);
                    }
                    if (IsSupportedMode(modes, 39))
                    {
                        modesToSet.Add(39);
                    }
                    if (IsSupportedMode(modes, 37))
                    {
                        modesToSet.Add(37);
                    }
                    if (IsSupportedMode(modes, 44))
                    {
                        modesToSet.Add(44);
                    }
                    if (IsSupportedMode(modes, 50))
                    {
                        modesToSet.Add(50);
                    }
                    if (IsSupportedMode(modes, 38))
                    {
                        modesToSet.Add(38);
                    }
                    if (IsSupportedMode(modes, 61))
                    {
                        modesToSet.Add(61);
                    }
                    if (IsSupportedMode(modes, 49))
                    {
                        modesToSet.Add(49);
                    }
                }
                // Modes 42 and 43 go at the end of the blade list for either spacing.
                if (IsSupportedMode(modes, 42))
                {
                    modesToSet.Add(42);
                }
                if (IsSupportedMode(modes, 43))
                {
                    modesToSet.Add(43);
                }
                // Stops blade radios from also picking up the non-blade entries below.
                return;
            }
            // Non-blade radios choose only among modes 0, 1, 2 and 5. For example, a radio
            // reporting {5, 2, 0, 1} gives {1, 0, 2} at 25k spacing and {0, 2, 5} otherwise, so
            // 25k drops 5 and narrow spacing drops 1.
            if (b25kSpacing)
            {
                if (IsSupportedMode(modes, 1))
                {
                    modesToSet.Add(1);
                }
                if (IsSupportedMode(modes, 0))
                {
                    modesToSet.Add(0);
                }
                if (IsSupportedMode(modes, 2))
                {
                    modesToSet.Add(2);
                }
            }
            else
            {
                if (IsSupportedMode(modes, 0))
                {
                    modesToSet.Add(0);
                }
                if (IsSupportedMode(modes, 2))
                {
                    modesToSet.Add(2);
                }
                if (IsSupportedMode(modes, 5))
                {
                    modesToSet.Add(5);
                }
            }
        }

        /// <summary>
        /// This method retrieves the attached receiver's supported base modes against platform availability of modes,
        /// then sorts them to a prefered mode order in the supplied List.
        /// </summary>
        /// 
        /// <param name="bRover">True if the receiver is configured in ROVER mode</param>
        /// <param name="modesToSet">The resulting sorted collection of modes</param>
        /// <returns>True if the modes were successfully retrieved and sorted, false if there were errors. 
        /// modesToSet will always be not null.
        /// </returns>
        public bool GetAndGenerateBaseModeList(bool bRover, out List<int> modesToSet)
        {
            var bBladeRadio = false;
            // Assigned before any early return so that modesToSet is non-null on every path, as
            // the returns documentation promises.
            modesToSet = new List<int>();

            var radioHandle = ReceiverManager.GetActiveRadio();
            if (radioHandle == IntPtr.Zero)
            {
                // Without a radio the list holds only mode 1. The method reports success only in
                // fake-GPS mode.
                modesToSet.Add(1);
                return IsFakeGPS;
            }
            // PacCrest radios skip the supported-mode query and always get modes 5, 1 and 0 in an
            // order set by country code and channel spacing. Country code 11 gives 5,1,0; channel
            // spacing 0 gives 1,0,5; any other spacing gives 0,1,5; and a failed query also gives
            // 1,0,5.
            if (IsPacCrestRadio())
            {
                var countryCode = 0;
                var channelSpacing = 0;
                if (GpsAPIWrapper.rtkGetPacCrestCountryCodeChannelSpacing(radioHandle, ref countryCode, ref channelSpacing))
                {
                    if (countryCode == 11)
                    {
                        modesToSet.Add(5);
                        modesToSet.Add(1);
                        modesToSet.Add(0);
                        // Country code 11 is tested before channel spacing, so it takes priority
                        // whatever the spacing is.
                        return true;
                    }
                    if (channelSpacing == 0)
                    {
                        modesToSet.Add(1);
                        modesToSet.Add(0);
                        modesToSet.Add(5);
                        return true;
                    }
                    modesToSet.Add(0);
                    modesToSet.Add(1);
                    modesToSet.Add(5);
                    return true;
                }
                modesToSet.Add(1);
                modesToSet.Add(0);
                modesToSet.Add(5);
                return true;
            }
            // The radio id is matched as a substring against a resource string. A match marks the
            // radio as a blade radio, which selects the longer lists in SortSupportedBaseModes.
            GpsAPIWrapper.rtkGetRadioInfo(radioHandle, out var radioInfo);
            if (radioInfo.strRadioId.IndexOf(NLSStrings.GPSInterface_GetAndGenerateBaseModeList_h900) >= 0)
            {
                bBladeRadio = true;
            }
            var modes = new List<int>();
            var modeCount = 0;
            // Modes are read as a count followed by one call per index. The order they arrive in
            // does not matter, because sorting rebuilds the order from fixed lists.
            GpsAPIWrapper.rtkGetSupportedRadioModes(radioHandle, ref modeCount);
            for (var i = 0; i < modeCount; i++)
            {
                var modeValue = 0;
                GpsAPIWrapper.rtkGetSupportedRadioModeByIndex(radioHandle, i, ref modeValue);
                modes.Add(modeValue);
            }
            // A fresh list replaces the earlier one, so the sorted result is its only content.
            modesToSet = new List<int>();
            SortSupportedBaseModes(bRover, modes, bBladeRadio, ref modesToSet);
            // True is returned even when sorting yields no modes, so callers must check the list
            // as well as the result.
            return true;
        }

        /// <summary>
        /// Retrieves the base mode for the internal radio
        /// </summary>
        public bool GetRadioBaseMode(ref int iMode)
        {
            // In fake-GPS mode the call succeeds without writing iMode, so the caller's value is
            // left as it was.
            if (IsFakeGPS)
            {
                return true;
            }
            var radioHandle = ReceiverManager.GetActiveRadio();
            if (radioHandle == IntPtr.Zero)
            {
                // A real setup with no radio reports failure and leaves iMode unchanged.
                return false;
            }
            return GpsAPIWrapper.rtkGetCurrentRadioBaseMode(radioHandle, ref iMode);
        }

        #endregion
    }
}
