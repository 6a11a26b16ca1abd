/*
 * Offers a choice of GPS correction types (none or WiFi) and connects the receiver's matching
 * correction source. OnValidateData writes the chosen type to ConnectGPSArgs.LastCorrectionType.
 * ConnectRadioCommand, the post command, then reads that value through the task's predicates and
 * connects either the internal radio or WiFi. On success it sets m_correctionConnected, which is
 * what OnAction returns. The predicates read shared ConnectGPSArgs values such as setup mode,
 * antenna and radio flags, and the command writes several of these back. Errors raised during
 * OnExecute are kept in a field and shown only in OnFinish.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Resources;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Position;

#pragma warning disable 1591

/// <summary>
/// Workflow panel task - Show a list of correction types and connect the selected correction source.
/// </summary>
class GpsConnectTask : WorkflowPanelTask
{
    private IGCComboBoxControl m_correctionTypeComboBox;
    private List<GpsCorrectionTypeNameFormatter> m_allCorrectionTypes;
    /// <summary>
    /// Starts false and is set true only by ConnectRadioCommand after a successful connection path;
    /// OnAction reports it.
    /// </summary>
    private bool m_correctionConnected;
    public override NLSmartString TaskName
    {
        get
        {
            // Reads LastCorrectionMethod, not LastCorrectionType. When it holds a value the title
            // shows that method's display name, otherwise a prompt to select one.
            if ( ConnectGPSArgs.LastCorrectionMethod.IsValid ) return SCS900Strings.ValueLabelWithValueFormat( SCS900Strings.Lbl_CorrectionMethod , GpsCorrectionTypeNameFormatter.GetDisplayName( (GPSCorrectionTypes)ConnectGPSArgs.LastCorrectionMethod.IntValue ) ) ;
            else return SCS900Strings.Lbl_SelectCorrectionMethod ;
        }
    }

    public GpsConnectTask(IWorkflowArgs args)
        : base( args )
    {
    	SetActionButtonText(SCS900Strings.Btn_Select);
        // The connection work lives in this command rather than in OnAction, which only returns
        // the flag the command sets.
        SetPostCommand( new ConnectRadioCommand( this ) ) ;
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        m_correctionTypeComboBox = UIFactory.CreateComboBoxControl();
        m_correctionTypeComboBox.AutoPopupInTask = true;
        m_correctionTypeComboBox.WidthType = UIControlWidthType.WIDER_THAN_DEFAULT;
        m_correctionTypeComboBox.LabelText = SCS900Strings.Lbl_CorrectionType;
        panel.AddControl(m_correctionTypeComboBox);

        m_allCorrectionTypes = new List<GpsCorrectionTypeNameFormatter>();
        // The list must exist before this call, because PopulateCorrectionTypes clears it and
        // refills it.
        PopulateCorrectionTypes();

        return true;
    }

    protected void PopulateCorrectionTypes()
    {
        // Clearing both the control and the list first lets the method run again without
        // duplicating entries.
        m_correctionTypeComboBox.RemoveAll() ;

        m_allCorrectionTypes.Clear();
        m_allCorrectionTypes.Add(new GpsCorrectionTypeNameFormatter(GPSCorrectionTypes.GPS_None));
        m_allCorrectionTypes.Add(new GpsCorrectionTypeNameFormatter(GPSCorrectionTypes.GPS_WiFi));

        foreach (GpsCorrectionTypeNameFormatter p in m_allCorrectionTypes)
        {
            m_correctionTypeComboBox.AddItem(p);
        }
        // Preselects the last stored type with a new formatter built from its int value, not with
        // one of the list instances added above.
        m_correctionTypeComboBox.SelectedItem = new GpsCorrectionTypeNameFormatter((GPSCorrectionTypes)ConnectGPSArgs.LastCorrectionType.IntValue);
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;
        // The selected formatter's Value is stored as an int; the command's UsesNoCorrection and
        // UsesWifiCorrection checks read this stored value, not the combo box.
        GpsCorrectionTypeNameFormatter pa = (GpsCorrectionTypeNameFormatter)m_correctionTypeComboBox.SelectedItem;
        SetIntParamValue( ConnectGPSArgs.LastCorrectionType , (int)pa.Value);
        return true;
    }

    protected override bool OnAction()
    {
        return m_correctionConnected;
    }

    #region ---------- Correction Manager ---------

    public bool IsSps985Receiver()
    {
        return ConnectGPSArgs.LastReceiverIsSPS985();
    }

    public bool IsSps585Receiver()
    {
        return ConnectGPSArgs.LastReceiverIsSPS585();
    }

    /// <summary>
    /// In this code, "no correction" in rover mode is the case that ConnectRadioCommand handles by
    /// connecting the internal radio.
    /// </summary>
    public bool UsesNoCorrection()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Rover
            && ConnectGPSArgs.LastCorrectionType.IntValue == (int)GPSCorrectionTypes.GPS_None;
    }

    public bool UsesWifiCorrection()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Rover
            && ConnectGPSArgs.LastCorrectionType.IntValue == (int)GPSCorrectionTypes.GPS_WiFi;
    }

    public bool HasExternalAntenna()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Rover
            && ConnectGPSArgs.LastIsExternalAntenna.BoolValue;
    }

    /// <summary>
    /// True only for a rover without an external antenna whose last receiver is an SPS985.
    /// </summary>
    public bool IsExternalAntennaSetup()
    {
        if ( ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Rover )
        {
            if ( !ConnectGPSArgs.LastIsExternalAntenna.BoolValue )
            {
                return IsSps985Receiver() ;
            }
        }
        return false ;
    }

    /// <summary>
    /// Rover, no external antenna, and a receiver that is neither SPS985 nor SPS585. For example,
    /// an SPS585 gives false, and a receiver of any other model gives true.
    /// </summary>
    public bool NeedsRadioReset()
    {
        if ( ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Rover )
        {
            if ( !ConnectGPSArgs.LastIsExternalAntenna.BoolValue )
            {
                if ( IsSps985Receiver() ) return false ;
                else return !IsSps585Receiver() ;
            }
        }
        return false ;
    }

    public bool IsExternalSps585Setup()
    {
        if ( ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Rover )
        {
            if ( !ConnectGPSArgs.LastIsExternalAntenna.BoolValue )
            {
                return IsSps585Receiver() ;
            }
        }
        return false ;
    }

    /// <summary>
    /// Needs rover mode, a valid correction type that is GPS_None, and the 900 MHz flag without the
    /// IP flag; ConnectRadioCommand writes these flags after connecting.
    /// </summary>
    public bool CanUseRadio900()
    {
        if ( ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Rover
            && ConnectGPSArgs.LastCorrectionType.IsValid && UsesNoCorrection() )
        {
            if ( ConnectGPSArgs.LastRadio900Mhz.BoolValue )
            {
                return !ConnectGPSArgs.LastRadio900IP.BoolValue ;
            }
        }
        return false ;
    }

    /// <summary>
    /// Returns true only when the radio was flagged neither as 900 MHz nor as PacCrest, under the
    /// same rover and GPS_None conditions.
    /// </summary>
    public bool CanUsePacCrest()
    {
        if ( ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Rover
            && ConnectGPSArgs.LastCorrectionType.IsValid && UsesNoCorrection() )
        {
            if ( !ConnectGPSArgs.LastRadio900Mhz.BoolValue )
            {
                return !ConnectGPSArgs.LastRadioPacCrest.BoolValue ;
            }
        }
        return false ;
    }

    #endregion

    /// <summary>
    /// Every hook returns true without doing any work, so running it completes at once, and it
    /// allows cancelling.
    /// </summary>
    private class NoOpCommand : AsynchronousCommand
    {
        public override bool IsCancelEnabled
        {
            get { return true; }
        }

        public NoOpCommand(GpsCorrectionMethodTask panelTask)
            : base( panelTask )
        {
        }

        protected override bool OnStart()
        {
            return true;
        }

        protected override bool OnExecute()
        {
            return true ;
        }

        protected override bool OnFinish()
        {
            return true;
        }

        protected override bool OnCancel()
        {
            return true;
        }
    }

    private class ConnectRadioCommand : AsynchronousCommand
    {
        private GpsConnectTask m_task;
        /// <summary>
        /// Reset in OnStart and set in OnCancel; polled only during the receiver-reset wait in the
        /// WiFi path.
        /// </summary>
        private NLManualResetEvent m_cancelEvent;
        /// <summary>
        /// Cleared at the start of OnExecute; when a path fails it holds the message that OnFinish
        /// shows.
        /// </summary>
        private NLSmartString m_errorMessage;

        public override bool IsCancelEnabled
        {
            get { return true; }
        }

        public ConnectRadioCommand(GpsConnectTask panelTask)
            : base( panelTask )
        {
            m_task = panelTask ;
            m_cancelEvent = new NLManualResetEvent(false) ;
        }

        protected override bool OnStart()
        {
            if ( m_task.UsesNoCorrection() )
            {
                UpdateWaitMessageBox(SCS900Strings.Wait_ConnectingInternalRadio);
            }
            m_cancelEvent.Reset();
            return true;
        }

        protected override bool OnExecute()
        {
            m_errorMessage = null ;
            // Refreshes the antenna flag from the receiver before any predicate that reads
            // LastIsExternalAntenna is used.
            SetBoolParamValue( ConnectGPSArgs.LastIsExternalAntenna , GPSInterface.TheReceivers.ReceiverNeedsExternalAntenna() ) ;
            GPSInterface.TheReceivers.TurnOffUnusedDevices( (GPSCorrectionTypes)ConnectGPSArgs.LastCorrectionType.IntValue , true ) ;
            // Checked after each slow receiver call so a cancelled run stops before connecting.
            if ( IsCancelled ) return false ;

            // An SPS585 that is a tennisball receiver cannot use the no-correction radio path, so
            // it fails with an unsupported-option message before any connection attempt.
            if ( m_task.IsSps585Receiver() && GPSInterface.TheReceivers.IsCurrentReceiverTennisball() && m_task.UsesNoCorrection() )
            {
                m_errorMessage = SCS900Strings.Err_Device_DoesNotSupportThisOption ;
                return false ;
            }

            if ( m_task.UsesNoCorrection() )
            {
                if ( GPSInterface.TheReceivers.ConnectToInternalRadio() )
                {
                    GPSInterface.TheReceivers.SetRadioMode( true , -1 ) ;
                    m_task.m_correctionConnected = true ;
                }
                else
                {
                    // A cancelled run returns without setting a message, so OnFinish shows no
                    // error for it.
                    if ( IsCancelled ) return false ;
                    m_errorMessage = SCS900Strings.Err_FailedConnectionToRadio ;
                    return false ;
                }
            }
            else if ( m_task.UsesWifiCorrection() )
            {
                if ( !GPSInterface.TheReceivers.DoesReceiverSupportWifi() )
                {
                    if ( IsCancelled ) return false ;
                    m_errorMessage = SCS900Strings.Err_Device_DoesNotSupportWLAN ;
                    return false ;
                }
                if ( GPSInterface.TheReceivers.IsCurrentReceiverTennisball() )
                {
                    Version currentVersion ;
                    Version requiredVersion ;
                    // The firmware check applies only to tennisball receivers, and the message
                    // includes the required version returned by the call.
                    if ( !GPSInterface.TheReceivers.IsCurrentFirmwareGoodForWiFi( out currentVersion , out requiredVersion ) )
                    {
                        if ( IsCancelled ) return false ;
                        m_errorMessage = SCS900Strings.Err_FirmwareVersionNotGoodFormat( NLSmartString.FromFixedText( requiredVersion.ToString() ) ) ;
                        return false ;
                    }
                }
                bool needReset = false ;
                // On failure the call may set needReset. Only then does the code wait and turn off
                // radio input; a failure without it ends the command with an error.
                if ( !GPSInterface.TheReceivers.ConnectToWiFi( true , ref needReset ) )
                {
                    if ( IsCancelled ) return false ;
                    if ( needReset )
                    {
                        UpdateWaitMessageBox( SCS900Strings.Wait_NeedToResetReceiver ) ;
                        // Waits up to 60000 ms and checks for cancellation about once a second.
                        // The unsigned subtraction stays correct across a tick wraparound: with
                        // start 4294967000 and now 300, the difference is 596.
                        uint start = NLHelpers.SafeGetTickCount() ;
                        while ( NLHelpers.SafeGetTickCount() - start < 60000u )
                        {
                            if ( m_cancelEvent.WaitOne( 0 ) ) return false ;
                            Thread.Sleep( 1000 ) ;
                        }
                        // After the wait, radio input is turned off and the flow goes on to the
                        // WiFi scan rather than failing.
                        GPSInterface.TheReceivers.TurnOffRadioInput() ;
                    }
                    else
                    {
                        m_errorMessage = SCS900Strings.Err_FailedConnectionToRadio ;
                        return false ;
                    }
                }
                // Reached after a successful WiFi connect or after the reset wait.
                GPSInterface.TheReceivers.ScanWiFiNetwork() ;
            }

            if ( IsCancelled ) return false ;

            if ( m_task.UsesNoCorrection() )
            {
                bool isPacCrest = false ;
                bool is900MhzIP = false ;
                // The PacCrest probe runs only when the radio is not 900 MHz. All three flags are
                // stored, so CanUseRadio900 and CanUsePacCrest see the latest detection.
                bool is900Mhz = GPSInterface.TheReceivers.Is900MhzRadio( ref is900MhzIP ) ;
                if ( !is900Mhz )
                {
                    isPacCrest = GPSInterface.TheReceivers.IsPacCrestRadio() ;
                }
                SetBoolParamValue( ConnectGPSArgs.LastRadio900Mhz , is900Mhz ) ;
                SetBoolParamValue( ConnectGPSArgs.LastRadioPacCrest , isPacCrest ) ;
                SetBoolParamValue( ConnectGPSArgs.LastRadio900IP , is900MhzIP ) ;
                if ( is900MhzIP )
                {
                    // Starts at 0, so 0 is stored if the call does not set it; the call's return
                    // value is not checked.
                    uint network = 0 ;
                    GPSInterface.TheReceivers.GetCurrentRadioNetwork( ref network ) ;
                    SetIntParamValue( ConnectGPSArgs.LastRadioNetwork , (int)network ) ;
                }
            }

            // Also reached on the WiFi path, so both correction types mark the task connected
            // here.
            m_task.m_correctionConnected = true ;
            return true ;
        }

        protected override bool OnFinish()
        {
            // OnFinish returns true whether or not an error was shown.
            if ( m_errorMessage != null )
            {
                m_task.ShowErrorMessage( m_errorMessage ) ;
            }
            return true;
        }

        protected override bool OnCancel()
        {
            UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling) ;
            // Setting the event ends the 60-second reset wait within about a second, since the
            // loop checks it between one-second sleeps.
            m_cancelEvent.Set();
            return true;
        }
    }
}
