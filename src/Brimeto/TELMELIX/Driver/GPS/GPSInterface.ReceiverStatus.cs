/*
 * Builds the receiver-status rows for a component info panel, and also holds helpers that set the
 * elevation mask and sort receiver models into families. AddReceiverStatus reads the serial
 * number, warranty expiry, correction-format support and RTX/xFill subscription data, then appends
 * labelled subcomponents to info in a fixed order. When IsFakeGPS is set, the receiver queries in
 * its first block are skipped and the preset defaults are shown, but the RTX and accuracy-mode
 * queries still run. Both elevation-mask methods keep ReceiverManager.ElevationMask in step with
 * the value they handle. The model checks are plain switches over the model enumeration.
 */
using System;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Utilities;
using Brimeto.TELMELIX.Resources;
using Brimeto.Notelib;

namespace Brimeto.TELMELIX.Driver.GPS
{
	/// <summary>
	/// Object Interface to the GPS Manager
	/// </summary>
	public partial class GPSInterface : IComponentObject, IPositionInterface
	{
        /// <summary>
        /// Rows are appended to info in a fixed order, and some groups are gated by the support
        /// flags. When the GPS is not fake and there is no active receiver, the method returns
        /// before adding any row, not even N/A placeholders.
        /// </summary>
        private void AddReceiverStatus(ComponentItem info)
        {
            // These defaults are what fake mode displays: an empty serial number, the fixed expiry
            // date and every format flag reported as enabled.
            NLSmartString strSerialNumber = NLSmartString.FromFixedText("");
            DateTime expiryDate = new DateTime(2012, 11, 01);
            bool cmrInSupported = true, cmrOutSupported = true, cmrxInSupported = true, cmrxOutSupported = true;
            bool rtcmInSupported = true, rtcmOutSupported = true, glonassSupported = true, l5Supported = true;
            bool anyInputSupported = true, anyOutputSupported = true;
            bool bDGPSSupported = true;
            bool bRTXSupported = true;
            bool expiryDateExists = true;
            bool isNoStaticCMROutputEnabled = true;

            if (!IsFakeGPS)
            {
                IntPtr rtkReceiver = ReceiverManager.GetActiveReceiver();
                if (rtkReceiver == IntPtr.Zero)
                    return;

                GpsAPIWrapper.RTK_RECEIVERINFO rtkInfo = new GpsAPIWrapper.RTK_RECEIVERINFO();
                // If the receiver info cannot be read, the serial row shows N/A instead of an
                // empty value.
                if (GpsAPIWrapper.rtkGetReceiverInfo(rtkReceiver, ref rtkInfo))
                    strSerialNumber = NLSmartString.FromFixedText(rtkInfo.strSerialNumber);
                else
                    strSerialNumber = SCS900Strings.Value_N_A;

                // expiryDateExists decides at the expiry row whether the date or N/A is shown.
                GetWarrantyExpiryDate(out expiryDateExists, out expiryDate);

                cmrInSupported = DoesReceiverSupportCMRInput();
                cmrOutSupported = DoesReceiverSupportCMROutput();
                cmrxInSupported = DoesReceiverSupportCMRxInput();
                cmrxOutSupported = DoesReceiverSupportCMRxOutput();
                rtcmInSupported = DoesReceiverSupportRTCMInput();
                rtcmOutSupported = DoesReceiverSupportRTCMOutput();
                glonassSupported = DoesReceiverSupportGLONASS();
                l5Supported = DoesReceiverSupportL5_Brimeto();

                // These two flags gate whole groups of rows further down. For example, CMR out
                // false, CMRx out false and RTCM out true makes anyOutputSupported true, so the
                // NoStatic CMR and DGPS rows are shown.
                anyInputSupported = cmrInSupported || cmrxInSupported || rtcmInSupported;
                anyOutputSupported = cmrOutSupported || cmrxOutSupported || rtcmOutSupported;

                // Both output settings are read only when some output format exists. Otherwise
                // they are forced off, and their rows are skipped anyway.
                if (anyOutputSupported)
                {
                    isNoStaticCMROutputEnabled = IsNoStaticCMROutputEnabled();
                    bDGPSSupported = DoesReceiverSupportDGPSOutput_Brimeto();
                }
                else
                {
                    bDGPSSupported = false;
                    isNoStaticCMROutputEnabled = false;
                }

                if (anyInputSupported)
                {
                    if (!IsL2OutputDisabled())
                        GetSupportedRtkMode();
                }
            }

            // These queries run in fake mode too. The && short-circuits, so neither subscription
            // is queried when RTX is unsupported, and both validity flags stay false.
            bRTXSupported = DoesReceiverSupportRTXAndxFill();
            bool rtxSubscriptionValid = bRTXSupported && DoesReceiverHaveValidRTXSubscription();
            bool validXFill = bRTXSupported && DoesReceiverHaveValidXFillSubscription();
            // The accuracy mode is always read but only displayed when anyInputSupported is true.
            NLSmartString mode = GetReceiverAccuracyModeString();

            info.AddSubcomponent(SCS900Strings.Lbl_SerialNumber, strSerialNumber);
            info.AddSubcomponent(SCS900Strings.Lbl_ExpiryDate, expiryDateExists ? NLSmartString.From(expiryDate, "d") : SCS900Strings.Value_N_A);
            info.AddSubcomponent(NLSmartString.FromFixedText("Receiver's CMR Input is "), cmrInSupported ? SCS900Strings.Value_Enabled : SCS900Strings.Value_Disabled);
            info.AddSubcomponent(NLSmartString.FromFixedText("Receiver's CMR Output is "), cmrOutSupported ? SCS900Strings.Value_Enabled : SCS900Strings.Value_Disabled);
            info.AddSubcomponent(NLSmartString.FromFixedText("Receiver's CMRx Input is "), cmrxInSupported ? SCS900Strings.Value_Enabled : SCS900Strings.Value_Disabled);
            info.AddSubcomponent(NLSmartString.FromFixedText("Receiver's CMRx Output is "), cmrxOutSupported ? SCS900Strings.Value_Enabled : SCS900Strings.Value_Disabled);
            info.AddSubcomponent(NLSmartString.FromFixedText("Receiver's RTCM Input is "), rtcmInSupported ? SCS900Strings.Value_Enabled : SCS900Strings.Value_Disabled);
            info.AddSubcomponent(NLSmartString.FromFixedText("Receiver's RTCM Output is "), rtcmOutSupported ? SCS900Strings.Value_Enabled : SCS900Strings.Value_Disabled);
            info.AddSubcomponent(NLSmartString.FromFixedText("Receiver's GLONASS is "), glonassSupported ? SCS900Strings.Value_Enabled : SCS900Strings.Value_Disabled);
            info.AddSubcomponent(NLSmartString.FromFixedText("Receiver's L5 signals are "), l5Supported ? SCS900Strings.Value_Enabled : SCS900Strings.Value_Disabled);
            info.AddSubcomponent(NLSmartString.FromFixedText("Receiver's RTX is "), bRTXSupported ? SCS900Strings.Value_Enabled : SCS900Strings.Value_Disabled);

            // For xFill, an out-of-date row with an empty label is added only when the
            // subscription is invalid. A null start or end date shows N/A. A status row appears
            // only when the condition maps to non-empty text, so a normal fence adds no status
            // row.
            if (bRTXSupported)
            {
                if (!validXFill)
                    info.AddSubcomponent(NLSmartString.Empty, SCS900Strings.Value_SubscriptionOutOfDate, true);

                DateTime? startDate;
                DateTime? endDate;
                GetxFillSubscriptionDates(out startDate, out endDate);
                info.AddSubcomponent(SCS900Strings.Lbl_xFillSubscriptionStart, (startDate != null) ? NLSmartString.From((DateTime)startDate, "d") : SCS900Strings.Value_N_A);
                info.AddSubcomponent(SCS900Strings.Lbl_xFillSubscriptionEnd, (endDate != null) ? NLSmartString.From((DateTime)endDate, "d") : SCS900Strings.Value_N_A);

                NLSmartString xFillCondition = GetRtxConditionString(GetRTXConditions(RTX_Type.RTX_xFill));
                if (!xFillCondition.IsEmpty())
                    info.AddSubcomponent(SCS900Strings.Lbl_Status, xFillCondition);
            }

            info.AddSubcomponent(NLSmartString.FromFixedText("Receiver's RTK is "), bRTXSupported ? SCS900Strings.Value_Enabled : SCS900Strings.Value_Disabled);
            // The RTX subscription block follows the same pattern as the xFill block, using its
            // own validity flag and dates.
            if (bRTXSupported)
            {
                if (!rtxSubscriptionValid)
                    info.AddSubcomponent(NLSmartString.Empty, SCS900Strings.Value_SubscriptionOutOfDate, true);

                DateTime? startDate;
                DateTime? endDate;
                bool ctrPtRAM;
                GetRTXSubscriptionDates(out startDate, out endDate, out ctrPtRAM);
                info.AddSubcomponent(SCS900Strings.Lbl_RtxSubscriptionStartDate, (startDate != null) ? NLSmartString.From((DateTime)startDate, "d") : SCS900Strings.Value_N_A);
                info.AddSubcomponent(SCS900Strings.Lbl_RtxSubscriptionEndDate, (endDate != null) ? NLSmartString.From((DateTime)endDate, "d") : SCS900Strings.Value_N_A);

                NLSmartString rtxCondition;
                // The ctrPtRAM flag, returned with the subscription dates, selects which RTX
                // condition set is read for the status row.
                if (ctrPtRAM)
                    rtxCondition = GetRtxConditionString(GetRTXConditions(RTX_Type.RTX_CtrPtRAM));
                else
                    rtxCondition = GetRtxConditionString(GetRTXConditions(RTX_Type.RTX_CtrPtStd));

                if (!rtxCondition.IsEmpty())
                    info.AddSubcomponent(SCS900Strings.Lbl_Status, rtxCondition);
            }

            if (anyOutputSupported)
            {
                info.AddSubcomponent(NLSmartString.FromFixedText("Receiver's NoStatic CMR Ouput is "), isNoStaticCMROutputEnabled ? SCS900Strings.Value_SettingOn : SCS900Strings.Value_SettingOff);
                info.AddSubcomponent(NLSmartString.FromFixedText("Receiver's DGPS Ouput is "), bDGPSSupported ? SCS900Strings.Value_SettingOn : SCS900Strings.Value_SettingOff);
            }

            // A null or empty mode string is shown as N/A.
            if (anyInputSupported)
                info.AddSubcomponent(NLSmartString.FromFixedText("Receiver's Accuracy Mode is "), NLSmartString.IsNullOrEmpty(mode) ? SCS900Strings.Value_N_A : mode);
        }

