/*
 * Three panel tasks let the user pick the number of repeaters (0 to 2), the number of bases on the
 * channel (1 to 3) and the base index, and each writes its choice into a ConnectGPSArgs parameter
 * when its data is validated. Public predicates on the first two tasks read those stored values
 * back for the caller to choose later steps. Two asynchronous commands act only when the last
 * setup was a base that used a 900 MHz or PacCrest radio, or was a single base.
 * ClearRadioCheckCommand checks that the radio channel is clear and records the outcome as a flag
 * in its Args data. SetupBaseRadioCommand reads that flag under the same key and configures the
 * base radio only when the flag is true.
 */
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.Driver.GPS;
using static Brimeto.TELMELIX.Driver.GPS.GPSInterface;
using Brimeto.TELMELIX.Framework;
using Framework = Brimeto.TELMELIX.Framework;
using GPSInterface = Brimeto.TELMELIX.Driver.GPS.GPSInterface;

#region Tasks Code for Setup Base

class RepeaterSelectTask : WorkflowPanelTask
{
    Brimeto.TELMELIX.UI.IGCComboBoxControl numberOfRepeatersList;

    public override Brimeto.Notelib.NLSmartString TaskName
    {
        get
        {
            // The title reads "label: value" once a repeater count has been stored, and shows the
            // selection prompt until then.
            if (Framework.WorkflowArgs.ConnectGPSArgs.NumOfRepeaters
                .IsValid == true)
            {
                return Brimeto.TELMELIX.Resources.SCS900Strings.ValueLabelWithValueFormat(
                    SCS900Strings.Lbl_NumberOfRepeaters,
                    Framework.WorkflowArgs.ConnectGPSArgs.NumOfRepeaters.Value);
            }
            else
            {
                return SCS900Strings.Task_SelectRepeater;
            }
        }
    }

    public RepeaterSelectTask(IWorkflowArgs args)
        : base(args)
    {
    }

    protected override bool OnCreatePanel(Brimeto.TELMELIX.UI.IGCExpandablePanel panel,
        Brimeto.TELMELIX.UI.IGCUIFactory UIFactory)
    {
        numberOfRepeatersList = UIFactory.CreateComboBoxControl();
        numberOfRepeatersList.LabelText = SCS900Strings.Lbl_NumberOfRepeaters;
        numberOfRepeatersList.WidthType = Brimeto.TELMELIX.UI.UIControlWidthType.StretchToViewWidth;

        // The item values 0, 1 and 2 are also their indexes, but the stored value is matched by
        // item rather than by index.
        numberOfRepeatersList.AddItem(Brimeto.Notelib.NLSmartString.From(0));
        numberOfRepeatersList.AddItem(Brimeto.Notelib.NLSmartString.From(1));
        numberOfRepeatersList.AddItem(Brimeto.Notelib.NLSmartString.From(2));
        numberOfRepeatersList.SelectedItem = Framework.WorkflowArgs.ConnectGPSArgs.NumOfRepeaters.Value;
        numberOfRepeatersList.AutoPopupInTask = true;
        panel.AddControl(numberOfRepeatersList);
        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;
        // Stores the chosen item's text; HasNoRepeaters later reads it back through IntValue.
        SetParamValue(Framework.WorkflowArgs.ConnectGPSArgs.NumOfRepeaters, numberOfRepeatersList.SelectedItem.ToSmartString());

        return true;
    }

    protected override bool OnAction()
    {
        return true;
    }

