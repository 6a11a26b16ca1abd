/*
 * Runs before RadioModeTask's panel. It reads the receiver's current radio mode and the list of
 * selectable modes straight into the task's public fields. On success it saves the current mode
 * into the rover or base mode argument, so the combo box opens on it. On failure OnFinish shows an
 * error. This command cannot be cancelled.
 */
using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Driver.GPS;

class GetRadioModesCommand : AsynchronousCommand
{
  private RadioModeTask task;
  private NLManualResetEvent cancelEvent;
  public override bool IsCancelEnabled
  {
    get { return false; }
  }

  public GetRadioModesCommand(RadioModeTask task) : base(task)
  {
    this.task = task;
    this.cancelEvent = new NLManualResetEvent(false);
  }

  protected override bool OnStart()
  {
    this.UpdateWaitMessageBox(SCS900Strings.Wait_GettingWirelessModes);
    return true;
  }

  protected override bool OnExecute()
  {
    // OnExecute reports failure if either receiver call fails.
    bool radioBaseModeResult = GPSInterface.TheReceivers.GetRadioBaseMode(ref this.task.currentMode);
    bool result = GPSInterface.TheReceivers.GetAndGenerateBaseModeList(this.task.isRoverSetup, out this.task.modeList);
    if (!radioBaseModeResult || !result)
    {
      return false;
    }
    if (this.task.isRoverSetup)
    {
      this.SetIntParamValue(WirelessModeArgs.LastRadioWirelessMode, this.task.currentMode);
    }
    else
    {
      this.SetIntParamValue(WirelessModeArgs.LastBaseRadioWirelessMode, this.task.currentMode);
    }

    return true;
  }

  protected override bool OnFinish()
  {
    // An error message is shown on failure, but OnFinish still returns true.
    if (this.IsSuccess == false)
    {
      this.ShowErrorMessage(SCS900Strings.Err_FailedGettingChannelList);
    }

    return true;
  }

  protected override bool OnCancel()
  {
    base.UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
    this.cancelEvent.Set();
    return true;
  }
}
