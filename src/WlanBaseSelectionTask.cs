/*
 * Lets the user pick a Wi-Fi base station from a scan and connects the receiver to it. The scan
 * command sets scanRequested, after which PopulateAPList rebuilds the combo box from the
 * receiver's scan results. OnValidateData maps the chosen name back to its position in those
 * results and stores it as LastConnectedWifiBaseIndex. The connect command then joins that access
 * point, waits for a base name and copies the base info into the workflow args. OnAction returns
 * the baseNameReceived flag, which only the connect command writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using static Brimeto.TELMELIX.Driver.GPS.GpsAPIWrapper;

class WlanBaseSelectionTask : WorkflowPanelTask
{
	private IGCComboBoxControl baseComboBox;

    /// <summary>
    /// Scan results, refreshed on each GetWiFiNetworkScanResult call. Positions in this list are
    /// the indexes later passed to ConnectToAccessPoint.
    /// </summary>
    private List<SSID_INFO> ssidList;
    /// <summary>
    /// A nonzero value means the list shows base names with the "BRIMETO_BASE_" prefix removed, so
    /// OnValidateData must add it back before matching.
    /// </summary>
    private int brimetoBaseCount;
    /// <summary>
    /// Stays false until ScanWlanNetworksCommand executes. While false, the panel offers only the
    /// last connected network.
    /// </summary>
    private bool scanRequested;
    /// <summary>
    /// Written by ConnectWlanBaseCommand.OnExecute; read by that command's OnFinish and by
    /// OnAction.
    /// </summary>
    private bool baseNameReceived;
	NLManualResetEvent waitEvent;

	public WlanBaseSelectionTask(IWorkflowArgs args)
		: base(args)
	{
		// Scanning is registered as the pre-command, with PopulateAPList passed alongside it.
		// Connecting is registered as the post-command and uses the index stored by
		// OnValidateData.
		SetPreCommand(new ScanWlanNetworksCommand(this), PopulateAPList);
		SetPostCommand(new ConnectWlanBaseCommand(this));
	}

	public override NLSmartString TaskName
	{
		get 
		{
			return base.GetDefaultSelectionTaskName(SCS900Strings.Value_Base, ConnectGPSArgs.LastConnectedWifiNetwork);
		}
	}
    #region UIComponents
    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
	{
        baseComboBox = UIFactory.CreateComboBoxControl();                

        baseComboBox.LabelText = SCS900Strings.Item_Wlan_Base;
        baseComboBox.WidthType = UIControlWidthType.OneColumn;
        baseComboBox.AutoPopupInTask = true;

        panel.AddControl(baseComboBox);

        // Without a scan, the previously used network is the only selectable entry.
        if (!scanRequested)
            baseComboBox.AddItem(ConnectGPSArgs.LastConnectedWifiNetwork.Value);

        return true;
    }
	
    // Populate the drop-down list with the access points names
	private void PopulateAPList()
	{
        // Returning here leaves the fallback entry from OnCreatePanel in place.
        if (!scanRequested)
            return;

        IGCComboBoxControl combobox = baseComboBox;
        combobox.RemoveAll();

        // Get the available Wi-Fi base stations
        GPSInterface.TheReceivers.GetWiFiNetworkScanResult(out ssidList, out brimetoBaseCount);

        // No prefixed bases were found. A fake GPS gets two fixed entries. An empty scan falls
        // back to the last network if it is valid. Otherwise every raw SSID is listed unchanged.
        if (brimetoBaseCount == 0)
        {
            if (GPSInterface.TheReceivers.IsFakeGPS)
            {
                combobox.AddItem(NLSmartString.FromFixedText("None"));
                combobox.AddItem(NLSmartString.FromFixedText("Network"));
                return;
            }

            if (ssidList.Count <= 0 && ConnectGPSArgs.LastConnectedWifiNetwork.IsValid)
            {
                combobox.AddItem(ConnectGPSArgs.LastConnectedWifiNetwork.Value);
                return;
            }

            for (int i = 0; i < ssidList.Count; ++i)
                combobox.AddItem(NLSmartString.FromFixedText(ssidList[i].ssid));

            return;
        }

        // Only SSIDs that start with the prefix are listed, shown without it; for example
        // "BRIMETO_BASE_North" appears as "North". Unprefixed SSIDs are skipped.
        for (int i = 0; i < ssidList.Count; ++i)
        {
            if (ssidList[i].ssid.IndexOf("BRIMETO_BASE_") == 0)
            {
                string baseName = ssidList[i].ssid.Substring("BRIMETO_BASE_".Length);
                combobox.AddItem(NLSmartString.FromFixedText(baseName));
            }
        }

        // Preselects the previously used base if it appears in the rebuilt list.
        if (ConnectGPSArgs.LastConnectedWifiNetwork.IsValid)
            combobox.SelectedItem = ConnectGPSArgs.LastConnectedWifiNetwork.Value;
	}
    #endregion
    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;

        // Stores the selection first, so an empty name fails validation without an error message.
        if (baseComboBox.SelectedItem != null)
        {
            // Set arguments 
            SetParamValue(ConnectGPSArgs.LastConnectedWifiNetwork, baseComboBox.SelectedItem.ToSmartString());

            if (ConnectGPSArgs.LastConnectedWifiNetwork.StringValue.Length <= 0) return false;

            string ssidToConnect = baseComboBox.SelectedItem.ToString();
            // Reloads the results so the index found below refers to the current list.
            GPSInterface.TheReceivers.GetWiFiNetworkScanResult(out ssidList, out brimetoBaseCount);
            
                // Reverses the stripping done in PopulateAPList, turning "North" back into
                // "BRIMETO_BASE_North". With no prefixed bases, the raw SSID is used as is.
                if (brimetoBaseCount != 0)
                    ssidToConnect = "BRIMETO_BASE_" + ssidToConnect;        
            

            // Search for the base station based on the given name
            int baseIndex = -1;

            // Takes the first exact, case-sensitive match. Its position is what the connect
            // command uses.
            for(int i=0; i<ssidList.Count; ++i)
            { 
                if (ssidList[i].ssid == ssidToConnect)
                {
                    baseIndex = i;
                    break;                        
                }
            }

            // The selected name is no longer in the scan results.
            if (baseIndex == -1)
            {
                ShowErrorMessage(SCS900Strings.Err_FailedToConnectToWLANBase);
                return false;
            }

            SetIntParamValue(ConnectGPSArgs.LastConnectedWifiBaseIndex, baseIndex);

            return true;
        }

        // With nothing selected, validation passes only when a previously connected network is on
        // record.
        if (ConnectGPSArgs.LastConnectedWifiNetwork.IsValid == false)
        {
            errorMsg = SCS900Strings.Err_SelectAnItem; return false;
        }

        return true;
    }

    class ScanWlanNetworksCommand : AsynchronousCommand
    {
        private NLManualResetEvent cancelEvent;
        int brimetoBaseCount;
        WlanBaseSelectionTask task;

        public override bool IsCancelEnabled
        {
            get
            {
                return true;
            }
        }

        //constructor
        public ScanWlanNetworksCommand(WlanBaseSelectionTask panel)
            : base(panel)
        {
            // Create an event which can be used later to cancel any waiting service data
            cancelEvent = new NLManualResetEvent(false);

            task = panel;
        }

        /// <summary>
        /// Resetting the event clears any Set from an earlier cancel.
        /// </summary>
        protected override bool OnStart()
        {
            // Reset the cancelation event we'll use on OnCancel()
            cancelEvent.Reset();

            // Display a wait message to the user
            UpdateWaitMessageBox(SCS900Strings.Wait_ScannigForWifi);

            return true;
        }

        protected override bool OnExecute()
        {
            // Set before scanning, so PopulateAPList rebuilds the list even when the scan finds
            // nothing.
            task.scanRequested = true;

            // Initiate the request to scan for the Wi-Fi base stations
            List<SSID_INFO> scannedSsids;

            GPSInterface.TheReceivers.ScanWiFiNetwork();   

            // Check the result of the Wi-Fi scan
            GPSInterface.TheReceivers.GetWiFiNetworkScanResult(out scannedSsids, out brimetoBaseCount);

            // Fails only when there are neither prefixed bases nor any SSIDs. OnFinish then shows
            // the no-bases error through IsSuccess.
            if (brimetoBaseCount == 0 && scannedSsids.Count == 0) return false;                
            
            return true;
        }
        protected override bool OnFinish()
        {
            // Display an error message if the attempt to get the list of scanned Wi-Fi base stations failed
            if (this.IsSuccess == false)
                        ShowErrorMessage(SCS900Strings.Err_NoWLANBasesFound);

            return true;
        }
        /// <summary>
        /// Shows a cancelling message and signals cancelEvent.
        /// </summary>
        protected override bool OnCancel()
        {
            UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
            cancelEvent.Set();

            return true;
            
        }
    }

    class ConnectWlanBaseCommand : AsynchronousCommand
    {
        private NLManualResetEvent cancelEvent;
        WlanBaseSelectionTask task;

        public override bool IsCancelEnabled
        {
            get
            {
                return true;
            }
        }

        //constructor
        public ConnectWlanBaseCommand(WlanBaseSelectionTask panel)
            : base(panel)
        {
            task = panel;
            // Create an event which can be used later to cancel any waiting service data
            cancelEvent = new NLManualResetEvent(false);
        }

        protected override bool OnStart()
        {                   
            // Display a wait message to the user
            UpdateWaitMessageBox(SCS900Strings.Wait_CheckingForRTKCorrections);

            return true;
        }

        protected override bool OnExecute()
        {
             // Reset the cancelation event we'll use on OnCancel()
            cancelEvent.Reset();

            // Connect to the given access point and establish a TCP/IP link with the base
            bool connected = GPSInterface.TheReceivers.ConnectToAccessPoint(ConnectGPSArgs.LastConnectedWifiBaseIndex.IntValue, ConnectGPSArgs.WlanEncryptionKey.StringValue);
            if (connected == false)
            {
                ShowErrorMessage(SCS900Strings.Err_FailedToConnectToWLANBase);
                return false;
            }
            
            // Register to receive GPS TCP/IP data
            GPSInterface.TheReceivers.ConfigureReceiverTcpIpPort(true);                                
                
            // The RTK engine is reinitialised only when quick accept is allowed.
            if (ShouldAllowQuickAccept)
                GPSInterface.TheReceivers.ReinitRTKEngine();

            // Get the base name from the RTK Engine
            RTK_BASEINFO baseInfo;                
            
            // Blocks until a base name arrives or cancelEvent is set by OnCancel. On success, the
            // name, position and LastBaseName are copied into the args.
            if (GPSInterface.TheReceivers.HaveReceivedBaseName(cancelEvent, false, out baseInfo) == true)
            {                                 
                // The received base name is shared between the base info and correction info
                SetParamValue(ConnectGPSArgs.ReceivedBaseName, NLSmartString.FromFixedText(baseInfo.strBaseName));
                
                SetDoubleParamValue(ConnectGPSArgs.ReceivedBaseLatitude, baseInfo.basePosition.dLat);
                SetDoubleParamValue(ConnectGPSArgs.ReceivedBaseLongitude, baseInfo.basePosition.dLng);
                SetDoubleParamValue(ConnectGPSArgs.ReceivedBaseHeight, baseInfo.basePosition.dHt);   
                SetParamValue(ConnectGPSArgs.LastBaseName, NLSmartString.FromFixedText(baseInfo.strBaseName));                                        
                task.baseNameReceived = true;
                return true;
            }
            else
                task.baseNameReceived = false;
                
            return false;
        }

        protected override bool OnFinish()
        {
            // Reports missing correction data whenever OnExecute did not record a base name.
            if (task.baseNameReceived == false)
            {
                ShowErrorMessage(SCS900Strings.Err_FailedToGetCorrectionData);
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Setting cancelEvent ends the HaveReceivedBaseName wait in OnExecute.
        /// </summary>
        protected override bool OnCancel()
        {
            UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
            cancelEvent.Set();

            return true;
        }
    }

    /// <summary>
    /// The task completes only after the connect command has received a base name.
    /// </summary>
    protected override bool OnAction()
    {
        if (this.baseNameReceived == true)
        {
            return true;
        }
        return false;

    }
}
