/*
 * Connects the position interface to the active GPS receiver for rover work: it maps receiver
 * enums to display names and precision classes, reads and sends the receiver's soft panel, reports
 * warranty, model and firmware checks, and pushes rover mode and antenna height settings. Nearly
 * every receiver call first fetches the handle from ReceiverManager.GetActiveReceiver and returns
 * early when it is IntPtr.Zero. The two setters build an RTK_ANTENNAINFO from GetAntenna plus
 * GetAntennaParameters and store it in the shared antennaInfo field before sending it.
 * SetRoverAntennaHeight also records measureMode, which currentMeasureMode later returns.
 */
using System;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Framework.Workflow;
using System.Resources;
using Brimeto.TELMELIX.Framework.Utilities;


namespace Brimeto.TELMELIX.Driver.GPS
{
    public partial class GPSInterface : IComponentObject, IPositionInterface
    {
        #region Methods

        /// <summary>
        /// Gives the fixed display text for a supported antenna; any value without a case gets
        /// NLSmartString.Empty, so callers must handle an empty name.
        /// </summary>
        public NLSmartString GetAntennaName(SUPPORTEDANTENNAS eType)
        {
            switch (eType)
            {
                case SUPPORTEDANTENNAS.ANT_2700LGG:
                    return NLSmartString.FromFixedText("2700LGG");
                case SUPPORTEDANTENNAS.ANT_2700LK:
                    return NLSmartString.FromFixedText("2700LK");
                case SUPPORTEDANTENNAS.ANT_2700LS:
                    return NLSmartString.FromFixedText("2700LS");
                case SUPPORTEDANTENNAS.ANT_4000ST:
                    return NLSmartString.FromFixedText("4000ST");
                case SUPPORTEDANTENNAS.ANT_4000ST_GBB:
                    return NLSmartString.FromFixedText("4000ST GBB");
                case SUPPORTEDANTENNAS.ANT_5800GRE3MMGG:
                    return NLSmartString.FromFixedText("5800/GRE3 integrated MMGG");
                case SUPPORTEDANTENNAS.ANT_5800MGPSAdvSLASA:
                    return NLSmartString.FromFixedText("5800 Adv Smart Antenna");
                case SUPPORTEDANTENNAS.ANT_5800MGPSStdSLASA:
                    return NLSmartString.FromFixedText("5800 Std Smart Antenna");
                case SUPPORTEDANTENNAS.ANT_GPS800LGG:
                    return NLSmartString.FromFixedText("GPS800 LGG");
                case SUPPORTEDANTENNAS.ANT_GPS800LK:
                    return NLSmartString.FromFixedText("GPS800 LK");
                case SUPPORTEDANTENNAS.ANT_GPS800LS:
                    return NLSmartString.FromFixedText("GPS800 LS");
                case SUPPORTEDANTENNAS.ANT_GPS900LGG:
                    return NLSmartString.FromFixedText("GPS900 LGG");
                case SUPPORTEDANTENNAS.ANT_GPS900LK:
                    return NLSmartString.FromFixedText("GPS900 LK");
                case SUPPORTEDANTENNAS.ANT_GPS900LS:
                    return NLSmartString.FromFixedText("GPS900 LS");
                case SUPPORTEDANTENNAS.ANT_R6_INTEGRATED:
                    return NLSmartString.FromFixedText("R6INTEG");
                case SUPPORTEDANTENNAS.ANT_RECEIVER9:
                    return NLSmartString.FromFixedText("Receiver 9");
                case SUPPORTEDANTENNAS.ANT_SPSX85_INTEGRATED:
                    return NLSmartString.FromFixedText("SPSX85_INTEGRATED");
                default:
                    return NLSmartString.Empty;
            }
        }

