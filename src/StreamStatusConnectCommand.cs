using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources;


/// <summary>
/// Checks for an internet connection and then opens the correction stream, reporting which of the
/// two steps failed.
/// </summary>
internal class StreamStatusConnectCommand : AsynchronousCommand
{
    private GpsSreamStatusTask m_Task;
    /// <summary>
    /// Holds the message for the step that failed; it stays null when the command succeeds or is
    /// cancelled.
    /// </summary>
    private NLSmartString errStr = null;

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
    public StreamStatusConnectCommand(GpsSreamStatusTask task)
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
        UpdateWaitMessageBox(SCS900Strings.Wait_Connecting);
        return true;
    }
    
    /// <summary>
    /// Performs the command.
    /// </summary>
    /// <returns>Returns true if successful.</returns>
    protected override bool OnExecute()
    {
        // Cleared first so a message from an earlier run is not shown again after a later success
        // or cancel.
        errStr = null;
        // The internet check runs first so that a missing connection is reported as such rather
        // than as a server failure.
        if (!GPSInterface.TheReceivers.Application.CheckForInternetConnection(null, false))
        {
            errStr = SCS900Strings.Err_FailedToConnectToInternet;
            return false;
        }
        // Only reached with an internet connection, so a failure here is attributed to the
        // correction server.
        if (GPSInterface.TheReceivers.ConnectVRSCorrectionStream())
        {
            return true;
        }
        errStr = SCS900Strings.Err_VrsCannotConnectToServer;
        return false;
    }

    /// <summary>
    /// Final method to call.  This must exist, but doesn't have to do anything.
    /// </summary>
    /// <returns>Returns true if successful.</returns>
    protected override bool OnFinish()
    {
        // The error is shown only when the command failed and a step set a message; a cancelled
        // run leaves the message null and shows nothing.
        if (!IsSuccess && errStr != null)
        {
            ShowErrorMessage(errStr);
        }
        return true;
    }

    /// <summary>
    /// Called only if canceled.
    /// </summary>
    /// <returns>Returns true if successful.</returns>
    protected override bool OnCancel()
    {
        return true;
    }
}
