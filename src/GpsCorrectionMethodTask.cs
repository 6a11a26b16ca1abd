/*
 * Lets the user pick how a GPS receiver gets position corrections, then prepares the receiver for
 * that choice. OnCreatePanel fills a combo box based on receiver support and licences.
 * OnValidateData rejects choices the receiver or site cannot use and stores a valid one in
 * ConnectGPSArgs.LastCorrectionMethod. The post command ConnectRadioCommand reads that stored
 * value back through the Is...Method predicates to connect, check subscriptions and record radio
 * flags. It reports success to the task only through m_ConnectedToGPS, which OnAction returns. The
 * remaining predicates combine setup mode, stored method, antenna flag and radio flags.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework.Application;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;

/// <summary>
/// Every Is...Method predicate returns false unless ConnectGPSArgs.LastSetupMode is REMOTE, so
/// outside remote mode the connect command takes no method branch and still reports success.
/// </summary>
class GpsCorrectionMethodTask : WorkflowPanelTask
{
    /// <summary>
    /// Created in OnCreatePanel; PopulateCorrectionMethods and OnValidateData both use it, so they
    /// need the panel to have been created first.
    /// </summary>
    private IGCComboBoxControl   m_ComboBoxControl_CorrectionMethod = null;
    /// <summary>
    /// Holds the same formatter items that are added to the combo box, in the same order; it is
    /// cleared and rebuilt on every PopulateCorrectionMethods call.
    /// </summary>
    private List<GpsCorrectionTypeNameFormatter> m_CorrectionTypesList = null;
    /// <summary>
    /// Starts false and is written only by ConnectRadioCommand through its parent reference;
    /// OnAction returns it as the task result, and nothing in this class sets it back to false.
    /// </summary>
    private bool                 m_ConnectedToGPS      = false;

    /// <summary>
    /// Pre command with no work: every hook returns true at once and cancelling is always allowed,
    /// so the pre step succeeds immediately.
    /// </summary>
    private class NoOpCommand : AsynchronousCommand
    {
        public NoOpCommand( GpsCorrectionMethodTask parent )
            : base( parent )
        {
        }

        protected override bool OnStart()
        {
            return true;
        }

        protected override bool OnExecute()
        {
            return true;
        }

        protected override bool OnFinish()
        {
            return true;
        }

        protected override bool OnCancel()
        {
            return true;
        }

        public override bool IsCancelEnabled
        {
            get 
            {
                return true;
            }
        }
    }

    private class ConnectRadioCommand : AsynchronousCommand
    {
        /// <summary>
        /// Typed reference to the owning task, needed to reach the Is...Method predicates and the
        /// private m_ConnectedToGPS field.
        /// </summary>
        private GpsCorrectionMethodTask m_ParentTask;
        /// <summary>
        /// Set by OnExecute when a step fails and the run was not cancelled, then shown by
        /// OnFinish; it stays null on success and when a cancel suppresses the error.
        /// </summary>
        private NLSmartString m_ErrorMessage;
        /// <summary>
        /// Signalled by OnCancel and cleared by OnStart; it is passed to ConnectToWiredRadio and
        /// polled by the Omnistar subscription check and the WiFi restart wait, so those waits can
        /// end early.
        /// </summary>
        private NLManualResetEvent m_AbortEvent;

        public ConnectRadioCommand( GpsCorrectionMethodTask parent )
            : base( parent )
        {
            m_ParentTask         = parent;
            // The event starts unsignalled, so no wait sees a cancel before one is requested.
            m_AbortEvent         = new NLManualResetEvent( false );
        }

        public override bool IsCancelEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Picks the wait text from the stored method. Only the first matching predicate updates
        /// the box, and Bluetooth, Tccmobile, RTX, WiFi, special radio and autonomous get no update
        /// here.
        /// </summary>
        protected override bool OnStart()
        {
            if( m_ParentTask.IsInternalRadioMethod() )
            {
                UpdateWaitMessageBox( SCS900Strings.Wait_ConnectingInternalRadio );
            }
            else if( m_ParentTask.IsInternetMethod() )
            {
                UpdateWaitMessageBox( SCS900Strings.Wait_CheckingForInternet );
            }
            else if( m_ParentTask.IsWiredRadioMethod() )
            {
                UpdateWaitMessageBox( SCS900Strings.Wait_ScanningForExtRadio );
            }
            else if( m_ParentTask.IsWaasMethod() )
            {
                UpdateWaitMessageBox( SCS900Strings.Wait_Gps_WaitingSBASSignals );
            }
            else if( m_ParentTask.IsOmnistarMethod() )
            {
                UpdateWaitMessageBox( SCS900Strings.Wait_WaitingOmnistarSignals );
            }
            else if( m_ParentTask.IsControllerRadioMethod() )
            {
                UpdateWaitMessageBox( SCS900Strings.Wait_Connecting );
            }

            // Clearing the event here stops a cancel from an earlier run from aborting this one.
            m_AbortEvent.Reset();

            return true;
        }

        /// <summary>
        /// Runs the connect sequence for the stored method: antenna and device setup, a receiver
        /// model guard, one connect branch per method, then radio identification. Each failure
        /// returns false and, unless cancelled, leaves an error for OnFinish. Example: when
        /// LastSetupMode is not REMOTE, every predicate is false. No branch fires, the final else
        /// finds nothing to do, and the method sets m_ConnectedToGPS and returns true.
        /// </summary>
        protected override bool OnExecute()
        {
            // Reset so that an error left by a previous run is not shown again by OnFinish.
            m_ErrorMessage = null;

            // Stores whether the receiver needs an external antenna; IsExternalAntennaEnabled and
            // the Without...Antenna predicates read this value afterwards.
            SetBoolParamValue( ConnectGPSArgs.LastIsExternalAntenna, GPSInterface.TheReceivers.ReceiverNeedsExternalAntenna() );
            // Turns off devices the stored method does not use; the stored int is cast back to
            // GPSCorrectionTypes for the call.
            GPSInterface.TheReceivers.TurnOffUnusedDevices( (GPSCorrectionTypes)ConnectGPSArgs.LastCorrectionMethod.IntValue, true );
            if( IsCancelled == true )
            {
                return false;
            }

            // Rejects, on an IsSps585Receiver model that is also IsCurrentReceiverTennisball, the
            // same five methods that OnValidateData refuses for that model: internal, wired,
            // special radio, Omnistar, and Bluetooth when the S5_Sbas option is missing.
            if( m_ParentTask.IsSps585Receiver() == true &&
                GPSInterface.TheReceivers.IsCurrentReceiverTennisball() == true )
            {
                if( m_ParentTask.IsInternalRadioMethod() == true ||
                    m_ParentTask.IsWiredRadioMethod() == true ||
                    ( m_ParentTask.IsBluetoothRadioMethod() == true &&
                      GPSInterface.TheReceivers.Application.IsOptionInstalled( LicenceOptions.S5_Sbas ) == false ) ||
                    m_ParentTask.IsSpecialRadioMethod() == true ||
                    m_ParentTask.IsOmnistarMethod() == true )
                {
                    m_ErrorMessage = SCS900Strings.Err_Device_DoesNotSupportThisOption;
                    return false;
                }
            }

            // Exactly one of the following branches runs. Several set m_ConnectedToGPS right after
            // connecting, while RTX and WiFi rely on the assignment at the end.
            if( m_ParentTask.IsInternalRadioMethod() )
            {
                if( GPSInterface.TheReceivers.ConnectToInternalRadio() == true )
                {
                    // Radio mode is switched on only after the internal radio connect has
                    // succeeded.
                    GPSInterface.TheReceivers.SetRadioMode( true, -1 );
                    m_ParentTask.m_ConnectedToGPS = true;
                }
                else
                {
                    if( IsCancelled == false )
                    {
                        m_ErrorMessage = SCS900Strings.Err_FailedConnectionToRadio;
                        return false;
                    }
                    else
                    {
                        // don't want any error reported if cancelled.
                        return false;
                    }
                }
            }
            else if( m_ParentTask.IsInternetMethod() == true ||
                     m_ParentTask.IsCabledRadioMethod() == true )
            {
                if( GPSInterface.TheReceivers.Application.CheckForInternetConnection(null, false) == false )
                {
                    if( IsCancelled == false )
                    {
                        m_ErrorMessage = SCS900Strings.Err_FailedToConnectToInternet;
                        return false;
                    }
                    else
                    {
                        // don't want any error reported if cancelled.
                        return false;
                    }
                }
                m_ParentTask.m_ConnectedToGPS = true;
            }
            else if( m_ParentTask.IsWiredRadioMethod() == true )
            {
                // Passing the abort event lets a cancel interrupt the wired radio scan instead of
                // waiting for it to finish.
                if( GPSInterface.TheReceivers.ConnectToWiredRadio(m_AbortEvent) == true)
                {
                    m_ParentTask.m_ConnectedToGPS = true;
                    GPSInterface.TheReceivers.SetRadioMode( true, -1 );
                }
                else
                {
                    if( IsCancelled == false )
                    {
                        m_ErrorMessage = SCS900Strings.Err_FailedToFindRadioOnReceiver;
                    }
                    return false;
                }
            }
            else if( m_ParentTask.IsWaasMethod() == true )
            {
                if( GPSInterface.TheReceivers.ConnectWAAS() == true )
                {
                    m_ParentTask.m_ConnectedToGPS = true;
                }
                else
                {
                    if( IsCancelled == false )
                    {
                        m_ErrorMessage = SCS900Strings.Err_FailedToGetSBASSignals;
                        return false;
                    }
                    else
                    {
                        // don't want any error reported if cancelled.
                        return false;
                    }
                }
            }
            else if( m_ParentTask.IsRtxMethod() == true )
            {
                // RTX runs four checks in order: receiver support, firmware, subscription, then
                // ConnectRtx. The first one that fails supplies the error. A pass through all four
                // reaches the success assignment at the end.
                if( GPSInterface.TheReceivers.DoesReceiverSupportRTXAndxFill() == false )
                {
                    if( IsCancelled == false )
                    {
                        m_ErrorMessage = SCS900Strings.Err_ReceiverNotSupportRTX;
                    }
                    return false;
                }
                Version version, otaVersion;
                if( !GPSInterface.TheReceivers.IsCurrentFirmwareGoodForRtx( out version, out otaVersion ) )
                {
                    if( IsCancelled == false )
                    {
                        // The current version can come back null; versionString then stays
                        // NLSmartString.Empty, and the message is built with only the required
                        // version filled in.
                        NLSmartString versionString = NLSmartString.Empty;
                        if( version != null )
                            versionString = NLSmartString.FromFixedText( version.ToString() );

                        m_ErrorMessage = SCS900Strings.Msg_GpsVersionForRtxFormat( 
                            versionString,
                            NLSmartString.FromFixedText( otaVersion.ToString() ) );
                    }
                    return false;
                }
                if( GPSInterface.TheReceivers.DoesReceiverHaveValidRTXSubscription() == false )
                {
                    if( IsCancelled == false )
                    {
                        m_ErrorMessage = SCS900Strings.Err_ReceiverDoesNotHaveValidRTX;
                        return false;
                    }
                    else
                    {
                        // don't want any error reported if cancelled.
                        return false;
                    }
                }
                if( GPSInterface.TheReceivers.ConnectRtx() == false )
                {
                    if( IsCancelled == false )
                    {
                        m_ErrorMessage = SCS900Strings.Err_FailedToEnableRTX;
                        return false;
                    }
                    else
                    {
                        // don't want any error reported if cancelled.
                        return false;
                    }
                }
            }
            else if( m_ParentTask.IsOmnistarMethod() == true )
            {
                // Omnistar checks receiver support first, then connects, then checks the
                // subscription, and sets the success flag only after all three.
                if( GPSInterface.TheReceivers.DoesReceiverSupportOmniSTAR() == false )
                {
                    if( IsCancelled == false )
                    {
                        m_ErrorMessage = SCS900Strings.Err_ReceiverDoesNotSupportOmniSTAR;
                        return false;
                    }
                    else
                    {
                        return false;
                    }
                }
                if( GPSInterface.TheReceivers.ConnectOmnistar() == false )
                {
                    if( IsCancelled == false )
                    {
                        m_ErrorMessage = SCS900Strings.Err_FailedToGetOmniSTARSignals;
                        return false;
                    }
                    else
                    {
                        // don't want any error reported if cancelled.
                        return false;
                    }
                }
                // When the OmniSTAR licence option is installed, no subscription check is made.
                // Otherwise the connect fails only if both the Omnistar and the VBS subscription
                // checks fail.
                if( GPSInterface.TheReceivers.Application.IsOptionInstalled( LicenceOptions.OmniSTAR ) == false )
                {
                    DateTime Start = default(DateTime), End = default(DateTime);
                    if( GPSInterface.TheReceivers.CheckOmnistarSubscription( ref Start, ref End ) == false )
                    {
                        // The VBS satellite id is checked as well.
                        if( GPSInterface.TheReceivers.CheckVBSSubscription( ref Start, ref End ) == false )
                        {
                            // Cancellation is read from the abort event here; OnCancel signals it,
                            // so a cancel still suppresses the error.
                            if (m_AbortEvent.WaitOne(0) == false)
                            {
                                m_ErrorMessage = SCS900Strings.Err_NoValidOmniSTARSubscription;
                                return false;
                            }
                            else
                            {
                                // don't want any error reported if cancelled.
                                return false;
                            }
                        }
                    }
                }
                m_ParentTask.m_ConnectedToGPS = true;
            }
            else if( m_ParentTask.IsWifiMethod() == true )
            {
                // WiFi needs receiver support and, on a Tennisball receiver, firmware that is good
                // enough for WiFi before ConnectToWiFi is tried.
                if ( GPSInterface.TheReceivers.DoesReceiverSupportWifi() == false )
                {
                    if( IsCancelled == false )
                    {
                        m_ErrorMessage = SCS900Strings.Err_Device_DoesNotSupportWLAN;
                        return false;
                    }
                    else
                    {
                        // don't want any error reported if cancelled.
                        return false;
                    }
                }

                if (GPSInterface.TheReceivers.IsCurrentReceiverTennisball())
                {
                    Version version, otaVersion;
                    if (!GPSInterface.TheReceivers.IsCurrentFirmwareGoodForWiFi(out version, out otaVersion))
                    {
                        if (IsCancelled == false)
                        {
                            // Only the required firmware version goes into the message; the
                            // current version returned alongside it is not shown.
                            m_ErrorMessage = SCS900Strings.Err_FirmwareVersionNotGoodFormat( NLSmartString.FromFixedText( otaVersion.ToString() ) );
                            return false;
                        }
                        else
                        {
                            // don't want any error reported if cancelled.
                            return false;
                        }
                    }
                }

                bool radioModuleMissing = false;
                // radioModuleMissing separates a missing module, which leads to the restart wait,
                // from any other failure, which leads to an error.
                if (GPSInterface.TheReceivers.ConnectToWiFi(true, ref radioModuleMissing) == false)
                {
                    if (IsCancelled == true)
                    {
                        return false;
                    }

                    if (radioModuleMissing)
                    {
                        // The WiFi option is installed but the hardware was not detected. The user is asked
                        // to restart the receiver and the wait lasts up to a minute.
                        UpdateWaitMessageBox(SCS900Strings.Wait_NeedToResetReceiver);
                        // Tick counts are unsigned, so the difference stays right when the counter
                        // wraps: a start of 4294967000 and a current value of 500 give 796 ms. The
                        // loop lasts 60000 ms and polls the abort event about once per second, so
                        // a cancel ends it within roughly a second.
                        uint waitStart = NLHelpers.SafeGetTickCount();
                        while (NLHelpers.SafeGetTickCount() - waitStart < 60000)
                        {
                            if (m_AbortEvent.WaitOne(0))
                                return false;

                            Thread.Sleep(1000);
                        }
                        // After the full wait, radio input is turned off and execution continues
                        // to the network scan without an error, so this path can still end in
                        // success.
                        GPSInterface.TheReceivers.TurnOffRadioInput();
                    }
                    else
                    {
                        m_ErrorMessage = SCS900Strings.Err_FailedConnectionToRadio;
                        return false;
                    }
                }
                // Reached after a successful WiFi connect or after the restart wait.
                GPSInterface.TheReceivers.ScanWiFiNetwork();
            }

            // Catches a cancel that arrived while a branch above finished without failing.
            if( IsCancelled == true )
            {
                return false;
            }

            // Identifies the attached radio for internal and wired methods and stores the result
            // for the radio predicates. PacCrest is probed only when the radio is not 900 MHz, so
            // this branch never stores both flags as true.
            if( m_ParentTask.IsInternalRadioMethod() == true ||
                m_ParentTask.IsWiredRadioMethod() == true )
            {
                bool isPacCrestRadio = false;
                bool isIpRadio       = false;
                bool is900MhzRadio   = GPSInterface.TheReceivers.Is900MhzRadio( ref isIpRadio );
                if( is900MhzRadio == false )
                {
                    isPacCrestRadio = GPSInterface.TheReceivers.IsPacCrestRadio();
                }
                SetBoolParamValue( ConnectGPSArgs.LastRadio900Mhz, is900MhzRadio );
                SetBoolParamValue( ConnectGPSArgs.LastRadioPacCrest, isPacCrestRadio );
                SetBoolParamValue( ConnectGPSArgs.LastRadio900IP, isIpRadio );
                if( isIpRadio == true )
                {
                    // The network number is read and stored only for IP radios; the unsigned value
                    // is cast to int for the int parameter.
                    uint radioNetwork = 0;
                    GPSInterface.TheReceivers.GetCurrentRadioNetwork( ref radioNetwork );
                    SetIntParamValue( ConnectGPSArgs.LastRadioNetwork, (int)radioNetwork );
                }
            }
            else if( m_ParentTask.IsBluetoothRadioMethod() == true )
            {
                if( GPSInterface.TheReceivers.DoesReceiverSupportBluetooth() == false )
                {
                    if( IsCancelled == false )
                    {
                        m_ErrorMessage = SCS900Strings.Err_Device_DoesNotSupportBluetoothRadios;
                        return false;
                    }
                    else
                    {
                        // don't want any error reported if cancelled.
                        return false;
                    }
                }

                string idString   = string.Empty;
                string deviceName = string.Empty;
                int btRadioPort   = 0;
                // On a connection the radio details go into the Temp... parameters and radio mode
                // is set. Otherwise only TempConnectedToBtRadio is cleared, and the other Temp
                // values are not touched.
                if( GPSInterface.TheReceivers.ReceiverConnectedToBtRadio( true, ref idString, ref btRadioPort, ref deviceName ) == true )
                {
                    SetBoolParamValue( ConnectGPSArgs.TempConnectedToBtRadio, true );
                    SetIntParamValue( ConnectGPSArgs.TempBtRadioPort, btRadioPort );
                    SetStringParamValue( ConnectGPSArgs.TempBtRadioId, idString );
                    SetStringParamValue( ConnectGPSArgs.TempBtRadioDeviceName, deviceName );
                    GPSInterface.TheReceivers.SetRadioMode( true, 0 );
                }
                else
                {
                    SetBoolParamValue( ConnectGPSArgs.TempConnectedToBtRadio, false );
                }
                // The radio type comes from substrings of the ID, checked even when no radio was
                // found. "900sm" marks an IP radio; "900tm" or "GM10" marks PacCrest and not 900
                // MHz; any other ID is stored as 900 MHz. Example: an ID containing GM10 gives
                // LastRadio900IP false, LastRadio900Mhz false and LastRadioPacCrest true.
                if( idString.IndexOf( "900sm" ) >= 0 )
                    SetBoolParamValue( ConnectGPSArgs.LastRadio900IP, true );
                else
                    SetBoolParamValue( ConnectGPSArgs.LastRadio900IP, false );

                if( idString.IndexOf( "900tm" ) >= 0 || idString.IndexOf( "GM10" ) >= 0 )
                {
                    SetBoolParamValue( ConnectGPSArgs.LastRadio900Mhz, false );
                    SetBoolParamValue( ConnectGPSArgs.LastRadioPacCrest, true );
                }
                else
                {
                    SetBoolParamValue( ConnectGPSArgs.LastRadio900Mhz, true );
                    SetBoolParamValue( ConnectGPSArgs.LastRadioPacCrest, false );
                }
            }
            else
            {
                // Covers every remaining method: Vrs gets its receiver support check, Tccmobile
                // stores the device ID, and the controller radio method needs a controller that
                // has a radio. Any other method passes straight through.
                if( m_ParentTask.IsInternetMethod() == true )
                {
                    if( GPSInterface.TheReceivers.DoesReceiverSupportVRS() == false )
                    {
                        if( IsCancelled == false )
                        {
                            m_ErrorMessage = SCS900Strings.Err_ReceiverDoesNotSupportVrs;
                            return false;
                        }
                        else
                        {
                            // don't want any error reported if cancelled.
                            return false;
                        }
                    }
                }

                if (m_ParentTask.IsCabledRadioMethod() == true)
                {
                    SetStringParamValue(ConnectGPSArgs.LastDeviceId, TccArgs.GetDeviceId( GPSInterface.TheReceivers.Application ) );
                }
                // Controllers that do not support radio for input or output will not be able to be used
                // in remote mode.
                else if (m_ParentTask.IsControllerRadioMethod() == true)
                {
                    // Without a radio on the controller, this method fails with an error.
                    if (GPSInterface.TheReceivers.DoesControllerhaveRadio() == false)
                    {
                        m_ErrorMessage = SCS900Strings.Err_ControllerNoRadio;
                        return false;
                    }
                }
            }
            // Common success point; it also covers methods whose branches never set the flag
            // themselves, such as RTX, WiFi, Bluetooth, special radio and autonomous.
            m_ParentTask.m_ConnectedToGPS = true;

            return true;
        }

        /// <summary>
        /// Always returns true. A failure is reported only through the error box, and a successful
        /// or cancelled run shows nothing.
        /// </summary>
        protected override bool OnFinish()
        {
            if( m_ErrorMessage != null )
                m_ParentTask.ShowErrorMessage( m_ErrorMessage );
            return true;
        }

        /// <summary>
        /// Changes the wait text first, then signals the abort event so the waits inside OnExecute
        /// can stop early.
        /// </summary>
        protected override bool OnCancel()
        {
            UpdateWaitMessageBox( SCS900Strings.Wait_Cancelling );
            m_AbortEvent.Set();
            return true;
        }
    }

    /// <summary>
    /// The pre command does no work; all receiver connection work lives in the post command, which
    /// reads the method stored by OnValidateData.
    /// </summary>
    public GpsCorrectionMethodTask(IWorkflowArgs args)
        : base(args)
    {
        SetPreCommand(new NoOpCommand(this), null);
        SetPostCommand(new ConnectRadioCommand(this));
    }

    /// <summary>
    /// Task Name
    /// </summary>
    public override NLSmartString TaskName
    {
        // When LastCorrectionMethod holds a value, the name shows it; for example, a stored Sbas
        // gives the correction method label formatted with the Sbas display name. With no stored
        // value, a prompt to select a method is shown instead.
        get
        {
            if( ConnectGPSArgs.LastCorrectionMethod.IsValid )
            {
                return SCS900Strings.ValueLabelWithValueFormat( SCS900Strings.Lbl_CorrectionMethod,
                                                                GpsCorrectionTypeNameFormatter.GetDisplayName( (GPSCorrectionTypes)ConnectGPSArgs.LastCorrectionMethod.IntValue ) );
            }
            else
            {
                return SCS900Strings.Lbl_SelectCorrectionMethod;
            }
        }
    }

    /// <summary>
    /// The combo box and the list are created before PopulateCorrectionMethods runs, because it
    /// clears and fills both.
    /// </summary>
    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        m_ComboBoxControl_CorrectionMethod = UIFactory.CreateComboBoxControl();
        m_ComboBoxControl_CorrectionMethod.AutoPopupInTask = true;
        m_CorrectionTypesList              = new List<GpsCorrectionTypeNameFormatter>();

        PopulateCorrectionMethods();

        panel.AddControl(m_ComboBoxControl_CorrectionMethod);

        m_ComboBoxControl_CorrectionMethod.LabelText = SCS900Strings.Lbl_CorrectionMethod;
        m_ComboBoxControl_CorrectionMethod.WidthType = UIControlWidthType.Percent_100;

        return true;
    }

    /// <summary>
    /// Rebuilds the choices on each call. It adds a fixed core list, adds Tccmobile and Vrs only
    /// with the Connectivity module licence, and adds Omnistar only when the receiver supports it
    /// or it is already stored. ControllerRadio is added only for an IsSps985Receiver model with
    /// that option shown. It then reselects the stored method.
    /// </summary>
    protected void PopulateCorrectionMethods()
    {   
        m_ComboBoxControl_CorrectionMethod.RemoveAll();
        m_CorrectionTypesList.Clear();

        bool isLicensedForAG543Module       = GPSInterface.TheReceivers.Application.VerifyLicensedForModule(SCS900AppModules.Connectivity);

        m_CorrectionTypesList.Add(new GpsCorrectionTypeNameFormatter(GPSCorrectionTypes.Autonomous));
        m_CorrectionTypesList.Add(new GpsCorrectionTypeNameFormatter(GPSCorrectionTypes.Internal));
        m_CorrectionTypesList.Add(new GpsCorrectionTypeNameFormatter(GPSCorrectionTypes.Wired));
        m_CorrectionTypesList.Add(new GpsCorrectionTypeNameFormatter(GPSCorrectionTypes.Bluetooth));

        if (isLicensedForAG543Module == true)
        {
            m_CorrectionTypesList.Add(new GpsCorrectionTypeNameFormatter(GPSCorrectionTypes.Tccmobile));
            m_CorrectionTypesList.Add(new GpsCorrectionTypeNameFormatter(GPSCorrectionTypes.Vrs));
        }

        m_CorrectionTypesList.Add(new GpsCorrectionTypeNameFormatter(GPSCorrectionTypes.SpecialRadio));
        m_CorrectionTypesList.Add(new GpsCorrectionTypeNameFormatter(GPSCorrectionTypes.Sbas));

        // A stored Omnistar choice keeps its entry even when the receiver lacks support, so the
        // list still contains the method the user last chose.
        if (GPSInterface.TheReceivers.DoesReceiverSupportOmniSTAR() ||
            ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)GPSCorrectionTypes.Omnistar )
        {
            m_CorrectionTypesList.Add(new GpsCorrectionTypeNameFormatter(GPSCorrectionTypes.Omnistar));
        }

        m_CorrectionTypesList.Add(new GpsCorrectionTypeNameFormatter(GPSCorrectionTypes.RTXandxFill));
        m_CorrectionTypesList.Add(new GpsCorrectionTypeNameFormatter(GPSCorrectionTypes.NetworkRTKiWLAN));
        m_CorrectionTypesList.Add(new GpsCorrectionTypeNameFormatter(GPSCorrectionTypes.Beacon));

        if (IsSps985Receiver() == true &&
            GPSInterface.TheReceivers.ShouldShowControllerRadioOption() == true)
        {
            m_CorrectionTypesList.Add(new GpsCorrectionTypeNameFormatter(GPSCorrectionTypes.ControllerRadio));
        }

        // Items go into the combo box in the list order built above.
        foreach( GpsCorrectionTypeNameFormatter tType in m_CorrectionTypesList )
            m_ComboBoxControl_CorrectionMethod.AddItem( tType );
        
        // Because we stored the correction type as an int in the 
        // same place as the GPSCorrectionType the value cast as
        // a GPSCorrectionType will be the same as the value in ConnectGPSArgs.LastCorrectionMethod.
        m_ComboBoxControl_CorrectionMethod.SelectedItem = new GpsCorrectionTypeNameFormatter((GPSCorrectionTypes)ConnectGPSArgs.LastCorrectionMethod.IntValue);
    }

    /// <summary>
    /// The checks run in order and the first failure returns its message. Only when all checks pass
    /// is the choice written to LastCorrectionMethod, so a rejected choice leaves the previously
    /// stored method in place.
    /// </summary>
    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;

        GpsCorrectionTypeNameFormatter tCorrectionType = (GpsCorrectionTypeNameFormatter)m_ComboBoxControl_CorrectionMethod.SelectedItem;

        // Model guard matching the one in ConnectRadioCommand, but here it applies to any
        // IsSps585Receiver model, with no setup mode or Tennisball check.
        if ((tCorrectionType.Value == GPSCorrectionTypes.Bluetooth &&
             GPSInterface.TheReceivers.Application.IsOptionInstalled(LicenceOptions.S5_Sbas) == false) ||
            tCorrectionType.Value == GPSCorrectionTypes.Wired ||
            tCorrectionType.Value == GPSCorrectionTypes.Internal ||
            tCorrectionType.Value == GPSCorrectionTypes.SpecialRadio ||
            tCorrectionType.Value == GPSCorrectionTypes.Omnistar)
        {
            if (IsSps585Receiver() == true)
            {
                errorMsg = SCS900Strings.Err_Device_DoesNotSupportThisOption;
                return false;
            }
        }

        // RTX is refused unless the projection engine reports a calibrated site.
        if (tCorrectionType.Value == GPSCorrectionTypes.RTXandxFill &&
            GPSInterface.TheReceivers.GetProjectionEngine().IsCalibrated() == false)
        {
            errorMsg = SCS900Strings.Err_OptionNeedsCalibratedSite;
            return false;
        }

        // Wired is refused unless the receiver supports cabled radios.
        if (tCorrectionType.Value == GPSCorrectionTypes.Wired)
        {
            if(GPSInterface.TheReceivers.DoesReceiverSupportCabledRadios() == false)
            {
                errorMsg = SCS900Strings.Err_NoSupportForCabledGpsRadios;
                return false;
            }
        }

        // The enum is stored as its int value; ConnectRadioCommand and the predicates compare
        // against that int.
        SetIntParamValue(ConnectGPSArgs.LastCorrectionMethod, (int)tCorrectionType.Value);
        return true;
    }

    protected override bool OnAction()
    {
        // The task succeeds only after ConnectRadioCommand has set the flag.
        return m_ConnectedToGPS;
    }

    /// <summary>
    /// true if the receiver selected is SPS985
    /// </summary>
    public bool IsSps985Receiver()
    {
        return ConnectGPSArgs.LastReceiverIsSPS985();
    }

    /// <summary>
    /// true if the receiver selected is SPS585
    /// </summary>
    public bool IsSps585Receiver()
    {
        return ConnectGPSArgs.LastReceiverIsSPS585();
    }

    /// <summary>
    /// true if the user wants to connect to the internal radio
    /// </summary>
    public bool IsInternalRadioMethod()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)ConnectGPSArgs.SetupModes.REMOTE 
            && ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)GPSCorrectionTypes.Internal;
    }

    /// <summary>
    /// true if the user wants to connect to a wired radio
    /// </summary>
    public bool IsWiredRadioMethod()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)ConnectGPSArgs.SetupModes.REMOTE
            && ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)GPSCorrectionTypes.Wired;
    }

    /// <summary>
    /// true if the user wants to connect to a Bluetooth radio
    /// </summary>
    public bool IsBluetoothRadioMethod()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)ConnectGPSArgs.SetupModes.REMOTE
            && ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)GPSCorrectionTypes.Bluetooth;
    }

    /// <summary>
    /// true if the TCC mobile correction method is selected
    /// </summary>
    public bool IsCabledRadioMethod()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)ConnectGPSArgs.SetupModes.REMOTE
            && ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)GPSCorrectionTypes.Tccmobile;
    }

    /// <summary>
    /// true if the VRS (internet) correction method is selected
    /// </summary>
    public bool IsInternetMethod()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)ConnectGPSArgs.SetupModes.REMOTE
            && ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)GPSCorrectionTypes.Vrs;
    }

    /// <summary>
    /// true if the special radio correction method is selected
    /// </summary>
    public bool IsSpecialRadioMethod()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)ConnectGPSArgs.SetupModes.REMOTE
            && ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)GPSCorrectionTypes.SpecialRadio;
    }

    /// <summary>
    /// true if the SBAS correction method is selected
    /// </summary>
    public bool IsWaasMethod()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)ConnectGPSArgs.SetupModes.REMOTE
            && ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)GPSCorrectionTypes.Sbas;
    }

    /// <summary>
    /// true if the Omnistar correction method is selected
    /// </summary>
    public bool IsOmnistarMethod()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)ConnectGPSArgs.SetupModes.REMOTE
            && ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)GPSCorrectionTypes.Omnistar;
    }

    /// <summary>
    /// true if the WiFi correction method is selected
    /// </summary>
    public bool IsWifiMethod()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)ConnectGPSArgs.SetupModes.REMOTE
            && ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)GPSCorrectionTypes.NetworkRTKiWLAN;
    }

    /// <summary>
    /// true if the RTX correction method is selected
    /// </summary>
    public bool IsRtxMethod()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)ConnectGPSArgs.SetupModes.REMOTE
              && ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)GPSCorrectionTypes.RTXandxFill;
    }

    /// <summary>
    /// true if the controller radio correction method is selected
    /// </summary>
    public bool IsControllerRadioMethod()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)ConnectGPSArgs.SetupModes.REMOTE
            && ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)GPSCorrectionTypes.ControllerRadio;
    }

    /// <summary>
    /// Beacon method in remote mode combined with the external antenna check; the four Nine...
    /// variants differ only in the antenna predicate they add.
    /// </summary>
    public bool IsNineWithExternalAntenna()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)ConnectGPSArgs.SetupModes.REMOTE
            && ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)GPSCorrectionTypes.Beacon
            && IsExternalAntennaEnabled();
    }

    /// <summary>
    /// Beacon method with no external antenna on an IsSps985Receiver model.
    /// </summary>
    public bool IsNineWithSps985Antenna()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)ConnectGPSArgs.SetupModes.REMOTE
            && ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)GPSCorrectionTypes.Beacon
            && IsSps985WithoutExternalAntenna();
    }

    /// <summary>
    /// Beacon method with no external antenna on a receiver that is neither model.
    /// </summary>
    public bool IsNineWithSpsNon585Antenna()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)ConnectGPSArgs.SetupModes.REMOTE
            && ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)GPSCorrectionTypes.Beacon
            && IsSpsNon585WithoutExternalAntenna();
    }

    /// <summary>
    /// Beacon method with no external antenna on an IsSps585Receiver model.
    /// </summary>
    public bool IsNineWithSps585Antenna()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)ConnectGPSArgs.SetupModes.REMOTE
            && ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)GPSCorrectionTypes.Beacon
            && IsSps585WithoutExternalAntenna();
    }

    /// <summary>
    /// true if the user is using an external antenna
    /// </summary>
    public bool IsExternalAntennaEnabled()
    {
        // Reads the antenna value stored at the start of ConnectRadioCommand.OnExecute, so it
        // reflects the last connect run.
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)ConnectGPSArgs.SetupModes.REMOTE
            && ConnectGPSArgs.LastIsExternalAntenna.BoolValue;
    }

    /// <summary>
    /// true if no external antenna is used and the receiver is an SPS985
    /// </summary>
    public bool IsSps985WithoutExternalAntenna()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)ConnectGPSArgs.SetupModes.REMOTE
               && (ConnectGPSArgs.LastIsExternalAntenna.BoolValue == false && IsSps985Receiver());
    }

    /// <summary>
    /// true if no external antenna is used and the receiver is neither an SPS985 nor an SPS585
    /// </summary>
    public bool IsSpsNon585WithoutExternalAntenna()
    {
        // A receiver for which neither model check is true falls here.
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)ConnectGPSArgs.SetupModes.REMOTE
               && (ConnectGPSArgs.LastIsExternalAntenna.BoolValue == false && IsSps985Receiver() == false && IsSps585Receiver() == false);
    }

    /// <summary>
    /// true if no external antenna is used and the receiver is an SPS585
    /// </summary>
    public bool IsSps585WithoutExternalAntenna()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)ConnectGPSArgs.SetupModes.REMOTE
               && (ConnectGPSArgs.LastIsExternalAntenna.BoolValue == false && IsSps585Receiver());
    }

    /// <summary>
    /// true if a wired 900mhz IP radio is selected
    /// </summary>
    public bool Is900MhzIpRadio()
    {
        // Reads the flags written by the radio identification in ConnectRadioCommand. Bluetooth
        // writes the same flags, but this predicate accepts only the wired method.
        if (ConnectGPSArgs.LastSetupMode.IntValue == (int)ConnectGPSArgs.SetupModes.REMOTE
            && ConnectGPSArgs.LastCorrectionMethod.IsValid
            && IsWiredRadioMethod()
            && ConnectGPSArgs.LastRadio900Mhz.BoolValue)
        {
            return ConnectGPSArgs.LastRadio900IP.BoolValue;
        }
        return false;
    }

    /// <summary>
    /// true if an internal or wired 900mhz radio that is not an IP radio is selected
    /// </summary>
    public bool IsNot900MhzIpRadio()
    {
        // Example: an internal radio identified as 900 MHz but not IP gives true, and a wired 900
        // MHz IP radio gives false.
        if (ConnectGPSArgs.LastSetupMode.IntValue == (int)ConnectGPSArgs.SetupModes.REMOTE
            && ConnectGPSArgs.LastCorrectionMethod.IsValid
            && (IsInternalRadioMethod() || IsWiredRadioMethod())
            && ConnectGPSArgs.LastRadio900Mhz.BoolValue)
        {
            return !ConnectGPSArgs.LastRadio900IP.BoolValue;
        }
        return false;
    }

    /// <summary>
    /// true if an internal or wired radio that is neither 900mhz nor Pac Crest is selected
    /// </summary>
    public bool IsNotPacCrestRadio()
    {
        // Example: an internal radio identified as neither 900 MHz nor PacCrest gives true. A 900
        // MHz radio fails the condition, so false is returned before LastRadioPacCrest is read.
        if (ConnectGPSArgs.LastSetupMode.IntValue == (int)ConnectGPSArgs.SetupModes.REMOTE
            && ConnectGPSArgs.LastCorrectionMethod.IsValid
            && (IsInternalRadioMethod() || IsWiredRadioMethod())
            && ConnectGPSArgs.LastRadio900Mhz.BoolValue == false)
        {
            return !ConnectGPSArgs.LastRadioPacCrest.BoolValue;
        }
        return false;
    }

    /// <summary>
    /// true if a wired Pac Crest radio is selected
    /// </summary>
    public bool IsPacCrestRadio()
    {
        // Only the wired method counts here; an internal radio stored as PacCrest still gives
        // false.
        if (ConnectGPSArgs.LastSetupMode.IntValue == (int)ConnectGPSArgs.SetupModes.REMOTE
            && ConnectGPSArgs.LastCorrectionMethod.IsValid 
            && IsWiredRadioMethod())
        {
            return ConnectGPSArgs.LastRadioPacCrest.BoolValue;
        }
        return false;
    }

    /// <summary>
    /// true if the user selected RTX or Omnistar
    /// </summary>
    public bool IsRtxOrOmnistarMethod()
    {
        // True for either of the two methods; each one already requires remote mode.
        return IsRtxMethod() || IsOmnistarMethod();
    }

    public bool IsFourteenMethod()
    {
        // Autonomous method in remote mode.
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)ConnectGPSArgs.SetupModes.REMOTE
            && ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)GPSCorrectionTypes.Autonomous;
    }

    /// <summary>
    /// Each line pairs one method with one antenna predicate. External antenna plus the three
    /// Without...Antenna predicates cover every remote case, so at least one of the four variants
    /// is true whenever its method is selected.
    /// </summary>
    public bool IsWaasWithExternalAntenna() { return IsWaasMethod() && IsExternalAntennaEnabled(); }
    public bool IsWaasWithSps985Antenna() { return IsWaasMethod() && IsSps985WithoutExternalAntenna(); }
    public bool IsWaasWithSpsNon585Antenna() { return IsWaasMethod() && IsSpsNon585WithoutExternalAntenna(); }
    public bool IsWaasWithSps585Antenna() { return IsWaasMethod() && IsSps585WithoutExternalAntenna(); }

    /// <summary>
    /// Same four antenna variants as above, applied to the Omnistar method.
    /// </summary>
    public bool IsOmnistarWithExternalAntenna() { return IsOmnistarMethod() && IsExternalAntennaEnabled(); }
    public bool IsOmnistarWithSps985Antenna() { return IsOmnistarMethod() && IsSps985WithoutExternalAntenna(); }
    public bool IsOmnistarWithSpsNon585Antenna() { return IsOmnistarMethod() && IsSpsNon585WithoutExternalAntenna(); }
    public bool IsOmnistarWithSps585Antenna() { return IsOmnistarMethod() && IsSps585WithoutExternalAntenna(); }

    /// <summary>
    /// Same four antenna variants, applied to the RTX method.
    /// </summary>
    public bool IsRtxWithExternalAntenna() { return IsRtxMethod() && IsExternalAntennaEnabled(); }
    public bool IsRtxWithSps985Antenna() { return IsRtxMethod() && IsSps985WithoutExternalAntenna(); }
    public bool IsRtxWithSpsNon585Antenna() { return IsRtxMethod() && IsSpsNon585WithoutExternalAntenna(); }
    public bool IsRtxWithSps585Antenna() { return IsRtxMethod() && IsSps585WithoutExternalAntenna(); }
}
