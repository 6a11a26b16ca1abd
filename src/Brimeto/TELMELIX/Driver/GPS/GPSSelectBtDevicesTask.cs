/*
 * Lets the user pick a Bluetooth receiver in a workflow panel and then connects to it.
 * OnCreatePanel builds a combo box and fills it through InitializeList. Choosing the scan entry
 * runs a device scan and refills the list from the scan results. OnValidateData stores the chosen
 * name and its address string in the workflow args. OnAction sets the connected flag, and
 * ConnectBtReceiverCommand, registered as a post command, reads that address string back to
 * connect. The m_gotFoundResults flag decides whether both the list and the address lookup use the
 * saved device list or the scan results.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Resources;
using Brimeto.Notelib;
using WorkflowArgs = Brimeto.TELMELIX.Framework.WorkflowArgs;

namespace Brimeto.TELMELIX.Driver.GPS
{
    public class GPSSelectBtDevicesTask : WorkflowPanelTask
    {
        #region Members

        /// <summary>
        /// Index 0 of this combo is always the scan entry, because InitializeList adds it first;
        /// device names follow from index 1.
        /// </summary>
        private IGCComboBoxControl m_btDevices = null;

        private NLManualResetEvent m_foundAllBT = null;
        /// <summary>
        /// Once true, lists come from scan results instead of the saved list. It is set after a
        /// successful scan, or when there are no saved devices and no last device name, and nothing
        /// here sets it back to false.
        /// </summary>
        private bool m_gotFoundResults = false;

        public override Brimeto.Notelib.NLSmartString TaskName
        {
            get
            {
                // The task name combines the Bluetooth label with the last chosen device name.
                return GetDefaultSettingTaskName(SCS900Strings.Lbl_BluetoothDevice, WorkflowArgs.ConnectGPSArgs.LastBtDeviceName);
            }
        }

        #endregion
        public GPSSelectBtDevicesTask(IWorkflowArgs args)
            : base(args)
        {
            this.SetActionButtonText(Brimeto.TELMELIX.Resources.SCS900Strings.Btn_Select);
            m_foundAllBT = new NLManualResetEvent(false);

            SetPostCommands(new WorkflowCommand[] { new ConnectBtReceiverCommand(this), new RefreshBtDevicesCommand(this) });
        }


        /// <summary>
        /// The selection handler is attached only after InitializeList has run, so the selections
        /// made during this first fill do not call SelectedItemChanged.
        /// </summary>
        protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
        {
            m_btDevices = UIFactory.CreateComboBoxControl();
            m_btDevices.LabelText = Brimeto.TELMELIX.Resources.SCS900Strings.Lbl_BluetoothDevice;
            m_btDevices.WidthType = UIControlWidthType.Wide;
            m_btDevices.AutoPopupInTask = true;
            m_btDevices.FavoriteEnabled = true;
            panel.AddControl(m_btDevices);

            InitializeList(true);

            m_btDevices.OnSelectedItemChanged += new EventHandler(btDevices_OnSelectedItemChanged);

            return true;
        }

        protected void SelectedItemChanged()
        {
            GPSScanForBtDevicesCommand gpsSearchBtRcvsCmd = null;
            // Any change of selection clears the connected flag, so an earlier connection is not
            // taken for the newly chosen device.
            ResetParamValue(WorkflowArgs.ConnectGPSArgs.LastBtDeviceIsConnected);
            if (m_btDevices.SelectedItem.ToSmartString() == Brimeto.TELMELIX.Resources.SCS900Strings.Item_ScanForDevice)
            {
                gpsSearchBtRcvsCmd = new GPSScanForBtDevicesCommand(this);

                // Blocks until the scan command finishes, is cancelled or fails.
                RunCommandUntilFinish(gpsSearchBtRcvsCmd);

                if (gpsSearchBtRcvsCmd.IsCancelled || !gpsSearchBtRcvsCmd.IsSuccess)
                {
                    // On cancel or failure the list is left as it was, and the selection goes back
                    // to the scan entry.
                    m_btDevices.SelectedIndex = 0;
                    return;
                }

                m_gotFoundResults = true;

                // Passing false means that if the scan found nothing, the last device name is not
                // offered again and only the scan entry remains.
                InitializeList(false);
                RefreshPanelDisplay();
            }
        }

        protected void InitializeList(bool bInitial)
        {
            m_btDevices.RemoveAll();
            m_btDevices.AddItem(SCS900Strings.Item_ScanForDevice, true, false);

            List<BtDevice> pDevices = new List<BtDevice>();

            GPSInterface.TheReceivers.LoadBtDeviceList(true, ref pDevices);

            // With no saved devices and no known last device, the method goes straight to the
            // scan-results path.
            if (pDevices.Count == 0 && WorkflowArgs.ConnectGPSArgs.LastBtDeviceName.IsValid == false)
            {
                m_gotFoundResults = true;
            }

            if (m_gotFoundResults == false)
            {
                if (pDevices.Count > 0)
                {
                    // Defaults to the first device. If the last device name matches several
                    // entries, the last match wins. For example, with saved devices [A, B] and a
                    // last name of B, the index becomes 1 + 1 = 2.
                    int iDefaultIndex = 1;
                    for (int iDevice = 0; iDevice < pDevices.Count; iDevice++)
                    {
                        m_btDevices.AddItem(NLSmartString.FromFixedText(pDevices[iDevice].Name));

                        if (WorkflowArgs.ConnectGPSArgs.LastBtDeviceName.IsValid)
                        {
                            if (WorkflowArgs.ConnectGPSArgs.LastBtDeviceName.StringValue == pDevices[iDevice].Name)
                            {
                                iDefaultIndex = (iDevice + 1);
                            }
                        }
                    }

                    m_btDevices.SelectedIndex = iDefaultIndex;
                    return;
                }
                else
                {
                    // No saved devices, but a last device name is known: it is offered alone at
                    // index 1.
                    if (WorkflowArgs.ConnectGPSArgs.LastBtDeviceName.IsValid)
                    {
                        m_btDevices.AddItem(WorkflowArgs.ConnectGPSArgs.LastBtDeviceName.Value);
                        m_btDevices.SelectedIndex = 1;
                        return;
                    }

                    m_btDevices.SelectedIndex = 0;
                    return;
                }
            }
            else
            {
                // searched for BT receivers, will get the found results
                GPSInterface.TheReceivers.GetFoundBtDevices(out pDevices);
            }

            // Found devices are appended after the scan entry in the order the receiver layer
            // returns them.
            for (int iDevice = 0; iDevice < pDevices.Count; iDevice++)
            {
                m_btDevices.AddItem(NLSmartString.FromFixedText(pDevices[iDevice].Name));
            }

            if (pDevices.Count > 0)
            {
                // Index 0, the scan entry, stays selected even when devices were found.
                m_btDevices.SelectedIndex = 0;
                return;
            }
            
            if (WorkflowArgs.ConnectGPSArgs.LastBtDeviceName.IsValid)
            {
                // The last device name is offered only on the first fill, and only when the scan
                // results are empty.
                if (bInitial == true)
                {
                    m_btDevices.AddItem(WorkflowArgs.ConnectGPSArgs.LastBtDeviceName.Value);
                    m_btDevices.SelectedIndex = 1;
                    return;
                }
            }

            m_btDevices.SelectedIndex = 0;
        }

        protected override bool OnValidateData(out Brimeto.Notelib.NLSmartString errorMsg)
        {
            StringBuilder szBtAddress = null;

            errorMsg = null;
            INLFormattableSmartString selectedItem = m_btDevices.SelectedItem;
            // If nothing is selected, validation fails with a prompt to choose an item.
            if (selectedItem == null)
            {
                errorMsg = SCS900Strings.Err_SelectAnItem;
                return false;
            }
            
            if (m_btDevices.SelectedItem.ToSmartString() == Brimeto.TELMELIX.Resources.SCS900Strings.Item_ScanForDevice)
            {
                // Validating with the scan entry selected opens the list instead, so the user must
                // pick a real device.
                m_btDevices.OpenComboBox();
                return false;
            }

            // The name is stored before the lookup below. An empty name fails validation.
            SetParamValue(WorkflowArgs.ConnectGPSArgs.LastBtDeviceName, m_btDevices.SelectedItem.ToSmartString());
            if (WorkflowArgs.ConnectGPSArgs.LastBtDeviceName.Value.IsEmpty())
            {
                return false;
            }

            ulong address = 0;
            List<BtDevice> pDevices = new List<BtDevice>();
            // Uses the same source that filled the combo, so the selected name can match a device
            // here.
            if (m_gotFoundResults)
            {
                GPSInterface.TheReceivers.GetFoundBtDevices(out pDevices);
            }
            else
            {
                GPSInterface.TheReceivers.LoadBtDeviceList(true, ref pDevices);
            }

            // The first device whose name equals the stored name gives the address. Its 64-bit
            // value is turned into text in a 25-character buffer and saved for
            // ConnectBtReceiverCommand.
            for (int iDevice = 0; iDevice < pDevices.Count; iDevice++)
            {
                if (WorkflowArgs.ConnectGPSArgs.LastBtDeviceName.StringValue.Equals(pDevices[iDevice].Name) == false)
                {
                    continue;
                }

                address = pDevices[iDevice].Address;
                szBtAddress = new StringBuilder(25);
                GpsAPIWrapper.rtkBTDeviceToString(ref address, szBtAddress);
                SetParamValue(WorkflowArgs.ConnectGPSArgs.LastBtDeviceAddress, NLSmartString.FromFixedText(szBtAddress.ToString()));
                return true;
            }

            // No device matched, for example a last device name added to the list without an entry
            // behind it. Validation still passes, and LastBtDeviceAddress keeps whatever value it
            // already had.
            return true;
        }

        #region Action Methods

        protected override bool OnAction()
        {
            // Marks the chosen device as connected in the workflow args.
            SetBoolParamValue(WorkflowArgs.ConnectGPSArgs.LastBtDeviceIsConnected, true);
            return true;
        }
        #endregion
        #region Event Handlers
        public bool ReceiverIsSPS985()
        {
            return (WorkflowArgs.ConnectGPSArgs.LastReceiverIsSPS985() == true);
        }

        /// <summary>
        /// True only when the last receiver is neither an SPS985 nor an SPS585.
        /// </summary>
        public bool ReceiverIsNotSPSx85()
        {
            return (ReceiverIsSPS985() == false && ReceiverIsSPS585() == false);
        }

        public bool ReceiverIsSPS585()
        {
            return (WorkflowArgs.ConnectGPSArgs.LastReceiverIsSPS585() == true);
        }

        private void btDevices_OnSelectedItemChanged(object sender, EventArgs e)
        {
            SelectedItemChanged();
        }

        #endregion
        #region Command Methods
        /// <summary>
        /// Connects to the device whose address OnValidateData stored. OnStart clears the active
        /// receiver, OnExecute connects with a cancel event, and OnFinish either reports the error
        /// or makes the new handle active and records the receiver details.
        /// </summary>
        private class ConnectBtReceiverCommand : AsynchronousCommand
        {
            private GPSSelectBtDevicesTask m_parentTask;
            /// <summary>
            /// Passed to the connect call; OnCancel sets it to stop a connection that is still in
            /// progress.
            /// </summary>
            private NLManualResetEvent m_cancelEvent;
            private IntPtr m_hInterface;
            /// <summary>
            /// Filled by the connect call. OnFinish checks it to give the not-enough-satellites
            /// error its own message.
            /// </summary>
            private GpsAPIWrapper.rtkReceiverError RcvrError;

            public override bool IsCancelEnabled
            {
                get
                {
                    return true;
                }
            }

            public ConnectBtReceiverCommand(GPSSelectBtDevicesTask parentTask)
                : base(parentTask)
            {
                m_cancelEvent = new NLManualResetEvent(false);
                m_parentTask = parentTask;
            }

            protected override bool OnStart()
            {
                UpdateWaitMessageBox(SCS900Strings.Wait_Connecting);
                // Clears the active receiver before connecting, so no earlier receiver stays
                // active while this attempt runs.
                GPSInterface.TheReceivers.SetActiveReceiver(IntPtr.Zero);

                return true;
            }

            protected override bool OnExecute()
            {
                ulong address;
                string szBtAddress;
                // Reset first so that a cancel from an earlier run does not end this attempt at
                // once.
                m_cancelEvent.Reset();
                szBtAddress = WorkflowArgs.ConnectGPSArgs.LastBtDeviceAddress.StringValue;
                address = 0;
                // Turns the address text saved by OnValidateData back into the numeric device
                // address.
                GpsAPIWrapper.rtkStringToBTDevice(ref address, szBtAddress);
                m_hInterface = GPSInterface.TheReceivers.ConnectToBtReceiver(
                    address,
                    m_cancelEvent,
                    true,
                    ref RcvrError);
                // A zero handle means the connection failed; OnFinish reports why.
                if (m_hInterface == IntPtr.Zero)
                {
                    return false;
                }
                return true;
            }

            protected override bool OnFinish()
            {
                GpsAPIWrapper.RTK_RECEIVERINFO sRcvrInfo = new GpsAPIWrapper.RTK_RECEIVERINFO();

                if (this.IsCancelled)
                {
                    // After a cancel, the active receiver stays cleared.
                    GPSInterface.TheReceivers.SetActiveReceiver(IntPtr.Zero);
                    return false;
                }
                
                if (m_hInterface == IntPtr.Zero)
                {
                    if (RcvrError == GpsAPIWrapper.rtkReceiverError.rtkErrorNotEnoughSV)
                    {
                        base.ShowErrorMessage(SCS900Strings.Err_Base_NotEnoughSats);
                        return false;
                    }

                    base.ShowErrorMessage(SCS900Strings.Err_FailedToConnectToReceiver);

                    return false;
                }

                // Only a successful handle becomes the active receiver, and its model and serial
                // number are read from it.
                GPSInterface.TheReceivers.SetActiveReceiver(m_hInterface);

                NLSmartString ReceiverType;
                NLSmartString SerialNumber;
                NLSmartString RcvrName;
                GPSInterface.TheReceivers.GetReceiverInfo(ref sRcvrInfo);
                ReceiverType = NLSmartString.FromFixedText(sRcvrInfo.strModelName);
                SerialNumber = NLSmartString.FromFixedText(sRcvrInfo.strSerialNumber);
                // The receiver name is built from the model and serial number. It is written only
                // when it differs from the stored name, so an unchanged receiver leaves that
                // setting alone.
                RcvrName = SCS900Strings.Value_ReceiverNameFormat(ReceiverType, SerialNumber);
                SetParamValue(WorkflowArgs.ConnectGPSArgs.LastReceiverType, ReceiverType);
                if (WorkflowArgs.ConnectGPSArgs.LastReceiverName.Value != RcvrName)
                {
                    // receiver has changed
                    SetParamValue(WorkflowArgs.ConnectGPSArgs.LastReceiverName, RcvrName);
                }

                // Adds the device's name and address to the saved list, so the next fill can show
                // it without a scan.
                GPSInterface.TheReceivers.SaveDeviceToList(true, WorkflowArgs.ConnectGPSArgs.LastBtDeviceName.StringValue, WorkflowArgs.ConnectGPSArgs.LastBtDeviceAddress.StringValue);

                return true;
            }

            protected override bool OnCancel()
            {
                UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);

                // Signals the event passed to ConnectToBtReceiver so the connection attempt can
                // stop.
                m_cancelEvent.Set();

                return true;
            }
        }
        #endregion
    }
}
