/*
 * Offers a Yes/No choice of transmitting through the internal radio, and connects and classifies
 * that radio. The combo starts from the shared TransmitByRadio argument, and OnValidateData writes
 * the choice back to it. OnAction reads the same argument, and when it is Yes, checks that the
 * receiver can transmit and records the radio type. The public checks read these stored arguments.
 */
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Driver.GPS;
using ConnectGPSArgs = Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs;

class RadioTransmitTask : WorkflowPanelTask
{
    #region Internal Control Definitions

    IGCComboBoxControl comboInternalRadio;
    #endregion

    public override NLSmartString TaskName
    {
        get { return SCS900Strings.Task_TransmitViaInternalRadio; }
    }

    public RadioTransmitTask(IWorkflowArgs iwfArgs)
        : base(iwfArgs)
    {

    }

    #region Overridden Functions

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        comboInternalRadio = UIFactory.CreateComboBoxControl();

        comboInternalRadio.LabelText = SCS900Strings.Lbl_TransmitByRadio;

        comboInternalRadio.AddItem(SCS900Strings.Value_Yes);
        comboInternalRadio.AddItem(SCS900Strings.Value_No);
        comboInternalRadio.AutoPopupInTask = true;

        // Index 0 is Yes and index 1 is No, following the AddItem order above, so true selects 0.
        comboInternalRadio.SelectedIndex = (ConnectGPSArgs.TransmitByRadio.BoolValue ? 0 : 1);

        panel.AddControl(comboInternalRadio);


        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;

        // OnAction and the public checks read this argument, so index 0 must stay the Yes entry.
        SetBoolParamValue(ConnectGPSArgs.TransmitByRadio, comboInternalRadio.SelectedIndex == 0);
        return true;
    }

    protected override bool OnAction()
    {
        bool ok = ConnectGPSArgs.TransmitByRadio.BoolValue;
        // With No chosen, the task succeeds without touching the receivers.
        if (!ok)
            return true;

        // If connecting fails, the transmit check is skipped but the radio type is still recorded
        // below.
        if ( GPSInterface.TheReceivers.ConnectToInternalRadio())
        {
            if( !GPSInterface.TheReceivers.CanBaseRadioTransmit())
            {
                ShowErrorMessage(SCS900Strings.Err_BaseRadioCannotTransmit);
                return false; // not allowed to broadcast from a receiver that can't; just abort
            }

            GPSInterface.TheReceivers.SetRadioMode(false, -1);
        }

        bool isIP = false;
        // isIP is filled through the ref argument alongside the returned flag.
        bool is900Mhz = GPSInterface.TheReceivers.Is900MhzRadio(ref isIP);
        SetBoolParamValue(ConnectGPSArgs.LastBaseRadio900Mhz, is900Mhz);
        SetBoolParamValue(ConnectGPSArgs.LastBaseRadio900IP, isIP);
        SetBoolParamValue(ConnectGPSArgs.LastBaseRadioPacCrest, false);

        return true;
    }
    #endregion
    #region Public Functions

    public bool IsLastBase900Mhz()
    {
        int cci = ConnectGPSArgs.LastBaseCorrectionMethod.IntValue;

        // This guard makes both this method and IsNotLastBase900Mhz return false when the method
        // is not 3 or No was chosen.
        if (!((cci == 3) && ConnectGPSArgs.TransmitByRadio.BoolValue))
            return false;


        return ConnectGPSArgs.LastBaseRadio900Mhz.BoolValue;

    }

    public bool IsNotLastBase900Mhz()
    {
        int cci = ConnectGPSArgs.LastBaseCorrectionMethod.IntValue;

        if (!((cci == 3) && ConnectGPSArgs.TransmitByRadio.BoolValue))
            return false;

        return !ConnectGPSArgs.LastBaseRadio900Mhz.BoolValue;
    }

    public bool IsMethod3WithoutRadio()
    {
        // Unlike the two methods above, this compares against the enum value rather than a
        // literal.
        return ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.InternetRadio &&
            ConnectGPSArgs.TransmitByRadio.BoolValue == false;
    }
    #endregion
}
