/*
 * Forwards receiver and radio requests to native GpsAPIWrapper calls on the handle that
 * ReceiverManager reports as active, and passes event callbacks straight on to ReceiverManager.
 * Most methods fetch the active receiver or radio first. When the handle is IntPtr.Zero they
 * return early, using IsFakeGPS, test values or a plain return, and never reach native code.
 * GetGpsDirectionText is the one pure computation here: it turns two locations into either a
 * labelled north/east offset or a compass sector with a distance. ShouldShowInternalGpsOption runs
 * a chain of option and platform checks in which the first match decides.
 */
using System;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt;
using Brimeto.TELMELIX.Framework.Converter;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Utilities;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;

namespace Brimeto.TELMELIX.Driver.GPS
{
    public partial class GPSInterface : IComponentObject, IPositionInterface
    {
        /// <summary>
        /// In fake-GPS mode this reports success without touching any radio. Otherwise it needs an
        /// active radio handle, and returns false when that handle is Zero.
        /// </summary>
        public bool SetRadioBaseMode(int iMode)
        {
            if (IsFakeGPS)
            {
                return true;
            }
            var activeRadio = ReceiverManager.GetActiveRadio();
            if (activeRadio == IntPtr.Zero)
            {
                return false;
            }
            bool succeeded;
            // Pac Crest radios do not take iMode directly. Only modes 0 and 5 get their own
            // argument pair, and every other mode gets the last pair; for example, iMode 1 sends
            // (true, 6, 3).
            if (IsPacCrestRadio())
            {
                if (iMode == 0)
                {
                    succeeded = GpsAPIWrapper.rtkSetPacCrestRadioMode(activeRadio, true, 6, 2);
                }
                else if (iMode == 5)
                {
                    succeeded = GpsAPIWrapper.rtkSetPacCrestRadioMode(activeRadio, true, 9, 3);
                }
                else
                {
                    succeeded = GpsAPIWrapper.rtkSetPacCrestRadioMode(activeRadio, true, 6, 3);
                }
            }
            else
            {
                // Radios that are not Pac Crest receive iMode unchanged.
                succeeded = GpsAPIWrapper.rtkSetCurrentRadioBaseMode(activeRadio, iMode);
            }
            return succeeded;
        }

        /// <summary>
        /// Without an active receiver, iFlag is left as the caller passed it and the result is just
        /// IsFakeGPS. Callers should check the return value before trusting iFlag.
        /// </summary>
        public bool GetAutoBaseFlag(ref int iFlag)
        {
            var activeReceiver = ReceiverManager.GetActiveReceiver();
            if (activeReceiver == IntPtr.Zero)
            {
                return IsFakeGPS;
            }
            return GpsAPIWrapper.rtkGetAutoBaseFlagValue(activeReceiver, ref iFlag);
        }

        /// <summary>
        /// Same pattern as GetAutoBaseFlag: without a receiver, fake mode claims success and real
        /// mode reports failure.
        /// </summary>
        public bool SetAutoBaseFlag(int iFlag)
        {
            var activeReceiver = ReceiverManager.GetActiveReceiver();
            if (activeReceiver == IntPtr.Zero)
            {
                return IsFakeGPS;
            }
            return GpsAPIWrapper.rtkSetAutoBaseFlagValue(activeReceiver, iFlag);
        }

        /// <summary>
        /// With a receiver, the answer comes from the Glonass query alone, although EnableNonGpsSvs
        /// switches four constellations. Without one, fake mode asks ReceiverManager and real mode
        /// defaults to true.
        /// </summary>
        public bool NonGpsSVsEnabled()
        {
            var activeReceiver = ReceiverManager.GetActiveReceiver();
            if (activeReceiver != IntPtr.Zero)
            {
                return GpsAPIWrapper.rtkAreGlonassSvsEnabled(activeReceiver);
            }
            if (IsFakeGPS)
            {
                return ReceiverManager.NonGpsSVsEnabled();
            }
            return true;
        }