        /// <summary>
        /// Collapses the receiver's many RTK solution types into fewer job precision classes, so
        /// several inputs share one result: rtkFLOAT and rtkFLOATPOSNBY both give SinglePoint, and
        /// rtkFIXED and rtkRTXFIXED both give DGPS. rtkRTXRESTART and any unlisted type give
        /// Unknown.
        /// </summary>
        public jobPrecisionType GetPrecisionType(rtkSolutionType SolutionType)
        {
            switch (SolutionType)
            {
                case rtkSolutionType.rtkCOAST:
                    return jobPrecisionType.Coast;
                case rtkSolutionType.rtkDEGENERATED:
                    return jobPrecisionType.Degraded;
                case  rtkSolutionType.rtkDONORM:
                case  rtkSolutionType.rtkFLOATNORM:
                    return jobPrecisionType.NormalFloat;
                case  rtkSolutionType.rtkFLOAT:
                case  rtkSolutionType.rtkFLOATPOSNBY:
                    return jobPrecisionType.SinglePoint;
                case  rtkSolutionType.rtkFLOATPOSNEW:
                case  rtkSolutionType.rtkFLOATPOSMOV:
                case  rtkSolutionType.rtkFLOATPOSMOVMEM:
                    return jobPrecisionType.SBAS;
                case  rtkSolutionType.rtkOMNISTARHPDEGEN:
                case  rtkSolutionType.rtkOMNISTARHPEXCELLENT:
                    return jobPrecisionType.OmniHP;
                case  rtkSolutionType.rtkOMNISTARXP2:
                    return jobPrecisionType.OmniXP;
                case  rtkSolutionType.rtkDONORESTARTLL:
                case  rtkSolutionType.rtkDONORESTARTL:
                case  rtkSolutionType.rtkFLOATRESTARTL:
                    return jobPrecisionType.DonorRestart;
                case  rtkSolutionType.rtkFIXED:
                    return jobPrecisionType.DGPS;
                case  rtkSolutionType.rtkSOLUTIONINDECODEABLE:
                    return jobPrecisionType.Indecodeable;
                case  rtkSolutionType.rtkRTXFLOAT:
                    return jobPrecisionType.RTXFloat;
                case  rtkSolutionType.rtkRTXFIXED:
                    return jobPrecisionType.DGPS;
                case  rtkSolutionType.rtkRTXRESTART:
                    return jobPrecisionType.Unknown;
                default:
                    return jobPrecisionType.Unknown;
            }
        }

        /// <summary>
        /// With no active receiver, both out values are still assigned (false and
        /// DateTime.MinValue) before returning false, so callers can read them either way.
        /// </summary>
        public bool GetWarrantyExpiryDate(out bool hasExpiryDate, out DateTime date)
        {
            IntPtr pReceiver = ReceiverManager.GetActiveReceiver();
            if (pReceiver == IntPtr.Zero)
            {
                hasExpiryDate = false;
                date = DateTime.MinValue;
                return false;
            }

            return GpsAPIWrapper.GetBrimetoWarrantyExpiryDate(pReceiver,out hasExpiryDate,out date);
        }

        /// <summary>
        /// The caller's buffer must hold exactly 160 chars, the same count the copy loop walks; any
        /// other length returns false with cursorPos left at 0 and the buffer untouched.
        /// </summary>
        public bool GetBrimetoSoftPanelImage(char[] buffer, out uint cursorPos)
        {
            cursorPos = 0;
            if (buffer.Length != 160)
                return false;
            IntPtr pReceiver = ReceiverManager.GetActiveReceiver();
            if (pReceiver == IntPtr.Zero)
                return false;
            byte pCursorPosition = 0;
            // The wrapper fills the softPanelBuffer field and the cursor byte; if it fails, the
            // caller's buffer is not written.
            if (!GpsAPIWrapper.rtkBrimetoGetSoftPanelImage(pReceiver, softPanelBuffer, ref pCursorPosition))
                return false;

            for (int i = 0; i < 160; i++)
            {
                // Each byte is widened to a char as is, except value 2, which is written as char
                // 186.
                if (softPanelBuffer[i] == 2)  // degree mark 
                    buffer[i] = (char)186;
                else
                    buffer[i] = (char)softPanelBuffer[i];
            }
            cursorPos = pCursorPosition;
            return true;
        }

        /// <summary>
        /// Forwards one key id to the active receiver; returns false without sending when no
        /// receiver is active.
        /// </summary>
        public bool SendBrimetoSoftPanelButtonPress(byte dwKeyId)
        {
            IntPtr pReceiver = ReceiverManager.GetActiveReceiver();
            if (pReceiver == IntPtr.Zero)
                return false;
            return GpsAPIWrapper.rtkBrimetoSendSoftPanelButtonPress(pReceiver, dwKeyId);
        }

        /// <summary>
        /// Fills the antenna struct in place through the Antenna object; this method returns true
        /// whatever that call does.
        /// </summary>
        public bool GetAntennaParameters(ref GpsAPIWrapper.RTK_ANTENNAINFO antenna)
        {
            Antenna.GetAntennaParameters(ref antenna);
            return true;
        }

