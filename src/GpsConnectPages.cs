/*
 * Holds two workflow panel tasks for connecting a GPS receiver. ComPortSelectPanelTask fills a
 * combo box with the COM ports the receivers report, adding the last used port when it is valid.
 * Validation parses the chosen item into the last used port parameter. The action then queries the
 * ports again and, if that stored port is gone, shows an error and refills the combo box.
 * InternalGpsConnectTask has no panel content and works only through its post command, which
 * connects the internal receiver asynchronously, makes it the active receiver and records the
 * internal correction type.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Driver.GPS;
using WorkflowArgs = Brimeto.TELMELIX.Framework.WorkflowArgs;

class ComPortSelectPanelTask : WorkflowPanelTask
{
    private IGCComboBoxControl m_comPortControl;
    private NLManualResetEvent m_waitEvent;
    /// <summary>
    /// Port numbers from the latest query; each query in OnCreatePanel and OnAction replaces the
    /// whole list, and the combo box is rebuilt from it.
    /// </summary>
    private List<int> m_listComPortsInCombobox = new List<int>();

    public override NLSmartString TaskName
    {
        get { return SCS900Strings.Lbl_COMPort; }
    }

    public ComPortSelectPanelTask(IWorkflowArgs args)
        : base(args)
    {
        m_waitEvent = new NLManualResetEvent(false);
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        m_listComPortsInCombobox.Clear();

        m_listComPortsInCombobox = GPSInterface.TheReceivers.Application.GetAvailableComPorts();

        m_comPortControl = UIFactory.CreateComboBoxControl();
        m_comPortControl.LabelText = SCS900Strings.Lbl_COMPort;
        m_comPortControl.WidthType = UIControlWidthType.FullSize;
        m_comPortControl.AutoPopupInTask = true;

        // With no ports reported the combo box gets one item: the last used port if valid,
        // otherwise a scanning placeholder that OnValidateData reports as unavailable.
        if (m_listComPortsInCombobox.Count == 0)
        {
            if (WorkflowArgs.ConnectGPSArgs.LastUsedComPort.IsValid)
            {
                m_comPortControl.AddItem(NLSmartString.FromFixedText(SCS900Strings.Common_COMx, WorkflowArgs.ConnectGPSArgs.LastUsedComPort.Value));
            }
            else
            {
                m_comPortControl.AddItem(NLSmartString.FromFixedText(SCS900Strings.Cmb_ScanningCOMPorts));
            }
        }
        else
        {
            bool lastUsedPortFoundInRegistryComPortList = false;

            for (int i = 0; i < m_listComPortsInCombobox.Count; i++)
            {
                m_comPortControl.AddItem(
                    Brimeto.Notelib.NLSmartString.FromFixedText(SCS900Strings.Common_COMx, Brimeto.Notelib.NLSmartString.From(m_listComPortsInCombobox[i])));

                // If Last Used Com port is found in the list, do not show it twice
                if (m_listComPortsInCombobox[i] == WorkflowArgs.ConnectGPSArgs.LastUsedComPort.IntValue)
                {
                    lastUsedPortFoundInRegistryComPortList = true;
                }
            }

            // Appends the last used port once, after the reported ports, when it is valid but was
            // not reported; e.g. ports 1 and 3 with last used 5 give three items, the third being
            // port 5.
            if ((lastUsedPortFoundInRegistryComPortList == false) && WorkflowArgs.ConnectGPSArgs.LastUsedComPort.IsValid )
            {
                m_comPortControl.AddItem(NLSmartString.FromFixedText(SCS900Strings.Common_COMx, WorkflowArgs.ConnectGPSArgs.LastUsedComPort.Value));
            }
            m_comPortControl.SelectedItem = (NLSmartString.FromFixedText(SCS900Strings.Common_COMx, WorkflowArgs.ConnectGPSArgs.LastUsedComPort.Value));
        }
        panel.AddControl(m_comPortControl);
        return true;
    }

    private void UpdateComboboxWithLatestScanResults()
    {
        // Clears any last used or placeholder entry so only freshly reported ports remain, then
        // preselects the first one when there is any.
        m_comPortControl.RemoveAll();

        for (int i = 0; i < m_listComPortsInCombobox.Count; i++)
        {
            m_comPortControl.AddItem(
                Brimeto.Notelib.NLSmartString.FromFixedText(SCS900Strings.Common_COMx, Brimeto.Notelib.NLSmartString.From(m_listComPortsInCombobox[i])));
        }

        if (m_comPortControl.Items.Any())
        {
            m_comPortControl.SelectedIndex = 0;
        }
    }

    // Returns true if the last used com port is found in the list, false if not
    private bool GetSelectedCOMPortFromCombobox()
    {
        bool lastUsedPortFound = false;

        // Compares against the stored last used port parameter rather than the combo box;
        // OnValidateData is where the selected item is written into that parameter.
        for (int i = 0; i < m_listComPortsInCombobox.Count; i++)
        {
            if (m_listComPortsInCombobox[i] == WorkflowArgs.ConnectGPSArgs.LastUsedComPort.IntValue)
            {
                // Found the index of port which was last used
                lastUsedPortFound = true;
                break;
            }
        }

        return lastUsedPortFound;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;
        // With the fake GPS no port is needed, so validation passes even with nothing selected.
        if (!GPSInterface.TheReceivers.IsFakeGPS)
        {
            if (m_comPortControl.SelectedItem == null)
            {
                errorMsg = SCS900Strings.Err_SelectAnItem;
                return false;
            }
            else
            {
                string selectedItem = m_comPortControl.SelectedItem.ToString();
                // Drops the first three characters, the prefix before the number in the COMx item
                // text, so COM4 leaves 4 for the parse below.
                selectedItem = selectedItem.Substring(3, selectedItem.Length - 3);

                // The placeholder shown while no port is known names no port.
                if (!short.TryParse(selectedItem, out short comPort))
                {
                    errorMsg = SCS900Strings.Err_ComPortNotAvailable;
                    return false;
                }
                SetIntParamValue(WorkflowArgs.ConnectGPSArgs.LastUsedComPort, comPort);
                return true;
            }
        }

        return true;
    }

    protected override bool OnAction()
    {
        m_listComPortsInCombobox.Clear();
        // Queries again so that a port removed after the panel was built is caught before
        // connecting.
        m_listComPortsInCombobox = GPSInterface.TheReceivers.Application.GetAvailableComPorts();

        bool comPortFound = GetSelectedCOMPortFromCombobox();

        if (comPortFound)
        {
            return true;
        }

        // On a missing port the error is shown, the combo box is rebuilt from the fresh list, and
        // returning false stops the task from going on.
        ShowErrorMessage(SCS900Strings.Err_ComPortNotAvailable);
        UpdateComboboxWithLatestScanResults();
        return false;
    }
}

/// <summary>
/// Task to connect the internal receiver
/// </summary>
class InternalGpsConnectTask : WorkflowPanelTask
{
    /// <summary>
    /// Name of the internal GPS receiver in messages.
    /// </summary>
    private const string g_internalGps = "Internal GPS";

    private NLManualResetEvent m_waitEvent;

    public override NLSmartString TaskName
    {
        get { return SCS900Strings.Task_ConnectToInternalGPS; }
    }

    public InternalGpsConnectTask(IWorkflowArgs args)
        : base(args)
    {
        m_waitEvent = new NLManualResetEvent(false);
        // Only the post command does the work here, which is why the panel, validation and action
        // overrides just return true.
        PostCommandOnly = true;
        SetPostCommand(new ConnectInternalGpsCommand(this));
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
    /// Connect to Internal GPS without any further workflow.
    /// </summary>
    private class ConnectInternalGpsCommand : AsynchronousCommand
    {
        private NLManualResetEvent m_waitEvent;
        private IntPtr m_receiver;             
        private Brimeto.TELMELIX.Driver.GPS.GpsAPIWrapper.rtkReceiverError rtkReceiverError;

        public override bool IsCancelEnabled { get { return true; } }

        public ConnectInternalGpsCommand(WorkflowPanelTask task)
            : base(task)
        {
            m_waitEvent = new NLManualResetEvent(false);
        }

        protected override bool OnStart()
        {
            UpdateWaitMessageBox(SCS900Strings.Wait_ConnectingInternalGPS);

            // Clears the active receiver before connecting, so no earlier receiver stays active
            // while the connection is being attempted.
            GPSInterface.TheReceivers.SetActiveReceiver(IntPtr.Zero);

            return true;
        }

        protected override bool OnExecute()
        {
            // Reset before the call so that a cancel signalled in an earlier run does not end this
            // connect at once; OnCancel sets this same event.
            m_waitEvent.Reset();
            (m_receiver) = GPSInterface.TheReceivers.ConnectInternalGps(m_waitEvent, ref rtkReceiverError);

            return true;
        }

        protected override bool OnFinish()
        {
            // The returned handle is made active first; on cancel it is cleared back to zero, and
            // a zero handle otherwise means the connect failed.
            GPSInterface.TheReceivers.SetActiveReceiver(m_receiver);

            if (IsCancelled)
            {
                GPSInterface.TheReceivers.SetActiveReceiver(IntPtr.Zero);
                return false;
            }

            if (m_receiver == IntPtr.Zero)
            {
                // Failed
                ShowErrorMessage(SCS900Strings.Err_FailedToConnectToXFormat(NLSmartString.FromFixedText(g_internalGps)));
                return false;
            }

            // The internal correction type is stored as an int, and only after a successful,
            // uncancelled connect.
            SetIntParamValue(WorkflowArgs.ConnectGPSArgs.LastCorrectionMethod, (int)Brimeto.TELMELIX.Framework.Position.GPSCorrectionTypes.Internal);
            return true;
        }

        protected override bool OnCancel()
        {
            UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
            m_waitEvent.Set();
            return true;
        }
    }
}
