using System.Collections.Generic;
using Brimeto.TELMELIX.UI;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework.WorkflowArgs;

/// <summary>
/// 3rd Party Setting Tasks below
/// </summary>

internal class RadioComPortTask : WorkflowPanelTask
{
    private IGCComboBoxControl _RadioComPort = null;
    private NLManualResetEvent _evtOperationComplete = new NLManualResetEvent(false);
    private List<int> _availablePorts = new List<int>();

    public override NLSmartString TaskName
    {
        get
        {
            // The title shows the port saved for the current setup mode. Mode 0 uses the base
            // radio port; all other modes use LastRadioPort.
            if (ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base)
            {
                return GetDefaultSettingTaskName(SCS900Strings.Lbl_RadioCOMPort, ConnectGPSArgs.LastBaseRadioPort);
            }
			else
			{	
                return GetDefaultSettingTaskName(SCS900Strings.Lbl_RadioCOMPort, ConnectGPSArgs.LastRadioPort);
            }
        }
    }

    /// <summary>
    /// Create the UI elements for the radio COM port
    /// </summary>
    /// <param name="panel">The Parent panel for the task.</param>
    /// <param name="UIFactory">The UI Factory to use when creating the UI elements.</param>
    /// <returns>Success or Failure</returns>
    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        _RadioComPort = UIFactory.CreateComboBoxControl();
        _RadioComPort.LabelText = SCS900Strings.Lbl_RadioCOMPort;
        _RadioComPort.WidthType = UIControlWidthType.SimpleDropDown;        // we want this to be an edit box control
        _RadioComPort.AutoPopupInTask = true;

        panel.AddControl(_RadioComPort);

        // Populate the port list
        refreshAvailablePorts();

