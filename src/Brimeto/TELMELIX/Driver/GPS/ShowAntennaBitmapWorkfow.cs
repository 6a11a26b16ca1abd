/*
 * Shows a single AntennaBitmapTask as both the first and last step. There is no OK button, the
 * cancel button reads Close, and accepting does nothing beyond returning true.
 */
using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.Framework.Workflow;
namespace Brimeto.TELMELIX.Driver.GPS
{
  public class ShowAntennaBitmapWorkfow : GPSBasePanelWorkflow
  {
    public override NLSmartString WorkflowName
    {
      get { return SCS900Strings.Lbl_AntennaName; }
    }

    public ShowAntennaBitmapWorkfow(IWorkflowArgs args) : base(args)
    {
      AntennaBitmapTask antennaBitmapTask = new AntennaBitmapTask(args);
      AddInitialTask(antennaBitmapTask);
      SetFinalTask(antennaBitmapTask);
      ShowOkButton(false);
      SetCancelButtonText(SCS900Strings.Btn_Close);
    }

    protected override bool OnWorkflowAccept() { return true; }
  }
}
