/*
 * Disconnects from the GPS receiver through a workflow made of one task, which is both its initial
 * and its final task. The task builds no panel controls, and its validation and action always
 * succeed, so the work is done by its post command. That command shows a disconnecting wait
 * message in OnStart and calls DisconnectGps in OnExecute. It can't be cancelled, and its cancel
 * button is hidden.
 */
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Driver.GPS;

namespace Brimeto.TELMELIX.Driver.GPS
{
    public class GpsDisconnectConnectionWorkflow : GPSBasePanelWorkflow
    {
        public override NLSmartString WorkflowName
        {
            get { return SCS900Strings.Task_GpsStatus; }
        }


        public override bool IsTransparentWindow { get { return true; } }

        #region Constructor

        public GpsDisconnectConnectionWorkflow(IWorkflowArgs args) : base(args)
        {

            GpsDisconnectTask disconnectTask = new GpsDisconnectTask(Args);

            AddInitialTask(disconnectTask);
            SetFinalTask(disconnectTask);
        }

        #endregion        
    }

    class GpsDisconnectTask : WorkflowPanelTask
    {
        #region  Constructors

        public override NLSmartString TaskName
        {
            get { return SCS900Strings.Task_GpsStatus; } 
        }

        public GpsDisconnectTask(IWorkflowArgs args)
            : base(args)
        {
            // With PostCommandOnly set, the disconnect command carries all of the task's work,
            // since OnCreatePanel adds no controls and OnAction does nothing.
            PostCommandOnly = true;
            SetPostCommand(new DisconnectCommand(this));          
        }

        #endregion

        #region WorkflowPanelTask overrides
        
        protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
        {        
            return true;
        }
        
        protected override bool OnValidateData(out NLSmartString errorMsg)
        {
            errorMsg = null;
            return true;
        }

        protected override bool OnAction()
        {
            return true;
        }

        #endregion

        private class DisconnectCommand : AsynchronousCommand
        {
            /// <summary>
            /// Cancel is disabled and its button is hidden, so the user has no way to interrupt the
            /// disconnect from this dialog.
            /// </summary>
            public override bool IsCancelEnabled { get { return false; } }

            public override bool HideCancelButton { get { return true; } }

            public DisconnectCommand(WorkflowPanelTask task) : base(task)
            {
            }


            protected override bool OnStart()
            {              
                UpdateWaitMessageBox(SCS900Strings.Wait_Disconnecting);
			    return true;
            }


            protected override bool OnExecute()
            {
			    // Returns true once DisconnectGps returns, because no result from the call is
			    // checked.
			    GPSInterface.TheReceivers.DisconnectGps();		
                return true;
            }

            protected override bool OnFinish()
            {             
                return true;
            }

            protected override bool OnCancel()
            {             
                return true;
            }
        }
    }
}
