using Brimeto.TELMELIX.Resources;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Workflow;
using WFA = Brimeto.TELMELIX.Framework.Workflow.WorkflowActionParameters;

namespace Brimeto.TELMELIX.Driver.GPS
{
    /// <summary>
    /// Staic Observation Mode Settings workflow.
    /// </summary>
    public class StaticModeSettingsWorkflow : GPSBasePanelWorkflow
    {
        /// <summary>
        /// Gets the name of this workflow.
        /// </summary>
        public override NLSmartString WorkflowName
        {
            get { return SCS900Strings.Task_StaticModeSettings; }
        }        

        /// <summary>
        /// Initializes a new instance of the <see cref="StaticModeSettingsWorkflow"/> class.
        /// </summary>
        /// <param name="args"></param>
        public StaticModeSettingsWorkflow(IWorkflowArgs args)
            : base(args)
        {
            WorkflowPanelTask task = new StaticModeSettingsTask(Args);
            this.AddInitialTask(task);
            this.SetFinalTask(task);
        }

        /// <summary>
        /// Called after the first background WorkflowTask is completed, but before the first foreground WorkflowTask is completed.
        /// </summary>
        /// <returns></returns>
        protected override bool OnInit()
        {
            object hasStartedData = Args.GetData(WFA.StaticObservationHasStarted);
            if (hasStartedData != null && ((bool)Args.GetData(WFA.StaticObservationHasStarted)))
            {
                SetActionButtonText(SCS900Strings.Btn_Start);
            }
            return base.OnInit();
        }

        /// <summary>
        /// Called when the user cancels the workflow.
        /// </summary>
        protected override bool OnWorkflowCancel()
        {
            return base.OnWorkflowCancel();
        }

        /// <summary>
        /// Called after the user has tapped OK to accept the workflow but before the first background WorkflowTask is started.
        /// </summary>
        /// <returns></returns>
        protected override bool OnWorkflowAccept()
        {
            return true;
        }
    }
}
