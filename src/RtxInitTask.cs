/*
 * Lets the user choose how initialization starts, either while moving or from a known point, and
 * stores the choice in the shared ConnectGPSArgs parameters. Validation rejects the known-point
 * option unless the site is calibrated and has control points, then saves the choice. When the
 * stored choice is the known point, the action runs a point-selection workflow and records the
 * chosen point's name. TaskName and IsRtxInitSelected read the same stored value.
 */
using System.Collections.Generic;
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

internal class RtxInitTask : WorkflowPanelTask
{
	private IGCComboBoxControl initOptionCombo;

	/// <summary>
	/// A fixed list built in the constructor; its order is the order shown in the combo.
	/// </summary>
	private List<OmnistarInitOption> initOptions;

	private NLManualResetEvent doneEvent;

	public RtxInitTask(IWorkflowArgs args)
		: base(args)
	{
		// RTX starts either while moving or from a known point.
		this.initOptions = new List<OmnistarInitOption>
		{
			new OmnistarInitOption(OmnistarInitType.InitWhileMoving),
			new OmnistarInitOption(OmnistarInitType.UseKnownPoint)
		};
	}

	public override NLSmartString TaskName
	{
		get
		{
			if (ConnectGPSArgs.LastRtxInitOption.IsValid)
			{
				// The stored int is cast back to the enum, so InitWhileMoving is shown with the
				// Dynamic name.
				return SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_OmniSTAR_InitOption, OmnistarInitOption.GetNameFromValue((OmnistarInitType)ConnectGPSArgs.LastRtxInitOption.IntValue));
			}
			return SCS900Strings.Task_SelectXFormat(SCS900Strings.Lbl_OmniSTAR_InitOption);
		}
	}

	protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
	{
		this.initOptionCombo = UIFactory.CreateComboBoxControl();
		this.initOptionCombo.LabelText = SCS900Strings.Lbl_RTX_Initialization;
		this.initOptionCombo.WidthType = UIControlWidthType.Full;
		this.initOptionCombo.AutoPopupInTask = true;
		panel.AddControl(this.initOptionCombo);
		foreach (OmnistarInitOption option in this.initOptions)
		{
			this.initOptionCombo.AddItem(option);
		}
		// Preselects the last stored option by building a new wrapper from the stored int.
		this.initOptionCombo.SelectedItem = new OmnistarInitOption((OmnistarInitType)ConnectGPSArgs.LastRtxInitOption.IntValue);
		return true;
	}

	protected override bool OnValidateData(out NLSmartString errorMsg)
	{
		errorMsg = null;
		OmnistarInitOption selected = (OmnistarInitOption)this.initOptionCombo.SelectedItem;
		// Only the known-point option has prerequisites, a calibrated projection and at least one
		// control point; either failure returns false with its message and leaves the stored
		// option unchanged.
		if (selected.Value == OmnistarInitType.UseKnownPoint)
		{
			if (!GPSInterface.TheReceivers.GetProjectionEngine().IsCalibrated())
			{
				errorMsg = SCS900Strings.Err_OptionNeedsCalibratedSite;
				return false;
			}
			if (GPSInterface.TheReceivers.GetControlPoints(true).Count == 0)
			{
				errorMsg = SCS900Strings.Err_NoCtrlPointsFound;
				return false;
			}
		}
		base.SetIntParamValue(ConnectGPSArgs.LastRtxInitOption, (int)selected.Value);
		return true;
	}

	protected override bool OnAction()
	{
		// There is nothing to do unless the stored option is the known point.
		if (!this.IsRtxInitSelected())
		{
			return true;
		}
		IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.SelectPoint);
		// Sets one argument of the new point-selection workflow to 256 before running it.
		workflow.Args.SetData(StringDecryptor.Decrypt("", 59990), 256u);
		if (!base.ExecuteWorkflow(workflow))
		{
			// If the workflow does not complete, the stored base point name is cleared and the
			// task still returns true.
			base.ResetParamValue(ConnectGPSArgs.LastBasePointName);
			return true;
		}
		IGCPoint point = (IGCPoint)workflow.Args.GetData(StringDecryptor.Decrypt("", 58129));
		// The picked point's name is stored as fixed text; a null result leaves LastKnownPoint as
		// it was.
		if (point != null)
		{
			base.SetParamValue(ConnectGPSArgs.LastKnownPoint, NLSmartString.FromFixedText((string)point[PointAttributes.Name]));
		}
		return true;
	}

	public bool IsRtxInitSelected()
	{
		// Returns true only when an option is stored and that option is UseKnownPoint; the
		// while-moving option gives false.
		return ConnectGPSArgs.LastRtxInitOption.IsValid && ConnectGPSArgs.LastRtxInitOption.IntValue == (int)OmnistarInitType.UseKnownPoint;
	}

	public bool IsRtxInitNotSelected()
	{
		return !this.IsRtxInitSelected();
	}
}
