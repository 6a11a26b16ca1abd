/*
 * Builds a single-panel tilt compensation workflow: one TiltCompensationPanelTask is both its
 * initial and final task, the action button reads Change, and both Cancel and OK are shown.
 */
using System;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;
using Brimeto.Notelib;

namespace Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt
{
    public class GnssEnableTiltCompensationWorkflow : PanelBasedWorkflow
    {
        /// <summary>
        /// Gets the workflow name.
        /// </summary>
        public override NLSmartString WorkflowName
        {
            get { return SCS900Strings.Title_TiltCompensation; }
        }

        public GnssEnableTiltCompensationWorkflow(IWorkflowArgs args)
            : base(args)
        {
            this.SetActionButtonText(SCS900Strings.Btn_Change);

            this.ShowCancelButton(true);
            this.ShowOkButton(true);

            //Choose task
            TiltCompensationPanelTask enableTiltTask = new TiltCompensationPanelTask(args);

            this.AddInitialTask(enableTiltTask);

            this.SetFinalTask(enableTiltTask);
        }

        /// <summary>
        /// The base handler is not called, so pressing the right function key has no effect in this
        /// workflow.
        /// </summary>
        protected override void OnRightfunctionKey(object sender, EventArgs args)
        {
            //override do nothing
        }
    }
}
