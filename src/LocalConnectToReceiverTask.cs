/*
 * Implements workflow tasks for connecting to a GPS receiver over a cable and choosing rover or
 * base setup. SetupModeTask lets the user pick the mode and stores it in
 * ConnectGPSArgs.LastSetupMode, which every predicate and command here reads.
 * ConnectToReceiverTask shows no controls and does its work through two post commands:
 * ConnectReceiverCommand connects on the last-used COM port and makes the result the active
 * receiver. CheckReceiverOptionsCommand then checks that receiver's model and options, configures
 * it, and records its name and model. Whenever a step fails or is cancelled,
 * GPSInterface.TheReceivers is left with no active receiver.
 */
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;


internal class ConnectToReceiverTask : WorkflowPanelTask
{
    private NLManualResetEvent cancelEvent;


    public override NLSmartString TaskName
    {
        get
        {
            return SCS900Strings.Task_ConnectToReceiver;
        }
    }

    public ConnectToReceiverTask(IWorkflowArgs args)
        : base(args)
    {
        cancelEvent = new NLManualResetEvent(false);

        // With PostCommandOnly set, the empty panel, validation and action below leave the real
        // work to these commands. The check is registered after the connect because it acts on the
        // active receiver that ConnectReceiverCommand.OnFinish sets.
        base.PostCommandOnly = true;
        base.SetPostCommands(new ConnectReceiverCommand(this),
            new CheckReceiverOptionsCommand(this));
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;

        return true;
    }

    protected override bool OnAction()
    {
        return true;
    }

    /// <summary>
    /// True only in base mode with a valid stored base receiver name; the rover predicates instead
    /// test the rover receiver name.
    /// </summary>
    public bool CanConnectBaseReceiver()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base && ConnectGPSArgs.LastBaseReceiverName.IsValid;
    }

    public bool CanConnectRoverReceiver()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Rover && ConnectGPSArgs.LastReceiverName.IsValid;
    }

    public bool CanUseRoverSps985()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Rover && ConnectGPSArgs.LastReceiverIsSPS985() && ConnectGPSArgs.LastReceiverName.IsValid;
    }

    /// <summary>
    /// The three CanUseRover predicates split rover mode by the last receiver's model: the first
    /// model, neither model, or the second model. Each also requires a valid rover receiver name.
    /// </summary>
    public bool CanUseRoverNonSps()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Rover && !ConnectGPSArgs.LastReceiverIsSPS985() && !ConnectGPSArgs.LastReceiverIsSPS585() && ConnectGPSArgs.LastReceiverName.IsValid;
    }

    public bool CanUseRoverSps585()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Rover && ConnectGPSArgs.LastReceiverIsSPS585() && ConnectGPSArgs.LastReceiverName.IsValid;
    }

    private class ConnectReceiverCommand : AsynchronousCommand
    {
        private NLManualResetEvent cancelEvent;
        /// <summary>
        /// Handle returned by ConnectViaCable; IntPtr.Zero means no connection was made.
        /// </summary>
        private IntPtr m_connectedReceiver;
        /// <summary>
        /// Filled by ConnectViaCable and read in OnFinish to choose which error message to show.
        /// </summary>
        private GpsAPIWrapper.rtkReceiverError m_lastError;

        public override bool IsCancelEnabled
        {
            get
            {
                return true;
            }
        }

        public ConnectReceiverCommand(WorkflowPanelTask task)
            : base(task)
        {
            cancelEvent = new NLManualResetEvent(false);
        }

        protected override bool OnStart()
        {
            UpdateWaitMessageBox(SCS900Strings.Wait_Connecting);
            // Clears the active receiver first, so no earlier receiver stays active while the
            // connection attempt runs.
            GPSInterface.TheReceivers.SetActiveReceiver(IntPtr.Zero);
            return true;
        }

        protected override bool OnExecute()
        {
            cancelEvent.Reset();

            // The cancel event is passed in so OnCancel can signal it and interrupt the connection
            // attempt.
            m_connectedReceiver = GPSInterface.TheReceivers.ConnectViaCable(ConnectGPSArgs.LastUsedComPort.IntValue
                , cancelEvent, ref m_lastError);

            return m_connectedReceiver != IntPtr.Zero;
        }

        protected override bool OnFinish()
        {
            // Runs before the cancel and failure checks, so the active receiver becomes whatever
            // OnExecute returned, possibly IntPtr.Zero.
            GPSInterface.TheReceivers.SetActiveReceiver(m_connectedReceiver);

            // In base mode the receiver's auto-base flag is saved into AutoBaseFlag and then
            // turned off on the receiver. For example, a flag of 1 is stored as 1 and the receiver
            // is set to 0. A flag of 0 is stored and nothing is written back.
            if ((ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base))
            {
                int autoBaseFlag = 0;
                GPSInterface.TheReceivers.GetAutoBaseFlag(ref autoBaseFlag);
                SetIntParamValue(ConnectGPSArgs.AutoBaseFlag, autoBaseFlag);
                if (autoBaseFlag != 0)
                    GPSInterface.TheReceivers.SetAutoBaseFlag(0);
            }

            if (IsCancelled)
            {
                // A connection that finished while the user cancelled is dropped rather than left
                // active.
                GPSInterface.TheReceivers.SetActiveReceiver(IntPtr.Zero);
                return false;
            }

            if (m_connectedReceiver == IntPtr.Zero)
            {
                // A not-enough-satellites error gets its own message; any other failure gets the
                // generic connection error.
                if (m_lastError == GpsAPIWrapper.rtkReceiverError.rtkErrorNotEnoughSV)
                    ShowErrorMessage(SCS900Strings.Err_Base_NotEnoughSats);
                else
                    ShowErrorMessage(SCS900Strings.Err_FailedToConnectToReceiver);

                return false;
            }

            return true;
        }

        protected override bool OnCancel()
        {
            UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
            cancelEvent.Set();
            return true;
        }
    }
}