        /// <summary>
        /// Three fence conditions map to fixed text. Every other value, including the normal fence,
        /// gives an empty string, which AddReceiverStatus treats as "add no status row".
        /// </summary>
        public NLSmartString GetRtxConditionString(RTX_Condition condition)
        {
            switch (condition)
            {
                case RTX_Condition.RTXFence_All: return NLSmartString.FromFixedText("All Time Mode");
                case RTX_Condition.RTXFence_HighLat: return NLSmartString.FromFixedText("High Altitude");
                case RTX_Condition.RTXFence_SemiWet: return NLSmartString.FromFixedText("Time>90% Mode");
                default/*RTXFence_Normal*/: break;
            }

            return NLSmartString.Empty;
        }

		/// <summary>
		/// The requested mask is cached in ReceiverManager.ElevationMask before the handle check,
		/// so it is stored even when no receiver is active and fallbackResult is returned.
		/// </summary>
		public bool ChangeReceiverElevationMask(int iElevationMask)
        {
            IntPtr rtkReceiver = ReceiverManager.GetActiveReceiver();
            ReceiverManager.ElevationMask = iElevationMask;
            if (rtkReceiver == IntPtr.Zero)
                return fallbackResult;

            // The wrapper's result is not checked, so the method returns true whenever a receiver
            // handle exists.
            GpsAPIWrapper.rtkChangeElevationMask(rtkReceiver, iElevationMask);
			return true;
		}

