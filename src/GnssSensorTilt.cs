/*
 * A workflow panel that lets the user turn receiver tilt compensation on or off and shows live INS
 * status text under the checkbox. Creating the panel reads the receiver's current INS state into
 * the checkbox and subscribes to the tilt state's NewTiltINS event; destroying the panel
 * unsubscribes. On action, the checkbox value is stored as a workflow parameter and then applied
 * to the receiver. Applying it sets the receiver's dynamic model, tells the user a reset is
 * coming, and runs TiltResetCommand to reset the receiver and wait for it to restart. Status
 * updates are ignored while the setting is being applied.
 */
using System;

using Brimeto.Notelib;
using Brimeto.TELMELIX.UI;

using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.Converter;
using Brimeto.TELMELIX.Framework.Position;

using Brimeto.TELMELIX.Resources;

using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Driver.Instrument;

using Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt;
using WorkflowArgs = Brimeto.TELMELIX.Framework.WorkflowArgs;

internal class TiltCompensationPanelTask : WorkflowPanelTask
{
    private GnssSensorTiltState _TiltState;

    private IGCCheckBoxGroupControl _checkControl;
    private IGCStaticTextControl _infoTextControl;

    private IGCUIFactory _UIFactory;
    /// <summary>
    /// Gates event-driven text updates; it is false until the panel is built and while the setting
    /// is being applied.
    /// </summary>
    private bool bTiltPanelIsActive = false;

    public TiltCompensationPanelTask(IWorkflowArgs args)
        : base(args)
    {
        _TiltState = GPSInterface.TheReceivers.TiltState;
    }

    public override Brimeto.Notelib.NLSmartString TaskName
    {
        get
        {
            return SCS900Strings.Title_TiltCompensation;
        }
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        _UIFactory = UIFactory;

        _checkControl = UIFactory.CreateCheckBoxGroupControl();

        _checkControl.AddCheckBox(SCS900Strings.Title_TiltCompensation);

        // The box starts checked only when the receiver reports exactly INSenabled; any other INS
        // state leaves it unchecked.
        _checkControl.SetChecked(0, GPSInterface.TheReceivers.INSenabled() == GPSInterface.INSstate.INSenabled);

        panel.AddControl(_checkControl);

        _infoTextControl = UIFactory.CreateStaticTextControl();
        _infoTextControl.HasBorder = false;
        _infoTextControl.IsMultiLine = true;
        _infoTextControl.AutoWidth = 100;

        // Placeholder text shown until the first NewTiltINS event replaces it.
        string _tsMsg = (SCS900Strings.Info_NoData).ToString() + "\n";

        _infoTextControl.StaticText = NLSmartString.FromFixedText(_tsMsg);

        panel.AddControl(_infoTextControl);

        _TiltState.NewTiltINS += TiltPanelStatusUpdated;

        bTiltPanelIsActive = true;

        return true;
    }

    protected override void OnDestroyPanel()
    {
        _TiltState.NewTiltINS -= TiltPanelStatusUpdated;

        base.OnDestroyPanel();
    }

    /// <summary>
    /// There is nothing to validate, so the panel always accepts its data.
    /// </summary>
    protected override bool OnValidateData(out Brimeto.Notelib.NLSmartString errorMsg)
    {
        errorMsg = Brimeto.Notelib.NLSmartString.Empty;

        return true;
    }

    protected override bool OnAction()
    {
        // Register the tilt compensation enable setting in the argument data store
        SetBoolParamValue(
            (WorkflowArgs.eBubbleSettingsArgs.EnableTiltCompensation),
            _checkControl.IsChecked(0));

        // Runs after the parameter is stored and does not return until the reset wait in
        // TiltResetCommand has finished.
        ApplyTiltCompensationSetting(_checkControl.IsChecked(0));

        return true;
    }