internal class CheckReceiverOptionsCommand : AsynchronousCommand
{
    private NLManualResetEvent cancelEvent;
    /// <summary>
    /// Set by OnExecute just before each failing return, and shown by OnFinish when the command did
    /// not succeed.
    /// </summary>
    private NLSmartString m_sErrorMessage = null;


    public override bool IsCancelEnabled
    {
        get
        {
            return true;
        }
    }

    public CheckReceiverOptionsCommand(WorkflowPanelTask task)
        : base(task)
    {
        cancelEvent = new NLManualResetEvent(false);
    }

    protected override bool OnStart()
    {
        UpdateWaitMessageBox(SCS900Strings.Wait_CheckingReceiverOptions);
        return true;
    }

    protected override bool OnExecute()
    {
        cancelEvent.Reset();

        if (GPSInterface.TheReceivers.IsValidReceiverModel())
        {
            bool skipOptionsCheck = false;
            // An optional flag from the workflow arguments; when it is present and true, every
            // option check and configuration step below is skipped. When present it must hold a
            // bool, or the cast throws.
            object skipData = Args.GetData(StringDecryptor.Decrypt("", 60680));
            if (skipData != null)
                skipOptionsCheck = (bool)skipData;

            if (skipOptionsCheck)
                return true;

            // Base and rover each require the matching base/rover option. If it is missing, the
            // error is recorded and the active receiver is cleared.
            if (ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base)
            {
                if (!GPSInterface.TheReceivers.ReceiverHasBaseRoverOptions(false))
                {
                    m_sErrorMessage = SCS900Strings.Err_UnsupportedBase;
                    GPSInterface.TheReceivers.SetActiveReceiver(IntPtr.Zero);
                    return false;
                }

                // The first argument is false for base and true for rover; the second follows the
                // UseCMRx setting.
                GPSInterface.TheReceivers.SetElevationMask(false, ConnectGPSArgs.UseCMRx.BoolValue);
                int receiverModel = GPSInterface.TheReceivers.GetReceiverModel();

                SetIntParamValue(ConnectGPSArgs.LastBaseReceiverModel, receiverModel);
            }
            else
            {
                if (!GPSInterface.TheReceivers.ReceiverHasBaseRoverOptions(true))
                {
                    m_sErrorMessage = SCS900Strings.Err_UnsupportedRover;
                    GPSInterface.TheReceivers.SetActiveReceiver(IntPtr.Zero);
                    return false;
                }

                // Rover mode is set on the receiver only when quick accept is not allowed.
                if (!ShouldAllowQuickAccept)
                    GPSInterface.TheReceivers.ReceiverSetRoverMode(false, -1);

                GPSInterface.TheReceivers.SetElevationMask(true, ConnectGPSArgs.UseCMRx.BoolValue);
            }

            GpsAPIWrapper.RTK_RECEIVERINFO rInfo = new GpsAPIWrapper.RTK_RECEIVERINFO();
            GPSInterface.TheReceivers.GetReceiverInfo(ref rInfo);
            NLSmartString strModelName = NLSmartString.FromFixedText(rInfo.strModelName);
            NLSmartString strSerialNum = NLSmartString.FromFixedText(rInfo.strSerialNumber);
            // The display name combines model and serial number, and is compared against the
            // stored name below.
            NLSmartString strReceiver = SCS900Strings.Value_ReceiverNameFormat(strModelName, strSerialNum);

            if (ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base)
            {
                // The stored name is written only when it differs, so an unchanged parameter is
                // not rewritten.
                if (ConnectGPSArgs.LastBaseReceiverName.Value != strReceiver)
                    SetParamValue(ConnectGPSArgs.LastBaseReceiverName, strReceiver);
            }
            else
            {
                // The rover receiver type is written on every check, unlike the name.
                SetParamValue(ConnectGPSArgs.LastReceiverType, strModelName);

                if (ConnectGPSArgs.LastReceiverName.Value != strReceiver)
                    SetParamValue(ConnectGPSArgs.LastReceiverName, strReceiver);
            }

            if (GPSInterface.TheReceivers.NeedRebootAfterTurningOffDynamicTiltMode())
            {
                // After a reset the thread blocks for 50000 ms, or 5000 ms when IsFakeGPS is set,
                // before the command finishes.
                int waitTime = 50000;

                if (GPSInterface.TheReceivers.IsFakeGPS)
                    waitTime = 5000;

                UpdateWaitMessageBox(SCS900Strings.Info_ResettingReceiverRequired);
                GPSInterface.TheReceivers.ResetReceiver();
                System.Threading.Thread.Sleep(waitTime);
            }
        }
        else
        {
            // An unsupported model fails before any configuration, and the active receiver is
            // cleared.
            m_sErrorMessage = SCS900Strings.Err_ReceiverNotSupported;
            GPSInterface.TheReceivers.SetActiveReceiver(IntPtr.Zero);
            return false;
        }

        return true;
    }