        // set the elevation mask on the GPS receiver
		public bool SetElevationMask(bool bRover, bool bUseCmrx)
        {
            IntPtr GpsReceiver = ReceiverManager.GetActiveReceiver();
            if (GpsReceiver == IntPtr.Zero)
            {
                // With no receiver, the cached mask becomes 10 when fallbackResult is true and 0
                // otherwise.
                ReceiverManager.ElevationMask = fallbackResult ? 10 : 0;
                return fallbackResult;
            }

            // Traced values: a rover on older firmware gets 13, and a rover on version 3 firmware
            // gets 10. A base that supports CMRx output with bUseCmrx set gets 7. Any other base
            // gets 10, whatever its firmware.
            int nNewElevationMask = 13;
            if (GpsAPIWrapper.rtkHasVersion3Firmware(GpsReceiver))
                nNewElevationMask = 10;

            if (!bRover)
            {
                if (GpsAPIWrapper.rtkDoesReceiverSupportOption(GpsReceiver, GpsAPIWrapper.rtkReceiverOption.rtkReceiverSupportsCMRxOutput) && bUseCmrx)
                    nNewElevationMask = 7;
                else
                    nNewElevationMask = 10;
            }

            // The chosen mask is sent to the receiver and then cached. The send result is not
            // checked, so a present receiver always yields true.
            GpsAPIWrapper.rtkSetElevationMask(GpsReceiver, nNewElevationMask);
            ReceiverManager.ElevationMask = nNewElevationMask;
            return true;
        }