    /// <summary>
    /// True only for a stored count of exactly 0.
    /// </summary>
    public bool HasNoRepeaters()
    {
        int repeaterCount = Framework.WorkflowArgs.ConnectGPSArgs.NumOfRepeaters.IntValue;
        if ((repeaterCount == 0))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True when there is at least one repeater and the last base correction method is anything but
    /// VariableRange; with zero repeaters it is false for every method.
    /// </summary>
    public bool HasRepeatersAndOtherCorrection()
    {
        if (Framework.WorkflowArgs.ConnectGPSArgs.LastBaseCorrectionMethod.IntValue != (int)GPSDifferentialMethod.VariableRange)
        {
            return (HasNoRepeaters() == false);
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// The partner of HasRepeatersAndOtherCorrection: with VariableRange and 2 repeaters this gives
    /// true and that one gives false, and with 0 repeaters both give false.
    /// </summary>
    public bool HasRepeatersAndMethodThree()
    {
        if ((Framework.WorkflowArgs.ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)GPSDifferentialMethod.VariableRange)
            && (HasNoRepeaters() == false))
        {
            return true;
        }
        return false;
    }
}

class BaseCountTask : WorkflowPanelTask
{
    Brimeto.TELMELIX.UI.IGCComboBoxControl numberOfBasesList;

    public override Brimeto.Notelib.NLSmartString TaskName
    {
        get
        {
            if (Framework.WorkflowArgs.ConnectGPSArgs.NumOfBases
                .IsValid == true)
            {
                return Brimeto.TELMELIX.Resources.SCS900Strings.ValueLabelWithValueFormat(
                    SCS900Strings.Lbl_NumBasesOnChannel,
                    Framework.WorkflowArgs.ConnectGPSArgs.NumOfBases.Value);
            }
            else
            {
                return SCS900Strings.Task_SelectBaseIndex;
            }
        }
    }

    public BaseCountTask(IWorkflowArgs args)
        : base(args)
    {
    }

    protected override bool OnCreatePanel(Brimeto.TELMELIX.UI.IGCExpandablePanel panel,
        Brimeto.TELMELIX.UI.IGCUIFactory UIFactory)
    {
        numberOfBasesList = UIFactory.CreateComboBoxControl();

        numberOfBasesList.LabelText = SCS900Strings.Lbl_NumBasesOnChannel;
        numberOfBasesList.WidthType = Brimeto.TELMELIX.UI.UIControlWidthType.StretchToViewWidth;
        // Items 1, 2 and 3 sit at indexes 0, 1 and 2, so a base count maps to its index by
        // subtracting one.
        numberOfBasesList.AddItem(Brimeto.Notelib.NLSmartString.From(1));
        numberOfBasesList.AddItem(Brimeto.Notelib.NLSmartString.From(2));
        numberOfBasesList.AddItem(Brimeto.Notelib.NLSmartString.From(3));
        numberOfBasesList.AutoPopupInTask = true;
        panel.AddControl(numberOfBasesList);
        // For example, 3 stored bases selects index 2; OnValidateData adds the one back.
        numberOfBasesList.SelectedIndex = Framework.WorkflowArgs.ConnectGPSArgs.NumOfBases.IntValue -1;
        
        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;
        // Unlike the other two tasks, this stores the index plus one as an integer rather than the
        // item's text.
        SetIntParamValue(Framework.WorkflowArgs.ConnectGPSArgs.NumOfBases, numberOfBasesList.SelectedIndex +1);

        return true;
    }

    protected override bool OnAction()
    {
        return true;
    }
    /// <summary>
    /// True for any stored count other than 1, so it is the exact opposite of HasSingleBase.
    /// </summary>
    public bool HasMultipleBases()
    {
        if (Framework.WorkflowArgs.ConnectGPSArgs.NumOfBases.IntValue != 1)
        {
            return true;
        }
        return false;
    }
    public bool HasSingleBase()
    {
        if (Framework.WorkflowArgs.ConnectGPSArgs.NumOfBases.IntValue == 1)
        {
            return true;
        }
        return false;
    }

}

class BaseIndexTask : WorkflowPanelTask
{
    Brimeto.TELMELIX.UI.IGCComboBoxControl baseIndexList;

    public override Brimeto.Notelib.NLSmartString TaskName
    {
        get
        {
            // This title reports NumOfBases with the same label as BaseCountTask, not BaseIndex.
            if (Framework.WorkflowArgs.ConnectGPSArgs.NumOfBases
                .IsValid == true)
            {
                return Brimeto.TELMELIX.Resources.SCS900Strings.ValueLabelWithValueFormat(
                    SCS900Strings.Lbl_NumBasesOnChannel,
                    Framework.WorkflowArgs.ConnectGPSArgs.NumOfBases.Value);
            }
            else
            {
                return SCS900Strings.Task_SelectBaseIndex;
            }
        }
    }

    public BaseIndexTask(IWorkflowArgs args)
        : base(args)
    {
    }

    protected override bool OnCreatePanel(Brimeto.TELMELIX.UI.IGCExpandablePanel panel,
        Brimeto.TELMELIX.UI.IGCUIFactory UIFactory)
    {
        baseIndexList = UIFactory.CreateComboBoxControl();
        baseIndexList.LabelText = SCS900Strings.Lbl_BaseIndex;
        baseIndexList.AddItem(Brimeto.Notelib.NLSmartString.From(1));

        // With one base the list offers 1 and 2; any other base count offers 1, 2 and 3.
        if (Framework.WorkflowArgs.ConnectGPSArgs.NumOfBases.IntValue == 1)
        {
            baseIndexList.AddItem(Brimeto.Notelib.NLSmartString.From(2));
        }
        else
        {
            baseIndexList.AddItem(Brimeto.Notelib.NLSmartString.From(2));
            baseIndexList.AddItem(Brimeto.Notelib.NLSmartString.From(3));
        }

        baseIndexList.AutoPopupInTask = true;
        panel.AddControl(baseIndexList);
        // A stored BaseIndex of 2 selects index 1, the item "2".
        baseIndexList.SelectedIndex = Framework.WorkflowArgs.ConnectGPSArgs.BaseIndex.IntValue-1;
        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;
        // Stores the selected item's text, e.g. "3", rather than an index.
        SetParamValue(Framework.WorkflowArgs.ConnectGPSArgs.BaseIndex, baseIndexList.SelectedItem.ToSmartString());

        return true;
    }

    protected override bool OnAction()
    {
        return true;
    }
}

class ClearRadioCheckCommand : AsynchronousCommand
{
    /// <summary>
    /// Passed to the channel check so that OnCancel can end its wait.
    /// </summary>
    NLManualResetEvent cancelEvent;
    WorkflowPanelTask task;
    /// <summary>
    /// Set only when the channel is found busy; OnFinish shows it after a failed run.
    /// </summary>
    NLSmartString errorMessageToDisplay;
    public override bool IsCancelEnabled
    {
        get
        {
            return true;
        }
    }
    public ClearRadioCheckCommand(WorkflowPanelTask task)
        : base(task)
    {
        this.task = task;
        this.cancelEvent = new NLManualResetEvent(false);
    }
    /// <summary>
    /// Shows the wait box with a Skip button only under the same condition that makes OnExecute run
    /// the check.
    /// </summary>
    protected override bool OnStart()
    {
        if (MatchesLastRadioSetup())
        {
            UpdateWaitMessageBox(SCS900Strings.Wait_CheckingForClearRadio, SCS900Strings.Btn_Skip);
        }
        return true;
    }
    protected override bool OnExecute()
    {
        if (MatchesLastRadioSetup())
        {
            string interferingBase;
            // The flag is cleared first, so a check that fails leaves false for
            // SetupBaseRadioCommand to read.
            Args.SetData(StringDecryptor.Decrypt("", 61785), false);
            // Resetting clears any Set left by an earlier cancel, which would otherwise end this
            // check at once.
            cancelEvent.Reset();
            interferingBase = "";

            // The PacCrest and 900 MHz flags of the last base setup pick the radio to check;
            // interferingBase is filled by reference and used in the error text.
            if (GPSInterface.TheReceivers.CheckIfRadioChannelClear(Framework.WorkflowArgs.ConnectGPSArgs.LastBaseRadioPacCrest.BoolValue,
                Framework.WorkflowArgs.ConnectGPSArgs.LastBaseRadio900Mhz.BoolValue, false, cancelEvent, ref interferingBase))
            {
                // Only a clear channel sets the flag to true, which lets SetupBaseRadioCommand
                // proceed.
                Args.SetData(StringDecryptor.Decrypt("", 61785), true);
                return true;
            }

            // Returning false with this message set makes OnFinish show it.
            errorMessageToDisplay = SCS900Strings.Err_BaseSettingsInUseFormat(NLSmartString.FromFixedText(interferingBase));
            return false;
        }

        // When the setup does not match, no check runs and the stored flag is left as it was.
        return true;
    }

    /// <summary>
    /// True only in Base setup mode when the base used a 900 MHz radio, a PacCrest radio or exactly
    /// one base; for example, Base mode without either radio and with 2 bases gives false, and the
    /// check is skipped.
    /// </summary>
    protected bool MatchesLastRadioSetup()
    {
        int lastSetupMode = Framework.WorkflowArgs.ConnectGPSArgs.LastSetupMode.IntValue;
        if (lastSetupMode == (int)GpsSetupMode.Base)
        {
            if ((Framework.WorkflowArgs.ConnectGPSArgs.LastBaseRadio900Mhz.BoolValue == true) ||
                (Framework.WorkflowArgs.ConnectGPSArgs.LastBaseRadioPacCrest.BoolValue == true) ||
                (Framework.WorkflowArgs.ConnectGPSArgs.NumOfBases.IntValue == 1))
            {
                return true;
            }
        }
        return false;

    }

    protected override bool OnFinish()
    {
        if (this.IsSuccess == false)
        {
            if (errorMessageToDisplay != null)
            {
                ShowErrorMessage(errorMessageToDisplay);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// In Base mode this shows the skipping message and signals cancelEvent to end the running
    /// check; the result is true in every case.
    /// </summary>
    protected override bool OnCancel()
    {
        if (Framework.WorkflowArgs.ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base)
        {
            UpdateWaitMessageBox(SCS900Strings.Wait_Skipping);
            cancelEvent.Set();
            return true;
        }
        return true;
    }
}

class SetupBaseRadioCommand : AsynchronousCommand
{
    NLManualResetEvent cancelEvent;
    WorkflowPanelTask task;
    NLSmartString errorMessageToDisplay;

    public override bool IsCancelEnabled
    {
        get
        {
            return true;
        }
    }
    public SetupBaseRadioCommand(WorkflowPanelTask task)
        : base(task)
    {
        this.task = task;
    }

    protected override bool OnStart()
    {
        return true;
    }

    protected override bool OnExecute()
    {
        // Uses the same condition as ClearRadioCheckCommand, so both commands act on the same
        // setups.
        if (MatchesPreviousRadioSetup())
        {
            // The null test comes first because casting a missing (null) value to bool would
            // throw; a missing or false flag skips radio setup and still returns true.
            if ((Args.GetData(StringDecryptor.Decrypt("", 61785)) != null) &&
                ((bool)Args.GetData(StringDecryptor.Decrypt("", 61785)) == true))
            {
                // SetUpBaseRadio is tried a second time after a first failure, and only two
                // failures in a row report an error.
                if (GPSInterface.TheReceivers.SetUpBaseRadio(
                       Framework.WorkflowArgs.ConnectGPSArgs.LastBaseRadioPacCrest.BoolValue,
                        Framework.WorkflowArgs.ConnectGPSArgs.LastBaseRadio900Mhz.BoolValue) == false)
                {
                    if (GPSInterface.TheReceivers.SetUpBaseRadio(
                           Framework.WorkflowArgs.ConnectGPSArgs.LastBaseRadioPacCrest.BoolValue,
                            Framework.WorkflowArgs.ConnectGPSArgs.LastBaseRadio900Mhz.BoolValue) == false)
                    {
                        // The error is shown here directly and the command returns false.
                        ShowErrorMessage(Brimeto.TELMELIX.Resources.SCS900Strings.Err_FailedToSetRadio);
                        return false;
                    }
                }
            }
        }
        return true;
    }

    protected bool MatchesPreviousRadioSetup()
    {
        int lastSetupMode = Framework.WorkflowArgs.ConnectGPSArgs.LastSetupMode.IntValue;
        if (lastSetupMode == (int)GpsSetupMode.Base)
        {
            if ((Framework.WorkflowArgs.ConnectGPSArgs.LastBaseRadio900Mhz.BoolValue == true) ||
                (Framework.WorkflowArgs.ConnectGPSArgs.LastBaseRadioPacCrest.BoolValue == true) ||
                (Framework.WorkflowArgs.ConnectGPSArgs.NumOfBases.IntValue == 1))
            {

                return true;
            }
        }
        return false;

    }
                
    protected override bool OnFinish()
    {
        if (this.IsSuccess == false)
        {
            if (errorMessageToDisplay != null)
            {
                ShowErrorMessage(errorMessageToDisplay);
                return false;
            }
        }
        return true;
    }

    protected override bool OnCancel()
    {
        // Nothing here interrupts a SetUpBaseRadio call that is already running.
        return true;
    }
}
#endregion
