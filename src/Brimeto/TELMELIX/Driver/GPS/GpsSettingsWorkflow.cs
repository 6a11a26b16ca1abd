/*
 * Builds the GPS settings workflow around a single GpsPrecisonToleranceTask, which is registered
 * as both its initial and its final task.
 */
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;

namespace Brimeto.TELMELIX.Driver.GPS
{

    public class GpsSettingsWorkflow : GPSBasePanelWorkflow
    {
        
        
        public override NLSmartString WorkflowName
        {
            get
            {
                return SCS900Strings.Workflow_GpsSettings;
            }
        }

        
        public GpsSettingsWorkflow(IWorkflowArgs args) : base(args)
        {
            GpsPrecisonToleranceTask gpsPrecisonToleranceTask = new GpsPrecisonToleranceTask(base.Args);
            base.AddInitialTask(gpsPrecisonToleranceTask);
            base.SetFinalTask(gpsPrecisonToleranceTask);
        }

        
        
        /// <summary>
        /// This override and OnWorkflowAccept defer entirely to the base class and add no behaviour
        /// of their own.
        /// </summary>
        protected override bool OnWorkflowCancel()
        {
            return base.OnWorkflowCancel();
        }

        
        
        protected override bool OnWorkflowAccept()
        {
            return base.OnWorkflowAccept();
        }
    }
}
