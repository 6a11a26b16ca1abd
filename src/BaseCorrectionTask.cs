/*
 * Lets the user choose how a base GPS receiver sends corrections, then connects that radio link
 * and checks satellite tracking before the workflow step can complete. The panel fills a combo box
 * with correction methods, and OnValidateData stores the choice as an int in
 * WorkflowArgs.ConnectGPSArgs.LastBaseCorrectionMethod. The Is…Selected predicates read that
 * stored value back. RadioConnectCommand, registered as the post-command, uses those predicates to
 * pick a connection path and records the radio's properties in the workflow args. It sets
 * radioConnected on success, which OnFinish and OnAction then read. The remaining public
 * predicates combine the stored setup mode, method and radio flags into yes/no answers.
 */
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using WorkflowArgs = Brimeto.TELMELIX.Framework.WorkflowArgs;

internal class BaseCorrectionTask : WorkflowPanelTask
{
	/// <summary>
	/// Runs the chosen radio connection in the background. Each step returns false to stop the
	/// command, and after a failure IsCancelled is checked first so that a user cancel ends quietly
	/// without an error box.
	/// </summary>
	private class RadioConnectCommand : AsynchronousCommand
	{
		private BaseCorrectionTask task;

		/// <summary>
		/// Handed only to ConnectToWiredRadio, so setting it from OnCancel lets a cable-radio scan
		/// stop early; the other connect paths watch IsCancelled instead.
		/// </summary>
		private NLManualResetEvent cancelEvent;

		public override bool IsCancelEnabled => true;

		public RadioConnectCommand(BaseCorrectionTask baseCorrectionTask)
			: base(baseCorrectionTask)
		{
			task = baseCorrectionTask;
			cancelEvent = new NLManualResetEvent(initialState: false);
		}

		protected override bool OnStart()
		{
			if (task.IsInternalRadioSelected())
			{
				UpdateWaitMessageBox(SCS900Strings.Wait_ConnectingInternalRadio);
			}
			else if (task.IsWiredRadioSelected())
			{
				UpdateWaitMessageBox(SCS900Strings.Wait_ScanningForExtRadio);
			}
			// Clears any cancel left from an earlier run, since a manual reset event stays set
			// until reset and would otherwise abort the new wired scan at once.
			cancelEvent.Reset();
			return true;
		}