        /// <summary>
        /// With no receiver, fake mode toggles every SV in ReceiverManager and returns true. Real
        /// mode returns false, because IsFakeGPS is false at that point.
        /// </summary>
        public bool EnableNonGpsSvs(bool bEnable)
        {
            var activeReceiver = ReceiverManager.GetActiveReceiver();
            if (activeReceiver == IntPtr.Zero)
            {
                if (IsFakeGPS)
                {
                    ReceiverManager.FakeGpsEnableAllSvs(bEnable);
                    return true;
                }
                return IsFakeGPS;
            }
            // The results of these four native calls are not checked, so true means only that a
            // receiver handle existed.
            GpsAPIWrapper.rtkEnableCompassSvs(activeReceiver, bEnable);
            GpsAPIWrapper.rtkEnableGalileoSvs(activeReceiver, bEnable);
            GpsAPIWrapper.rtkEnableGlonassSvs(activeReceiver, bEnable);
            GpsAPIWrapper.rtkEnableQZSSSvs(activeReceiver, bEnable);
            return true;
        }

        public int GetElevationMask()
        {
            return ReceiverManager.ElevationMask;
        }

        /// <summary>
        /// baseLLH is assigned a new instance before any branch, so the out parameter is set on
        /// every path. Without a receiver it is filled from TESTLAT/TESTLNG/TESTHT and the method
        /// returns fallbackResult.
        /// </summary>
        public bool GetBasePositionFromRover(out NLGeodeticLocation baseLLH)
        {
            GpsAPIWrapper.RTK_POSITIONOUTPUTDATA_V3 basePosition;
            // The native call fills baseId and baseName, but only the coordinates are copied out
            // below.
            var baseId = new System.Text.StringBuilder();
            var baseName = new System.Text.StringBuilder();
            baseLLH = new NLGeodeticLocation();
            var activeReceiver = ReceiverManager.GetActiveReceiver();
            if (activeReceiver == IntPtr.Zero)
            {
                baseLLH.m_dLatitude = TESTLAT();
                baseLLH.m_dLongitude = TESTLNG();
                baseLLH.m_dHeight = TESTHT();
                return fallbackResult;
            }
            // The struct is reset before the native call writes into it by ref.
            basePosition = default(GpsAPIWrapper.RTK_POSITIONOUTPUTDATA_V3);
            if (GpsAPIWrapper.rtkGetBasePositionFromRoverNoUIV3(activeReceiver,
                    ref basePosition, baseId, baseName))
            {
                baseLLH.m_dLatitude = basePosition.dLat;
                baseLLH.m_dLongitude = basePosition.dLng;
                baseLLH.m_dHeight = basePosition.dHt;
                return true;
            }
            return false;
        }

