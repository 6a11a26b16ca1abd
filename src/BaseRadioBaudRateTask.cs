/*
 * Lets the user pick the baud rate between the receiver and the base radio. When the base
 * correction method is the serial cable, it also asks for the over-air baud rate. The panel
 * preselects each choice from the last value stored in the shared ConnectGPSArgs parameters, and
 * validation writes the selections back there. For a third-party radio, the action then reads the
 * stored port and rate to connect the receiver to the radio. TaskName reads the same stored rate,
 * so the title shows the value once one has been saved.
 */
using System.Runtime.CompilerServices;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;

internal class BaseRadioBaudRateTask : WorkflowPanelTask
{
	private IGCComboBoxControl receiverBaudRateCombo;

	/// <summary>
	/// Created only when the correction method is the serial cable; otherwise it stays null, and
	/// OnValidateData checks the same condition before reading it.
	/// </summary>
	private IGCComboBoxControl overAirBaudRateCombo;

	private NLManualResetEvent doneEvent;

	public override NLSmartString TaskName
	{
		get
		{
			// Once a rate has been stored, for example 9600, the title becomes the label formatted
			// with that value; until then it shows the generic option text.
			if (ConnectGPSArgs.LastBaseRadioBaudRate.IsValid)
			{
				return SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_ReceiverToRadioBaudRate, ConnectGPSArgs.LastBaseRadioBaudRate.Value);
			}
			return SCS900Strings.Task_RadioBaudRateOption;
		}
	}

	public BaseRadioBaudRateTask(IWorkflowArgs args) : base(args)
	{
		base.SetActionButtonText(SCS900Strings.Btn_Select);
		this.doneEvent = new NLManualResetEvent(false);
	}

	protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
	{
		this.receiverBaudRateCombo = UIFactory.CreateComboBoxControl();
		this.receiverBaudRateCombo.WidthType = UIControlWidthType.Full;
		this.receiverBaudRateCombo.LabelText = SCS900Strings.Lbl_ReceiverToRadioBaudRate;
		this.receiverBaudRateCombo.AddItem(NLSmartString.From(38400));
		this.receiverBaudRateCombo.AddItem(NLSmartString.From(19200));
		this.receiverBaudRateCombo.AddItem(NLSmartString.From(9600));
		this.receiverBaudRateCombo.AddItem(NLSmartString.From(4800));
		this.receiverBaudRateCombo.AddItem(NLSmartString.From(2400));
		if (ConnectGPSArgs.LastBaseRadioBaudRate.IsValid)
		{
			// Restores the stored rate; with nothing stored, index 0 selects 38400, the first item
			// added.
			this.receiverBaudRateCombo.SelectedItem = ConnectGPSArgs.LastBaseRadioBaudRate.Value;
		}
		else
		{
			this.receiverBaudRateCombo.SelectedIndex = 0;
		}
		this.receiverBaudRateCombo.AutoPopupInTask = true;
		panel.AddControl(this.receiverBaudRateCombo);

		// Only the serial cable method needs an over-air rate, so every other method stops after
		// the first combo.
		if (ConnectGPSArgs.LastBaseCorrectionMethod.IntValue != (int)ReceiverSetupParameters.BaseCorrectionOptions.SerialCable)
		{
			return true;
		}

		this.overAirBaudRateCombo = UIFactory.CreateComboBoxControl();
		this.overAirBaudRateCombo.WidthType = UIControlWidthType.Full;
		this.overAirBaudRateCombo.LabelText = SCS900Strings.Lbl_OverAirBaudRate;
		this.overAirBaudRateCombo.AddItem(NLSmartString.From(9600));
		this.overAirBaudRateCombo.AddItem(NLSmartString.From(4800));
		if (ConnectGPSArgs.LastBaseOverAirBaudRate.IsValid)
		{
			this.overAirBaudRateCombo.SelectedItem = ConnectGPSArgs.LastBaseOverAirBaudRate.Value;
		}
		else
		{
			this.overAirBaudRateCombo.SelectedIndex = 0;
		}
		this.overAirBaudRateCombo.AutoPopupInTask = true;
		panel.AddControl(this.overAirBaudRateCombo);
		return true;
	}

	protected override bool OnValidateData(out NLSmartString errorMsg)
	{
		errorMsg = null;
		// Stores the selected rate in the shared parameter, where OnAction and TaskName read it
		// back.
		base.SetParamValue(ConnectGPSArgs.LastBaseRadioBaudRate, this.receiverBaudRateCombo.SelectedItem.ToSmartString());
		if (ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.SerialCable)
		{
			base.SetParamValue(ConnectGPSArgs.LastBaseOverAirBaudRate, this.overAirBaudRateCombo.SelectedItem.ToSmartString());
		}
		return true;
	}

	protected override bool OnAction()
	{
		// Only a third-party radio needs an explicit connection; for other methods the task
		// succeeds without touching the receiver.
		if (ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.ThirdPartyRadio)
		{
			int radioPort = ConnectGPSArgs.LastBaseRadioPort.IntValue;
			int baudRate = ConnectGPSArgs.LastBaseRadioBaudRate.IntValue;
			// Connects using the stored radio port and baud rate; if the connection fails, an
			// error is shown and the task returns false.
			if (!GPSInterface.TheReceivers.ConnectTo3rdPartyRadio(radioPort, baudRate))
			{
				base.ShowErrorMessage(SCS900Strings.Err_FailedConnectionToRadio);
				return false;
			}
		}
		return true;
	}
}
