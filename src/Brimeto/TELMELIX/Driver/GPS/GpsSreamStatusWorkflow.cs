using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources;


namespace Brimeto.TELMELIX.Driver.GPS
{
    /// <summary>
    /// Workflow with a single panel task that is both the initial and the final task, so it opens
    /// and closes on the stream status panel.
    /// </summary>
    public class GpsSreamStatusWorkflow : GPSBasePanelWorkflow
    {
        protected GpsSreamStatusTask m_StreamStatusTask;

        //
        // Summary:
        //     Gets the name of the workflow.
        //
        // Returns:
        //     The name of the workflow.
        public override NLSmartString WorkflowName
        {
            get { return SCS900Strings.Workflow_InternetStreamStatus; }
        }
        /// <summary>
        /// Creates a new instance of the class.
        /// </summary>
        /// <param name="args"></param>
        public GpsSreamStatusWorkflow(IWorkflowArgs args)
            : base(args)
        {
            // The same task instance is registered as initial and final task; the field keeps it
            // for subclasses.
            m_StreamStatusTask = new GpsSreamStatusTask(args);
            AddInitialTask(m_StreamStatusTask);

            // Only a Close button is offered; the OK button is hidden, so acceptance is not a user
            // step here.
            SetFinalTask(m_StreamStatusTask);
            SetCancelButtonText(SCS900Strings.Btn_Close);
            ShowOkButton(false);
        }

        /// <summary>
        /// Accepts the workflow.
        /// </summary>
        /// <returns>Always true.</returns>
        protected override bool OnWorkflowAccept()
        {
            // Nothing is saved on accept, so accepting never fails.
            return true;
        }
    }
}
