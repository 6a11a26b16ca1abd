/*
 * Runs a workflow panel step that picks a Bluetooth radio from a combo box and connects the GPS
 * receiver to it, for either the base or the rover setup mode. The combo lists a scan entry
 * followed by radio names from the receiver's last scan. Picking the scan entry runs BtScanCommand
 * and rebuilds the list. Validation stores the chosen name and its address in the mode's
 * ConnectGPSArgs parameters. The post command, BtConnectCommand, then reads those parameters to
 * connect and records radio-type flags that the public Is* predicates later read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;

class RadioSetupPanel : WorkflowPanelTask
{
    #region GUI
    private IGCComboBoxControl m_btRadioPorts;
    private NLManualResetEvent m_BTRadioScanEvent; 
    #endregion

    public RadioSetupPanel(IWorkflowArgs args)
        : base(args)
    {
        // The connect command runs after the panel validates, so it relies on OnValidateData
        // having stored the radio name and address first.
        SetPostCommand(new BtConnectCommand(this));
    }

    public override NLSmartString TaskName
    {
        get
        {
            // Only Base picks the base radio name; Rover and any other mode value fall through to
            // the rover name.
            int setupMode = ConnectGPSArgs.LastSetupMode.IntValue;

            if (setupMode == (int)GpsSetupMode.Base)
            {
                return GetDefaultSelectionTaskName(SCS900Strings.Lbl_BluetoothRadio,
                    ConnectGPSArgs.LastBaseBtRadioName);
            }

            {
                return GetDefaultSelectionTaskName(SCS900Strings.Lbl_BluetoothRadio,
                    ConnectGPSArgs.LastBtRadioName);
            }
        }
    }


    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        m_btRadioPorts = UIFactory.CreateComboBoxControl();
        {
            m_btRadioPorts.LabelText = SCS900Strings.Lbl_BluetoothRadio;
            m_btRadioPorts.WidthType = UIControlWidthType.HalfOfContainerWidth;
            m_btRadioPorts.AutoPopupInTask = true;
            panel.AddControl(m_btRadioPorts);                
            m_btRadioPorts.OnSelectedItemChanged += OnComboBoxSelectionChanged;
        }

        UpdateComboBox();

        return true;
    }

    /// <summary>
    /// Rebuilds the combo. Index 0 is always the scan entry, so SelectedIndex = 0 selects "scan"
    /// rather than a radio. Found radios take priority over the remembered name, so a remembered
    /// radio absent from the scan is not shown in that case.
    /// </summary>
    private void UpdateComboBox()
    {
        // Clearing first keeps repeated rebuilds, such as after each scan, from piling up
        // duplicate entries.
        m_btRadioPorts.RemoveAll();
        
        m_btRadioPorts.AddItem(SCS900Strings.Item_ScanForDevice, true, false);

        List<BtDevice> foundBtRadios;        
        GPSInterface.TheReceivers.GetFoundBtRadios(out foundBtRadios);

        if (foundBtRadios.Count != 0)
        {
            for (int i = 0; i < foundBtRadios.Count; ++i)
            {
                m_btRadioPorts.AddItem(NLSmartString.FromFixedText(foundBtRadios[i].Name));
            }

            // With radios found, the scan entry stays selected, so the user must still pick one
            // explicitly; validation reopens the list until they do.
            m_btRadioPorts.SelectedIndex = 0;
            return;
        }

        // When IsFakeGPS is set and nothing was found, two fixed entries are added and the
        // placeholder text is selected as if it were a radio name.
        if (GPSInterface.TheReceivers.IsFakeGPS)
        {
            m_btRadioPorts.AddItem(NLSmartString.FromFixedText("- no radios found -"));
            m_btRadioPorts.AddItem(NLSmartString.FromFixedText(StringDecryptor.Decrypt("", 62637)));
            m_btRadioPorts.SelectedItem = NLSmartString.FromFixedText("- no radios found -");
            return;
        }

        // With no scan results, the combo shows only the device already connected or the name
        // remembered for the current mode, so the user can continue without rescanning.
        if (ConnectGPSArgs.TempConnectedToBtRadio.BoolValue)
        {
            //already connected set as selected item
            m_btRadioPorts.AddItem(ConnectGPSArgs.TempBtRadioDeviceName.Value);
            m_btRadioPorts.SelectedItem = ConnectGPSArgs.TempBtRadioDeviceName.Value;
        }
        else
        {
            var setupMode = ConnectGPSArgs.LastSetupMode.IntValue;
            if (setupMode == (int)GpsSetupMode.Base &&
                ConnectGPSArgs.LastBaseBtRadioName.IsValid)
            {
                m_btRadioPorts.AddItem(ConnectGPSArgs.LastBaseBtRadioName.Value);
                m_btRadioPorts.SelectedItem = ConnectGPSArgs.LastBaseBtRadioName.Value;
            }
            else if (setupMode == (int)GpsSetupMode.Rover &&
                    ConnectGPSArgs.LastBtRadioName.IsValid)
            {
                m_btRadioPorts.AddItem(ConnectGPSArgs.LastBtRadioName.Value);
                m_btRadioPorts.SelectedItem = ConnectGPSArgs.LastBtRadioName.Value;
            }
            else
            {
                m_btRadioPorts.SelectedIndex = 0;
            }
        }
    }

    /// <summary>
    /// Returns false without an error message when the scan entry is selected, so the step is
    /// blocked silently while the list is reopened for a choice.
    /// </summary>
    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;

        if (m_btRadioPorts.SelectedItem != null && m_btRadioPorts.SelectedItem.ToSmartString() == SCS900Strings.Item_ScanForDevice)
        {
            m_btRadioPorts.OpenComboBox();
            return false;
        }

        // A null selection is accepted only if both the name and the address for the current mode
        // were saved by an earlier run. For example, in Base mode both LastBaseBtRadioName and
        // LastBaseBtRadioAddress must be valid.
        if (m_btRadioPorts.SelectedItem == null)
        {
            if (ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base)
            {
                if (ConnectGPSArgs.LastBaseBtRadioName.IsValid &&
                    ConnectGPSArgs.LastBaseBtRadioAddress.IsValid)
                {
                    return true;
                }
            }
            else if (ConnectGPSArgs.LastBtRadioName.IsValid &&
                     ConnectGPSArgs.LastBtRadioAddress.IsValid)
            {
                return true;
            }

            errorMsg = SCS900Strings.Err_SelectAnItem;
            return false;
        }

        String selectedRadioName;
        if (ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base)
        {
            // The name is written into the workflow parameter and then read back, so
            // selectedRadioName reflects what the parameter actually holds.
            base.SetParamValue(ConnectGPSArgs.LastBaseBtRadioName, m_btRadioPorts.SelectedItem.ToSmartString());
            selectedRadioName = ConnectGPSArgs.LastBaseBtRadioName.StringValue;
        }
        else
        {
            base.SetParamValue(ConnectGPSArgs.LastBtRadioName, m_btRadioPorts.SelectedItem.ToSmartString());
            selectedRadioName = ConnectGPSArgs.LastBtRadioName.StringValue;
        }

        if (selectedRadioName.Length <= 0)
        {
            return false;
        }

        // When already connected, the address lookup is skipped and the stored address is kept as
        // is.
        if(ConnectGPSArgs.TempConnectedToBtRadio.BoolValue)
        {
            return true;
        }
        

        UInt64 deviceAddress = 0;
        List<BtDevice> foundBtRadios = new List<BtDevice>();
        GPSInterface.TheReceivers.GetFoundBtRadios(out foundBtRadios);

        // The match is an exact, case-sensitive string comparison against the scan results. If no
        // radio matches, the address parameter keeps its earlier value and validation still
        // succeeds.
        for (int currIndex = 0; currIndex < foundBtRadios.Count; ++currIndex)
        {
            if (selectedRadioName.Equals(foundBtRadios[currIndex].Name))
            {
                deviceAddress = foundBtRadios[currIndex].Address;

                StringBuilder deviceAddressString = new StringBuilder(25);
                // Converts the numeric address to its text form into a buffer with a capacity of
                // 25, so the address is stored as text in the workflow parameter.
                GpsAPIWrapper.rtkBTDeviceToString(ref deviceAddress, deviceAddressString);

                if (ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base)
                {
                    SetParamValue(ConnectGPSArgs.LastBaseBtRadioAddress, 
                        NLSmartString.FromFixedText(deviceAddressString.ToString()));
                }
                else
                {
                    SetParamValue(ConnectGPSArgs.LastBtRadioAddress, 
                        NLSmartString.FromFixedText(deviceAddressString.ToString()));
                }

                break;
            }
        }

        return true;
    }

    /// <summary>
    /// Acts only when the scan entry is picked; selecting a radio name does nothing here, because
    /// that choice is handled by validation.
    /// </summary>
    protected void ApplySelection()
    {
        bool selectedScan = m_btRadioPorts.SelectedItem.ToSmartString() == SCS900Strings.Item_ScanForDevice;

        if (selectedScan)
        {
            bool alreadyConnected = ConnectGPSArgs.TempConnectedToBtRadio.BoolValue;
                
            // Disconnect from SNB or SNR
            if (alreadyConnected)
            {
                // The existing link is dropped and the flag cleared before scanning. Otherwise
                // BtScanCommand.OnExecute would see the flag set and return success without
                // scanning.
                GPSInterface.TheReceivers.ReceiverDisconnectBtRadio(ConnectGPSArgs.TempBtRadioPort.IntValue);

                SetParamBoolValue(ConnectGPSArgs.TempConnectedToBtRadio, false);
            }
                

            BtScanCommand task = new BtScanCommand(this);
            RunCommandUntilFinish(task);
            if (!task.IsCancelled)
            {
                if (task.IsSuccess)
                {
                    // The combo is rebuilt only after a successful scan. On cancel or failure, the
                    // selection simply returns to the scan entry.
                    UpdateComboBox();
                    return;
                }       
            }
            m_btRadioPorts.SelectedIndex = 0;
            return;
        }
    }

    protected override bool OnAction()
    {
        return true;
    }
    
    /// <summary>
    /// Scans for nearby Bluetooth radios while a cancellable wait box is shown. Results stay in the
    /// receiver object and are read back through GetFoundBtRadios.
    /// </summary>
    class BtScanCommand : AsynchronousCommand
    {
        private NLSmartString m_msg;
        private NLManualResetEvent m_BTRadioScanEvent;
        public override bool IsCancelEnabled { get { return true; } }

        public BtScanCommand(WorkflowPanelTask task): base(task)
        {
            m_BTRadioScanEvent = new NLManualResetEvent(false);
        }

        protected override bool OnStart()
        {
            // The event is reset because the same instance is handed to the scan call and is also
            // set on cancel.
            m_BTRadioScanEvent.Reset();

            base.UpdateWaitMessageBox(SCS900Strings.Wait_BluetoothQueryDevices);

            return true;
        }

        protected override bool OnExecute()
        {
            bool alreadyConnected = ConnectGPSArgs.TempConnectedToBtRadio.BoolValue;
            if (alreadyConnected)
            {
                return true;
            }

            // A scan call that reports success can still find no radios. That case is reported
            // separately as "no radio found".
            bool success = GPSInterface.TheReceivers.ReceiverScanForBtDevices(m_BTRadioScanEvent);
            if (!success)
            {
                m_msg = SCS900Strings.Err_BtRadioScanFailed;
                return false;
            }

            List<BtDevice> foundBtRadios;
            GPSInterface.TheReceivers.GetFoundBtRadios(out foundBtRadios);
            if (foundBtRadios.Count == 0)
            {
                m_msg = SCS900Strings.Err_NoBtRadioFound;
                return false;
            }

            // Cancellation is checked only after the scan returns, so a cancel that arrives during
            // the scan turns a result into failure here.
            if (IsCancelled)
            {
                return false;
            }

            return true;
        }

        protected override bool OnFinish()
        {
            // A cancelled scan returns false and shows no message. Otherwise any stored error is
            // shown, and true is returned even when the scan failed.
            if (!IsCancelled)
            {
                if (!IsSuccess)
                {
                    if (m_msg != null)
                    {
                        ShowErrorMessage(m_msg);
                    }
                }

                return true;
            }

            return false;
        }

        protected override bool OnCancel()
        {
            UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);

            // Signals the event that was passed to ReceiverScanForBtDevices, so cancellation
            // reaches the scan call through it.
            m_BTRadioScanEvent.Set();

            return true;
        }
    }   


    /// <summary>
    /// Connects to the radio chosen during validation and records its type flags and network for
    /// the current mode. The flags it writes are the inputs to the Is* predicates further down.
    /// </summary>
    class BtConnectCommand : AsynchronousCommand
    {
        private NLSmartString m_msg;
        private RadioSetupPanel m_panelInstance;
        private NLManualResetEvent m_BTRadioConnectedEvent;
        private bool m_isConnected;
        public override bool IsCancelEnabled { get { return true; } }

        public BtConnectCommand(RadioSetupPanel task)
            : base(task)
        {
            m_BTRadioConnectedEvent = new NLManualResetEvent(false);            
            m_panelInstance = task;
        }

        protected override bool OnStart()
        {
            base.UpdateWaitMessageBox(SCS900Strings.Wait_Connecting); 
            return true;
        }

        protected override bool OnExecute()
        {
            m_BTRadioConnectedEvent.Reset();

            // Starts as true, so only the explicit failure branches mark the command as
            // unconnected for OnFinish.
            m_isConnected = true;
            bool radio900IP = false;
            bool isPacCrestRadio = false;
            string radioId = string.Empty;

            if (!ConnectGPSArgs.TempConnectedToBtRadio.BoolValue)
            {
                ulong deviceAddress = 0;
                string deviceAddressString;

                if (ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base)
                {
                    deviceAddressString = ConnectGPSArgs.LastBaseBtRadioAddress.StringValue;
                    // A radio name without "928" is treated as the PacCrest type for the connect
                    // call. For example, "Radio 928" gives false, so an empty string and false are
                    // passed to the connect call.
                    isPacCrestRadio = !ConnectGPSArgs.LastBaseBtRadioName.StringValue.Contains("928");
                }
                else
                {
                    deviceAddressString = ConnectGPSArgs.LastBtRadioAddress.StringValue;
                    isPacCrestRadio = !ConnectGPSArgs.LastBtRadioName.StringValue.Contains("928");
                }

                // The address text stored during validation is parsed back into the numeric form
                // that the connect call needs.
                GpsAPIWrapper.rtkStringToBTDevice(ref deviceAddress, deviceAddressString);

                // The PacCrest flag picks both the text argument, "0xFFFFFFFF" or empty, and the
                // last flag of the call. radioId is filled in by the call.
                if (!GPSInterface.TheReceivers.ReceiverConnectToBtDevice(true, ref deviceAddress, 
                    isPacCrestRadio ? "0xFFFFFFFF" : "", ref radioId, isPacCrestRadio))
                {
                    m_isConnected = false;
                    m_msg = SCS900Strings.Err_FailedConnectionToRadio;
                    return false;
                }

                // Use the Radio ID to know what radio is connected.
                if (radioId.IndexOf("019") >= 0)
                {
                    radio900IP = true;
                }
                if (ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Rover)
                {
                    SetBoolParamValue(ConnectGPSArgs.LastRadio900IP, radio900IP);
                }
                else
                {
                    SetBoolParamValue(ConnectGPSArgs.LastBaseRadio900IP, radio900IP);
                }
            }
            else
            {
                // When already connected, no new radio ID is read; the stored 900IP flag and
                // TempBtRadioId stand in for it.
                if ((ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Rover &&
                     ConnectGPSArgs.LastRadio900IP.BoolValue) ||
                    (ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base &&
                     ConnectGPSArgs.LastBaseRadio900IP.BoolValue))
                {
                    radio900IP = true;
                }

                radioId = ConnectGPSArgs.TempBtRadioId.StringValue;
            }

            // A radio whose ID contains "019" is rejected in Base mode, even after a successful
            // connect or with an existing link, and the error is shown by OnFinish.
            if (radioId.IndexOf("019") >= 0 &&
                ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base)
            {
                m_isConnected = false;
                m_msg = SCS900Strings.Err_BaseRadioCannotTransmit;
                return false;
            }

            // The ID can override the name-based guess. An ID containing "828" or "019" sets the
            // PacCrest flag even when the name contained "928".
            if (radioId.IndexOf("828") >= 0 || radioId.IndexOf("019") >= 0)
            {
                isPacCrestRadio = true;
            }

            // The 900Mhz and PacCrest flags are always written as opposites for the current mode,
            // so exactly one of them is true after a connect.
            if (ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base)
            {
                if (isPacCrestRadio)
                {
                    SetBoolParamValue(ConnectGPSArgs.LastBaseRadio900Mhz, false);
                    SetBoolParamValue(ConnectGPSArgs.LastBaseRadioPacCrest, true);
                }
                else
                {   
                    SetBoolParamValue(ConnectGPSArgs.LastBaseRadio900Mhz, true);
                    SetBoolParamValue(ConnectGPSArgs.LastBaseRadioPacCrest, false);
                }
            }
            else
            {
                if (isPacCrestRadio)
                {
                    SetBoolParamValue(ConnectGPSArgs.LastRadio900Mhz, false);
                    SetBoolParamValue(ConnectGPSArgs.LastRadioPacCrest, true);
                }
                else
                {                  
                    SetBoolParamValue(ConnectGPSArgs.LastRadio900Mhz, true);
                    SetBoolParamValue(ConnectGPSArgs.LastRadioPacCrest, false);
                }
            }

            if (radio900IP)
            {
                uint radioNetwork = 0;
                // The radio network is read from the receiver and stored only for 900IP radios;
                // for other radios the stored network is left as it was.
                GPSInterface.TheReceivers.GetCurrentRadioNetwork(ref radioNetwork);

                if (ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Rover)
                {
                    SetIntParamValue(ConnectGPSArgs.LastRadioNetwork, (int)radioNetwork);
                }
                else
                {
                    SetIntParamValue(ConnectGPSArgs.LastBaseRadioNetwork, (int)radioNetwork);
                }
            }

            int setupMode = ConnectGPSArgs.LastSetupMode.IntValue;
            // Rover sets radio mode true and every other mode sets false, both with 0 as the
            // second argument.
            if (setupMode == (int)GpsSetupMode.Rover)
            {
                GPSInterface.TheReceivers.SetRadioMode(true, 0);
            }
            else
            {
                GPSInterface.TheReceivers.SetRadioMode(false, 0);
            }

            return true;
        }

        /// <summary>
        /// Returns true when connected. Otherwise it shows the stored error and returns false; a
        /// failure with no stored message still returns true.
        /// </summary>
        protected override bool OnFinish()
        {
            if (m_isConnected)
            {
                return true;
            }

            if (m_msg != null)
            {
                ShowErrorMessage(m_msg);
                return false;
            }

            return true;
        }

        protected override bool OnCancel()
        {
            UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);

            // Sets this command's own event. OnExecute resets it at the start but does not pass it
            // to the connect call.
            m_BTRadioConnectedEvent.Set();

            return true;
        }
    }

    /// <summary>
    /// These predicates combine the current setup mode with the flags stored by BtConnectCommand,
    /// so they reflect the most recent connect or the saved state.
    /// </summary>
    public bool IsBase900IPRadio()
    {
        int selectedScreenMode = ConnectGPSArgs.LastSetupMode.IntValue;

        if (selectedScreenMode == (int)GpsSetupMode.Base &&
            ConnectGPSArgs.LastBaseRadio900IP.BoolValue)
        {
            return true;
        }

        return false;
    }

    public bool IsBaseNon900IPRadio()
    {
        int selectedScreenMode = ConnectGPSArgs.LastSetupMode.IntValue;

        if (selectedScreenMode == (int)GpsSetupMode.Base &&
            !ConnectGPSArgs.LastBaseRadio900IP.BoolValue)
        {
            return true;
        }

        return false;
    }

    public bool IsRemote900IPRadio()
    {
        int selectedScreenMode = ConnectGPSArgs.LastSetupMode.IntValue;

        if (selectedScreenMode == (int)GpsSetupMode.Rover &&
            ConnectGPSArgs.LastRadio900IP.BoolValue)
        {
            return true;
        }

        return false;
    }

    public bool IsRemotePacCrestRadio()
    {
        int selectedScreenMode = ConnectGPSArgs.LastSetupMode.IntValue;

        if (selectedScreenMode == (int)GpsSetupMode.Rover &&
            ConnectGPSArgs.LastRadioPacCrest.BoolValue)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True in Rover mode only when neither the 900IP flag nor the PacCrest flag is set. The 900Mhz
    /// flag is not consulted.
    /// </summary>
    public bool IsRemoteRadioOtherModem()
    {
        int selectedScreenMode = ConnectGPSArgs.LastSetupMode.IntValue;

        if (selectedScreenMode == (int)GpsSetupMode.Rover &&
            !ConnectGPSArgs.LastRadio900IP.BoolValue &&
            !ConnectGPSArgs.LastRadioPacCrest.BoolValue)
        {
            return true;
        }

        return false;
    }


   /// <summary>
   /// Each selection change goes through ApplySelection, which acts only on the scan entry.
   /// </summary>
   private void OnComboBoxSelectionChanged(Object sender, EventArgs e)
   {
       ApplySelection();
   }
}
