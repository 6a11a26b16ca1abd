/*
 * Two asynchronous commands serve the PacCrest channel task. The getter shows a wait message and
 * reads the receiver's current channel into the task's m_iCurrentChannel and the LastRadioChannel
 * parameter, reporting an error if the read fails. The setter sends LastRadioChannel to the
 * receiver. The getter cannot be cancelled, while the setter can.
 */
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Driver.GPS;
using WorkflowArgs = Brimeto.TELMELIX.Framework.WorkflowArgs;

class PacCrestGetChannelCommand : AsynchronousCommand
{
    PacCrestRadioSetChannelTask m_task;

    public override bool IsCancelEnabled { get { return false; } }

    public PacCrestGetChannelCommand(PacCrestRadioSetChannelTask task)
        : base(task)
    {
        m_task = task;
    }

    protected override bool OnStart()
    {
        UpdateWaitMessageBox(Brimeto.TELMELIX.Resources.SCS900Strings.Wait_GettingChannelSettings);
        return true;
    }

    protected override bool OnExecute()
    {
        // The receiver call fills both a channel and a spacing; the spacing is required by the
        // call but not used afterwards.
        uint channelspacing = 0;
        // A failed read returns false before LastRadioChannel is touched, and OnFinish shows
        // Err_FailedGettingChannelList when IsSuccess is false.
        if (!GPSInterface.TheReceivers.GetCurrentRadioChannel(ref m_task.m_iCurrentChannel, ref channelspacing))
        {
            return false;
        }

        // The read channel is a uint cast to int to fit the integer parameter that the task's
        // combo selection reads.
        SetIntParamValue(WorkflowArgs.ConnectGPSArgs.LastRadioChannel, (int)(m_task.m_iCurrentChannel));
        return true;
    }

    protected override bool OnFinish()
    {
        if (!IsSuccess)
        {
            ShowErrorMessage(Brimeto.TELMELIX.Resources.SCS900Strings.Err_FailedGettingChannelList);
        }
        return true;
    }

    protected override bool OnCancel()
    {
        UpdateWaitMessageBox(Brimeto.TELMELIX.Resources.SCS900Strings.Wait_Cancelling);
        return true;
    }
}

class PacCrestSetChannelCommand : AsynchronousCommand
{
    PacCrestRadioSetChannelTask m_task;

    public override bool IsCancelEnabled
    {
        get { return true; }
    }

    public PacCrestSetChannelCommand(PacCrestRadioSetChannelTask task)
        : base(task)
    {
        m_task = task;
    }

    protected override bool OnStart()
    {
        return true;
    }

    protected override bool OnExecute()
    {
        // Reads LastRadioChannel, which the task's validation sets from the combo selection, and
        // casts it back to uint for the receiver.
        GPSInterface.TheReceivers.SetCurrentRadioChannel((uint)WorkflowArgs.ConnectGPSArgs.LastRadioChannel.IntValue);
        return true;
    }

    protected override bool OnFinish()
    {
        return true;
    }

    protected override bool OnCancel()
    {
        UpdateWaitMessageBox(Brimeto.TELMELIX.Resources.SCS900Strings.Wait_Cancelling);
        return true;
    }
}
