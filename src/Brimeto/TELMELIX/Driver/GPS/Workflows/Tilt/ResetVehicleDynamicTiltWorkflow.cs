/*
 * Defines a transparent workflow with a single ResetTiltPanelTask, built from the same arguments.
 * That task is both its first and its last task, so finishing it ends the workflow.
 */
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Resources;

namespace Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt
{
    public class ResetVehicleDynamicTiltWorkflow : GPSBasePanelWorkflow
    {
        public override NLSmartString WorkflowName
        {
            get { return SCS900Strings.Workflow_ResetVehicleDynamicTilt; }
        }
        public override bool IsTransparentWindow
        {
            get { return true; }
        }

        public ResetVehicleDynamicTiltWorkflow(IWorkflowArgs args)
            : base(args)
        {
            ResetTiltPanelTask workflowTask = new ResetTiltPanelTask(args);
            this.AddInitialTask(workflowTask);
            SetFinalTask(workflowTask);
        }

        protected override bool OnWorkflowCancel()
        {
            return base.OnWorkflowCancel();
        }

        /// <summary>
        /// Accept succeeds without calling the base handler, while cancel defers to it.
        /// </summary>
        protected override bool OnWorkflowAccept()
        {
            return true;
        }
    }
}
