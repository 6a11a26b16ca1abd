namespace Brimeto.TELMELIX.Driver.GPS
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.IO;
    using Brimeto.Notelib;
    using Brimeto.TELMELIX.Framework.Workflow;
    using System.Data;
    using Brimeto.TELMELIX.Framework.Settings;
    using Brimeto.TELMELIX.Framework.Position;
    using Brimeto.TELMELIX.Framework.WorkflowArgs;
    using Brimeto.TELMELIX.Framework.Utilities;
    using Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt;

    public partial class GPSInterface : IComponentObject, IPositionInterface
    {
        #region Methodes
        /// <summary>
        /// Will save the last connected device to the saved list for the Base or Rover devices
        /// </summary>
        /// <param name="bRover"> true for the Rover list, false for the Base list </param>
        /// <param name="sDeviceName"> name of the device </param>
        /// <param name="sDeviceAddress"> address of the device </param>
        public void SaveDeviceToList(bool bRover, string sDeviceName, string sDeviceAddress)
        {
            BluetoothDeviceList bluetoothDeviceList = new BluetoothDeviceList();
            string savedDevicesXml = bRover ? ConnectGPSArgs.UsedRoverBtDevices.StringValue : ConnectGPSArgs.UsedBaseBtDevices.StringValue;
            if (!string.IsNullOrEmpty(savedDevicesXml))
            {
                StringReader stringReader = new StringReader(savedDevicesXml);
                bluetoothDeviceList.ReadXml(stringReader);
            }
            // Removes an existing entry with the same device name, so reconnecting a known device
            // moves it to the end instead of listing it twice. Only the first match is removed.
            for (int index = 0; index < bluetoothDeviceList.BtDeviceDataTable.Count; index++)
            {
                if (bluetoothDeviceList.BtDeviceDataTable[index].DeviceName == sDeviceName)
                {
                    bluetoothDeviceList.BtDeviceDataTable[index].Delete();
                    break;
                }
            }
            // The list holds at most 10 devices. With 10 stored and a new name, the oldest entry
            // at index 0 is dropped before the append, so the count stays at 10.
            if (bluetoothDeviceList.BtDeviceDataTable.Count >= 10)
            {
                bluetoothDeviceList.BtDeviceDataTable[0].Delete();
            }
            // The newest device is always appended last, so the stored order runs from oldest to
            // most recent.
            bluetoothDeviceList.BtDeviceDataTable.AddBtDeviceDataTableRow(sDeviceName, sDeviceAddress);
            StringWriter stringWriter = new StringWriter();
            // Only the rows are written, without a schema. The typed BluetoothDeviceList supplies
            // the table structure when the text is read back.
            bluetoothDeviceList.WriteXml(stringWriter, XmlWriteMode.IgnoreSchema);
            string deviceListXml = stringWriter.ToString();
            // The quick modifier persists the new list into the ConnectGPSArgs parameter chosen by
            // bRover.
            WorkflowArgsQuickModifier modifier = WorkflowManager.Instance.CreateWorkflowArgsQuickModifier(typeof(ConnectGPSArgs));
            if (bRover)
            {
                modifier.SetValue(ConnectGPSArgs.UsedRoverBtDevices, NLSmartString.FromFixedText(deviceListXml));
                return;
            }
            modifier.SetValue(ConnectGPSArgs.UsedBaseBtDevices, NLSmartString.FromFixedText(deviceListXml));
        }
        /// <summary>
        /// Utility Locator
        /// Will load the saved list for either a Utility Locator device
        /// </summary>
        /// <param name="savedList"> reference to BtDevice List </param>
        /// <returns> indication of success </returns>
        public bool LoadBtUtilityLocatorList(ref List<BtDevice> savedList)
        {
            // The caller's list is always cleared first, even when nothing is stored.
            savedList.Clear();
            // Reloads the stored parameter from the site settings before reading it, so the list
            // reflects what is saved rather than a value cached earlier.
            WorkflowManager.Instance.ReloadParams(AllSiteSettings.Instance, new Param[]
            {
                UtilityLocatorSetupArgs.UsedBtUtiltiyLocatorDevices
            });
            string savedDevicesXml = UtilityLocatorSetupArgs.UsedBtUtiltiyLocatorDevices.StringValue;
            BluetoothDeviceList bluetoothDeviceList = new BluetoothDeviceList();
            // An empty stored value is not an error. The caller gets an empty list and true.
            if (string.IsNullOrEmpty(savedDevicesXml))
            {
                return true;
            }
            StringReader stringReader = new StringReader(savedDevicesXml);
            bluetoothDeviceList.ReadXml(stringReader);
            for (int index = 0; index < bluetoothDeviceList.BtDeviceDataTable.Count; index++)
            {
                string deviceName = bluetoothDeviceList.BtDeviceDataTable[index].DeviceName;
                StringBuilder address = new StringBuilder(bluetoothDeviceList.BtDeviceDataTable[index].BluetoothAddress);
                ulong deviceAddress = 0uL;
                GpsAPIWrapper.rtkStringToBTDevice(ref deviceAddress, address.ToString());
                BtDevice btDevice = new BtDevice(deviceAddress, deviceName);
                // Inserting at the front reverses the stored order, so the most recently saved
                // device comes first in savedList.
                savedList.Insert(0, btDevice);
            }
            return true;
        }
        /// <summary>
        /// Will save the last connected device to the saved list for the Utility Locator devices
        /// </summary>
        /// <param name="sDeviceName"> name of the device </param>
        /// <param name="sDeviceAddress"> address of the device </param>
        public void SaveUtilityLocatorToList(string sDeviceName, string sDeviceAddress)
        {
            BluetoothDeviceList bluetoothDeviceList = new BluetoothDeviceList();
            string savedDevicesXml = UtilityLocatorSetupArgs.UsedBtUtiltiyLocatorDevices.StringValue;
            if (!string.IsNullOrEmpty(savedDevicesXml))
            {
                StringReader stringReader = new StringReader(savedDevicesXml);
                bluetoothDeviceList.ReadXml(stringReader);
            }
            for (int index = 0; index < bluetoothDeviceList.BtDeviceDataTable.Count; index++)
            {
                // Matching is by name only. A device with the same name but a new address replaces
                // the old entry.
                if (bluetoothDeviceList.BtDeviceDataTable[index].DeviceName == sDeviceName)
                {
                    bluetoothDeviceList.BtDeviceDataTable[index].Delete();
                    break;
                }
            }
            // Same cap of 10 as the rover and base lists, with the oldest entry at index 0 dropped
            // first.
            if (bluetoothDeviceList.BtDeviceDataTable.Count >= 10)
            {
                bluetoothDeviceList.BtDeviceDataTable[0].Delete();
            }
            bluetoothDeviceList.BtDeviceDataTable.AddBtDeviceDataTableRow(sDeviceName, sDeviceAddress);
            StringWriter stringWriter = new StringWriter();
            bluetoothDeviceList.WriteXml(stringWriter, XmlWriteMode.IgnoreSchema);
            string deviceListXml = stringWriter.ToString();
            WorkflowArgsQuickModifier modifier = WorkflowManager.Instance.CreateWorkflowArgsQuickModifier(typeof(UtilityLocatorSetupArgs));
            modifier.SetValue(UtilityLocatorSetupArgs.UsedBtUtiltiyLocatorDevices, NLSmartString.FromFixedText(deviceListXml));
        }
        /// <summary>
        /// will calibrate the SPS+ ebubble
        /// </summary>
        /// <returns></returns>
        public bool CalibrateTiltEbubble()
        {
            IntPtr receiver = ReceiverManager.GetActiveReceiver();
            if (receiver == IntPtr.Zero)
            {
                return false;
            }
            return GpsAPIWrapper.rtkCalibrateTiltEbubble(receiver);
        }
        /// <summary>
        /// Gets the e bubble calib status.
        /// </summary>
        /// <returns></returns>
        public bool GetEbubbleCalibStatus()
        {
            IntPtr receiver = ReceiverManager.GetActiveReceiver();
            if (receiver == IntPtr.Zero)
            {
                return false;
            }
            return GpsAPIWrapper.rtkGetEbubbleCalibStatus(receiver);
        }
        /// <summary>
        /// Gets the e bubble calib progress.
        /// </summary>
        /// <returns></returns>
        public int GetEbubbleCalibProgress()
        {
            IntPtr receiver = ReceiverManager.GetActiveReceiver();
            if (receiver == IntPtr.Zero)
            {
                // -1 means there is no active receiver, not a progress value.
                return -1;
            }
            return GpsAPIWrapper.rtkGetEbubbleCalibProgress(receiver);
        }
        /// <summary>
        /// Aborts the calibrate e bubble.
        /// </summary>
        /// <returns></returns>
        public bool AbortCalibrateEbubble()
        {
            IntPtr receiver = ReceiverManager.GetActiveReceiver();
            if (receiver == IntPtr.Zero)
            {
                return false;
            }
            return GpsAPIWrapper.rtkAbortCalibrateEbubble(receiver);
        }
        /// <summary>
        /// Determines whether [is e bubble calibrated].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [is e bubble calibrated]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsEbubbleCalibrated()
        {
            IntPtr receiver = ReceiverManager.GetActiveReceiver();
            // The fake check comes before the handle check, so in that mode calibration is
            // reported as done even without a connected receiver.
            if (IsFakeChinstrap)
            {
                return true;
            }
            if (receiver == IntPtr.Zero)
            {
                return false;
            }
            // The answer comes from the cached tilt state, not from a new query to the receiver.
            return ReceiverManager.TiltState.TiltCalibrated();
        }
        /// <summary>
        /// Sends the e bubble smoothing depth.
        /// </summary>
        /// <param name="iDepth">Depth of the i.</param>
        /// <returns></returns>
        public bool SendEbubbleSmoothingDepth(int iDepth)
        {
            IntPtr receiver = ReceiverManager.GetActiveReceiver();
            if (receiver == IntPtr.Zero)
            {
                return false;
            }
            return GpsAPIWrapper.rtkSendEbubbleSmoothingDepth(receiver, iDepth);
        }
        /// <summary>
        /// Gets the e bubble calib expiry.
        /// </summary>
        /// <returns> int: -1 signifies no limit, otherwise Hours until expiry </returns>
        public int GetEbubbleCalibExpiry()
        {
            IntPtr receiver = ReceiverManager.GetActiveReceiver();
            if (receiver == IntPtr.Zero)
            {
                return -1;
            }
            // Both an active handle and a live connection are required. Without either, -1 is
            // returned, which has the same value as the "no limit" result.
            if (!IsConnectedToReceiver())
            {
                return -1;
            }
            return GpsAPIWrapper.rtkGetEbubbleCalibExpiry(receiver);
        }
        /// <summary>
        /// Sets the e bubble calib expiry.
        /// </summary>
        /// <param name="ExpHours">The Exp hours.</param>
        /// <returns></returns>
        public bool SetEbubbleCalibExpiry(int ExpHours)
        {
            IntPtr receiver = ReceiverManager.GetActiveReceiver();
            if (receiver == IntPtr.Zero)
            {
                return false;
            }
            return GpsAPIWrapper.rtkSetEbubbleCalibExpiry(receiver, ExpHours);
        }
        /// <summary>
        /// Gets the seconds since last e bubble cal.
        /// </summary>
        /// <returns></returns>
        public int GetSecondsSinceLastEbubbleCal()
        {
            IntPtr receiver = ReceiverManager.GetActiveReceiver();
            if (receiver == IntPtr.Zero)
            {
                return -1;
            }
            // Returns -1 when there is no receiver or no connection, so callers cannot tell it
            // apart from a value reported by the receiver.
            if (!IsConnectedToReceiver())
            {
                return -1;
            }
            return GpsAPIWrapper.rtkGetSecondsSinceLastEbubbleCal(receiver);
        }
        /// <summary>
        /// INSs the enabled.
        /// </summary>
        /// <returns></returns>
        public INSstate INSenabled()
        {
            IntPtr receiver = ReceiverManager.GetActiveReceiver();
            // In fake mode the state lives only in InsState. An invalid state left over from a
            // disconnect is turned into disabled, so the toggle always reads as on or off.
            if (IsFakeChinstrap)
            {
                if (this.InsState == GPSInterface.INSstate.INSinvalid)
                {
                    this.InsState = GPSInterface.INSstate.INSdisabled;
                }
                return this.InsState;
            }
            if (receiver == IntPtr.Zero)
            {
                // The cached state is marked invalid so later readers of InsState see that there
                // is no receiver.
                this.InsState = GPSInterface.INSstate.INSinvalid;
                return this.InsState;
            }
            // Only a return of 1 counts as enabled. Any other value is treated as disabled.
            if (GpsAPIWrapper.rtkINSenabled(receiver) == 1)
            {
                this.InsState = GPSInterface.INSstate.INSenabled;
            }
            else
            {
                this.InsState = GPSInterface.INSstate.INSdisabled;
            }
            return this.InsState;
        }
        /// <summary>
        /// Enables the INS.
        /// </summary>
        /// <param name="Enable">if set to <c>true</c> [enable].</param>
        /// <returns></returns>
        public bool EnableINS(bool Enable)
        {
            // In fake mode only the cached state changes and nothing is sent. The next INSenabled
            // call returns this value.
            if (IsFakeChinstrap)
            {
                if (Enable)
                {
                    this.InsState = GPSInterface.INSstate.INSenabled;
                }
                else
                {
                    this.InsState = GPSInterface.INSstate.INSdisabled;
                }
                return true;
            }
            IntPtr receiver = ReceiverManager.GetActiveReceiver();
            if (receiver == IntPtr.Zero)
            {
                return false;
            }
            return GpsAPIWrapper.rtkEnableINS(receiver, Enable);
        }
        /// <summary>
        /// Resets the receiver.
        /// </summary>
        /// <returns>indication of success</returns>
        /// <summary>
        /// True while the communication with a receiver (or the emulator) is open.
        /// </summary>
        public bool GPSCommsOpen
        {
            get { return IsReceiverConnected(); }
        }

        public bool ResetReceiver()
        {
            IntPtr activeReceiver = GPSInterface.ReceiverManager.GetActiveReceiver();
            return GpsAPIWrapper.rtkPowerCycleReceiver(activeReceiver);
        }
        /// <summary>
        /// Tells the Brimeto.TELMELIX.Driver.GPS to set the antenna height for a INS Chinstrap
        /// </summary>
        /// <returns> indication of success </returns>
        public bool SetINSantennaHeight()
        {
            IntPtr receiver = ReceiverManager.GetActiveReceiver();
            if (receiver == IntPtr.Zero)
            {
                return false;
            }
            // antennaInfo is passed by reference, so the wrapper call may change the stored
            // antenna information.
            return GpsAPIWrapper.rtkSetINSantennaHeight(receiver, ref this.antennaInfo);
        }
        /// <summary>
        /// Restore the user antenna heghit in contribute GUI connecting use INS receiver
        /// </summary>
        /// <returns></returns>
        public bool RestoreAntennaHeightOnConnection()
        {
            IntPtr activeReceiver = GPSInterface.ReceiverManager.GetActiveReceiver();
            if (activeReceiver == IntPtr.Zero)
            {
                return false;
            }
            // The height is re-sent only for antenna type 569. Every other type counts as success
            // without contacting the receiver.
            if (this.antennaInfo.iType == 569)
            {
                return this.SetINSantennaHeight();
            }
            return true;
        }
        /// <summary>
        /// Current the dynamic model.
        /// </summary>
        /// <returns></returns>
        public int CurrentDynamicModel()
        {
            IntPtr activeReceiver = ReceiverManager.GetActiveReceiver();
            if (activeReceiver == IntPtr.Zero)
            {
                // -1 means there is no active receiver.
                return -1;
            }
            return GpsAPIWrapper.rtkCurrentDynamicModel(activeReceiver);
        }
        /// <summary>
        /// Sets the dynamic model.
        /// </summary>
        /// <param name="Model">The model.</param>
        /// <returns></returns>
        public int SetDynamicModel(int Model)
        {
            IntPtr receiver = ReceiverManager.GetActiveReceiver();
            if (receiver == IntPtr.Zero)
            {
                // Returns -1 without sending anything when there is no active receiver. Otherwise
                // it returns the wrapper's result.
                return -1;
            }
            return GpsAPIWrapper.rtkSetDynamicModel(receiver, Model);
        }
        /// <summary>
        /// Enables the static bench testing INS.
        /// </summary>
        /// <param name="Enable">if set to <c>true</c> [enable].</param>
        /// <param name="Heading">The heading.</param>
        /// <returns></returns>
        public int EnableStaticBenchTestingINS(bool Enable, float Heading)
        {
            IntPtr receiver = ReceiverManager.GetActiveReceiver();
            if (receiver == IntPtr.Zero)
            {
                // Returns -1 when there is no active receiver, so the bench-test mode is left
                // unchanged.
                return -1;
            }
            return GpsAPIWrapper.rtkEnableStaticBenchTestingINS(receiver, Enable, Heading);
        }
        /// <summary>
        /// Determines whether [is tilt value in tolerance].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [is tilt value in tolerance]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsTiltValueInTolerance()
        {
            // Receivers without an electronic bubble always count as within tolerance.
            if (!TheReceivers.DoesReceiverSupportElectronicBubble())
            {
                return true;
            }
            // The tolerance state is updated from the last tilt sample even when the warning is
            // turned off, so isOutOfTiltTolerance stays current for other readers.
            UpdateTiltToleranceState(ReceiverManager.TiltState.LastTiltX, ReceiverManager.TiltState.LastTiltY);
            // Being out of tolerance is reported only when the tilt warning setting is on.
            if (eBubbleSettingsArgs.EnableTiltToleranceWarning.BoolValue)
            {
                return !isOutOfTiltTolerance;
            }
            return true;
        }
        #endregion
    }
}