        /// <summary>
        /// A fake GPS reports success without touching the receiver, and a missing receiver returns
        /// fallbackResult before any antenna data is built.
        /// </summary>
        public bool ReceiverSetRoverMode(bool bOmnistar, Int32 iSelectedBaseId)
        {
            if (IsFakeGPS)
                return true;
            if (ReceiverManager.GetActiveReceiver() == IntPtr.Zero)
                return fallbackResult;

            GpsAPIWrapper.RTK_ROVERINPUTDATA data = new GpsAPIWrapper.RTK_ROVERINPUTDATA();

            GpsAPIWrapper.RTK_ANTENNAINFO antenna;
            // The antenna is read and completed with its parameters, then kept in antennaInfo so
            // the field matches what is sent in rover mode.
            GetAntenna(true, out antenna);
            GetAntennaParameters(ref antenna);
            antennaInfo = antenna;
            data.Antenna = antenna;
            data.iSelectedStationIndex = iSelectedBaseId;

            // The struct carries the flag as an integer, 1 or 0.
            if (bOmnistar)
                data.bOmnistar = 1;
            else
                data.bOmnistar = 0;

            bool result = GpsAPIWrapper.rtkReceiverSetRoverMode(ReceiverManager.GetActiveReceiver(), ref data);

            // The should-be-roving flag and the ReceiverManager setting are updated after the
            // rover mode call even when it returned false; only that call's result is returned.
            GpsAPIWrapper.rtkSetShouldBeRoving(ReceiverManager.GetActiveReceiver(), true);
           
            ReceiverManager.SetUseOmnistar(bOmnistar);

            return result;
     
        }

        public MEASUREMODE currentMeasureMode()
        {
            return measureMode ;
        }


        /// <summary>
        /// measureMode is stored first, so currentMeasureMode reflects this call even when no
        /// receiver is active.
        /// </summary>
        public bool SetRoverAntennaHeight(double dHt, MEASUREMODE measureMode)
        {
            this.measureMode = measureMode;

            //After initialisation of tennisball receivers, firmware overwrites antennaheight to measured to ground, so we need to resend antennaheight to measured.
            bool isTennisball = TheReceivers.IsCurrentReceiverTennisball();
            
            if (isTennisball)
            {
                bool bUsePoleMount = true;
                // Only slope and lining modes turn pole mount off; every other mode saves true
                // into ConnectGPSArgs.LastUsePoleMount.
                if (measureMode == MEASUREMODE.MEASURE_TO_SLOPE ||
                        measureMode == MEASUREMODE.MEASURE_TO_LINING)
                    bUsePoleMount = false;

                WorkflowArgsQuickModifier mod =
                    WorkflowManager.Instance.CreateWorkflowArgsQuickModifier(typeof(ConnectGPSArgs));
                mod.SetBoolValue(ConnectGPSArgs.LastUsePoleMount, bUsePoleMount);
            }
            GpsAPIWrapper.RTK_ANTENNAINFO antenna;
            GetAntenna(true, out antenna);
            // In plate mode the measure-to method comes from LastStaticAntMethod, with negative
            // values replaced by 0, and it is set before GetAntennaParameters fills the rest of
            // the struct.
            if (measureMode == MEASUREMODE.MEASURE_TO_PLATE)
            {
                antenna.iMeasureTo = ConnectGPSArgs.LastStaticAntMethod.IntValue >= 0
                                         ? ConnectGPSArgs.LastStaticAntMethod.IntValue
                                         : 0;
                GetAntennaParameters(ref antenna);
                // A radius of 0.0 or MISSING_VALUE uses dHt directly; any other radius ignores dHt
                // and uses the stored LastStaticSlopeHeight. For example, with dHt 1.5, a radius
                // of 0.0 gives dMeasured 1.5, while a nonzero known radius gives the saved slope
                // height instead.
                if (antenna.dRadius == 0.0)
                {
                    antenna.dMeasured = dHt;
                }
                else if (antenna.dRadius == GpsAPIWrapper.MISSING_VALUE)
                {
                    antenna.dMeasured = dHt;
                }
                else
                {
                    antenna.dMeasured = ConnectGPSArgs.LastStaticSlopeHeight.DoubleValue;
                }
            }
            else
            {
                GetAntennaParameters(ref antenna);
                antenna.dMeasured = dHt;
            }

            // antennaInfo is updated even when no receiver is active, so later reads see the new
            // height.
            antennaInfo = antenna;


            // Without a receiver, only the raw dHt reaches ReceiverManager, not the plate-mode
            // value chosen above, and fallbackResult is returned.
            if (ReceiverManager.GetActiveReceiver() == IntPtr.Zero)
            {
                ReceiverManager.SetAntennaAntennaHeight(dHt);
                return fallbackResult;
            }


            // Antenna type 569, the index GetRoverAntennaIndex returns for SPS986, is handled by
            // SetINSantennaHeight instead of the general rover antenna call.
            if (antennaInfo.iType == 569)
            {
                return SetINSantennaHeight();
            }
            else
            {
                return GpsAPIWrapper.rtkSetRoverAntenna(ReceiverManager.GetActiveReceiver(), ref antennaInfo);
            }
        }