        /// <summary>
        /// In near mode the method returns a separate north and east offset, and in far mode a
        /// direction word plus distance. Either location being null or invalid gives the no-target
        /// label.
        /// </summary>
        public NLSmartString GetGpsDirectionText(NLLocation sourceLoc, NLLocation targetLoc, bool bShowGoNorthEast)
        {
            if (sourceLoc == null || !sourceLoc.IsValid() || targetLoc == null || !targetLoc.IsValid())
            {
                return SCS900Strings.Lbl_Go_NoTarget;
            }
            if (bShowGoNorthEast)
            {
                var deltaNorth = targetLoc.y - sourceLoc.y;
                var deltaEast = targetLoc.x - sourceLoc.x;
                // GridCoord values 2 and 3 flip east and values 2 and 4 flip north, so value 2
                // flips both. For example, source (x 10, y 10), target (x 7, y 15) with GridCoord
                // 3 gives deltaNorth 5 and deltaEast −3, which is negated to 3, so the result is N
                // and E.
                if (OpenWOWorkflowArgs.GridCoord.IntValue == 2 || OpenWOWorkflowArgs.GridCoord.IntValue == 3)
                {
                    deltaEast = -deltaEast;
                }
                if (OpenWOWorkflowArgs.GridCoord.IntValue == 2 || OpenWOWorkflowArgs.GridCoord.IntValue == 4)
                {
                    deltaNorth = -deltaNorth;
                }
                NLSmartString northSouthLabel;
                // A zero offset counts as north (and, below, as east).
                if (deltaNorth >= 0.0)
                {
                    northSouthLabel = SCS900Strings.Lbl_North_Abbr;
                }
                else
                {
                    northSouthLabel = SCS900Strings.Lbl_South_Abbr;
                }
                NLSmartString eastWestLabel;
                if (deltaEast >= 0.0)
                {
                    eastWestLabel = SCS900Strings.Lbl_East_Abbr;
                }
                else
                {
                    eastWestLabel = SCS900Strings.Lbl_West_Abbr;
                }
                // Absolute values are printed because the sign is already carried by the N/S and
                // E/W labels.
                var deltaNorthText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Float2).ToString(NLMath.Abs(deltaNorth),
                    false, true);
                var deltaEastText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Float2).ToString(NLMath.Abs(deltaEast),
                    false, true);
                return SCS900Strings.Lbl_Go_Near_DirectionFormat(northSouthLabel, deltaNorthText, eastWestLabel, deltaEastText);
            }
            // Far mode: Inverse returns the distance and writes the azimuth to its out parameter.
            var distance = sourceLoc.Inverse(targetLoc, out var azimuth);
            azimuth = Formatters.Instance.AdjustForGridDirection(azimuth);
            // The azimuth is adjusted for grid direction, then reflected as π/2 − azimuth and
            // wrapped with Mod2PI before the sector lookup.
            azimuth = NLMath.Mod2PI(Math.PI / 2 - azimuth);
            // Adding π/8 before dividing by π/4 centres each of eight 45-degree sectors on its
            // direction. For example, an angle of π/2 gives (π/2 + π/8) / (π/4) = 2.5, which
            // truncates to index 2.
            var directionIndex = (int)(NLMath.Mod2PI(azimuth + Math.PI / 8) / (Math.PI / 4));
            // A wrapped value equal to 2π would give index 8, so the index is capped at 7 to stay
            // within m_DirectionStrings.
            directionIndex = Math.Min(directionIndex, 7);
            if (directionIndex < 0)
            {
                return SCS900Strings.Lbl_Go_NoTarget;
            }
            var distanceText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Float2).ToString(distance, false, true);
            return SCS900Strings.Lbl_Go_Far_DirectionFormat(m_DirectionStrings[directionIndex], distanceText);
        }

        public void EnablePowerLowWarningAction(bool enable)
        {
            ReceiverManager.EnablePowerLowWarningAction(enable);
        }

        public void SetPowerLowWarningAction(DeviceEventHandler powerLowAction)
        {
            ReceiverManager.SetPowerLowWarningAction(powerLowAction);
        }

        /// <summary>
        /// Connection is judged by whether the current SV info is marked valid, not by whether a
        /// receiver handle exists.
        /// </summary>
        public bool IsConnectedToReceiver()
        {
            if (IsFakeGPS)
            {
                return true;
            }
            var gpsSvOutputData = new gpsSvOutputData();
            TheReceivers.GetCurrentSVInfo(ref gpsSvOutputData);
            return gpsSvOutputData.m_bValidData;
        }

        public bool HasEnoughSattiltes()
        {
            if (IsFakeGPS)
            {
                return true;
            }
            var gpsSvOutputData = new gpsSvOutputData();
            TheReceivers.GetCurrentSVInfo(ref gpsSvOutputData);
            // More than 3 means at least four satellites were used in the position fix.
            return gpsSvOutputData.m_bValidData && gpsSvOutputData.m_iNumSatsUsedInPos > 3;
        }

        public void EnableConnectionLostAction(bool enable)
        {
            ReceiverManager.EnableConnectionLostAction(enable);
        }

        public void SetConnectionLostAction(Action connectionLostAction)
        {
            ReceiverManager.SetConnectionLostAction(connectionLostAction);
        }

        public void SetNewBaseAction(Action<string> newBaseAction)
        {
            ReceiverManager.SetNewBaseAction(newBaseAction);
        }

        public void SetXFillActivatedAction(Action newXFillAction)
        {
            ReceiverManager.SetXFillActivatedAction(newXFillAction);
        }

        public void SetXFillDeactivatedAction(Action newXFillAction)
        {
            ReceiverManager.SetXFillDeactivatedAction(newXFillAction);
        }

        public void SetRtxWetAction(Action rtxWetAction)
        {
            ReceiverManager.SetRtxWetAction(rtxWetAction);
        }

        public void SetRtxDryAction(Action rtxDryAction)
        {
            ReceiverManager.SetRtxDryAction(rtxDryAction);
        }

        public void SetFinishedRoverSetup()
        {
            ReceiverManager.FinishRoverSetup();
        }

        /// <summary>
        /// Read live from ReceiverManager on every access; no value is cached here.
        /// </summary>
        public GnssSensorTiltState TiltState => ReceiverManager.TiltState;

        public void SetConnectionRecoveredAction(Action connectionRecoveredAction)
        {
            ReceiverManager.SetConnectionRecoveredAction(connectionRecoveredAction);
        }

        /// <summary>
        /// Does nothing without an active receiver; ResumeStatusThread below is its counterpart.
        /// </summary>
        public void PauseStatusThread()
        {
            var activeReceiver = ReceiverManager.GetActiveReceiver();
            if (activeReceiver == IntPtr.Zero)
            {
                return;
            }
            GpsAPIWrapper.rtkPauseStatusThread(activeReceiver);
        }

        public void ResumeStatusThread()
        {
            var activeReceiver = ReceiverManager.GetActiveReceiver();
            if (activeReceiver == IntPtr.Zero)
            {
                return;
            }
            GpsAPIWrapper.rtkResumeStatusThread(activeReceiver);
        }

        /// <summary>
        /// Maps base-mode codes to display text. Any code not listed returns NLSmartString.Empty.
        /// Codes 38 and 49 pass identical arguments to the decryptor and so show the same text.
        /// </summary>
        public NLSmartString GetRadioBaseModeString(int iMode)
        {
            switch (iMode)
            {
                case 0:
                    return NLSmartString.FromFixedText("Base (Station)");
                case 1:
                    return NLSmartString.FromFixedText("Base (Averaging)");
                case 2:
                    return NLSmartString.FromFixedText("Base (Base Control)");
                case 5:
                    return NLSmartString.FromFixedText("Base (Power Save)");
                case 37:
                    return NLSmartString.FromFixedText(StringDecryptor.Decrypt("", 61892));
                case 38:
                    return NLSmartString.FromFixedText(StringDecryptor.Decrypt("", 59554));
                case 41:
                    return NLSmartString.FromFixedText(StringDecryptor.Decrypt("", 57911));
                case 44:
                    return NLSmartString.FromFixedText(StringDecryptor.Decrypt("", 59037));
                case 45:
                    return NLSmartString.FromFixedText(StringDecryptor.Decrypt("", 62113));
                case 46:
                    return NLSmartString.FromFixedText(StringDecryptor.Decrypt("", 61653));
                case 47:
                    return NLSmartString.FromFixedText(StringDecryptor.Decrypt("", 63404));
                case 49:
                    return NLSmartString.FromFixedText(StringDecryptor.Decrypt("", 59554));
                case 51:
                    return NLSmartString.FromFixedText(StringDecryptor.Decrypt("", 63439));
                default:
                    return NLSmartString.Empty;
            }
        }

        /// <summary>
        /// Only an SPS985L receiver gets the dither call; every other model returns without a call.
        /// The model is found by casting the native integer code to BrimetoModel.
        /// </summary>
        public void SetDitherForSPS985L(bool bDither)
        {
            var activeReceiver = ReceiverManager.GetActiveReceiver();
            if (activeReceiver == IntPtr.Zero)
            {
                return;
            }
            var model = (GpsAPIWrapper.BrimetoModel)GpsAPIWrapper.rtkGetReceiverModel(ReceiverManager.GetActiveReceiver
                ());
            if (model == GpsAPIWrapper.BrimetoModel.rtkBrimetoSPS985L)
            {
                GpsAPIWrapper.rtkSetDitherForSPS985L(activeReceiver, bDither);
            }
        }

        /// <summary>
        /// The first matching condition wins: the GREVIEW option, then one of three named
        /// platforms, then tablet-specific checks. Any other platform gets false.
        /// </summary>
        public bool ShouldShowInternalGpsOption()
        {
            var is7Greview = TheReceivers.Application.IsOptionInstalled("GREVIEW");
            if (is7Greview)
            {
                return true;
            }
            var isSean = instance.Application.PlatformInternalName == "SEAN";
            var isKurdat2Eur = instance.Application.PlatformInternalName == "KURDAT2-EUR";
            var isFree = TheReceivers.Application.PlatformInternalName == "FREE";
            if (isSean || isKurdat2Eur || isFree)
            {
                return true;
            }
            var isTablet = instance.Application.PlatformInternalName == "TABLET";
            if (!isTablet)
            {
                return false;
            }
            // On tablets, a 71G tablet or an installed Empower module is enough on its own.
            if (instance.Application.Is71GTablet)
            {
                return true;
            }
            var isEmpowerSupported = GpsAPIWrapper.rtkIsEmpowerModuleInstalled();
            if (isEmpowerSupported)
            {
                return true;
            }
            // Otherwise the option is shown only when OptionRegistry reports a non-empty u-blox
            // virtual port name.
            var isUliteRemovedFromSystem = string.IsNullOrEmpty(OptionRegistry.GetUbloxVirtualPortName());
            return !isUliteRemovedFromSystem;
        }

        /// <summary>
        /// Returns true unconditionally, whatever the platform or receiver state.
        /// </summary>
        public bool ShouldShowControllerRadioOption()
        {
            return true;
        }
    }
}
