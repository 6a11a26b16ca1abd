using System;

using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources;

/// <summary>
/// Sends the stored last network to the receiver; OnValidateData of the task saves it before this
/// post command runs.
/// </summary>
internal class RadioNetworkApplyCommand : AsynchronousCommand
{
    private RadioNetworksSetChannelTask m_Task;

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
    public RadioNetworkApplyCommand(RadioNetworksSetChannelTask task)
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
        // The cast to UInt32 assumes a value from 1 to 40 as offered by the combo box. The result
        // is ignored, so the command always succeeds.
        GPSInterface.TheReceivers.SetCurrentRadioNetwork((UInt32)ConnectGPSArgs.LastRadioNetwork.IntValue);
        return true;
    }

    /// <summary>
    /// Final method to call.  This must exist, but doesn't have to do anything.
    /// </summary>
    /// <returns>Returns true if successful.</returns>
    protected override bool OnFinish()
    {
        // No error path exists, so there is nothing to report at the end.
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
