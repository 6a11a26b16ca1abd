/*
 * Runs after RadioModeTask has validated its input. It takes the mode stored in the rover or base
 * argument and sends it to the receiver as both the radio base mode and the wireless mode. Unlike
 * the read command, this command can be cancelled.
 */
using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Driver.GPS;

class SetRadioModeCommand : AsynchronousCommand
{
  private RadioModeTask task;
  private NLManualResetEvent cancelEvent;
  public override bool IsCancelEnabled
  {
    get { return true; }
  }

  public SetRadioModeCommand(RadioModeTask task) : base(task)
  {
    this.task = task;
    this.cancelEvent = new NLManualResetEvent(false);
  }

  protected override bool OnStart()
  {
    this.UpdateWaitMessageBox(SCS900Strings.Wait_ConfiguringRadio);
    // Clears the cancel signal so that a cancel from an earlier run does not carry into this one.
    this.cancelEvent.Reset();
    return true;
  }

  protected override bool OnExecute()
  {
    if (this.task.isRoverSetup)
    {
      // The rover branch passes true as the first argument to SetRadioWirlessMode and the base
      // branch passes false. Neither receiver call's result changes the return value.
      GPSInterface.TheReceivers.SetRadioBaseMode(WirelessModeArgs.LastRadioWirelessMode.IntValue);
      GPSInterface.TheReceivers.SetRadioWirlessMode(true, WirelessModeArgs.LastRadioWirelessMode.IntValue);
      return true;
    }

    GPSInterface.TheReceivers.SetRadioBaseMode(WirelessModeArgs.LastBaseRadioWirelessMode.IntValue);
    GPSInterface.TheReceivers.SetRadioWirlessMode(false, WirelessModeArgs.LastBaseRadioWirelessMode.IntValue);
    return true;
  }

  protected override bool OnFinish()
  {
    return true;
  }

  protected override bool OnCancel()
  {
    base.UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
    this.cancelEvent.Set();
    return true;
  }
}
