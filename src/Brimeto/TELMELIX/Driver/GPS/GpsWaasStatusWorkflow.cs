/*
 * Wraps GpsWaasStatusTask in a display-only workflow. The one task is both initial and final, the
 * OK button is hidden and the Cancel button is relabelled Close.
 */
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;

namespace Brimeto.TELMELIX.Driver.GPS
{

    public class GpsWaasStatusWorkflow : GPSBasePanelWorkflow
    {
        
        
        public override NLSmartString WorkflowName
        {
            get
            {
                return SCS900Strings.Workflow_WAASStatus;
            }
        }

        
        protected GpsWaasStatusTask m_WaasStatusTask;

        
        public GpsWaasStatusWorkflow(IWorkflowArgs args) : base(args)
        {
            this.m_WaasStatusTask = new GpsWaasStatusTask(args);
            base.AddInitialTask(this.m_WaasStatusTask);
            base.SetFinalTask(this.m_WaasStatusTask);
            base.SetCancelButtonText(SCS900Strings.Btn_Close);
            base.ShowOkButton(false);
        }

        
        
        /// <summary>
        /// Returns true without calling the base accept, so accepting changes nothing. With OK
        /// hidden, Close is the way out.
        /// </summary>
        protected override bool OnWorkflowAccept()
        {
            return true;
        }
    }
}
