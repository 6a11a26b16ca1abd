/*
 * Finds out which RTK base the receiver hears and lets the user confirm that base or pick one of
 * several. The constructor registers BaseNameLookupCommand as an asynchronous pre-command together
 * with FillBaseList. The command waits, and can be cancelled, for a base name from the receivers
 * and stores the name and position in ConnectGPSArgs. FillBaseList builds the combo box either
 * from the receivers' multiple-base list or from a single name. OnAction writes the chosen base
 * name and station id back to the arguments and records the name as LastBaseName. The combo index
 * is treated as an index into a freshly fetched base list, so the item order has to match the list
 * order.
 */
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using static Brimeto.TELMELIX.Driver.GPS.GPSInterface;
using Brimeto.TELMELIX.Driver.Instrument;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;

internal class BaseSelectionPanelTask : WorkflowPanelTask
{
    protected IGCComboBoxControl baseComboBox;

    public override NLSmartString TaskName
    {
        get
        {
            return GetDefaultSelectionTaskName(SCS900Strings.Lbl_LastConnectedBase,  ConnectGPSArgs.LastBaseName);
        }
    }

    public BaseSelectionPanelTask(IWorkflowArgs args) : base(args)
    {
        // FillBaseList is passed along with the lookup so the combo can be rebuilt from the values
        // the lookup stores.
        SetPreCommand(new BaseNameLookupCommand(this), FillBaseList);
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        baseComboBox = UIFactory.CreateComboBoxControl();
        baseComboBox.WidthType = UIControlWidthType.Full;
        baseComboBox.LabelText = SCS900Strings.Lbl_ConnectedToBase;
        baseComboBox.AutoPopupInTask = true;
        panel.AddControl(baseComboBox);
        // The list is filled at creation so the box has content before any lookup result arrives.
        FillBaseList();
        return true;
    }

    private void FillBaseList()
    {
        bool baseSelected = false;
        IGCComboBoxControl comboBox = baseComboBox;
        // Clearing first lets FillBaseList be called again, as after a failed quick accept,
        // without duplicating items.
        comboBox.RemoveAll();

        // In the single-base branch exactly one item is added: the received name, else the last
        // connected name, else the N/A text.
        if (ConnectGPSArgs.MultipleBasesFound.BoolValue)
        {
            List<MultiBaseInfo> list = new List<MultiBaseInfo>();
            TheReceivers.GetMultipleBaseList(ref list);
            NLSmartString itemText;
            for (int i = 0; i < list.Count; i++)
            {
                itemText = SCS900Strings.Value_ConnectedBaseFormat(NLSmartString.FromFixedText(list[i].baseName), NLSmartString.From(list[i].iReception));
                baseComboBox.AddItem(itemText);
                // If several entries carry the last base name, the later assignment wins and the
                // last match stays selected.
                if (ConnectGPSArgs.LastBaseName.IsValid && ConnectGPSArgs.LastBaseName.StringValue == list[i].baseName)
                {
                    baseComboBox.SelectedIndex = i;
                    baseSelected = true;
                }
            }
        }
        else
        {
            if (ConnectGPSArgs.ReceivedBaseName.IsValid)
            {
                baseComboBox.AddItem(ConnectGPSArgs.ReceivedBaseName.Value);
            }
            else
            {
                if (ConnectGPSArgs.LastBaseName.IsValid)
                {
                    baseComboBox.AddItem(ConnectGPSArgs.LastBaseName.Value);
                }
                else
                {
                    baseComboBox.AddItem(SCS900Strings.Value_N_A);
                }
            }
        }

        // When no entry matched the last base, or the branch added a single item, the first item
        // is selected.
        if (!baseSelected)
        {
            baseComboBox.SelectedIndex = 0;
        }
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        // There is no check here: the selection is always accepted and OnAction does the work.
        errorMsg = null;
        return true;
    }