		protected override bool OnExecute()
		{
			// Stores whether the receiver needs an external antenna; the antenna predicates at the
			// end of the task read this flag.
			SetBoolParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseIsExternalAntenna, GPSInterface.TheReceivers.ReceiverNeedsExternalAntenna());
			GPSInterface.TheReceivers.TurnOffUnusedDevices((GPSCorrectionTypes)WorkflowArgs.ConnectGPSArgs.LastBaseCorrectionMethod.IntValue, bRover: false);
			// Repeats the validation rule at execute time: these receivers may not use internal,
			// cable, Bluetooth, third-party or IBSS links.
			if (GPSInterface.TheReceivers.IsCurrentReceiverTennisball() && (task.IsInternalRadioSelected() || task.IsWiredRadioSelected() || task.IsBluetoothRadioSelected() || task.IsOtherRadioSelected() || task.IsIbssRadioSelected()))
			{
				task.ShowErrorMessage(SCS900Strings.Err_Device_DoesNotSupportThisOption);
				return false;
			}
			if (task.IsInternalRadioSelected())
			{
				if (!GPSInterface.TheReceivers.ConnectToInternalRadio())
				{
					if (IsCancelled)
					{
						return false;
					}
					task.ShowErrorMessage(SCS900Strings.Err_FailedConnectionToRadio);
					return false;
				}
				if (!GPSInterface.TheReceivers.CanBaseRadioTransmit())
				{
					if (IsCancelled)
					{
						return false;
					}
					task.ShowErrorMessage(SCS900Strings.Err_BaseRadioCannotTransmit);
					return false;
				}
				// Switches the receiver's radio into base (non-rover) mode only after the transmit
				// check passed.
				GPSInterface.TheReceivers.SetRadioMode(bRoverRadio: false, -1);
				task.radioConnected = true;
			}
			else if (task.IsWiredRadioSelected())
			{
				if (!GPSInterface.TheReceivers.ConnectToWiredRadio(cancelEvent))
				{
					if (IsCancelled)
					{
						return false;
					}
					task.ShowErrorMessage(SCS900Strings.Err_FailedToFindRadioOnReceiver);
					return false;
				}
				string radioId = GPSInterface.TheReceivers.GetRadioId();
				// A radio whose id equals the fixed value returned here is reported as unable to
				// transmit, and the connect fails.
				if (radioId == StringDecryptor.Decrypt("", 60355))
				{
					task.ShowErrorMessage(SCS900Strings.Err_BaseRadioCannotTransmit);
					return false;
				}
				GPSInterface.TheReceivers.SetRadioMode(bRoverRadio: false, -1);
				task.radioConnected = true;
			}
			else if (task.IsWlanSelected())
			{
				if (!GPSInterface.TheReceivers.DoesReceiverSupportWifi())
				{
					if (IsCancelled)
					{
						return false;
					}
					task.ShowErrorMessage(SCS900Strings.Err_Device_DoesNotSupportWLAN);
					return false;
				}
				// Only these receivers need the firmware check; the second version reported is the
				// one shown in the error text.
				if (GPSInterface.TheReceivers.IsCurrentReceiverTennisball() && !GPSInterface.TheReceivers.IsCurrentFirmwareGoodForWiFi(out Version _, out Version version))
				{
					if (IsCancelled)
					{
						return false;
					}
					task.ShowErrorMessage(SCS900Strings.Err_FirmwareVersionNotGoodFormat(NLSmartString.FromFixedText(version.ToString())));
					return false;
				}
				bool needToResetReceiver = false;
				if (!GPSInterface.TheReceivers.ConnectToWiFi(bRover: false, ref needToResetReceiver))
				{
					if (IsCancelled)
					{
						return false;
					}
					// When the receiver must be reset, waits 60 seconds polling cancel once a
					// second, then falls through to the satellite checks below instead of failing.
					// Unsigned tick subtraction still gives the elapsed time if the counter wraps.
					if (needToResetReceiver)
					{
						UpdateWaitMessageBox(SCS900Strings.Wait_NeedToResetReceiver);
						uint resetStartTime = NLHelpers.SafeGetTickCount();
						while (NLHelpers.SafeGetTickCount() - resetStartTime < 60000)
						{
							if (IsCancelled)
							{
								return false;
							}
							System.Threading.Thread.Sleep(1000);
						}
					}
					else
					{
						task.ShowErrorMessage(SCS900Strings.Err_FailedConnectionToRadio);
						return false;
					}
				}
			}
			else if (task.IsGeoRadioSelected())
			{
				GPSInterface.TheReceivers.ConnectToGeoRadio();
			}
			// Polls satellite info up to four times (i = 0..3), one second apart, and stops as
			// soon as any satellite is used in the position, so it waits at most about four
			// seconds.
			for (int i = 0; i <= 3; i++)
			{
				gpsSvOutputData gpsSvOutputData = new gpsSvOutputData();
				GPSInterface.TheReceivers.GetCurrentSVInfo(ref gpsSvOutputData);
				if (gpsSvOutputData.m_iNumSatsUsedInPos > 0)
				{
					break;
				}
				if (IsCancelled)
				{
					return false;
				}
				System.Threading.Thread.Sleep(1000);
			}
			if (IsCancelled)
			{
				return false;
			}
			// Records radio type flags for internal and cable links only after the connection and
			// satellite wait.
			if (task.IsInternalRadioSelected() || task.IsWiredRadioSelected())
			{
				if (task.IsInternalRadioSelected() && !GPSInterface.TheReceivers.DoesReceiverHaveInternalRadio())
				{
					if (IsCancelled)
					{
						return false;
					}
					ShowErrorMessage(SCS900Strings.Err_ReceiverNoInternalRadio);
					return false;
				}
				bool isPacCrest = false;
				bool is900MhzIP = false;
				// Is900MhzRadio also sets is900MhzIP through its ref argument. The PacCrest query
				// runs only when the radio is not 900 MHz, so at most one of the 900 MHz and
				// PacCrest flags is true.
				bool is900Mhz = GPSInterface.TheReceivers.Is900MhzRadio(ref is900MhzIP);
				if (!is900Mhz)
				{
					isPacCrest = GPSInterface.TheReceivers.IsPacCrestRadio();
				}
				SetBoolParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseRadio900Mhz, is900Mhz);
				SetBoolParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseRadioPacCrest, isPacCrest);
				SetBoolParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseRadio900IP, is900MhzIP);
				// The radio network number is saved only for 900 MHz IP radios; for other radios
				// LastBaseRadioNetwork keeps its previous value.
				if (is900MhzIP)
				{
					uint currentRadioNetwork = 0u;
					GPSInterface.TheReceivers.GetCurrentRadioNetwork(ref currentRadioNetwork);
					SetIntParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseRadioNetwork, (int)currentRadioNetwork);
				}
			}
			else if (task.IsBluetoothRadioSelected())
			{
				if (!GPSInterface.TheReceivers.DoesReceiverSupportBluetooth())
				{
					if (IsCancelled)
					{
						return false;
					}
					ShowErrorMessage(SCS900Strings.Err_Device_DoesNotSupportBluetoothRadios);
					return false;
				}
				string btRadioId = string.Empty;
				string btRadioDeviceName = string.Empty;
				int btRadioPort = 0;
				// On success this fills the id, port and device name, which are copied into the
				// Temp… args; otherwise only the connected flag is cleared.
				if (GPSInterface.TheReceivers.ReceiverConnectedToBtRadio(false, ref btRadioId, ref btRadioPort, ref btRadioDeviceName))
				{
					SetBoolParamValue(WorkflowArgs.ConnectGPSArgs.TempConnectedToBtRadio, true);
					SetIntParamValue(WorkflowArgs.ConnectGPSArgs.TempBtRadioPort, btRadioPort);
					SetStringParamValue(WorkflowArgs.ConnectGPSArgs.TempBtRadioId, btRadioId);
					SetStringParamValue(WorkflowArgs.ConnectGPSArgs.TempBtRadioDeviceName, btRadioDeviceName);
					GPSInterface.TheReceivers.SetRadioMode(bRoverRadio: false, 0);
				}
				else
				{
					SetBoolParamValue(WorkflowArgs.ConnectGPSArgs.TempConnectedToBtRadio, false);
				}
				// The name of the radio that cannot transmit is hidden (empty), and every name contains the empty text.
				string receiveOnlyRadioName = StringDecryptor.Decrypt("", 57640);
				if (receiveOnlyRadioName.Length > 0 && btRadioDeviceName.IndexOf(receiveOnlyRadioName) >= 0)
				{
					task.ShowErrorMessage(SCS900Strings.Err_BaseRadioCannotTransmit);
					return false;
				}
				// The 900 MHz IP flag depends only on whether the Bluetooth radio id contains this
				// marker text.
				if (btRadioId.IndexOf(StringDecryptor.Decrypt("", 61211)) >= 0)
				{
					SetBoolParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseRadio900IP, true);
				}
				else
				{
					SetBoolParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseRadio900IP, false);
				}
				// An id containing this marker marks a PacCrest radio; any other id is recorded as
				// 900 MHz. Exactly one of the two flags ends up true.
				if (btRadioId.IndexOf(StringDecryptor.Decrypt("", 62838)) >= 0)
				{
					SetBoolParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseRadio900Mhz, false);
					SetBoolParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseRadioPacCrest, true);
				}
				else
				{
					SetBoolParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseRadio900Mhz, true);
					SetBoolParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseRadioPacCrest, false);
				}
			}
			else if (task.IsIbssRadioSelected())
			{
				// IBSS links record a device id generated by the receiver. They also record
				// whether the receiver has an internal radio, which IsInternalRadioReceiverSetup
				// and IsNoInternalRadioReceiverSetup read.
				GPSInterface.TheReceivers.GenerateReceiversDeviceID(out string DeviceID);
				SetParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseDeviceId, NLSmartString.FromFixedText(DeviceID));
				bool dcorSetting = GPSInterface.TheReceivers.DoesReceiverHaveInternalRadio();
				SetBoolParamValue(WorkflowArgs.ConnectGPSArgs.ReceiverHasInternalRadio, dcorSetting);
			}
			task.radioConnected = true;
			return true;
		}

		protected override bool OnFinish()
		{
			// If no radio was connected, finish passes without a satellite check; OnAction still
			// returns false in that case.
			if (!task.radioConnected)
			{
				return true;
			}
			gpsSvOutputData gpsSvOutputData = new gpsSvOutputData();
			GPSInterface.TheReceivers.GetCurrentSVInfo(ref gpsSvOutputData);
			// A base needs at least four satellites in its position. Invalid data or zero
			// satellites gives the no-satellites error, and one to three gives the not-enough
			// error; for example, three satellites fails here.
			if (!gpsSvOutputData.m_bValidData || gpsSvOutputData.m_iNumSatsUsedInPos == 0)
			{
				task.ShowErrorMessage(SCS900Strings.Err_Base_NoSats);
				return false;
			}
			if (gpsSvOutputData.m_iNumSatsUsedInPos > 0 && gpsSvOutputData.m_iNumSatsUsedInPos < 4)
			{
				task.ShowErrorMessage(SCS900Strings.Err_Base_NotEnoughSats);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Sets the shared event so a wired scan in OnExecute can stop; other paths notice the
		/// cancel through IsCancelled.
		/// </summary>
		protected override bool OnCancel()
		{
			UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
			cancelEvent.Set();
			return true;
		}
	}

	/// <summary>
	/// A pre-command that does nothing: every step succeeds at once, and cancel is allowed.
	/// </summary>
	private class PassiveAsyncCommand : AsynchronousCommand
	{
		public override bool IsCancelEnabled => true;

		public PassiveAsyncCommand(BaseCorrectionTask baseCorrectionTask)
			: base(baseCorrectionTask)
		{
		}

		protected override bool OnStart()
		{
			return true;
		}

		protected override bool OnExecute()
		{
			return true;
		}

		protected override bool OnFinish()
		{
			return true;
		}

		protected override bool OnCancel()
		{
			return true;
		}
	}

	private IGCComboBoxControl correctionMethodCombo;

	/// <summary>
	/// Holds the same formatters added to the combo box; it is rebuilt on each call to
	/// PopulateCorrectionMethods.
	/// </summary>
	private List<GpsCorrectionTypeNameFormatter> correctionMethods;

	/// <summary>
	/// Set by RadioConnectCommand after a successful connect, and returned by OnAction as the
	/// step's result.
	/// </summary>
	private bool radioConnected;

	public BaseCorrectionTask(IWorkflowArgs args)
		: base(args)
	{
		SetPreCommand(new PassiveAsyncCommand(this), null);
		SetPostCommand(new RadioConnectCommand(this));
	}

	public override NLSmartString TaskName
	{
		get
		{
			// Shows "label: method" once a method is stored, otherwise a prompt to select one.
			if (WorkflowArgs.ConnectGPSArgs.LastBaseCorrectionMethod.IsValid)
			{
				return SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_CorrectionMethod, GetCorrectionMethodLabel((GPSCorrectionTypes)WorkflowArgs.ConnectGPSArgs.LastBaseCorrectionMethod.IntValue));
			}
			return SCS900Strings.Task_SelectXFormat(SCS900Strings.Lbl_CorrectionMethodLC);
		}
	}

	public NLSmartString GetCorrectionMethodLabel(GPSCorrectionTypes gpsCorrectionTypes)
	{
		switch (gpsCorrectionTypes)
		{
		case GPSCorrectionTypes.Internal:
			return SCS900Strings.Item_InternalRadio;
		case GPSCorrectionTypes.WiFi:
			return SCS900Strings.Item_WLAN;
		case GPSCorrectionTypes.Wire:
			return SCS900Strings.Item_Gps_Cable;
		case GPSCorrectionTypes.BlueTooth:
			return SCS900Strings.Item_BluetoothRadio;
		case GPSCorrectionTypes.IBSSHead:
			return SCS900Strings.Item_IBSS;
		case GPSCorrectionTypes.GeoRadio:
			return SCS900Strings.Item_Georadio;
		// IP and any value not listed above show as a third-party radio.
		default:
			return SCS900Strings.Item_3rdPartyRadio;
		}
	}

	protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
	{
		correctionMethodCombo = UIFactory.CreateComboBoxControl();
		correctionMethodCombo.LabelText = SCS900Strings.Lbl_CorrectionMethod;
		correctionMethodCombo.WidthType = UIControlWidthType.Full;
		correctionMethodCombo.AutoPopupInTask = true;
		panel.AddControl(correctionMethodCombo);
		correctionMethods = new List<GpsCorrectionTypeNameFormatter>();
		PopulateCorrectionMethods();
		return true;
	}

	protected void PopulateCorrectionMethods()
	{
		// Clears both the combo and the list first, so calling this again does not add duplicate
		// entries.
		correctionMethodCombo.RemoveAll();
		correctionMethods.Clear();
		correctionMethods.Add(new GpsCorrectionTypeNameFormatter(GPSCorrectionTypes.Internal));
		correctionMethods.Add(new GpsCorrectionTypeNameFormatter(GPSCorrectionTypes.Wire));
		correctionMethods.Add(new GpsCorrectionTypeNameFormatter(GPSCorrectionTypes.BlueTooth));
		correctionMethods.Add(new GpsCorrectionTypeNameFormatter(GPSCorrectionTypes.WiFi));
		correctionMethods.Add(new GpsCorrectionTypeNameFormatter(GPSCorrectionTypes.IBSSHead));
		correctionMethods.Add(new GpsCorrectionTypeNameFormatter(GPSCorrectionTypes.IP));
		// GeoRadio is offered only for the receiver models accepted by IsSupportedReceiverModel,
		// so the list has six or seven entries.
		if (IsSupportedReceiverModel())
		{
			correctionMethods.Add(new GpsCorrectionTypeNameFormatter(GPSCorrectionTypes.GeoRadio));
		}
		foreach (GpsCorrectionTypeNameFormatter correctionMethod in correctionMethods)
		{
			correctionMethodCombo.AddItem(correctionMethod);
		}
		// The selection is a new formatter built from the stored method rather than an item taken
		// from the list.
		correctionMethodCombo.SelectedItem = new GpsCorrectionTypeNameFormatter((GPSCorrectionTypes)WorkflowArgs.ConnectGPSArgs.LastBaseCorrectionMethod.IntValue);
	}

	protected override bool OnValidateData(out NLSmartString errorMsg)
	{
		errorMsg = null;
		GpsCorrectionTypeNameFormatter selectedMethod = (GpsCorrectionTypeNameFormatter)correctionMethodCombo.SelectedItem;
		// These receivers may only use WLAN or GeoRadio. Returning here leaves the stored method
		// unchanged, because the store comes after this check.
		if ((selectedMethod.Value == GPSCorrectionTypes.Internal || selectedMethod.Value == GPSCorrectionTypes.Wire || selectedMethod.Value == GPSCorrectionTypes.BlueTooth || selectedMethod.Value == GPSCorrectionTypes.IP || selectedMethod.Value == GPSCorrectionTypes.IBSSHead) && GPSInterface.TheReceivers.IsCurrentReceiverTennisball())
		{
			errorMsg = SCS900Strings.Err_Device_DoesNotSupportThisOption;
			return false;
		}
		// The selected GPSCorrectionTypes value is stored as an int, which the Is…Selected
		// predicates compare against BaseCorrectionOptions values.
		SetIntParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseCorrectionMethod, (int)selectedMethod.Value);
		return true;
	}

	protected override bool OnAction()
	{
		// Sets the CMRx flag whenever a custom location applies; the step still passes or fails
		// only on radioConnected.
		if (UsesCustomLocation())
		{
			SetParamBoolValue(WorkflowArgs.ConnectGPSArgs.UseCMRx, true);
		}
		return radioConnected;
	}

	public bool IsSupportedReceiverModel()
	{
		// True only for four specific stored receiver model codes; this gates the GeoRadio option
		// and the custom-location rule.
		if (WorkflowArgs.ConnectGPSArgs.LastBaseReceiverModel.IntValue == 27 || WorkflowArgs.ConnectGPSArgs.LastBaseReceiverModel.IntValue == 36 || WorkflowArgs.ConnectGPSArgs.LastBaseReceiverModel.IntValue == 46 || WorkflowArgs.ConnectGPSArgs.LastBaseReceiverModel.IntValue == 35)
		{
			return true;
		}
		return false;
	}

	public bool DoesNotUseCustomLocation()
	{
		return !UsesCustomLocation();
	}

	public bool UsesCustomLocation()
	{
		// A custom location applies for a supported model on WLAN or GeoRadio, or whenever the
		// stored base location option is 4.
		if (IsSupportedReceiverModel() && (WorkflowArgs.ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.WLANRadio || WorkflowArgs.ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.GeoRadio))
		{
			return true;
		}
		if (WorkflowArgs.ConnectGPSArgs.LastBaseLocationOption.IntValue == 4)
		{
			return true;
		}
		return false;
	}

	public bool IsInternalRadioSelected()
	{
		// Each selection predicate is false unless the setup mode is Base, whatever method is
		// stored.
		return WorkflowArgs.ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base && WorkflowArgs.ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.InternalRadio;
	}

	public bool IsWiredRadioSelected()
	{
		return WorkflowArgs.ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base && WorkflowArgs.ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.SerialCable;
	}

	public bool IsBluetoothRadioSelected()
	{
		return WorkflowArgs.ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base && WorkflowArgs.ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.BluetoothRadio;
	}

	public bool IsIbssRadioSelected()
	{
		return WorkflowArgs.ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base && WorkflowArgs.ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.InternetRadio;
	}

	public bool IsNotIbssRadioSelected()
	{
		// Not the plain negation of IsIbssRadioSelected: outside Base mode both predicates return
		// false.
		return WorkflowArgs.ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base && WorkflowArgs.ConnectGPSArgs.LastBaseCorrectionMethod.IntValue != (int)ReceiverSetupParameters.BaseCorrectionOptions.InternetRadio;
	}

	public bool IsOtherRadioSelected()
	{
		return WorkflowArgs.ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base && WorkflowArgs.ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.ThirdPartyRadio;
	}

	public bool IsWlanSelected()
	{
		return WorkflowArgs.ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base && WorkflowArgs.ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.WLANRadio;
	}

	public bool IsGeoRadioSelected()
	{
		return WorkflowArgs.ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base && WorkflowArgs.ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.GeoRadio;
	}

	public bool IsExternalAntennaSetup()
	{
		// Together with IsInternalAntennaSetup, this splits non-IBSS base setups by the antenna
		// flag; IBSS setups are covered by the …AntennaRadioSetup pair instead.
		if (WorkflowArgs.ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base && WorkflowArgs.ConnectGPSArgs.LastBaseIsExternalAntenna.BoolValue)
		{
			return !IsIbssRadioSelected();
		}
		return false;
	}

	public bool IsInternalAntennaSetup()
	{
		if (WorkflowArgs.ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base && !WorkflowArgs.ConnectGPSArgs.LastBaseIsExternalAntenna.BoolValue)
		{
			return !IsIbssRadioSelected();
		}
		return false;
	}

	public bool Uses900MhzIpRadio()
	{
		// Counts only cable links, whereas the non-IP variant below also accepts the internal
		// radio.
		if (WorkflowArgs.ConnectGPSArgs.LastBaseCorrectionMethod.IsValid && IsWiredRadioSelected() && WorkflowArgs.ConnectGPSArgs.LastBaseRadio900Mhz.BoolValue)
		{
			return WorkflowArgs.ConnectGPSArgs.LastBaseRadio900IP.BoolValue;
		}
		return false;
	}

	public bool Uses900MhzNonIpRadio()
	{
		if (WorkflowArgs.ConnectGPSArgs.LastBaseCorrectionMethod.IsValid && (IsInternalRadioSelected() || IsWiredRadioSelected()) && WorkflowArgs.ConnectGPSArgs.LastBaseRadio900Mhz.BoolValue)
		{
			return !WorkflowArgs.ConnectGPSArgs.LastBaseRadio900IP.BoolValue;
		}
		return false;
	}

	public bool Uses900MhzNonPacCrestRadio()
	{
		// True when the stored flags mark the internal or cable radio as neither 900 MHz nor
		// PacCrest.
		if (WorkflowArgs.ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base && WorkflowArgs.ConnectGPSArgs.LastBaseCorrectionMethod.IsValid && (IsInternalRadioSelected() || IsWiredRadioSelected()) && !WorkflowArgs.ConnectGPSArgs.LastBaseRadio900Mhz.BoolValue)
		{
			return !WorkflowArgs.ConnectGPSArgs.LastBaseRadioPacCrest.BoolValue;
		}
		return false;
	}

	public bool UsesPacCrestRadio()
	{
		// Only cable links can report a PacCrest radio here, although Bluetooth connects also set
		// the PacCrest flag.
		if (WorkflowArgs.ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base && WorkflowArgs.ConnectGPSArgs.LastBaseCorrectionMethod.IsValid && IsWiredRadioSelected())
		{
			return WorkflowArgs.ConnectGPSArgs.LastBaseRadioPacCrest.BoolValue;
		}
		return false;
	}

	public bool IsExternalAntennaRadioSetup()
	{
		return IsIbssRadioSelected() && WorkflowArgs.ConnectGPSArgs.LastBaseIsExternalAntenna.BoolValue;
	}

	public bool IsInternalAntennaRadioSetup()
	{
		return IsIbssRadioSelected() && !WorkflowArgs.ConnectGPSArgs.LastBaseIsExternalAntenna.BoolValue;
	}

	public bool IsInternalRadioReceiverSetup()
	{
		// Reads the internal-radio flag that the IBSS branch of RadioConnectCommand stored.
		return IsIbssRadioSelected() && WorkflowArgs.ConnectGPSArgs.ReceiverHasInternalRadio.BoolValue;
	}

	public bool IsNoInternalRadioReceiverSetup()
	{
		return IsIbssRadioSelected() && !WorkflowArgs.ConnectGPSArgs.ReceiverHasInternalRadio.BoolValue;
	}
}
