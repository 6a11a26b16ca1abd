/*
 * Shows a workflow panel where the user picks a Bluetooth device for a GPS base receiver and then
 * connects to it. The combo box always begins with a scan entry, followed by either the saved
 * device list or the results of a scan. Choosing the scan entry runs a scan command and rebuilds
 * the list. Validation stores the chosen name in the connect arguments and, when that name matches
 * a listed device, also stores its address as text. The connect command later reads that address,
 * makes the resulting receiver active and records the receiver's name, but it stops early when a
 * select-only argument is set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Resources;
using WorkflowArgs = Brimeto.TELMELIX.Framework.WorkflowArgs;

namespace Brimeto.TELMELIX.Driver.GPS
{
    public class GPSBaseSelectBtDevicesTask : WorkflowPanelTask
    {
        private IGCUIFactory uiFactory;
        private IGCComboBoxControl deviceComboBox;
        private NLManualResetEvent waitEvent;
        /// <summary>
        /// Becomes true after a successful scan, or when nothing is saved. While true,
        /// InitializeList and OnValidateData read the found-devices list instead of the saved list.
        /// </summary>
        private bool devicesScanned;

        public override NLSmartString TaskName
        {
            get
            {
                return SCS900Strings.Lbl_BluetoothDevice;
            }
        }
        public GPSBaseSelectBtDevicesTask(IWorkflowArgs args)
            : base(args)
        {
            base.SetActionButtonText(SCS900Strings.Btn_Select);
            waitEvent = new NLManualResetEvent(false);
            // ConnectBtReceiverCommand reads LastBaseBtDeviceAddress, and in this class only
            // OnValidateData sets that value.
            SetPostCommands(new WorkflowCommand[] { new ConnectBtReceiverCommand(this), new RefreshBtDevicesCommand(this) });
        }
        protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
        {
            uiFactory = UIFactory;
            deviceComboBox = UIFactory.CreateComboBoxControl();
            deviceComboBox.LabelText = SCS900Strings.Lbl_BluetoothDevice;
            deviceComboBox.WidthType = UIControlWidthType.OneColumn;
            deviceComboBox.AutoPopupInTask = true;

            deviceComboBox.FavoriteEnabled = true;
            panel.AddControl(deviceComboBox);
            // The list is filled before the handler is attached, so the selections made while
            // building it cannot start a scan.
            InitializeList(true);
            deviceComboBox.OnSelectedItemChanged += new EventHandler(OnDeviceSelectionChanged);
            return true;
        }
        protected void SelectedItemChanged()
        {
            // Every new selection clears the connected flag, so an earlier connection is not taken
            // to apply to the new choice.
            base.ResetParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseBtDeviceIsConnected);
            // Only the scan entry triggers work here; picking a real device just clears the flag.
            if (deviceComboBox.SelectedItem.ToSmartString() == SCS900Strings.Item_ScanForDevice)
            {
                GPSBaseScanForBtDevicesCommand scanCommand = new GPSBaseScanForBtDevicesCommand(this);
                base.RunCommandUntilFinish(scanCommand);
                if (scanCommand.IsCancelled || !scanCommand.IsSuccess)
                {
                    // Falls back to index 0, the scan entry, and leaves devicesScanned unchanged,
                    // so the earlier list stays in place.
                    deviceComboBox.SelectedIndex = 0;
                    return;
                }
                // Setting the flag before rebuilding makes InitializeList show the found devices
                // instead of the saved list.
                devicesScanned = true;
                InitializeList(false);
                base.RefreshPanelDisplay();
            }
        }
        protected void InitializeList(bool bInitial)
        {
            List<BtDevice> devices;
            // Index 0 is always the scan entry, so the device at list position i appears at combo
            // index i + 1.
            deviceComboBox.RemoveAll();
            deviceComboBox.AddItem(SCS900Strings.Item_ScanForDevice, true, false);
            devices = new List<BtDevice>();
            GPSInterface.TheReceivers.LoadBtDeviceList(false, ref devices);
            // With no saved devices and no remembered name, the saved list has nothing to offer,
            // so the found-devices branch is used instead.
            if (devices.Count == 0 && !WorkflowArgs.ConnectGPSArgs.LastBaseBtDeviceName.IsValid)
            {
                devicesScanned = true;
            }
            if (!devicesScanned)
            {
                if (devices.Count > 0)
                {
                    // Defaults to the first device. For saved devices A, B, C with remembered name
                    // B, the loop sets selectedIndex to 2. If a name appears twice, the last match
                    // wins.
                    int selectedIndex = 1;

                    for (int index = 0; index < devices.Count; index++)
                    {
                        deviceComboBox.AddItem(NLSmartString.FromFixedText(devices[index].Name));

                        if (WorkflowArgs.ConnectGPSArgs.LastBaseBtDeviceName.IsValid)
                        {
                            if (WorkflowArgs.ConnectGPSArgs.LastBaseBtDeviceName.StringValue == devices[index].Name)
                                selectedIndex = index + 1;
                        }
                    }
                    deviceComboBox.SelectedIndex = selectedIndex;
                }
                else
                {
                    // There are no saved devices, but a remembered name exists, so that name is
                    // shown alone at index 1.
                    if (WorkflowArgs.ConnectGPSArgs.LastBaseBtDeviceName.IsValid)
                    {
                        deviceComboBox.AddItem(WorkflowArgs.ConnectGPSArgs.LastBaseBtDeviceName.Value);
                        deviceComboBox.SelectedIndex = 1;
                    }
                    else
                    {
                        deviceComboBox.SelectedIndex = 0;
                    }
                }
            }
            else
            {
                GPSInterface.TheReceivers.GetFoundBtDevices(out devices);
                if (devices.Count > 0)
                {
                    for (int index = 0; index < devices.Count; index++)
                    {
                        deviceComboBox.AddItem(NLSmartString.FromFixedText(devices[index].Name));
                    }
                    // After a scan, the scan entry stays selected rather than the first found
                    // device.
                    deviceComboBox.SelectedIndex = 0;
                }
                else
                {
                    // The remembered name is offered only on the first build. After a scan that
                    // found nothing, only the scan entry remains.
                    if (WorkflowArgs.ConnectGPSArgs.LastBaseBtDeviceName.IsValid && bInitial)
                    {
                        deviceComboBox.AddItem(WorkflowArgs.ConnectGPSArgs.LastBaseBtDeviceName.Value);
                        deviceComboBox.SelectedIndex = 1;
                    }
                    else
                        deviceComboBox.SelectedIndex = 0;
                }
            }
            // A missing select-only value counts as false, and then the method ends with the list
            // already built.
            object selectOnlyData = base.Args.GetData(StringDecryptor.Decrypt("", 60680));
            bool selectOnly = selectOnlyData != null ? (bool)selectOnlyData : false;
            if (!selectOnly)
            {
                return;
            }
            if (bInitial)
            {
                // In select-only mode on the first build, the scan entry is reselected. The list
                // is then opened through BeginInvoke on the active form, so the opening runs after
                // panel creation has returned.
                deviceComboBox.SelectedIndex = 0;
                ((IGCUIControl)uiFactory.GetActiveForm()).BeginInvoke(new Action(OpenDeviceList));
                return;
            }
            // On a rebuild, the list opens automatically only when the rebuild follows a scan.
            if (devicesScanned)
            {
                deviceComboBox.OpenComboBox();
            }
        }

        private void OpenDeviceList()
        {
            deviceComboBox.OpenComboBox();
        }

        protected override bool OnValidateData(out NLSmartString errorMsg)
        {
            errorMsg = null;
            if (deviceComboBox.SelectedItem == null)
            {
                errorMsg = SCS900Strings.Err_SelectAnItem;
                return false;
            }
            // The scan entry cannot be accepted. Opening the list prompts for a real device, and
            // validation fails without a message.
            if (deviceComboBox.SelectedItem.ToSmartString() == SCS900Strings.Item_ScanForDevice)
            {
                deviceComboBox.OpenComboBox();
                return false;
            }
            // The name is stored even if no matching device, and so no address, is found below.
            base.SetParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseBtDeviceName, deviceComboBox.SelectedItem.ToSmartString());
            if (WorkflowArgs.ConnectGPSArgs.LastBaseBtDeviceName.Value.IsEmpty())
                return false;
            UInt64 address = 0;
            List<BtDevice> devices = new List<BtDevice>();
            // Looks the name up in the same source that filled the list, so a name chosen from a
            // scan resolves against the found devices.
            if (devicesScanned)
                GPSInterface.TheReceivers.GetFoundBtDevices(out devices);
            else
                GPSInterface.TheReceivers.LoadBtDeviceList(false, ref devices);
            // The first device with an exactly equal name supplies the address. If none matches,
            // LastBaseBtDeviceAddress is not written here, and validation still returns true.
            for (int i = 0; i < devices.Count; i++)
            {
                if (!WorkflowArgs.ConnectGPSArgs.LastBaseBtDeviceName.StringValue.Equals(devices[i].Name))
                    continue;
                address = devices[i].Address;
                StringBuilder addressText = new StringBuilder(25);
                GpsAPIWrapper.rtkBTDeviceToString(ref address, addressText);
                base.SetParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseBtDeviceAddress, NLSmartString.FromFixedText(addressText.ToString()));
                break;
            }
            return true;
        }
        protected override bool OnAction()
        {
            // Marks the chosen device as connected; SelectedItemChanged clears this mark when the
            // selection changes.
            SetBoolParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseBtDeviceIsConnected, true);
            return true;
        }
        private void OnDeviceSelectionChanged(object sender, EventArgs e)
        {
            SelectedItemChanged();
        }
        /// <summary>
        /// Connects to the base receiver at the stored Bluetooth address. OnStart clears the active
        /// receiver, OnExecute makes a blocking connect that cancelEvent can interrupt, and
        /// OnFinish installs the resulting handle and then reports errors or stores receiver
        /// details.
        /// </summary>
        private class ConnectBtReceiverCommand : AsynchronousCommand
        {
            private GPSBaseSelectBtDevicesTask task;
            /// <summary>
            /// Reset at the start of each execute and set by OnCancel; it is passed to the connect
            /// call so a cancel can stop the attempt.
            /// </summary>
            private NLManualResetEvent cancelEvent;
            private IntPtr receiverHandle;
            private GpsAPIWrapper.rtkReceiverError receiverError;
            public override bool IsCancelEnabled
            {
                get
                {
                    return true;
                }
            }
            public ConnectBtReceiverCommand(GPSBaseSelectBtDevicesTask task)
                : base(task)
            {
                this.cancelEvent = new NLManualResetEvent(false);
                this.task = task;
            }
            protected override bool OnStart()
            {
                this.UpdateWaitMessageBox(SCS900Strings.Wait_Connecting);
                // Clears the active receiver so that no earlier receiver stays active during the
                // connection attempt.
                GPSInterface.TheReceivers.SetActiveReceiver(IntPtr.Zero);
                return true;
            }
            protected override bool OnExecute()
            {
                cancelEvent.Reset();
                UInt64 address = 0;
                String addressText = WorkflowArgs.ConnectGPSArgs.LastBaseBtDeviceAddress.StringValue;
                // Turns the text stored by OnValidateData back into the numeric address.
                GpsAPIWrapper.rtkStringToBTDevice(ref address, addressText);
                this.receiverHandle = GPSInterface.TheReceivers.ConnectToBtReceiver(address, this.cancelEvent, true, ref receiverError);
                // A zero handle means the connect failed, and receiverError then holds the reason.
                return this.receiverHandle != IntPtr.Zero;
            }
            protected override bool OnFinish()
            {
                NLSmartString modelName, serialNumber, receiverName;
                // The handle is installed before any check, so even a zero handle becomes active;
                // the cancel path below sets it back to zero explicitly.
                GPSInterface.TheReceivers.SetActiveReceiver(receiverHandle);
                object selectOnlyData = base.Args.GetData(StringDecryptor.Decrypt("", 60680));
                bool selectOnly = selectOnlyData != null ? (bool)selectOnlyData : false;
                // In select-only mode, the command ends once the receiver is active, skipping the
                // auto-base handling, error reporting and name storage.
                if (selectOnly)
                {
                    return true;
                }
                int autoBaseFlag = 0;
                GpsAPIWrapper.RTK_RECEIVERINFO receiverInfo;
                // The receiver's auto-base flag is copied into the arguments before being cleared
                // on the receiver, and this happens even when the connect failed.
                GPSInterface.TheReceivers.GetAutoBaseFlag(ref autoBaseFlag);
                base.SetIntParamValue(WorkflowArgs.ConnectGPSArgs.AutoBaseFlag, autoBaseFlag);
                if (autoBaseFlag != 0)
                {
                    GPSInterface.TheReceivers.SetAutoBaseFlag(0);
                }
                if (this.IsCancelled)
                {
                    GPSInterface.TheReceivers.SetActiveReceiver(IntPtr.Zero);
                    return false;
                }
                if (receiverHandle == IntPtr.Zero)
                {
                    // A lack of satellites gets its own message; every other failure gets the
                    // generic connect-failure message.
                    if (receiverError == GpsAPIWrapper.rtkReceiverError.rtkErrorNotEnoughSV)
                    {
                        this.ShowErrorMessage(SCS900Strings.Err_Base_NotEnoughSats);
                    }
                    else
                    {
                        this.ShowErrorMessage(SCS900Strings.Err_FailedToConnectToReceiver);
                    }
                    return false;
                }
                receiverInfo = new GpsAPIWrapper.RTK_RECEIVERINFO();
                GPSInterface.TheReceivers.GetReceiverInfo(ref receiverInfo);
                modelName = NLSmartString.FromFixedText(receiverInfo.strModelName);
                serialNumber = NLSmartString.FromFixedText(receiverInfo.strSerialNumber);
                // The display name combines the receiver's model name and serial number.
                receiverName = SCS900Strings.Value_ReceiverNameFormat(modelName, serialNumber);
                base.SetParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseReceiverName, receiverName);
                // Saves the name and address pair so the device appears in the saved list next
                // time.
                GPSInterface.TheReceivers.SaveDeviceToList(false, WorkflowArgs.ConnectGPSArgs.LastBaseBtDeviceName.StringValue, WorkflowArgs.ConnectGPSArgs.LastBaseBtDeviceAddress.StringValue);
                return true;
            }
            protected override bool OnCancel()
            {
                this.UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
                // Signals the event that the pending connect call was given, letting OnExecute
                // return.
                cancelEvent.Set();
                return true;
            }
        }
    }
}