    protected override bool OnAction()
    {
        if (ConnectGPSArgs.MultipleBasesFound.BoolValue)
        {
            // Quick accept ignores the combo box and reconnects to the last base by name; if that
            // name is not in the list, it shows an error, rebuilds the list and returns false so
            // the step does not complete.
            if (ShouldAllowQuickAccept)
            {
                bool baseFound = false;
                List<MultiBaseInfo> list = new List<MultiBaseInfo>();
                TheReceivers.GetMultipleBaseList(ref list);
                for (int i = 0; i < list.Count; i++)
                {
                    // With duplicate names, the values from the last matching entry are the ones
                    // left in the arguments.
                    if (ConnectGPSArgs.LastBaseName.IsValid && ConnectGPSArgs.LastBaseName.StringValue == list[i].baseName)
                    {
                        baseFound = true;
                        SetParamValue(ConnectGPSArgs.ReceivedBaseName, NLSmartString.FromFixedText(list[i].baseName));
                        SetIntParamValue(ConnectGPSArgs.SelectedBaseId, list[i].iStationIndex);
                    }
                }
                if (!baseFound)
                {
                    ShowErrorMessage(SCS900Strings.Err_Base_FailedToConnect);
                    FillBaseList();
                    return false;
                }
            }
            else
            {
                List<MultiBaseInfo> list = new List<MultiBaseInfo>();
                // The list is fetched again, so its length can differ from what FillBaseList
                // showed, hence the bound check before indexing.
                int iSelected = baseComboBox.SelectedIndex;
                TheReceivers.GetMultipleBaseList(ref list);
                if (list.Count > 0 && iSelected < list.Count)
                {
                    int iStationIndex = list[iSelected].iStationIndex;
                    SetParamValue(ConnectGPSArgs.ReceivedBaseName, NLSmartString.FromFixedText(list[iSelected].baseName));
                    SetIntParamValue(ConnectGPSArgs.SelectedBaseId, iStationIndex);
                }
            }
        }
        else if (!ShouldAllowQuickAccept)
        {
            // In the single-base case without quick accept, SelectedBaseId is set to -1 instead of
            // a station index from the list.
            SetIntParamValue(ConnectGPSArgs.SelectedBaseId, -1);
        }
        // Every path that reaches here copies ReceivedBaseName into LastBaseName; in the
        // single-base quick-accept case ReceivedBaseName keeps whatever value it already had.
        SetParamValue(ConnectGPSArgs.LastBaseName, ConnectGPSArgs.ReceivedBaseName.Value);
        return true;
    }

    public bool HasBaseNameChanged()
    {
        if (ConnectGPSArgs.LastBaseName.Value != ConnectGPSArgs.ReceivedBaseName.Value)
        {
            return true;
        }
        return false;
    }

    private class BaseNameLookupCommand : AsynchronousCommand
    {
        /// <summary>
        /// Passed into the receiver wait in OnExecute so that OnCancel can end that wait by setting
        /// it.
        /// </summary>
        private NLManualResetEvent cancelEvent;

        private bool baseNameReceived;

        private WorkflowPanelTask ownerTask;

        public override bool IsCancelEnabled
        {
            get
            {
                return true;
            }
        }

        public BaseNameLookupCommand(WorkflowPanelTask task) : base(task)
        {
            ownerTask = task;
            // The event starts unsignalled, so the wait runs until a base name arrives or cancel
            // is pressed.
            cancelEvent = new NLManualResetEvent(false);
        }

        protected override bool OnStart()
        {
            UpdateWaitMessageBox(SCS900Strings.Wait_CheckingForRTKCorrections);
            return true;
        }

        protected override bool OnExecute()
        {
            GpsAPIWrapper.RTK_BASEINFO baseInfo;
            // The 900 MHz radio flag from the last connection is passed through to the receiver
            // query.
            if (TheReceivers.HaveReceivedBaseName(cancelEvent, ConnectGPSArgs.LastRadio900Mhz.BoolValue, out baseInfo))
            {
                SetParamValue(ConnectGPSArgs.ReceivedBaseName, NLSmartString.FromFixedText(baseInfo.strBaseName));
                SetDoubleParamValue(ConnectGPSArgs.ReceivedBaseLatitude, baseInfo.basePosition.dLat);
                SetDoubleParamValue(ConnectGPSArgs.ReceivedBaseLongitude, baseInfo.basePosition.dLng);
                SetDoubleParamValue(ConnectGPSArgs.ReceivedBaseHeight, baseInfo.basePosition.dHt);
                baseNameReceived = true;
            }
            // The command succeeds even when no base name arrived, and the base arguments then
            // keep their previous values.
            return true;
        }

        protected override bool OnFinish()
        {
            return true;
        }

        protected override bool OnCancel()
        {
            UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
            // Setting the event signals the wait inside HaveReceivedBaseName to stop.
            cancelEvent.Set();
            return true;
        }
    }
}
