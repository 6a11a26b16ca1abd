/*
 * Sends the computed base location to the receiver as an asynchronous command. OnStart shows a
 * wait message. OnExecute passes NewBaseLat, NewBaseLng and NewBaseHt, stored earlier by
 * UpdateBaseLocationTask, to the receivers and then disconnects. OnFinish reports success and
 * zeroes the rover deltas.
 */
using System.Windows.Forms;
using Brimeto.Notelib;

using Brimeto.TELMELIX.Resources;

using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Driver.Instrument;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Driver.GPS;
using WorkflowArgs = Brimeto.TELMELIX.Framework.WorkflowArgs;

internal class UpdateBaseLocationCommand : AsynchronousCommand
{
    NLSmartString m_err;
    bool m_bCancel;

    public UpdateBaseLocationCommand(WorkflowPanelTask panel)
        : base(panel)
    {
    }

    #region AsynchronousCommand
    protected override bool OnStart()
    {
        UpdateWaitMessageBox(SCS900Strings.Wait_UpdatingBaseLocation);
        return true;
    }

    /// <summary>
    /// Combined with HideCancelButton, this means the user is never offered a way to cancel the
    /// update while it runs.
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

    /// <summary>
    /// The update is sent before the disconnect call.
    /// </summary>
    protected override bool OnExecute()
    {
        // Update Base Location
        // Using the GPS Driver Abstraction
        GPSInterface.TheReceivers.UpdateBaseLocation(
            WorkflowArgs.ConnectGPSArgs.NewBaseLat.DoubleValue, WorkflowArgs.ConnectGPSArgs.NewBaseLng.DoubleValue,
            WorkflowArgs.ConnectGPSArgs.NewBaseHt.DoubleValue);
        // Disconnect Gps
        GPSInterface.TheReceivers.DisconnectGps();
        return true;
    }

    protected override bool OnFinish()
    {
        ShowInfoMessage(SCS900Strings.Info_BaseLocationUpdated);

        // With the deltas reset to zero, the next run of UpdateBaseLocationTask shows a zero
        // offset and does not apply the same shift again.
        SetDoubleParamValue(WorkflowArgs.BenchMyRoverArgs.DeltaNorthing, 0);
        SetDoubleParamValue(WorkflowArgs.BenchMyRoverArgs.DeltaEasting, 0);
        SetDoubleParamValue(WorkflowArgs.BenchMyRoverArgs.DeltaElevation, 0);
        return true;
    }

    /// <summary>
    /// Returns success without any further steps.
    /// </summary>
    protected override bool OnCancel()
    {
        return true;
    }
    #endregion
}
