/*
 * Shows one editable base station ID field with a multi-line note under it, prefilled from the
 * shared ConnectGPSArgs.BaseStationIndex parameter. On validation the entered text is parsed as
 * hexadecimal, range-checked to 0–4095 and written back to that same parameter.
 */
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Resources;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Converter;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Driver.Instrument;

internal class BaseStationIdTask : WorkflowPanelTask
{
	public override NLSmartString TaskName
	{
		get
		{
			return SCS900Strings.Task_GPSBaseCorrection;
		}
	}
	private IGCEditableTextControl baseStationIdControl;
	private IGCStaticTextControl footerTextControl;
	public BaseStationIdTask(IWorkflowArgs args) : base(args)
	{
	}
	protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
	{
		baseStationIdControl = UIFactory.CreateEditableTextControl(true);
		baseStationIdControl.LabelText = SCS900Strings.Lbl_BaseStationID;
		baseStationIdControl.ValueWidthType = UIControlWidthType.MinimumWidth;
		baseStationIdControl.ValueText = ConnectGPSArgs.BaseStationIndex.Value;
		footerTextControl = UIFactory.CreateStaticTextControl();
		footerTextControl.StaticText = SCS900Strings.Txt_RTCM_BroadcastName;
		footerTextControl.IsMultiLine = true;
		footerTextControl.Enabled = true;
		// The note is attached as the field's footer rather than added to the panel, so the panel
		// holds only the one control.
		baseStationIdControl.AddFooterText(footerTextControl);
		panel.AddControl(baseStationIdControl);
		return true;
	}
	protected override bool OnValidateData(out NLSmartString errorMsg)
	{
		int i = default(int);
		errorMsg = null;
		// Hex parsing means "FFF" becomes 4095, the top of the allowed range, and "10" becomes 16.
		i = Formatters.Instance.GetIntFormatter(IntFormatTypes.Hex, new MinMaxValidator<int>(0, 4095)).FromString(baseStationIdControl.ValueText.ToString());
		SetIntParamValue(ConnectGPSArgs.BaseStationIndex, i);
		return true;
	}
	protected override bool OnAction()
	{
		return true;
	}
}
