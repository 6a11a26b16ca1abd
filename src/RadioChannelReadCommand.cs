using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources;

/// <summary>
/// Reads the channel list and the current channel from the receiver into the task, and stores the
/// current channel as the last channel.
/// </summary>
internal class RadioChannelReadCommand : AsynchronousCommand
{
    private RadioChannelsSetChannelTask m_Task;

    /// <summary>
    /// Set this to true to enable the command's cancel method.  It should normally be 
    /// overriden to report a constant value (not configurable).
    /// </summary>
    public override bool IsCancelEnabled
    {
        get { return false; }
    }

    /// <summary>
    /// Creates a new instance of the class.
    /// </summary>
    /// <param name="task">Task containing this command.</param>
    public RadioChannelReadCommand(RadioChannelsSetChannelTask task)
        : base(task)
    {
        m_Task = task;
    }

    /// <summary>
    /// Called once by the framework to do preparatory work.
    /// </summary>
    /// <returns>Returns true if successful.</returns>
    protected override bool OnStart()
    {
        UpdateWaitMessageBox(SCS900Strings.Wait_GettingChannelSettings);
        return true;
    }
    
    /// <summary>
    /// Performs the command.
    /// </summary>
    /// <returns>Returns true if successful.</returns>
    protected override bool OnExecute()
    {
        // The outputs are written straight into the task's fields, so the task sees the list and
        // channel only after this returns.
        if (GPSInterface.TheReceivers.GetRadioChannels(out m_Task.m_channelList, out m_Task.m_iCurrentChannel))
        {
            // The last channel is updated only on a successful read; on failure it keeps its
            // earlier value.
            SetIntParamValue(ConnectGPSArgs.LastRadioChannel, (int)m_Task.m_iCurrentChannel);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Final method to call.  This must exist, but doesn't have to do anything.
    /// </summary>
    /// <returns>Returns true if successful.</returns>
    protected override bool OnFinish()
    {
        // A failed read always shows the channel list error.
        if (!IsSuccess)
        {
            ShowErrorMessage(SCS900Strings.Err_FailedGettingChannelList);
        }
        return true;
    }

    /// <summary>
    /// Called only if canceled.
    /// </summary>
    /// <returns>Returns true if successful.</returns>
    protected override bool OnCancel()
    {
        UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
        return true;
    }
}
