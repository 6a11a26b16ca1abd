/*
 * Lets the user choose a Bluetooth utility locator from the devices a scan has found, and stores
 * its name and address as workflow parameters. The workflow has one panel task, which is both its
 * initial and final task. That task fills a combo box from the receivers' found-device list, with
 * a scan entry always at the top. The asynchronous scan command runs before the panel is shown,
 * and again whenever the scan entry is picked or actioned. Validation stores the selected name,
 * then looks that name up in the found list to store the matching address as text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using WorkflowArgs = Brimeto.TELMELIX.Framework.WorkflowArgs;

namespace Brimeto.TELMELIX.Driver.GPS
{
    /// <summary>
    /// Panel task whose combo box holds the fixed scan entry at index 0 and found device names from
    /// index 1 onward.
    /// </summary>
    public class SelectBtDevicesTask : WorkflowPanelTask
    {
        private IGCComboBoxControl activeBluetoothDevices;

        public override NLSmartString TaskName
        {
            get
            {
                // The task title combines the Bluetooth device label with the last device name
                // held in the connect-GPS arguments.
                return base.GetDefaultSettingTaskName(SCS900Strings.Lbl_BluetoothDevice, WorkflowArgs.ConnectGPSArgs.LastBtDeviceName);
            }
        }

        private NLManualResetEvent m_resetEvent;

        public SelectBtDevicesTask(IWorkflowArgs args)
            : base(args)
        {
            // Registers a scan as the pre-command, with OnRefreshPanel as its callback, so the
            // list can be rebuilt from that scan's results.
            SetPreCommand(new ScanForBtDevicesCommand(this), OnRefreshPanel);

            m_resetEvent = new NLManualResetEvent(false);

            SetActionButtonText(SCS900Strings.Btn_Select);
        }

        protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
        {
            activeBluetoothDevices = UIFactory.CreateComboBoxControl();
            activeBluetoothDevices.LabelText = SCS900Strings.Lbl_BluetoothDevice;

            activeBluetoothDevices.WidthType = UIControlWidthType.Full;

            activeBluetoothDevices.AutoPopupInTask = true;
            activeBluetoothDevices.FavoriteEnabled = true;

            panel.AddControl(activeBluetoothDevices);

            // The list is filled before the change handler is attached, so setting SelectedIndex
            // during this first fill cannot start a scan.
            InitializeList();

            activeBluetoothDevices.OnSelectedItemChanged += (s, e) =>
            {
                this.SelectedItemChanged();
            };

            return true;
        }

        protected void OnRefreshPanel()
        {
            InitializeList();
        }

        protected void SelectedItemChanged()
        {
            // Picking the scan entry starts a scan at once rather than waiting for the action
            // button.
            if (activeBluetoothDevices.SelectedItem.ToSmartString() == SCS900Strings.Item_ScanForDevice)
            {
                RunScanCommand();
            }
        }

        protected void RunScanCommand()
        {
            var scanCommand = new ScanForBtDevicesCommand(this);
            RunCommandUntilFinish(scanCommand);

            // When command is canceled or fails to get any device
            if (scanCommand.IsCancelled || !scanCommand.IsSuccess)
            {
                // On cancel or failure the selection goes back to the scan entry and the existing
                // items are kept.
                activeBluetoothDevices.SelectedIndex = 0;
                return;
            }

            // Update list.
            InitializeList();
            RefreshPanelDisplay();
        }

        protected void InitializeList()
        {
            // Rebuilds the list from scratch: the scan entry first, then one item per found device
            // in list order. For example, with devices A and B the items are scan, A, B and index
            // 1 (A) is selected; with none found, only the scan entry remains, at index 0.
            activeBluetoothDevices.RemoveAll();

            activeBluetoothDevices.AddItem(
                SCS900Strings.Item_ScanForDevice, true, false);

            List<BtDevice> foundBtDevices = new List<BtDevice>();
            // The out parameter replaces the list, so the empty list created above is discarded.
            GPSInterface.TheReceivers.GetFoundBtDevices(out foundBtDevices);

            //Choose first device if we have one.
            if (foundBtDevices.Count > 0)
            {
                for (int i = 0; i < foundBtDevices.Count; i++)
                {
                    activeBluetoothDevices.AddItem(NLSmartString.FromFixedText(foundBtDevices[i].Name));
                }

                activeBluetoothDevices.SelectedIndex = 1;
            }
            else
            {
                activeBluetoothDevices.SelectedIndex = 0;
            }
        }

        protected override bool OnValidateData(out NLSmartString errorMsg)
        {
            errorMsg = null;
            List<BtDevice> foundBtDevices;
            // A null selection fails with a message. Choosing the scan entry passes without
            // storing anything.
            if (activeBluetoothDevices.SelectedItem == null)
            {
                errorMsg = SCS900Strings.Err_SelectAnItem;
                return false;
            }
            else if (activeBluetoothDevices.SelectedItem.ToSmartString() != SCS900Strings.Item_ScanForDevice)
            {
                SetParamValue(WorkflowArgs.ConnectUtilityLocatorArgs.SelectedBtUtilityLocator,
                    activeBluetoothDevices.SelectedItem.ToSmartString());

                // An empty stored name fails without setting errorMsg.
                if (WorkflowArgs.ConnectUtilityLocatorArgs.SelectedBtUtilityLocator.Value.IsEmpty())
                {
                    return false;
                }

                ulong address = 0;

                GPSInterface.TheReceivers.GetFoundBtDevices(out foundBtDevices);
                // A null list becomes empty, so the search below runs zero times.
                if (foundBtDevices == null)
                {
                    foundBtDevices = new List<BtDevice>();
                }

                int indexBtDevice;
                // Exact name match; the first matching device supplies the address. If no device
                // matches, the name is still stored, the address parameter is left unset, and
                // validation succeeds.
                for (indexBtDevice = 0; indexBtDevice < foundBtDevices.Count; ++indexBtDevice)
                {
                    if (WorkflowArgs.ConnectUtilityLocatorArgs.SelectedBtUtilityLocator.StringValue.Equals(foundBtDevices[indexBtDevice].Name))
                    {
                        address = foundBtDevices[indexBtDevice].Address;

                        StringBuilder addressBuf = new StringBuilder(25);
                        // The wrapper writes the text form of the numeric address into the buffer,
                        // which is then stored as a fixed-text parameter.
                        GpsAPIWrapper.rtkBTDeviceToString(ref address, addressBuf);
                        SetParamValue(WorkflowArgs.ConnectUtilityLocatorArgs.SelectedDeviceBtAddress,
                            NLSmartString.FromFixedText(addressBuf.ToString()));
                        break;
                    }
                }
            }

            return true;
        }

        protected override bool OnAction()
        {
            // Returning false keeps the workflow on this panel after a scan; any device selection
            // lets the action proceed.
            if (activeBluetoothDevices.SelectedItem.ToSmartString() == SCS900Strings.Item_ScanForDevice)
            {
                RunScanCommand();
                return false;
            }
            return true;
        }
    }

    //=======  ScanForBtDevicesCommand  =========
    public class ScanForBtDevicesCommand : AsynchronousCommand
    {
        /// <summary>
        /// This event is handed to the receiver scan call, which is how a cancel request reaches a
        /// running scan.
        /// </summary>
        private NLManualResetEvent m_cancelEvent;

        public override bool IsCancelEnabled
        {
            get { return true; }
        }

        protected override NLSmartString InitMsg
        {
            get
            {
                return SCS900Strings.Wait_BluetoothQueryDevices;
            }
        }

        protected override bool ShouldDelayStart
        {
            get
            {
                return true;
            }
        }

        public ScanForBtDevicesCommand(WorkflowPanelTask task) :
            base(task)
        {
            m_cancelEvent = new NLManualResetEvent(false);
        }

        protected override bool OnStart()
        {
            // Clears any earlier cancel signal before a scan begins.
            m_cancelEvent.Reset();
            UpdateWaitMessageBox(SCS900Strings.Wait_BluetoothQueryDevices);

            return true;
        }

        protected override bool OnExecute()
        {
            GPSInterface.TheReceivers.ScanForUtilityLocator(m_cancelEvent);

            // The execute result depends on IsCancelled being checked after the scan call returns.
            if (IsCancelled)
            {
                return false;
            }

            return true;
        }

        protected override bool OnFinish()
        {
            if (IsCancelled)
            {
                return false;
            }

            List<BtDevice> foundBtDevices = new List<BtDevice>();
            GPSInterface.TheReceivers.GetFoundBtDevices(out foundBtDevices);

            // Finishing needs at least one found device; otherwise an error is shown and false is
            // returned.
            if (foundBtDevices.Count == 0)
            {
                ShowErrorMessage(SCS900Strings.Err_NoBluetoothDevicesFound);
                return false;
            }

            return true;
        }

        protected override bool OnCancel()
        {
            var msg = SCS900Strings.Wait_Cancelling;
            this.UpdateWaitMessageBox(msg);
            // The message is changed to cancelling before the scan is signalled to stop.
            m_cancelEvent.Set();
            return true;
        }
    }

    public class UtilityLocatorConnectWorkflow : GPSBasePanelWorkflow
    {
        protected SelectBtDevicesTask m_selectTask;

        public override NLSmartString WorkflowName
        {
            get
            {
                return SCS900Strings.Workflow_ScanUtilityLocator;
            }
        }

        public UtilityLocatorConnectWorkflow(IWorkflowArgs args)
            : base(args)
        {
            // The same task instance is both initial and final, so the workflow is a single panel,
            // and OnWorkflowAccept adds no extra check.
            m_selectTask = new SelectBtDevicesTask(args);

            AddInitialTask(m_selectTask);

            SetFinalTask(m_selectTask);
        }

        protected override bool OnWorkflowAccept()
        {
            return true;
        }
    }
}
