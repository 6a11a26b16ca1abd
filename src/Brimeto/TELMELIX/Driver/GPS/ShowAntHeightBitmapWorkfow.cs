/*
 * Sets up a workflow that shows the antenna-height bitmap task, hides the OK button and relabels
 * Cancel as Close. Accepting does nothing beyond returning true.
 */
using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework.Workflow;

namespace Brimeto.TELMELIX.Driver.GPS
{
    public class ShowAntHeightBitmapWorkfow : GPSBasePanelWorkflow
    {
        #region Properties

        public override NLSmartString WorkflowName
        {
            get { return SCS900Strings.Lbl_AntennaName; }
        }

        #endregion
        public ShowAntHeightBitmapWorkfow(IWorkflowArgs args)
            : base(args)
        {
            // One task instance is both the initial and the final task, so the workflow has a
            // single panel.
            AntennaBitmapTask bitmap = new AntennaBitmapTask(args);
            this.AddInitialTask(bitmap);
            this.SetFinalTask(bitmap);
            this.ShowOkButton(false);
            this.SetCancelButtonText(SCS900Strings.Btn_Close);
        }

        protected override bool OnWorkflowAccept()
        {
            return true;
        }

    }
}