    protected override bool OnFinish()
    {
        // A cancel clears the active receiver even when OnExecute had already configured it.
        if (IsCancelled)
        {
            GPSInterface.TheReceivers.SetActiveReceiver(IntPtr.Zero);
            return false;
        }

        if (!IsSuccess)
        {
            // A failure with no recorded message returns false without showing anything.
            if (m_sErrorMessage != null)
                ShowErrorMessage(m_sErrorMessage);
            return false;
        }

        return true;
    }

    protected override bool OnCancel()
    {
        UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
        cancelEvent.Set();
        return true;
    }
}



internal class SetupModeFormatter : NLEnumFormatWrapper<GpsSetupMode>
{
    public SetupModeFormatter(GpsSetupMode value)
        : base(value)
    {
    }

    protected override NLSmartString GetName(GpsSetupMode value)
    {
        return GetSetupModeName(value);
    }

    /// <summary>
    /// Any value other than Base gets the rover name.
    /// </summary>
    public static NLSmartString GetSetupModeName(GpsSetupMode value)
    {
        if (value == GpsSetupMode.Base)
        {
            return SCS900Strings.Value_Base;
        }

        return SCS900Strings.Value_Rover;
    }
}


internal class SetupModeTask : WorkflowPanelTask
{
    private IGCComboBoxControl GpsSetupModeField;
    private List<SetupModeFormatter> GpsSetupModes;
    private NLManualResetEvent cancelEvent;

    public SetupModeTask(IWorkflowArgs args)
        : base(args)
    {
        // Rover is listed first; Base is added to the combo box only when allowed (see
        // OnCreatePanel).
        GpsSetupModes = new List<SetupModeFormatter>
        {
            new SetupModeFormatter(GpsSetupMode.Rover),
            new SetupModeFormatter(GpsSetupMode.Base)
        };
    }


    public override NLSmartString TaskName
    {
        get
        {
            // Once a mode is stored, the title shows it, for example the setup-mode label with the
            // base name. Before that, it shows a prompt to select the mode.
            if (ConnectGPSArgs.LastSetupMode.IsValid)
                return SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_GpsSetupMode,
                    SetupModeFormatter.GetSetupModeName((GpsSetupMode)ConnectGPSArgs.LastSetupMode.IntValue));
            else
                return SCS900Strings.Task_SelectXFormat(SCS900Strings.Lbl_GpsSetupModeLC);
        }
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        GpsSetupModeField = UIFactory.CreateComboBoxControl();
        GpsSetupModeField.LabelText = SCS900Strings.Lbl_GpsSetupMode;
        GpsSetupModeField.WidthType = UIControlWidthType.AutoSize;

        // The combo box pops up automatically only when there is no previous rover setup.
        if (ConnectGPSArgs.HasLastRoverSetup.BoolValue == true)
        {
            GpsSetupModeField.AutoPopupInTask = false;
        }
        else 
        {
            GpsSetupModeField.AutoPopupInTask = true; 
        }

        panel.AddControl(GpsSetupModeField);

        foreach (SetupModeFormatter gpsSetupMode in GpsSetupModes)
        {
            if (gpsSetupMode.Value == GpsSetupMode.Base)
                if (!(bool)GetData("AllowBase"))
                    continue;

            GpsSetupModeField.AddItem(gpsSetupMode);
        }

        // The selection starts from the stored mode, wrapped in a new formatter.
        GpsSetupModeField.SelectedItem = new SetupModeFormatter((GpsSetupMode)ConnectGPSArgs.LastSetupMode.IntValue);

        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;
        SetupModeFormatter item = (SetupModeFormatter)GpsSetupModeField.SelectedItem;
        // The chosen mode becomes LastSetupMode, which the predicates, TaskName and both
        // connection commands read afterwards.
        SetIntParamValue(ConnectGPSArgs.LastSetupMode, (int)item.Value);

        return true;
    }

    protected override bool OnAction()
    {
        return true;
    }

    public bool IsBaseSetupMode()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base;
    }

    public bool IsRoverSetupMode()
    {
        return ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Rover;
    }
}
