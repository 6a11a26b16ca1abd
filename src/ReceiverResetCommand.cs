/*
 * Resets the GPS receiver as the post command of ResetTiltPanelTask. OnStart polls once a second
 * until the receiver's communications are open and fails with an error once DefaultTimeout ticks
 * pass. OnExecute then issues the reset and blocks for a fixed wait. Cancel is disabled and its
 * button hidden, so the command always runs to the end once started.
 */
using Brimeto.TELMELIX.Framework.Workflow;
using System.Threading;
using static Brimeto.TELMELIX.Driver.GPS.GPSInterface;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources;

class ReceiverResetCommand : AsynchronousCommand
{
    ResetTiltPanelTask _task;
    const int DefaultTimeout = 40000;
    public ReceiverResetCommand(ResetTiltPanelTask task) : base(task)
    {
        _task = task;
    }

    protected override bool OnStart()
    {
        NLSmartString s = "";
        s = SCS900Strings.Wait_ResettingTheReceiver;

        // wait for the receiver's communications as long as for a reset; without them there is nothing to reset
        uint timeNow = NLHelpers.SafeGetTickCount();
        while (TheReceivers.GPSCommsOpen == false)
        {
            // Unsigned subtraction of tick counts still gives the elapsed time if the counter
            // wraps between the two readings.
            if (NLHelpers.SafeGetTickCount() - timeNow >= DefaultTimeout)
            {
                ShowErrorMessage(SCS900Strings.Err_FailedToConnectToReceiver);
                return false;
            }
            Thread.Sleep(1000);
        }
        UpdateWaitMessageBox(s);
        return true;
    }

    protected override bool OnExecute()
    {
        int timeout = 0;
        uint timeNow = 0;
        TheReceivers.ResetReceiver();
       
        timeout = DefaultTimeout;

        // The wait below runs its full length whatever the receiver's state, and the command then
        // always reports success.
        if (TheReceivers.IsFakeGPS)
            timeout = 4000;

        timeNow = NLHelpers.SafeGetTickCount();
        while (NLHelpers.SafeGetTickCount() - timeNow < timeout)
        {
            Thread.Sleep(1000);
        }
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
}
