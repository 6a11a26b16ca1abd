/*
 * Wraps one RadioModeTask as both the first and last task. The task's pre-command and post-command
 * do the receiver reads and writes, so accepting the workflow only returns true.
 */
using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Workflow;

namespace Brimeto.TELMELIX.Driver.GPS
{
  public class ShowRadioWirelessModeWorkflow : GPSBasePanelWorkflow
  {    
    public override NLSmartString WorkflowName
    {
      get { return SCS900Strings.Lbl_RadioWirelessMode; }
    }

    public ShowRadioWirelessModeWorkflow(IWorkflowArgs args) : base(args)
    {
      RadioModeTask showRadioWirelessModeTask = new RadioModeTask(args);
      AddInitialTask(showRadioWirelessModeTask);
      SetFinalTask(showRadioWirelessModeTask);
    }

    protected override bool OnWorkflowAccept() { return true; }
  }
}
