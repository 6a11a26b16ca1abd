using System;

using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources;

/// <summary>
/// Reads the receiver's current network into the last network parameter before the selection panel
/// is shown.
/// </summary>
internal class RadioNetworkReadCommand : AsynchronousCommand
{
    private RadioNetworksSetChannelTask m_Task;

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
    public RadioNetworkReadCommand(RadioNetworksSetChannelTask task)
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
        UpdateWaitMessageBox(SCS900Strings.Wait_GettingNetworkSettings);
        return true;
    }
    
    /// <summary>
    /// Performs the command.
    /// </summary>
    /// <returns>Returns true if successful.</returns>
    protected override bool OnExecute()
    {
        // Starts at zero and is only stored when the read succeeds, so this zero never reaches the
        // parameter.
        UInt32 network = 0;
        // A failed read is not an error: the earlier stored network is kept and the command still
        // succeeds, so the panel opens on the old value.
        if (GPSInterface.TheReceivers.GetCurrentRadioNetwork(ref network))
        {
            SetIntParamValue(ConnectGPSArgs.LastRadioNetwork, (int)network);
        }
        return true;
    }

    /// <summary>
    /// Final method to call.  This must exist, but doesn't have to do anything.
    /// </summary>
    /// <returns></returns>
    protected override bool OnFinish()
    {
        // Nothing to report, because OnExecute always returns true.
        return true;
    }

    /// <summary>
    /// Called only if canceled.
    /// </summary>
    /// <returns></returns>
    protected override bool OnCancel()
    {
        UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
        return true;
    }
}
