/*
 * Builds a combo box of up to three correction formats for a GPS base, choosing which items appear
 * from the stored correction method, the receiver model and the connected radio, then preselects
 * one from the stored flags. On validation the selected index is mapped back to UseCMRx, UseRTCM
 * and LastBaseHasRTCMOption, so the order in which OnCreatePanel adds items fixes what each index
 * means, with rtcmItemAdded linking the two methods.
 */
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.UI;
using Brimeto.Notelib;
using System;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.Driver.GPS;

internal class GpsBaseCorrectionTask : WorkflowPanelTask
{
	public override NLSmartString TaskName
	{
		get
		{
			return SCS900Strings.Task_GPSBaseCorrection;
		}
	}
	private bool rtcmItemAdded;
	private IGCComboBoxControl correctionFormatComboBox;
	public bool IsSpecialBaseReceiver()
	{
		return ConnectGPSArgs.LastBaseReceiverModel.IntValue == 18 || ConnectGPSArgs.LastBaseReceiverModel.IntValue == 11 || ConnectGPSArgs.LastBaseReceiverModel.IntValue == 23;
	}
	public bool IsAlternateBaseReceiver()
	{
		return ConnectGPSArgs.LastBaseReceiverModel.IntValue == 27 || ConnectGPSArgs.LastBaseReceiverModel.IntValue == 36 || ConnectGPSArgs.LastBaseReceiverModel.IntValue == 35 || ConnectGPSArgs.LastBaseReceiverModel.IntValue == 42;
	}
	public GpsBaseCorrectionTask(IWorkflowArgs args) : base(args)
	{
	}
	protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
	{
		correctionFormatComboBox = UIFactory.CreateComboBoxControl();
		correctionFormatComboBox.LabelText = SCS900Strings.Lbl_GpsBaseUsesCMRx;
		// The first item is always added, so index 0 always exists and maps to UseCMRx.
		correctionFormatComboBox.AddItem(NLSmartString.FromFixedText(StringDecryptor.Decrypt("", 62403)));
		rtcmItemAdded = false;
		// With the WLAN radio correction method, the second item is never offered.
		if (ConnectGPSArgs.LastBaseCorrectionMethod.IntValue != (int)ReceiverSetupParameters.BaseCorrectionOptions.WLANRadio)
		{
			if (GPSInterface.TheReceivers.IsReceiverConnected())
			{
				bool isIpRadio = false;
				// The firmware version compared with is hidden text, no version: it counts as 0.0.
				Version.TryParse(StringDecryptor.Decrypt("", 62405), out Version firmware);
				// When connected, the second item is withheld only if the method is internal
				// radio, or internet radio with TransmitByRadio set, and the radio is 900 MHz and
				// the firmware is newer than the parsed version.
				if (!((ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.InternalRadio || (ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.InternetRadio && ConnectGPSArgs.TransmitByRadio.BoolValue)) && GPSInterface.TheReceivers.Is900MhzRadio(ref isIpRadio) && GPSInterface.TheReceivers.IsCurrentFirmwareNewerThan(firmware ?? new Version())))
				{
					correctionFormatComboBox.AddItem(NLSmartString.FromFixedText(StringDecryptor.Decrypt("", 59909)));
					rtcmItemAdded = true;
				}
			}
			else if (ConnectGPSArgs.LastBaseHasRTCMOption.BoolValue)
			{
				correctionFormatComboBox.AddItem(NLSmartString.FromFixedText(StringDecryptor.Decrypt("", 59909)));
				rtcmItemAdded = true;
			}
		}
		bool thirdFormatItemAdded = false;
		// The third item is skipped for the listed alternate models on WLAN or Geo radio, and for
		// the listed special models on internal radio with a 2.4 GHz radio.
		if (!IsAlternateBaseReceiver() || (ConnectGPSArgs.LastBaseCorrectionMethod.IntValue != (int)ReceiverSetupParameters.BaseCorrectionOptions.WLANRadio && ConnectGPSArgs.LastBaseCorrectionMethod.IntValue != (int)ReceiverSetupParameters.BaseCorrectionOptions.GeoRadio))
		{
			if (!IsSpecialBaseReceiver() || ConnectGPSArgs.LastBaseCorrectionMethod.IntValue != (int)ReceiverSetupParameters.BaseCorrectionOptions.InternalRadio || !GPSInterface.TheReceivers.Is24GHzRadio())
			{
				correctionFormatComboBox.AddItem(NLSmartString.FromFixedText(StringDecryptor.Decrypt("", 58677)));
				thirdFormatItemAdded = true;
			}
		}
		if (ConnectGPSArgs.UseCMRx.BoolValue)
		{
			correctionFormatComboBox.SelectedItem = NLSmartString.FromFixedText(StringDecryptor.Decrypt("", 62403));
		}
		else if (ConnectGPSArgs.UseRTCM.BoolValue && rtcmItemAdded)
		{
			correctionFormatComboBox.SelectedItem = NLSmartString.FromFixedText(StringDecryptor.Decrypt("", 59909));
		}
		else if (thirdFormatItemAdded)
		{
			correctionFormatComboBox.SelectedItem = NLSmartString.FromFixedText(StringDecryptor.Decrypt("", 58677));
		}
		else
		{
			// Reached only when UseCMRx is false, UseRTCM is false or its item is absent, and the
			// third item is absent.
			correctionFormatComboBox.SelectedIndex = 0;
		}
		correctionFormatComboBox.AutoPopupInTask = true;
		panel.AddControl(correctionFormatComboBox);
		return true;
	}
	protected override bool OnValidateData(out NLSmartString errorMsg)
	{
		errorMsg = null;
		SetParamBoolValue(ConnectGPSArgs.UseCMRx, correctionFormatComboBox.SelectedIndex == 0);
		// With the second item added, index 1 sets UseRTCM; without it, index 1 is the third item
		// and UseRTCM becomes false.
		SetParamBoolValue(ConnectGPSArgs.UseRTCM, rtcmItemAdded && correctionFormatComboBox.SelectedIndex == 1);
		SetParamBoolValue(ConnectGPSArgs.LastBaseHasRTCMOption, rtcmItemAdded);
		return true;
	}
	protected override bool OnAction()
	{
		return true;
	}
	public bool IsRtcmEnabled()
	{
		return ConnectGPSArgs.UseRTCM.BoolValue;
	}
}