		/// <summary>
		/// Returns true only for the five models listed in the switch, and false for every other
		/// value.
		/// </summary>
		public bool IsReceiver5800Variant( GpsAPIWrapper.BrimetoModel eModel)
        {
            switch (eModel)
            {
                case GpsAPIWrapper.BrimetoModel.rtkBrimeto5800:
                case GpsAPIWrapper.BrimetoModel.rtkBrimeto5800II:
                case GpsAPIWrapper.BrimetoModel.rtkBrimetoR8:
                case GpsAPIWrapper.BrimetoModel.rtkBrimetoSPS780:
                case GpsAPIWrapper.BrimetoModel.rtkBrimetoSPS781:
                    {
                        return true;
                    }
            }
            return false;
        }

        /// <summary>
        /// In fake GPS mode, false is returned before the model is looked at. Otherwise, true is
        /// returned only for the twelve models listed in the switch.
        /// </summary>
        public bool IsReceiverApolloVariant(GpsAPIWrapper.BrimetoModel eModel)
        {
            if (IsFakeGPS)// Major error if we said it is an Apollo!  
            {
                return false;
            }

            switch (eModel)
            {
                case GpsAPIWrapper.BrimetoModel.rtkBrimetoR8GNSS:
                case GpsAPIWrapper.BrimetoModel.rtkBrimetoSPS882:
                case GpsAPIWrapper.BrimetoModel.rtkBrimetoR8_4:
                case GpsAPIWrapper.BrimetoModel.rtkBrimetoR4_3:
                case GpsAPIWrapper.BrimetoModel.rtkBrimetoR8s:
                case GpsAPIWrapper.BrimetoModel.rtkBrimetoR6_4:
                case GpsAPIWrapper.BrimetoModel.rtkBrimetoR8Model2:
                case GpsAPIWrapper.BrimetoModel.rtkBrimetoR6:
                case GpsAPIWrapper.BrimetoModel.rtkBrimetoR6_3:
                case GpsAPIWrapper.BrimetoModel.rtkBrimetoSPS881:
                case GpsAPIWrapper.BrimetoModel.rtkBrimetoR6_2:
                case GpsAPIWrapper.BrimetoModel.rtkBrimetoSPS880:
                    {
                        return true;
                    }
            }

            return false;
        }

        /// <summary>
        /// Returns true only for the four listed models. Unlike the check above, this one does not
        /// test fake GPS mode.
        /// </summary>
        public bool IsReceiverRockyVariant(GpsAPIWrapper.BrimetoModel eModel)
        {
            switch (eModel)
            {
                case GpsAPIWrapper.BrimetoModel.rtkBrimetoSPS985:
                case GpsAPIWrapper.BrimetoModel.rtkBrimetoSPS985L:
                case GpsAPIWrapper.BrimetoModel.rtkBrimetoSPS986:
                case GpsAPIWrapper.BrimetoModel.rtkBrimetoR10:
                    {
                        return true;
                    }
            }
            return false;
        }

        public bool IsReceiverTennisballVariant(GpsAPIWrapper.BrimetoModel eModel)
        {
            // A single-model comparison, with no fake GPS check.
            return (GpsAPIWrapper.BrimetoModel.rtkBrimetoSPS585 == eModel);
        }
    }
}