        /// <summary>
        /// A missing receiver is reported as modeRover rather than as an error.
        /// </summary>
        public GpsAPIWrapper.rtkReceiverMode GetReceiverMode()
        {
            if (ReceiverManager.GetActiveReceiver() == IntPtr.Zero)
                return GpsAPIWrapper.rtkReceiverMode.modeRover;
            return GpsAPIWrapper.rtkGetReceiverMode(ReceiverManager.GetActiveReceiver());
        }

        /// <summary>
        /// Returns the antenna chosen for a particular model of Brimeto receiever.
        /// </summary>
        /// <param name="eModel">Integer of model.</param>
        public int GetRoverAntennaIndex(GpsAPIWrapper.BrimetoModel eModel)
        {
            // Named models map straight to fixed antenna indexes. Other models are checked as 5800
            // variants, then as Apollo variants, and only then fall back to the index of the
            // antennaType field.
            switch (eModel)
            {
                case GpsAPIWrapper.BrimetoModel.rtkBrimetoR8:
                case GpsAPIWrapper.BrimetoModel.rtkBrimetoSPS361:
                    return 147;
                case GpsAPIWrapper.BrimetoModel.rtkBrimetoSPS986:
                    return 569;
                case GpsAPIWrapper.BrimetoModel.rtkBrimetoSPS585:
                    return 379;
                case GpsAPIWrapper.BrimetoModel.rtkBrimetoR6:
                    return 199;
                default:
                    if (IsReceiver5800Variant(eModel))
                        return 97;
                    if (IsReceiverApolloVariant(eModel))
                        return 186;
                    return GetAntennaTypeIndex(antennaType);
            }
        }
        /// <summary>
        /// Returns the receiver model. This is a convenience method for getting the model
        /// to prevent going into the driver and checking for null each time.
        /// </summary>
        public int GetReceiverModel()
        {
            IntPtr pReceiver = ReceiverManager.GetActiveReceiver();
            if (pReceiver == IntPtr.Zero)
            {
                if (IsFakeRocky)
                    return (int)GpsAPIWrapper.BrimetoModel.rtkBrimetoR8;
                if (IsFakeTennisball)
                    return (int)GpsAPIWrapper.BrimetoModel.rtkBrimetoSPS585;

                return (int)GpsAPIWrapper.BrimetoModel.rtkBrimetoSPS851;
            }

           return GpsAPIWrapper.rtkGetReceiverModel(pReceiver);

        }

        public bool IsValidReceiverModel()
        {
            int receiverModel = -1;

            
            IntPtr pReceiver = ReceiverManager.GetActiveReceiver();
            if (pReceiver == IntPtr.Zero)
                return fallbackResult;
              
            // -1 marks an unknown model. Whether or not the receiver uses NMEA, the result is true
            // exactly when the model is not -1; only a missing receiver returns fallbackResult.
            receiverModel = GpsAPIWrapper.rtkGetReceiverModel(pReceiver);

            if (GpsAPIWrapper.rtkIsUsingNMEA(pReceiver))
                return receiverModel != -1;

            if (receiverModel == -1)
                return false;

            return true;
        }


        public bool IsCurrentFirmwareGoodForRtx(out Version currentVersion, out Version requiredVersion)
        {
            // Version parses the padded text as 2.2.2211, so the comparison below is done
            // component by component.
            requiredVersion = new Version("002.002.2211");
            IntPtr pRec = ReceiverManager.GetActiveReceiver();
            if (pRec == System.IntPtr.Zero)
            {
                // With no receiver, currentVersion is set to 0.0.0 so the out value is always
                // assigned.
                currentVersion = new Version("000.000.0000");
                return fallbackResult;
            }
            GpsAPIWrapper.BrimetoModel model = (GpsAPIWrapper.BrimetoModel)GpsAPIWrapper.rtkGetReceiverModel(ReceiverManager.GetActiveReceiver());
            if (!TryGetFirmwareVersion(ReceiverManager.GetActiveReceiver(), model, out currentVersion))
                return false;
            // Any firmware with major version 0 passes without comparison. Otherwise the version
            // must be at least the required one: 2.2.2210 fails and 2.2.2211 passes.
            if (currentVersion.Major < 1)
                return true;
            if (currentVersion < requiredVersion)
                return false;
            return true;
        }
        #endregion

    }
}