        return true;
    }

    /// <summary>
    /// Refresh the port selection list
    /// </summary>
    private void refreshAvailablePorts()
    {
        _RadioComPort.RemoveAll();
        foreach (int port in _availablePorts)
        {
            // Port 44 from the scan is never listed as itself; it is shown as port 1. Because of
            // this, port 1 can appear twice if the scan also returns port 1.
            if (port == 44)
                _RadioComPort.AddItem(1);
            else
                _RadioComPort.AddItem(port);
        }
        bool bSimulatedGPS = GPSInterface.TheReceivers.IsFakeGPS;
        // The fallbacks below apply only when the scan returned no ports. A non-empty scan result
        // always replaces the simulated and last-used entries.
        if (_availablePorts.Count == 0)
        {
            // In demo mode, ports 1 and 2 are offered so the step can still be completed without
            // hardware.
            if (bSimulatedGPS)
            {
                _RadioComPort.AddItem(1);
                _RadioComPort.AddItem(2);
            }
            else
            {
                // Setup mode 1 reads and writes LastRadioPort and mode 0 uses LastBaseRadioPort,
                // which matches OnValidateData. Any other mode with an empty scan leaves the list
                // empty, and validation then fails on the null selection.
                if (ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Rover)
                {
                    if (ConnectGPSArgs.LastRadioPort.IsValid)
                        _RadioComPort.AddItem(ConnectGPSArgs.LastRadioPort.Value);
                }
                else if (ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base)
                {
                    if (ConnectGPSArgs.LastBaseRadioPort.IsValid)
                        _RadioComPort.AddItem(ConnectGPSArgs.LastBaseRadioPort.Value);
                }
            }
        }
    }

    /// <summary>
    /// Task is asking to do data validation.
    /// </summary>
    /// <param name="errorMsg">The error message to use if the data 
    /// is invalid, or none if the data is valid.</param>
    /// <returns>True if data is valid, false otherwise.</returns>
    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;

        if (_RadioComPort.SelectedItem == null)
        {
            errorMsg = SCS900Strings.Err_SelectAnItem;
            return false;
        }
        // Update the arg              
        if (ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Rover)
        {
            // The stored value is the displayed item, so a scanned port 44 is saved as 1.
            SetParamValue(ConnectGPSArgs.LastRadioPort, _RadioComPort.SelectedItem.ToSmartString());                
        }
        else
        {
            SetParamValue(ConnectGPSArgs.LastBaseRadioPort, _RadioComPort.SelectedItem.ToSmartString());
        }
        return true;
    }

    /// <summary>
    /// Do the task action.
    /// </summary>
    /// <returns>True on success, false on failure.</returns>
    protected override bool OnAction()
    {
        return true;
    }

    private class FindRadiosCommand : AsynchronousCommand
    {
        private NLManualResetEvent _evtOperationComplete = new NLManualResetEvent(false);
        private RadioComPortTask _thisTask;

        public override bool IsCancelEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="thisTask"></param>
        public FindRadiosCommand(RadioComPortTask thisTask)
            :base(thisTask)
        {
            _thisTask = thisTask;
        }

        /// <summary>
        /// Called to start the operation.
        /// </summary>
        /// <returns></returns>
        protected override bool OnStart()
        {
            _evtOperationComplete.Reset();
            UpdateWaitMessageBox(SCS900Strings.Wait_Finding3rdPartyRadios);              
            return true;
        }

        /// <summary>
        /// Called to do the work of the command.
        /// </summary>
        /// <returns></returns>
        protected override bool OnExecute()
        {
            // The port list is filled in place through ref on the owning task's field.
            // refreshAvailablePorts reads that field once this command finishes, because the
            // constructor registers it as the post-step.
            if(!GPSInterface.TheReceivers.GetRadioPorts(ref _thisTask._availablePorts))
                return false;

            // A cancel that arrives after the scan has succeeded still reports failure. This keeps
            // OnFinish from treating a cancelled run as complete.
            if (IsCancelled)
                return false;
            
            return true;
        }

        /// <summary>
        /// Called when the operation is complete.
        /// </summary>
        /// <returns>False if cancelled, true otherwise.</returns>
        protected override bool OnFinish()
        {
            if (!IsCancelled)
            {
                // A failed scan only shows an error and still returns true, so the step goes on
                // with the fallback port list.
                if (!IsSuccess)
                {
                    ShowErrorMessage(SCS900Strings.Err_FailedGettingAvailComPorts);
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        protected override bool OnCancel()
        {
            UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
            // This releases anything waiting on the completion event once the user cancels.
            _evtOperationComplete.Set();

            return true;
        }
    }

    #region RadioComPortTask Constructors

    /// <summary>
    /// Create a new instance of the task.
    /// </summary>
    /// <param name="iArgs">The workflow args to use with this task.</param>
    public RadioComPortTask(IWorkflowArgs iArgs)
        : base(iArgs)
    {
        // The port search runs before the panel is shown, and refreshAvailablePorts is called
        // afterwards to rebuild the list from its result.
        SetPreCommand(new FindRadiosCommand(this), refreshAvailablePorts);    
        
    }

    #endregion RadioComPortTask Constructors
    
}

internal class RadioBaudRateTask : WorkflowPanelTask
{
    private IGCComboBoxControl _comboReceiverToRadioBaudRate = null;
    private IGCComboBoxControl _comboOverAirBaudRate = null;
    private NLManualResetEvent _evtOperationComplete = new NLManualResetEvent(false);

    public override NLSmartString TaskName
    {
        get
        {
            if (ConnectGPSArgs.LastRadioBaudRate.IsValid)
            {
                return SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_ReceiverToRadioBaudRate, ConnectGPSArgs.LastRadioBaudRate.Value);
            }
            else
            {
                return SCS900Strings.Task_RadioBaudRateOption;
            }
        }
    }

    /// <summary>
    /// Create the UI elements for the radio baud rates
    /// </summary>
    /// <param name="panel">The Parent panel for the task.</param>
    /// <param name="UIFactory">The UI Factory to use when creating the UI elements.</param>
    /// <returns>Success or Failure</returns>
    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        _comboReceiverToRadioBaudRate = UIFactory.CreateComboBoxControl();
        _comboReceiverToRadioBaudRate.WidthType = UIControlWidthType.SimpleDropDown;    // we want this to be an edit box control
        _comboReceiverToRadioBaudRate.LabelText = SCS900Strings.Lbl_ReceiverToRadioBaudRate;
        // The list goes from highest to lowest rate, so with no saved value, index 0 defaults to
        // 38400.
        _comboReceiverToRadioBaudRate.AddItem(38400);
        _comboReceiverToRadioBaudRate.AddItem(19200);
        _comboReceiverToRadioBaudRate.AddItem(9600);
        _comboReceiverToRadioBaudRate.AddItem(4800);
        _comboReceiverToRadioBaudRate.AddItem(2400);

        // A saved rate that is not among the items above may leave nothing selected, depending on
        // how the control handles SelectedItem.
        if (ConnectGPSArgs.LastRadioBaudRate.IsValid)
            _comboReceiverToRadioBaudRate.SelectedItem = ConnectGPSArgs.LastRadioBaudRate.Value;
        else
            _comboReceiverToRadioBaudRate.SelectedIndex = 0;
        _comboReceiverToRadioBaudRate.AutoPopupInTask = true;

        panel.AddControl(_comboReceiverToRadioBaudRate);

        // The over-air combo exists only when the correction method is 1. The same check must
        // guard every use of _comboOverAirBaudRate, or it will be null.
        if (ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)ReceiverSetupParameters.ReceiverCorrectionOptions.SerialCable)
        {
            _comboOverAirBaudRate = UIFactory.CreateComboBoxControl();
            _comboOverAirBaudRate.WidthType = UIControlWidthType.SimpleDropDown;    // we want this to be an edit box control
            _comboOverAirBaudRate.LabelText = SCS900Strings.Lbl_OverAirBaudRate;
            // With no saved over-air rate, index 0 defaults to 9600.
            _comboOverAirBaudRate.AddItem(9600);
            _comboOverAirBaudRate.AddItem(4800);

            if (ConnectGPSArgs.LastOverAirBaudRate.IsValid)
                _comboOverAirBaudRate.SelectedItem = ConnectGPSArgs.LastOverAirBaudRate.Value;
            else
                _comboOverAirBaudRate.SelectedIndex = 0;
            _comboOverAirBaudRate.AutoPopupInTask = true;

            panel.AddControl(_comboOverAirBaudRate);
        }

        return true;
    }

    /// <summary>
    /// Task is asking to do data validation.
    /// </summary>
    /// <param name="errorMsg">The error message to use if the data 
    /// is invalid, or none if the data is valid.</param>
    /// <returns>True if data is valid, false otherwise.</returns>
    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;

        // Update the args
        SetParamValue(ConnectGPSArgs.LastRadioBaudRate, _comboReceiverToRadioBaudRate.SelectedItem.ToSmartString());

        // This repeats the creation condition from OnCreatePanel, so the combo read here is
        // guaranteed to have been created.
        if (ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)ReceiverSetupParameters.ReceiverCorrectionOptions.SerialCable)
        {
            SetParamValue(ConnectGPSArgs.LastOverAirBaudRate, _comboOverAirBaudRate.SelectedItem.ToSmartString()); 
        }

        // Attempt to connect to the selected radio
        int iPort = ConnectGPSArgs.LastRadioPort.IntValue;
        int iBaud = ConnectGPSArgs.LastRadioBaudRate.IntValue;
        // The radio is connected only for correction method 5. For any other method the rates are
        // saved and validation passes without opening a connection.
        if (ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)ReceiverSetupParameters.ReceiverCorrectionOptions.ThirdPartyRadio)
        {
            if (!GPSInterface.TheReceivers.ConnectTo3rdPartyRadio(iPort, iBaud))
            {
                ShowErrorMessage(SCS900Strings.Err_FailedConnectionToRadio);
                // Returning false keeps the user on this step after the error is shown. The baud
                // rates saved above remain stored anyway.
                return false;
            }
        }
    
        return true;
    }

    /// <summary>
    /// Do the task action.
    /// </summary>
    /// <returns>True on success, false on failure.</returns>
    protected override bool OnAction()
    {
        return true;
    }

    #region RadioBaudRateTask Constructors

    /// <summary>
    /// Create a new instance of the task.
    /// </summary>
    /// <param name="iArgs">The workflow args to use with this task.</param>
    public RadioBaudRateTask(IWorkflowArgs iArgs)
        : base(iArgs)
    {         
    }

    #endregion RadioBaudRateTask Constructors
}
