/// <summary>
/// UI panel and task to power down the GPS receiver
/// </summary>
internal class PowerDownTask : Brimeto.TELMELIX.Framework.Workflow.WorkflowPanelTask
{
    public override Brimeto.Notelib.NLSmartString TaskName
    {
        get
        {
            return Brimeto.TELMELIX.Resources.SCS900Strings.Task_PowerDown;
        }
    }

    public PowerDownTask(Brimeto.TELMELIX.Framework.Workflow.IWorkflowArgs args) : base(args)
    {
        // OnAction does nothing, so the power-down happens through the PowerDownCommand set here
        // as the post command.
        this.PostCommandOnly = true;
        this.SetPostCommand(new PowerDownCommand(this));
    }

    protected override bool OnCreatePanel(Brimeto.TELMELIX.UI.IGCExpandablePanel panel, Brimeto.TELMELIX.UI.IGCUIFactory UIFactory)
    {
        return true;
    }

    protected override bool OnValidateData(out Brimeto.Notelib.NLSmartString errorMsg)
    {
        errorMsg = null;
        return true;
    }

    protected override bool OnAction()
    {
        return true;
    }

    /// <summary>
    /// Shows a wait message, asks the receivers to power down and afterwards shows any stored error
    /// message.
    /// </summary>
    private class PowerDownCommand : Brimeto.TELMELIX.Framework.Workflow.AsynchronousCommand
    {
        private Brimeto.Notelib.NLManualResetEvent eventToken = null;
        private Brimeto.Notelib.NLSmartString errMsgFromServer = null;

        public PowerDownCommand(Brimeto.TELMELIX.Framework.Workflow.WorkflowPanelTask parentTask) : base(parentTask)
        {
            this.eventToken = new Brimeto.Notelib.NLManualResetEvent(false);
        }

        /// <summary>
        /// With cancel disabled and its button hidden, the user cannot interrupt a power-down from
        /// the dialog.
        /// </summary>
        public override bool IsCancelEnabled
        {
            get
            {
                return false;
            }
        }

        public override bool HideCancelButton
        {
            get
            {
                return true;
            }
        }

        protected override bool OnStart()
        {
            // The error message and the event are reset on every start, so nothing from an earlier
            // run carries over.
            this.errMsgFromServer = null;
            this.UpdateWaitMessageBox(Brimeto.TELMELIX.Resources.SCS900Strings.Msg_PoweringDown);
            this.eventToken.Reset();
            return true;
        }

        protected override bool OnExecute()
        {
            // Returns true no matter what happens to the device, so this step reports success in
            // every case.
            Brimeto.TELMELIX.Driver.GPS.GPSInterface.TheReceivers.PowerDownDevice();
            return true;
        }

        protected override bool OnFinish()
        {
            // An error is shown only when one has been stored; otherwise finishing is silent.
            if (this.errMsgFromServer != null)
            {
                this.ShowErrorMessage(this.errMsgFromServer);
            }

            return true;
        }

        protected override bool OnCancel()
        {
            // Setting the token releases anything waiting on it, and the wait box switches to the
            // cancelling text.
            this.eventToken.Set();
            this.UpdateWaitMessageBox(Brimeto.TELMELIX.Resources.SCS900Strings.Wait_Cancelling);

            return true;
        }
    }
}

namespace Brimeto.TELMELIX.Driver.GPS
{
    using Brimeto.Notelib;
    using Brimeto.TELMELIX.Framework.Position;
    using Brimeto.TELMELIX.Framework.Workflow;

    /// <summary>
    /// GPS Workflow to power down the GPS receiver
    /// </summary>
    public class PowerDownReceiverWorkflow : GPSBasePanelWorkflow
    {
        public override NLSmartString WorkflowName
        {
            get
            {
                return Brimeto.TELMELIX.Resources.SCS900Strings.Task_StaticModeSettings;
            }
        }

        public PowerDownReceiverWorkflow(Brimeto.TELMELIX.Framework.Workflow.IWorkflowArgs args) : base(args)
        {
            // Same single-task pattern: the power-down task is both the first and the last step.
            PowerDownTask powerDownTask = new PowerDownTask(this.Args);
            this.AddInitialTask(powerDownTask);
            this.SetFinalTask(powerDownTask);
        }

        protected override bool OnWorkflowCancel()
        {
            return base.OnWorkflowCancel();
        }

        protected override bool OnWorkflowAccept()
        {
            return true;
        }
    }
}
