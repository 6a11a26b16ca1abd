/*
 * Offers a combo box of four fixed OmniSTAR initialization options, checks that the chosen option
 * is usable on the current site, and stores it in the shared LastOmnistarInitOption parameter. The
 * receiver startup command in GpsHoldStillTask later reads that parameter. When the stored option
 * is UseKnownPoint, OnAction runs a control-point selection workflow and saves the chosen point's
 * name as LastKnownPoint, which that command uses as the seed. TaskName and
 * IsOmnistarInitRequested both read the stored parameter, not the combo box.
 */
using System;
using System.Collections.Generic;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Resources;
using Brimeto.Notelib;
using WorkflowArgs = Brimeto.TELMELIX.Framework.WorkflowArgs;

class OmnistarInitOptionTask : WorkflowPanelTask
{
  IGCComboBoxControl m_omnistarInitOptionCB;
  List<OmnistarInitOption> m_initOptions;
  NLManualResetEvent m_cancelEvent;

  public OmnistarInitOptionTask(IWorkflowArgs args)
    : base(args)
  {
    // The order of this list is the order the options appear in the combo box.
    m_initOptions = new List<OmnistarInitOption>
    {
      new OmnistarInitOption(OmnistarInitType.UseLastLocation),
      new OmnistarInitOption(OmnistarInitType.UseKnownPoint),
      new OmnistarInitOption(OmnistarInitType.UseUnknownPoint),
      new OmnistarInitOption(OmnistarInitType.InitWhileMoving)
    };
  }

  #region Param
  #region Overrides  

  public override NLSmartString TaskName
  {
    get
    {
      // Once an option is stored, the task name shows the label together with the option's name;
      // before that, it shows a "select" prompt.
      if (WorkflowArgs.ConnectGPSArgs.LastOmnistarInitOption.IsValid)
      {
        return SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_OmniSTAR_InitOption, OmnistarInitOption.GetNameFromValue((OmnistarInitType)WorkflowArgs.ConnectGPSArgs.LastOmnistarInitOption.IntValue));
      }
      else 
      {
        return SCS900Strings.Task_SelectXFormat(SCS900Strings.Lbl_OmniSTAR_InitOption);
      }
    }
  }

  protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
  {
  
    m_omnistarInitOptionCB = UIFactory.CreateComboBoxControl();
    panel.AddControl(m_omnistarInitOptionCB);
    m_omnistarInitOptionCB.WidthType = Brimeto.TELMELIX.UI.UIControlWidthType.Single;
    m_omnistarInitOptionCB.AutoPopupInTask = true;

    // Label
    m_omnistarInitOptionCB.LabelText = SCS900Strings.Lbl_OmniSTAR_InitOption;
    
    foreach (OmnistarInitOption option in m_initOptions)
    {
      m_omnistarInitOptionCB.AddItem(option);
    }
    // Preselects the option built from the stored integer value cast to OmnistarInitType.
    m_omnistarInitOptionCB.SelectedItem = new OmnistarInitOption((OmnistarInitType)WorkflowArgs.ConnectGPSArgs.LastOmnistarInitOption.IntValue);
    return true;
  }

  protected override bool OnValidateData(out NLSmartString errorMsg)
  {
    errorMsg = null;

    OmnistarInitOption selectedInitOption = (OmnistarInitOption) m_omnistarInitOptionCB.SelectedItem;

    switch(selectedInitOption.Value)
    {
      // A known-point seed needs a calibrated site and at least one control point from
      // GetControlPoints(true). Either failure returns its own error message.
      case OmnistarInitType.UseKnownPoint:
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
        break;

      case OmnistarInitType.UseLastLocation:
        if (selectedInitOption.Value != OmnistarInitType.UseKnownPoint)
        {
          // Latitude, longitude and height must all be valid; the stored sigmas are not checked
          // here.
          if (WorkflowArgs.ConnectGPSArgs.LastSeedingLatitude.IsValid && WorkflowArgs.ConnectGPSArgs.LastSeedingLongitude.IsValid && WorkflowArgs.ConnectGPSArgs.LastSeedingHeight.IsValid)
          {
            break;
          }
          else
          {
            errorMsg = SCS900Strings.Err_NoValidPowerDownLoc;
            return false;
          }
        }

        break;

      
    }
    // The option is stored only after its checks pass. UseUnknownPoint and InitWhileMoving have no
    // checks and are always stored.
    SetIntParamValue(WorkflowArgs.ConnectGPSArgs.LastOmnistarInitOption, (int)selectedInitOption.Value);

    return true;
  }

  protected override bool OnAction()
  {
    IWorkflow knownLocationSelectionWorkflow;

    // Only the known-point option opens the point selection workflow; every other option finishes
    // with no further action.
    if (IsOmnistarInitRequested())
    {
      knownLocationSelectionWorkflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.ControlPonitTask);

      // Passes the value 256 to the selection workflow under a key returned by StringDecryptor.
      knownLocationSelectionWorkflow.Args.SetData(StringDecryptor.Decrypt("", 59990), 256u);

      // If the selection workflow does not finish, LastBasePointName is reset and the task still
      // reports success.
      if (!ExecuteWorkflow(knownLocationSelectionWorkflow))
      {
        //Cancelled
        ResetParamValue(WorkflowArgs.ConnectGPSArgs.LastBasePointName);
        return true;
      }

      IGCPoint chosenPoint = (IGCPoint)knownLocationSelectionWorkflow.Args.GetData(StringDecryptor.Decrypt("", 58129));

      // A null result leaves LastKnownPoint unchanged.
      if (chosenPoint != null)
      {
        SetParamValue(WorkflowArgs.ConnectGPSArgs.LastKnownPoint,
          NLSmartString.FromFixedText((string)chosenPoint[PointAttributes.Name]));
      }
    }
    return true;
  }

  public bool IsOmnistarInitRequested()
  {
    // This is true only when an option is stored and that option is UseKnownPoint.
    if (WorkflowArgs.ConnectGPSArgs.LastOmnistarInitOption.IsValid && WorkflowArgs.ConnectGPSArgs.LastOmnistarInitOption.IntValue == (int)OmnistarInitType.UseKnownPoint)
    {
      return true;
    }
    return false;
  }

  public bool IsOmnistarInitSkipped()
  {
    return !IsOmnistarInitRequested();
  }

  #endregion
  #endregion
}
