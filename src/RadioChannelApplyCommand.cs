using System;

using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources;

/// <summary>
/// Sends the stored last channel to the receiver; the channel must already be saved in the
/// arguments before this runs.
/// </summary>
internal class RadioChannelApplyCommand : AsynchronousCommand
{
    private RadioChannelsSetChannelTask m_Task;

    /// <summary>
    /// Set this to true to enable the command's cancel method.  It should normally be 
    /// overriden to report a constant value (not configurable).
    /// </summary>
    public override bool IsCancelEnabled
    {
        get { return true; }
    }

    /// <summary>
    /// Creates a new instance of the class.
    /// </summary>
    /// <param name="task">Task containing this command.</param>
    public RadioChannelApplyCommand(RadioChannelsSetChannelTask task)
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
        UpdateWaitMessageBox(SCS900Strings.Wait_ConfiguringRadio);
        return true;
    }
    
    /// <summary>
    /// Performs the command.
    /// </summary>
    /// <returns>Returns true if successful.</returns>
    protected override bool OnExecute()
    {
        // The stored int is cast to UInt32, so a negative value would wrap to a large number. The
        // receiver call's result is returned as the command's result.
        return GPSInterface.TheReceivers.SetCurrentRadioChannel((UInt32)ConnectGPSArgs.LastRadioChannel.IntValue);
    }

    /// <summary>
    /// Final method to call; shows the error if the channel was not set.
    /// </summary>
    /// <returns>Returns true if successful.</returns>
    protected override bool OnFinish()
    {
        if (IsSuccess == false)
        {
            // show error message
            ShowErrorMessage(SCS900Strings.Err_FailedToSetRadioChannel);
            return false;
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