    // Enables or disables tilt compensation on the receiver, then resets it.
    private void ApplyTiltCompensationSetting(bool enableTiltCompensation)
    {
        // Suppresses status refreshes while the receiver is reconfigured and reset; it is set back
        // to true once the command completes.
        bTiltPanelIsActive = false;

        GPSInterface.TheReceivers.EnableINS(enableTiltCompensation);

        bool bNotSupportCalibrateMsg = !(GPSInterface.TheReceivers.Application.IsOptionInstalled("SYSCOMM_ImuDynamicsStdNumSupported"));
        int returnState = (bNotSupportCalibrateMsg) ? 1 : GPSInterface.TheReceivers.EnableStaticBenchTestingINS(true, (float)90.00);

        {
            int DynamicModel = 0;
            if (enableTiltCompensation == true)
            {
                DynamicModel = 3;
            }
            // Disabling selects dynamic model 0 and enabling selects 3.
            GPSInterface.TheReceivers.SetDynamicModel(DynamicModel);
        }

        // Warns the user before the reset, offering only an Ok button.
        InstrumentsInterface.TheInstruments.Application.UIFactory.ShowMessageBox(SCS900Strings.Msg_ReceiverWillReset, MessageBoxType.Ok);

        // Resets the receiver and waits for it to restart
        TiltResetCommand command = new TiltResetCommand(this);
        RunCommandUntilFinish(command);

        bTiltPanelIsActive = true;
    }

    private void OnTiltPanelStatusUpdated(Object sender, StatusUpdateEventArg e)
    {
        String tmp = "";

        NLSmartString hRms = SCS900Strings.Value_N_A;
        NLSmartString vRms = SCS900Strings.Value_N_A;

        if (e.Data.m_bValidData)
        {
            hRms = (Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.LENGTH_M)).ToString(e.Data.m_dHRms, false, true);
            vRms = (Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.LENGTH_V)).ToString(e.Data.m_dVRms, false, true);

            tmp = "Week " + e.Data.m_lGpsTime;
            tmp += "\n";
            tmp += "Hrms:" + e.Data.m_dHRms.ToString("F3") + "  " + "Vrms:" + e.Data.m_dVRms.ToString("F3");

            _infoTextControl.StaticText = NLSmartString.FromFixedText(tmp);
        }
    }

    private void TiltPanelStatusUpdated()
    {
        if (bTiltPanelIsActive == true)
        {
            // Posts the refresh to the active form asynchronously, so the event handler returns at
            // once and the text control is updated from the form's thread.
            _UIFactory.GetActiveForm().BeginInvoke(new Action(DoUpdateTiltState));
        }
    }

    private void DoUpdateTiltState()
    {
        UpdateTiltStateTextField();
    }


    private void UpdateTiltStateTextField()
    {

        string tmpText = "";

        // Text is built from the cached tilt state fields. The week and time shown here are also
        // converted to UTC on the next line.
        tmpText = String.Format("INS week : {0}\nINS GPSTime : {1}\n", _TiltState.GPSweek, _TiltState.GPStime);

        tmpText = tmpText + String.Format("INS UTCTime : {0}\n", GPSInterface.TheReceivers.ConvertGPStimetoUTC(_TiltState.GPSweek,_TiltState.GPStime));
        tmpText = tmpText + String.Format("INS state : {0}\nINS status : {1}\n", _TiltState.insIMUstatus.ToString(), _TiltState.insGPSquality.ToString());
        _infoTextControl.StaticText = NLSmartString.FromFixedText(tmpText);
    }
}

/// <summary>
/// An asynchronous command that resets the receiver and then waits a fixed time for it to come
/// back. The wait is 40 seconds for a real receiver and 5 seconds for a fake one.
/// </summary>
internal class TiltResetCommand : AsynchronousCommand
{
    TiltCompensationPanelTask _tiltPanelTask;

    public TiltResetCommand(TiltCompensationPanelTask tiltPanelTask)
        : base(tiltPanelTask)
    {
        _tiltPanelTask = tiltPanelTask;
    }

    public override bool IsCancelEnabled
    {
        get
        {
            return true;
        }
    }

    protected override bool OnStart()
    {

        // Shows the connecting wait message for the duration of the reset.
        UpdateWaitMessageBox(SCS900Strings.Wait_Connecting);

        return true;
    }

    protected override bool OnExecute()
    {
        GPSInterface.TheReceivers.ResetReceiver();

        // Tick counts are uint, so the subtraction in the loop yields elapsed time even if the
        // counter wraps between reads.
        uint starttime = NLHelpers.SafeGetTickCount();

        uint m_iRestartTime = 40000;
        if (GPSInterface.TheReceivers.IsFakeGPS)
        {
            m_iRestartTime = 5000;
        }

        // Polls once a second, so the wait can run up to about one second past the limit. For
        // example, with a 5000 limit, a check at 4999 still sleeps one more second.
        while (NLHelpers.SafeGetTickCount() - starttime < m_iRestartTime)
            System.Threading.Thread.Sleep(1000);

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
}
