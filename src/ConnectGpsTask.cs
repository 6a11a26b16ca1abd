/*
 * Lets the user choose how to connect to a GPS receiver and then takes the first connection step
 * for that choice. The constructor builds the list of connection choices from the installed
 * options and the .nmm/.nmf files in the site folder, and resets the stored connection type if it
 * is not in that list. OnCreatePanel shows the list in a combo box, and OnValidateData writes the
 * chosen type (and, for a plain emulator, its source file) into the ConnectGPSArgs parameters.
 * OnAction reads those parameters back through the Is...Selected helpers, disconnects any current
 * receiver, and then runs the emulator, Bluetooth or internet receiver step.
 */
using System;
using System.Collections.Generic;

using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework.Application;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;
using Brimeto.Notelib;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Framework.Settings;
using System.IO;

class ConnectGpsTask : WorkflowPanelTask
{
	public ConnectGpsTask(IWorkflowArgs workflowArgs)
		: base(workflowArgs)
	{
		// setup action button
		this.SetActionButtonText(SCS900Strings.Btn_Select);

		// foreach file on device, if it is a valid movement file add it to the list
		string workingDirectory = SiteSettings.Instance.FilePath;
		// Gathers the .nmm files first and then appends the .nmf files to the same array, so one
		// loop later adds both kinds as emulator sources.
		string[] nmmFileList = Directory.GetFiles(workingDirectory, "*.nmm");
		string[] nmfFileList = Directory.GetFiles(workingDirectory, "*.nmf");
		if (nmfFileList.Length > 0)
		{
			// Worked example: with 3 .nmm and 2 .nmf files the array grows to 5 and the .nmf paths
			// are copied into slots 3 and 4, after the .nmm paths.
			int offset = nmmFileList.Length;
			Array.Resize(ref nmmFileList, offset + nmfFileList.Length);
			Array.Copy(nmfFileList, 0, nmmFileList, offset, nmfFileList.Length);
		}

		connectionTypeList = new List<ConnectionTypeNameFormatter>();
		IApplication app = GPSInterface.TheReceivers.Application;
		// Bluetooth, cable and internal choices are offered only when the application is emulated
		// or the Bluetooth option is installed; cable and internal also need their own checks to
		// pass.
		if (app.Emulated || app.IsOptionInstalled (Option.Bluetooth))
		{
			connectionTypeList.Add(new ConnectionTypeNameFormatter(GPSConnectionTypes.Bluetooth));

			if (app.HasCableSupport)
				{
					connectionTypeList.Add(new ConnectionTypeNameFormatter(GPSConnectionTypes.Cable));
				}

			if (GPSInterface.TheReceivers.ShouldShowInternalGpsOption())
				{
					connectionTypeList.Add(new ConnectionTypeNameFormatter(GPSConnectionTypes.Internal));
				}
		}

		if (GPSInterface.TheReceivers.Application.IsOptionInstalled(Option.GscsCards))
			{
				connectionTypeList.Add(new ConnectionTypeNameFormatter(GPSConnectionTypes.GSCStoSCS));
			}

		if (GPSInterface.TheReceivers.Application.IsOptionInstalled(Option.InternetReceiver))
		{
			connectionTypeList.Add(new ConnectionTypeNameFormatter(GPSConnectionTypes.InternetReceiver));
		}

		// The emulator choices, including one plain emulator entry per movement file found above,
		// appear only with the Gps option; without it the files are listed in no choice.
		if (GPSInterface.TheReceivers.Application.IsOptionInstalled(Option.Gps))
			{
				connectionTypeList.Add(new ConnectionTypeNameFormatter(GPSConnectionTypes.Emulator));

				connectionTypeList.Add(new ConnectionTypeNameFormatter(GPSConnectionTypes.RockyEmulator));
				connectionTypeList.Add(new ConnectionTypeNameFormatter(GPSConnectionTypes.TennisballEmulator));
				connectionTypeList.Add(new ConnectionTypeNameFormatter(GPSConnectionTypes.ChinstrapEmulator));

				foreach (string file in nmmFileList)
				{
					connectionTypeList.Add(new ConnectionTypeNameFormatter(GPSConnectionTypes.Emulator, file));
				}
			}
		connectionComplete = new NLManualResetEvent(false);

		// check to see if current connection type param value is an item in the combo box list.
		// if its not then reset the param.
		bool exists = false;
		// Only the connection type value is compared, so a stored plain emulator type matches any
		// emulator entry whatever its file; the loop keeps scanning after a match, which does not
		// change the result.
		for (int index = 0; index < connectionTypeList.Count; index++)
		{
			if (ConnectGPSArgs.LastConnectionType.IntValue == (int) connectionTypeList[index].Value)
				exists = true;
		}

		if (!exists)
			this.ResetParamValue(ConnectGPSArgs.LastConnectionType);
	}

	protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
	{
		this.comboBoxControl = UIFactory.CreateComboBoxControl();
		this.comboBoxControl.WidthType = UIControlWidthType.OneAndQuarter;
		this.comboBoxControl.AutoPopupInTask = true;
		panel.AddControl(this.comboBoxControl);

		this.comboBoxControl.LabelText = SCS900Strings.Lbl_ConnectionType;

		foreach (ConnectionTypeNameFormatter option in connectionTypeList)
		{
			this.comboBoxControl.AddItem(option);
		}

		// The preselection is rebuilt from the stored connection type and log file path, the same
		// pair that OnValidateData saves.
		this.comboBoxControl.SelectedItem = new ConnectionTypeNameFormatter((GPSConnectionTypes)ConnectGPSArgs.LastConnectionType.IntValue, ConnectGPSArgs.LastLogFile.StringValue);

		return true;
	}


	public override NLSmartString TaskName
	{
		get
		{
			// An invalid stored type, for example after the constructor reset it, shows a prompt
			// to select a connection type instead of a current value.
			if (ConnectGPSArgs.LastConnectionType.IsValid)
			{
				return SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_ConnectionType, ConnectionTypeNameFormatter.FormatConnectionName((GPSConnectionTypes)ConnectGPSArgs.LastConnectionType.IntValue, ConnectGPSArgs.LastLogFile.StringValue));
			}
			else
			{
				return SCS900Strings.Task_SelectXFormat(SCS900Strings.Lbl_ConnectionTypeLC);
			}
		}
	}

	protected override bool OnValidateData(out NLSmartString errorMsg)
	{
		errorMsg = null;

		// validate the selected connection option
		ConnectionTypeNameFormatter connectionOption = (ConnectionTypeNameFormatter)this.comboBoxControl.SelectedItem;
		// Runs after OnCreatePanel, because it reads the combo box that OnCreatePanel creates; it
		// always succeeds and leaves errorMsg null.
		SetIntParamValue(ConnectGPSArgs.LastConnectionType, (int)connectionOption.Value);
		
		// Only the plain emulator type saves its source file; for any other type the previously
		// stored log file path is left unchanged.
		if (connectionOption.Value == GPSConnectionTypes.Emulator)
		{
			SetParamFixedTextValue(ConnectGPSArgs.LastLogFile, connectionOption.SourceFilePath);
		}

		return true;
	}

	protected override bool OnAction()
	{
		// Any connected receiver is dropped first, so every branch below starts from no
		// connection.
		bool existingReceiverConnection = GPSInterface.TheReceivers.IsReceiverConnected();

		if (existingReceiverConnection)
		{
			GPSInterface.TheReceivers.DisconnectGps();
		}

		// GSCStoSCS counts as an emulator in IsEmulatorSelected, so it is excluded here; it then
		// falls through to the branch that returns true without connecting, unless its stored
		// value also satisfies IsBluetoothSetup.
		if (this.IsEmulatorSelected() && !this.IsGscStoScsSelected())
		{
			bool networkRtkEnabled = IsNetworkRtkSelected();
			bool wifiRtkEnabled = IsWifiRtkSelected();
			bool serialRtkEnabled = IsSerialRtkSelected();
			GCSBladeTypes? myBlade = null;

			GPSInterface.TheReceivers.ConnectToMouseAsGps(networkRtkEnabled, wifiRtkEnabled, serialRtkEnabled, myBlade);
			GPSInterface.TheReceivers.SetElevationMask(true, false); // By default always set elevation mask check to Checked
			// The receiver name and type parameters are filled from whichever fake-receiver flag
			// the connection set, with the final branch used when none is set.
			if (GPSInterface.TheReceivers.IsFakeChinstrap)
			{
				SetParamValue(ConnectGPSArgs.LastReceiverName, NLSmartString.FromFixedText("Chinstrap Emulator"));
				SetParamValue(ConnectGPSArgs.LastReceiverType, NLSmartString.FromFixedText("iCON iCG60"));
			}
			else if (GPSInterface.TheReceivers.IsFakeRocky)
			{
				SetParamValue(ConnectGPSArgs.LastReceiverName, NLSmartString.FromFixedText("Rocky Emulator"));
				SetParamValue(ConnectGPSArgs.LastReceiverType, NLSmartString.FromFixedText("GCSX Rocky"));
			}
			else if (GPSInterface.TheReceivers.IsFakeTennisball)
			{
				SetParamValue(ConnectGPSArgs.LastReceiverName, NLSmartString.FromFixedText("Tennisball Emulator"));
				SetParamValue(ConnectGPSArgs.LastReceiverType, NLSmartString.FromFixedText("Tennisball"));
			}
			else
			{
				SetParamValue(ConnectGPSArgs.LastReceiverName, NLSmartString.FromFixedText("TSC3 KIOSK"));
				SetParamValue(ConnectGPSArgs.LastReceiverType, NLSmartString.FromFixedText("NetR9"));
			}

			// Passes the log file path that OnValidateData stored for the plain emulator; for the
			// other emulator types this is whatever path was stored earlier.
			GPSInterface.ReceiverManager.SetGPSLogFile(ConnectGPSArgs.LastLogFile.StringValue);

			return true;
		}
		else if (IsBluetoothSetup())
		{

			List<BtDevice> receiversFound = new List<BtDevice>();
			GPSInterface.TheReceivers.LoadBtDeviceList(true, ref receiversFound);
			// A scan is skipped when a device list loads with at least one entry or a device name
			// is already stored.
			if ((receiversFound.Count != 0) || (ConnectGPSArgs.LastBtDeviceName.IsValid))
			{
				return true;
			}

			//cannot find receiver show Receiver Search Menu
			GPSScanForBtDevicesCommand scanForBTDevices = new GPSScanForBtDevicesCommand(this);
			this.RunCommandUntilFinish(scanForBTDevices);

			if (!scanForBTDevices.IsCancelled && scanForBTDevices.IsSuccess)
			{
				return true;
			}

			return false;
		}
		else if (!IsInternetReceiverSelected())
		{
			return true;
		}

		GpsAPIWrapper.rtkReceiverError rtkError = GpsAPIWrapper.rtkReceiverError.rtkError;
		string assetName = "";
		string myAssetIndex = "";
		System.IntPtr newActiveReceiver = default(System.IntPtr);
		NLManualResetEvent receiverConnectionEvent = new NLManualResetEvent(false);

		// Reads only the first line of BaseAsset.txt, a path relative to the current directory,
		// and splits it at the first dot.
		using (StreamReader myStreamReader = new StreamReader("BaseAsset.txt"))
		{
			string text = myStreamReader.ReadLine();
			int len = text.Length;
			int index = text.IndexOf(".");
			// Worked example: for "AB.12" the dot is at 2, so assetName is "AB"; the
			// post-increment moves index to 3, and the remaining 7 - 3 = 4 characters... for this
			// 5-character text, 5 - 3 = 2 characters give "12", which Convert.ToUInt16 turns into
			// 12.
			assetName = text.Substring(0, index++);
			myAssetIndex = text.Substring(index, len - index);
		}

		newActiveReceiver = GPSInterface.TheReceivers.ConnectToInternetReceiver(assetName, Convert.ToUInt16(myAssetIndex),
																		receiverConnectionEvent, ref rtkError);
		// A zero handle from ConnectToInternetReceiver means the connection failed, and the action
		// returns false.
		if (newActiveReceiver != System.IntPtr.Zero)
		{
			GPSInterface.TheReceivers.SetActiveReceiver(newActiveReceiver);
		}
		else
		{
			return false;
		}

		GpsAPIWrapper.RTK_RECEIVERINFO receiverInfo = new GpsAPIWrapper.RTK_RECEIVERINFO();
		GPSInterface.TheReceivers.GetReceiverInfo(ref receiverInfo);

		// save parameters so it can be displayed by Connected Equipment

		NLSmartString modelName = NLSmartString.FromFixedText(receiverInfo.strModelName);
		NLSmartString serialNumber = NLSmartString.FromFixedText(receiverInfo.strSerialNumber);
		NLSmartString receiverName = SCS900Strings.Value_ReceiverNameFormat(modelName, serialNumber);
		// Outside Base setup mode the rover receiver type and name are stored; in Base mode only
		// the base receiver name is stored. Names are written only when they differ from the
		// stored value.
		if (ConnectGPSArgs.LastSetupMode.IntValue != (int)GpsSetupMode.Base)
		{
			SetParamValue(ConnectGPSArgs.LastReceiverType, modelName);
			if (ConnectGPSArgs.LastReceiverName.Value != receiverName)
			{
				SetParamValue(ConnectGPSArgs.LastReceiverName, receiverName);
			}
		}
		else if (ConnectGPSArgs.LastBaseReceiverName.Value != receiverName)
		{
			SetParamValue(ConnectGPSArgs.LastBaseReceiverName, receiverName);
		}

		return true;
	}

	public static void DoNothing()
	{
	}


	/// <summary>
	/// Like the other setup checks below, this is true only when setup mode is 1 and the stored
	/// connection type is valid and equals one of the listed values.
	/// </summary>
	public bool IsCableOrAltLinkSetup()
	{
		int workFlowType = ConnectGPSArgs.LastSetupMode.IntValue;
		if ((workFlowType == 1)
		&& ConnectGPSArgs.LastConnectionType.IsValid
		&& ((ConnectGPSArgs.LastConnectionType.IntValue == 1) || (ConnectGPSArgs.LastConnectionType.IntValue == 6)))
			return true;
		else
			return false;
	}

	public bool IsBluetoothSetup()
	{
		int workFlowType = ConnectGPSArgs.LastSetupMode.IntValue;
		if ((workFlowType == 1)
		&& ConnectGPSArgs.LastConnectionType.IsValid
		&& (ConnectGPSArgs.LastConnectionType.IntValue == 0))
			return true;
		else
			return false;
	}

	public bool IsInternalSetup()
	{
		int workFlowType = ConnectGPSArgs.LastSetupMode.IntValue;
		if ((workFlowType == 1)
		&& ConnectGPSArgs.LastConnectionType.IsValid
		&& (ConnectGPSArgs.LastConnectionType.IntValue == 2))
			return true;
		else
			return false;
	}

	/// <summary>
	/// Goes through GPSConnectionType, so an invalid or out-of-range stored value gives false.
	/// </summary>
	public bool IsGscStoScsSelected()
	{
		int workFlowType = ConnectGPSArgs.LastSetupMode.IntValue;
		if ((workFlowType == 1)
		&& GPSConnectionType == GPSConnectionTypes.GSCStoSCS)
			return true;
		else
			return false;
	}

	public bool IsInternetReceiverSelected()
	{
		int workFlowType = ConnectGPSArgs.LastSetupMode.IntValue;
		if ((workFlowType == 1)
		&& GPSConnectionType == GPSConnectionTypes.InternetReceiver)
			return true;
		else
			return false;
	}

	/// <summary>
	/// Returns null unless the stored type is valid and within 0 to 8 inclusive; for example a
	/// stored 9 or -1 gives null, which makes every check that uses this property false.
	/// </summary>
	private GPSConnectionTypes? GPSConnectionType
	{
		get
		{
			if ((ConnectGPSArgs.LastConnectionType.IsValid)
			&& (ConnectGPSArgs.LastConnectionType.IntValue >= 0)
			&& (ConnectGPSArgs.LastConnectionType.IntValue < 9))
			{
				return (GPSConnectionTypes)ConnectGPSArgs.LastConnectionType.IntValue;
			}

			return null;
		}
	}

	public bool IsEmulatorSelected()
	{
		int workFlowType = ConnectGPSArgs.LastSetupMode.IntValue;
		if ((workFlowType == 1)
		&& (GPSConnectionType.HasValue))
		{
			GPSConnectionTypes myConnectionType = GPSConnectionType.Value;

			switch (myConnectionType)
			{
				case GPSConnectionTypes.Emulator:
				case GPSConnectionTypes.RockyEmulator:
				case GPSConnectionTypes.TennisballEmulator:
				// GSCStoSCS is included here, so callers that need a real emulator must also test
				// IsGscStoScsSelected, as OnAction does.
				case GPSConnectionTypes.GSCStoSCS:
				case GPSConnectionTypes.ChinstrapEmulator:
					return true;
				default:
					return false;
			}
		}

		return false;
	}

	/// <summary>
	/// OnAction passes this result to the emulator connection as its network RTK flag.
	/// </summary>
	public bool IsNetworkRtkSelected()
	{
		int workFlowType = ConnectGPSArgs.LastSetupMode.IntValue;
		if ((workFlowType == 1)
		&& ConnectGPSArgs.LastConnectionType.IsValid
		&& (ConnectGPSArgs.LastConnectionType.IntValue == 4))
			return true;
		else
			return false;
	}

	public bool IsWifiRtkSelected()
	{
		int workFlowType = ConnectGPSArgs.LastSetupMode.IntValue;
		if ((workFlowType == 1)
		&& ConnectGPSArgs.LastConnectionType.IsValid
		&& (ConnectGPSArgs.LastConnectionType.IntValue == 5))
			return true;
		else
			return false;
	}

	public bool IsSerialRtkSelected()
	{
		int workFlowType = ConnectGPSArgs.LastSetupMode.IntValue;
		if ((workFlowType == 1)
		&& ConnectGPSArgs.LastConnectionType.IsValid
		&& (ConnectGPSArgs.LastConnectionType.IntValue == 7))
			return true;
		else
			return false;
	}


	/// <summary>
	/// Created in OnCreatePanel and read in OnValidateData, so validation must not run before the
	/// panel is built.
	/// </summary>
	private IGCComboBoxControl comboBoxControl;
	/// <summary>
	/// Filled once in the constructor; the combo box items and the stored type check both use it.
	/// </summary>
	private List<ConnectionTypeNameFormatter> connectionTypeList;
	private NLManualResetEvent connectionComplete;
}
