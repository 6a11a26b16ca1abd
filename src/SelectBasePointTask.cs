/*
 * Lets the user pick a base point, either from a combo box of filtered points or by tapping the
 * map, and on action stores its name, description and coordinates in the workflow's ConnectGPSArgs
 * parameters. OnCreatePanel must run before the map handlers, since it sets PointQueryFlags,
 * UiFactory and PointComboBox, which they use. Map taps and combo changes both end in
 * SelectedPoint, keep the combo box matching it, redraw the red marker through UpdatePlanObjects
 * and switch the action button between Select and OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Framework.Map;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.Notelib;

internal class SelectBasePointTask : MapBasedWorkflowTask
{
	protected IGCUIFactory UiFactory;
	protected uint PointQueryFlags;
	/// <summary>
	/// Null means nothing is chosen. It is matched by reference against PointItem values, so it
	/// must hold the same object the combo items hold.
	/// </summary>
	protected IGCPoint SelectedPoint;
	protected IGCComboBoxControl PointComboBox;
	private PanelBasedWorkflow parentWorkflow;

	protected bool HasSelectedPoint
	{
		get { return SelectedPoint != null; }
	}
	private PanelBasedWorkflow ParentWorkflow
	{
		get
		{
			return parentWorkflow;
		}
		set
		{
			parentWorkflow = value;
		}
	}

	public SelectBasePointTask(IWorkflowArgs args, PanelBasedWorkflow workflow)
		: base(args)
	{
		ParentWorkflow = workflow;
		// SelectedPoint is still null here, so the button starts as Select.
		UpdateActionButton();
	}

	protected void UpdateActionButton()
	{
		// The do/while(false) runs once and lets break leave early, as in the methods below.
		do
		{
			NLSmartString buttonText = this.HasSelectedPoint ? SCS900Strings.Btn_OK : SCS900Strings.Btn_Select;
			{
				base.SetActionButtonText(buttonText);
				base.RefreshPanelDisplay();
			}
		}
		while (false);
	}

	public override NLSmartString TaskName
	{
		get { return SCS900Strings.Task_SelectXFormat(SCS900Strings.Lbl_Point); }
	}

	protected override void OnUpdatePlanObjects(IMapTemporaryDB mapTempDB)
	{
		do
		{
			IGCPoint selected = this.SelectedPoint;
			// Points whose location is only one-dimensional get no marker.
			if (selected != null && selected.Location.Is1d() == false)
			{
				MapPoint point = new MapPoint();
				point.Location = selected.Location;
				point.SelectFlag = true;
				point.SelectedWidth = 5;
				point.PointWidth = 5;
				point.Color = Color.Red;
				mapTempDB.AddTempObject(point);
			}
		}
		while (false);
	}

	protected override void OnTapAndHold(NLLocation tapLoc)
	{
		do
		{
			var pointPickTask = Args.GetExternalTask(WORKFLOW_EXTERNAL_TASK_TYPE.WF_EXTERNAL_TASK_PointPickFilter);
			if (pointPickTask == null)
				break;
			pointPickTask(tapLoc);
			// If the pick filter left a tapped object in GlobalData, this task is cancelled.
			if (GlobalData.TapObject != null)
				SendCancelEvent();
		}
		while (false);
	}

	protected override void OnNewMapPosition(NLLocation loc, ref bool handled)
	{
		do
		{
			// Uses the same filter as the combo list, so a map tap only finds points that are also
			// listed.
			var pointFilter = Args.GetExternalTask(WORKFLOW_EXTERNAL_TASK_TYPE.WF_EXTERNAL_TASK_LevelingPickFilter);
			List<IGCPoint> candidates = new List<IGCPoint>(20);
			foreach (IGCPoint point in GPSInterface.ReceiverManager.GetShapeObjectDB().SelectPoints(loc.x, loc.y, CurrentMapControl.DeviceDistanceToView(30), PointQueryFlags))
			{
				if (pointFilter != null && pointFilter(point) == false)
					continue;
				candidates.Add(OfficeTempControlPoint.ConverterPointToOfficeTempPointIfNeeded(point));
			}
			if (candidates.Count < 1)
			{
				// Nothing near the tap and nothing selected: handled stays false and nothing is
				// redrawn.
				if (SelectedPoint == null)
					break;
				SelectedPoint = null;
				// With SelectedPoint null, this matches the PointItem(null) entry added in
				// OnCreatePanel.
				PointComboBox.SelectedItem = PointComboBox.Items.First(item => ((PointItem)item).Value == SelectedPoint);
			}
			else
			{
				IGCPoint chosen = candidates[0];
				// With two or more hits the user picks from a dialog labelled by name and
				// formatted elevation, and the dialog's choice replaces the first hit.
				if (candidates.Count > 1)
				{
					IGCSimpleChoiceDialog choiceDialog = UiFactory.CreateSimpleChoiceDialog();
					foreach (IGCPoint candidate in candidates)
					{
						choiceDialog.AddChoiceWithLabel(candidate, SCS900Strings.Lbl_PointWithElevationFormat(
							NLSmartString.FromFixedText(candidate.Name),
							Brimeto.TELMELIX.Framework.Converter.Formatters.Instance.GetDoubleFormatter(Brimeto.TELMELIX.Framework.Converter.DoubleFormatTypes.Navigation).ToString(candidate.Location.z)));
					}
					choiceDialog.ShowDialog(UiFactory.GetActiveForm().WinForm);
					chosen = choiceDialog.Choice as IGCPoint;
				}
				// Unwrapping keeps SelectedPoint the same object as the raw points in the combo
				// items, so the reference match on the next lines finds its entry.
				if (chosen is OfficeTempControlPoint)
				{
					SelectedPoint = ((OfficeTempControlPoint)chosen).Point;
				}
				else
				{
					SelectedPoint = chosen;
				}
				PointComboBox.SelectedItem = PointComboBox.Items.First(item => ((PointItem)item).Value == SelectedPoint);
			}
			UpdatePlanObjects();
			UpdateActionButton();
			handled = true;
		}
		while (false);
	}

	protected void ApplySelectedItem()
	{
		PointItem item = PointComboBox.SelectedItem as PointItem;
		if (item == null)
		{
			SelectedPoint = null;
			return;
		}
		// Reference equality: when the combo already shows SelectedPoint, there is no redraw or
		// button update.
		if (item.Value == SelectedPoint)
			return;
		SelectedPoint = item.Value;
		UpdatePlanObjects();
		UpdateActionButton();
	}

	protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
	{
		do
		{
			PointQueryFlags = 256u;
			m_panel = panel;
			UiFactory = UIFactory;
			PointComboBox = UIFactory.CreateComboBoxControl();
			PointComboBox.LabelText = SCS900Strings.Lbl_PointName;
			PointComboBox.WidthType = UIControlWidthType.FullWidth;
			panel.AddControl(PointComboBox);
			// Null entry gives the list a "no point" choice, shown by PointItem.GetName as the
			// missing-string constant.
			PointComboBox.AddItem(new PointItem(null));
			var pointFilter = Args.GetExternalTask(WORKFLOW_EXTERNAL_TASK_TYPE.WF_EXTERNAL_TASK_LevelingPickFilter);
			foreach (IGCPoint point in GPSInterface.ReceiverManager.GetShapeObjectDB().GetAllPoints(new NLExtents(), PointQueryFlags))
			{
				if (pointFilter != null && pointFilter(point) == false)
					continue;
				PointComboBox.AddItem(new PointItem(point));
			}
			if (SelectedPoint != null)
				PointComboBox.SelectedItem = PointComboBox.Items.First(pt => ((PointItem)pt).Value == SelectedPoint);
			// Subscribed after the initial selection is set, so that setting does not run
			// ApplySelectedItem.
			PointComboBox.OnSelectedItemChanged += (sender, e) => ApplySelectedItem();
		}
		while (false);
		return base.OnCreatePanel(panel, UIFactory);
	}

	protected override bool OnValidateData(out NLSmartString errorMsg)
	{
		// Always valid; the need for a point is checked in OnAction instead.
		errorMsg = null;
		return true;
	}

	protected override bool OnAction()
	{
		do
		{
			if (this.HasSelectedPoint == true)
			{
				SetParamFixedTextValue(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.LastBasePointName,
					(string)SelectedPoint[PointAttributes.Name]);
				SetParamFixedTextValue(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.LastBasePointCode,
					(string)SelectedPoint[PointAttributes.Description]);
				// Location.y is stored as northing and x as easting.
				SetDoubleParamValue(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.LastBaseNorthing,
					SelectedPoint.Location.y);
				SetDoubleParamValue(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.LastBaseEasting,
					SelectedPoint.Location.x);
				SetDoubleParamValue(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.LastBaseElevation,
					SelectedPoint.Location.z);
				// Latitude, longitude and height are written only if the engine is calibrated and
				// the plane-to-geodetic conversion returns true; otherwise those parameters are
				// left untouched.
				if (GPSInterface.TheReceivers.GetProjectionEngine().IsCalibrated() == true)
				{
					double latitude, longitude, height;
					if (GPSInterface.TheReceivers.GetProjectionEngine().PlaneToGeodeticCoordinate(SelectedPoint.Location.y, SelectedPoint.Location.x, SelectedPoint.Location.z,
						out latitude, out longitude, out height) == true)
					{
						SetDoubleParamValue(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.LastBaseLatitude,
							latitude);
						SetDoubleParamValue(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.LastBaseLongitude,
							longitude);
						SetDoubleParamValue(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.LastBaseHeight,
							height);
					}
				}
				SetParamBoolValue(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.HasBaseInfo, true);
				return true;
			}
			ShowErrorMessage(SCS900Strings.Err_NeedToSelectPoint);
		}
		while (false);
		// Reached only when no point was selected, after the error message.
		UpdateActionButton();
		return false;
	}

	internal class PointItem : NLEnumFormatWrapper<IGCPoint>
	{
		public PointItem(IGCPoint point)
			: base(point)
		{
		}

		/// <summary>
		/// Null value gives the missing-string constant; otherwise the point's Name attribute is
		/// shown.
		/// </summary>
		protected override NLSmartString GetName(IGCPoint value)
		{
			if (value == null)
				return NLConstants.NL_MISSING_SMARTSTRING;
			return NLSmartString.FromFixedText((string)Value[PointAttributes.Name]);
		}
	}
}
