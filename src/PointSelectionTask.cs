/*
 * Lists the site's control points by name in a combo box, with the stored LastKnownPoint
 * preselected. On validation it writes the chosen name back to LastKnownPoint and exposes the
 * matching point through SelectedPoint. ControlPoints is reloaded each time the panel is created,
 * and items are added in list order, so a combo index is also an index into ControlPoints.
 */
using System;
using System.Collections.Generic;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Framework;
using Brimeto.Notelib;
using WorkflowArgs = Brimeto.TELMELIX.Framework.WorkflowArgs;

class PointSelectionTask : WorkflowPanelTask
{

  #region Param


  #endregion
  #region Members

  IGCComboBoxControl m_comboBox;

  #endregion    

  public List<IGCPoint> ControlPoints = new List<IGCPoint>();

  public IGCPoint SelectedPoint;
  #region Constructor/Destructor
  public PointSelectionTask(IWorkflowArgs args) : base(args)
  {

  }

  #endregion
  #region Overrides

  public override Brimeto.Notelib.NLSmartString TaskName
  {
    get
    {
      return GetDefaultSettingTaskName(SCS900Strings.Lbl_SelectedPt, WorkflowArgs.ConnectGPSArgs.LastKnownPoint);
    }
  }

  protected override bool OnCreatePanel(IGCExpandablePanel panel,
                                        IGCUIFactory UIFactory)
  {
    // The public list is replaced here, so callers see the points from the last panel creation.
    ControlPoints = GPSInterface.TheReceivers.GetControlPoints(true);

    m_comboBox = UIFactory.CreateComboBoxControl();

    m_comboBox.LabelText = SCS900Strings.Lbl_PointName;
    m_comboBox.WidthType = Brimeto.TELMELIX.UI.UIControlWidthType.Single;
    panel.AddControl(m_comboBox);

    // The default of 0 selects the first point when the stored name is not found. If two points
    // share that name, the later one wins.
    int comboBoxIndex = 0;
    for (int i = 0; i < ControlPoints.Count; ++i)
    {
      string pointName = (string)ControlPoints[i][PointAttributes.Name];
      m_comboBox.AddItem(NLSmartString.FromFixedText(pointName));
      if (pointName == WorkflowArgs.ConnectGPSArgs.LastKnownPoint.StringValue)
      {
        comboBoxIndex = i;
      }
    }

    // With no control points, no selection is set.
    if (ControlPoints.Count > 0)
    {
      m_comboBox.SelectedIndex = comboBoxIndex;
    }

    return true;
  }

  protected override bool OnValidateData(out NLSmartString errorMsg)
  {
    errorMsg = null;

    NLSmartString item = m_comboBox.SelectedItem.ToSmartString();
    StringParam param = WorkflowArgs.ConnectGPSArgs.LastKnownPoint;
    // The name is written to the parameter before the check, so an empty name is stored and then
    // rejected.
    SetParamValue(param, item);

    if (WorkflowArgs.ConnectGPSArgs.LastKnownPoint.Value.IsEmpty())
    {
      errorMsg = SCS900Strings.Err_NotAValidValue;
      return false;
    }
    // This relies on the combo index matching the ControlPoints order set up in OnCreatePanel.
    SelectedPoint = ControlPoints[m_comboBox.SelectedIndex];
    return true;
  }

  protected override bool OnAction()
  {
    return true;
  }
  #endregion
}
