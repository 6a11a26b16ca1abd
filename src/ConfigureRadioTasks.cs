/*
 * The code configures the receiver's radio link through workflow tasks and commands. The base and
 * rover network tasks each run a fetch command before their panel opens. After it they run a chain
 * of post commands, the first of which pushes the stored network to the receivers. The channel
 * task fills a combo box from a channel list that GetRadioChannelsCommand writes into its public
 * fields. When the task is validated, it writes the chosen channel and frequency back to the
 * workflow parameters. The base side lists only transmit-capable channels, so combo positions and
 * radio channel indices are converted in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Driver.GPS;
using static Brimeto.TELMELIX.Driver.GPS.GpsAPIWrapper;

//////////////////////////////////////////////////////////////
// Command to configure radio
class ConfigureRadioCommand : AsynchronousCommand
{
  #region Private members
  /// <summary>
  /// The owning task's autoSelect flag is read at execute time to decide which stored network
  /// parameter is sent to the receivers.
  /// </summary>
  private NetworkSelectTask _task = null;
  /// <summary>
  /// Reset when the command starts and set when it is cancelled.
  /// </summary>
  private NLManualResetEvent _resetEvent = new NLManualResetEvent(false);
  #endregion

  #region Get Value
  public override bool IsCancelEnabled { get { return true; } }
  #endregion

  #region Constructor
  public ConfigureRadioCommand(NetworkSelectTask task)
    : base(task)
  {
    _task = task;
  }
  #endregion

  #region AsynchronousCommand members
  /// <summary>
  /// Do User Interface related work here
  /// </summary>
  /// <returns></returns>
  protected override Boolean OnStart()
  {
    UpdateWaitMessageBox(SCS900Strings.Wait_ConfiguringRadio);
    _resetEvent.Reset();
    return true;
  }

  /// <summary>
  /// Do actual work here
  /// </summary>
  /// <returns></returns>
  protected override Boolean OnExecute()
  {
    // The rover task sets autoSelect to true and so uses LastRadioNetwork; the base task sets it
    // to false and so uses LastBaseRadioNetwork.
    Int32 radioNetwork = _task.autoSelect ? ConnectGPSArgs.LastRadioNetwork.IntValue:
                                            ConnectGPSArgs.LastBaseRadioNetwork.IntValue;
    // The result of the call is not checked, so this step always reports success.
    GPSInterface.TheReceivers.SetCurrentRadioNetwork((UInt32)radioNetwork);
    return true;
  }

  /// <summary>
  /// Do Finish UI - must execute on UI thread.
  /// </summary> 
  /// <returns></returns>
  protected override Boolean OnFinish()
  {
    return true;
  }

  /// <summary>
  /// Cancel from the Cancel button.
  /// </summary>
  /// <returns></returns>
  protected override Boolean OnCancel()
  {
    // Cancelling only updates the wait message and signals the event; it does not undo a network
    // that has already been set.
    UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
    _resetEvent.Set();
    return true;
  }
  #endregion
}

//////////////////////////////////////////////////////////////
// Set radio network
class BaseRadioNetworkTask : NetworkSelectTask
{
  #region Get value
  public override NLSmartString TaskName 
  { 
    get 
    {
      return GetDefaultSelectionTaskName(SCS900Strings.Lbl_RadioNetwork, ConnectGPSArgs.LastBaseRadioNetwork);
    }
  }
  #endregion

  #region Constructor
  public BaseRadioNetworkTask(IWorkflowArgs args) : base(args)
  {
    // The network list is fetched before the panel is shown, and SelectCurrentNetwork then runs to
    // preselect an entry.
    SetPreCommand(new FetchNetworkCommand(this), new Action(SelectCurrentNetwork));

    // These commands run in the order given: configure the radio, clear the radio check, then set
    // up the base radio.
    WorkflowCommand[] cmds = { new ConfigureRadioCommand(this), new ClearRadioCheckCommand(this), new SetupBaseRadioCommand(this) };
    SetPostCommands(cmds);
    // This is assigned after the commands are built, which works because ConfigureRadioCommand
    // reads the flag only when it executes.
    autoSelect = false;
    return;
  }
  #endregion
}

//////////////////////////////////////////////////////////////
// Set radio network
class RoverRadioNetworkTask : NetworkSelectTask
{
   #region Get value
  public override NLSmartString TaskName 
  { 
    get 
    {
      return GetDefaultSelectionTaskName(SCS900Strings.Lbl_RadioNetwork, ConnectGPSArgs.LastRadioNetwork);
    }
  }
  #endregion

  #region Constructor
  public RoverRadioNetworkTask(IWorkflowArgs args) : base(args)
  {
    SetPreCommand(new FetchNetworkCommand(this), new Action(SelectCurrentNetwork));

    // The rover configures the radio first and then waits for RTK corrections on the new network.
    WorkflowCommand[] cmds = { new ConfigureRadioCommand(this), new WaitForRtkCorrectionsCommand(this) };
    SetPostCommands(cmds);
    autoSelect = true;
    return;
  }
  #endregion
}


class RadioChannelTask : WorkflowPanelTask
{
  #region Public and protected members
  /// <summary>
  /// Cleared each time the panel is created and set in OnValidateData when the chosen channel
  /// differs from the stored one.
  /// </summary>
  public bool channelChanged;
  private IGCComboBoxControl _comboBox;
  protected IGCBitmapButtonControl channelButton;

  /// <summary>
  /// GetRadioChannelsCommand replaces this list through an out parameter, so any reference to the
  /// old list goes stale.
  /// </summary>
  public List<RTK_RADIOCHANNELINFO> radioChannels = new List<RTK_RADIOCHANNELINFO>();
  public UInt32 selectedChannel;
  /// <summary>
  /// When false, the task uses the base parameters and shows only channels whose bTx is 1.
  /// </summary>
  public bool isRover = true;  
  #endregion
  
  public override NLSmartString TaskName
  {
    get { return SCS900Strings.Task_SelectXFormat(SCS900Strings.Lbl_RadioChannelLC); }
  }

  #region Constructor
  public RadioChannelTask(IWorkflowArgs args)
    : base(args)
  {
  }
  #endregion

  #region Protected members
  protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
  {
    channelChanged = false;
    _comboBox = UIFactory.CreateComboBoxControl();
    _comboBox.LabelText = SCS900Strings.Lbl_RadioChannel;
    _comboBox.WidthType = UIControlWidthType.ExtraWide;
    _comboBox.AutoPopupInTask = true;
    panel.AddControl(_comboBox);

    // Until a channel list is loaded, the combo shows at most one item: the last stored frequency
    // for this side.
    if (isRover)
    {
      if (ConnectGPSArgs.LastRadioChannel.IsValid)
        _comboBox.AddItem(ConnectGPSArgs.LastRadioFrequency.Value);
    }
    else
    {
      if (ConnectGPSArgs.LastBaseRadioChannel.IsValid)
        _comboBox.AddItem(ConnectGPSArgs.LastBaseRadioFrequency.Value);
    }
    
    // The refresh button is added only when the receiver option is installed and this side's
    // correction method value is 0.
    if (GPSInterface.TheReceivers.Application.IsOptionInstalled(StringDecryptor.Decrypt("", 61059))
          && ((isRover && ConnectGPSArgs.LastCorrectionMethod.IntValue == 0)
          || (!isRover && ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == 0)))
    {
      channelButton = UIFactory.CreateBitmapButtonControl(UIBitmapButton.Refresh, false);
      channelButton.Click += new EventHandler(_changeRadioButton_Click);
      _comboBox.AddBitmapButton(channelButton);
    }
    return true;
  }

  /// <summary>
  /// User click change radio button, start radio selection workflow.
  /// </summary>
  /// <param name="sender"></param>
  /// <param name="e"></param>
  private void _changeRadioButton_Click(object sender, EventArgs e)
  {
    // Both an active receiver handle and an active radio handle are required; if either is zero,
    // an error is shown and no workflow starts.
    if (GPSInterface.ReceiverManager.GetActiveReceiver() == IntPtr.Zero || GPSInterface.ReceiverManager.GetActiveRadio() == IntPtr.Zero)
    {
      ShowErrorMessage(NLSmartString.FromFixedText(StringDecryptor.Decrypt("", 57579)));
      return;
    }

    IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.SelectOtherRadio);
    ExecuteWorkflow(workflow);
  }

  /////////////////////////////////////////////////////////////////////////////////////////////////
  // Update radio channel list combox
  protected void PopulateChannelList()
  {
    // The combo is cleared first, so each call rebuilds it completely from radioChannels.
    _comboBox.RemoveAll();
    if (radioChannels.Count > 0)
    {
      for (int i = 0; i < radioChannels.Count; i++)
      {
        if (!isRover && radioChannels[i].bTx != 1)
          continue;

        NLSmartString channelNumberText = NLSmartString.From(radioChannels[i].iChannel);
        // The frequency is divided by one million before formatting, so 450125000 becomes 450.125.
        NLSmartString freqText = NLSmartString.From(radioChannels[i].dwFrequency / 1.0e6, StringDecryptor.Decrypt("", 61846));
        
        _comboBox.AddItem(SCS900Strings.Value_RadioChannelFormat(channelNumberText, freqText));
      }

      if (!isRover)
      {
        // The base list holds only the channels that can transmit: the stored channel (an index
        // into the radio's channels) is at the place of the transmit channels before it.
        int position = radioChannels.Take(ConnectGPSArgs.LastBaseRadioChannel.IntValue).Count(c => c.bTx == 1);
        // Example: if the bTx values are 1,0,1,1 and the stored channel is 3, the first three
        // channels include two transmit channels, so the position is 2. That is the third combo
        // item, which is radio channel 3.
        if (ConnectGPSArgs.LastBaseRadioChannel.IsValid &&
          position < _comboBox.Items.Count())
          _comboBox.SelectedIndex = position;
      }
      else
      {
        // On the rover no channels are skipped, so the combo index equals the radio channel index.
        if (ConnectGPSArgs.LastRadioChannel.IsValid && ConnectGPSArgs.LastRadioChannel.IntValue < _comboBox.Items.Count())
          _comboBox.SelectedIndex = ConnectGPSArgs.LastRadioChannel.IntValue;
      }
    }
    else
    {
      // With an empty list, the combo falls back to the single stored frequency, just as when the
      // panel was created.
      if (!isRover)
      {
        if (ConnectGPSArgs.LastBaseRadioChannel.IsValid)
          _comboBox.AddItem(ConnectGPSArgs.LastBaseRadioFrequency.Value);
      }
      else
      {
        if (ConnectGPSArgs.LastRadioChannel.IsValid)
          _comboBox.AddItem(ConnectGPSArgs.LastRadioFrequency.Value);
      }
    }
  }

  protected override bool OnValidateData(out NLSmartString errorMsg)
  {  
    errorMsg = null;
    // A missing selection is rejected before any parameter is written.
    if (_comboBox.SelectedItem == null)
    {
      errorMsg = SCS900Strings.Err_SelectAnItem;
      return false;
    }
    if (radioChannels.Count > 0)
    {
      if (isRover)
      {
        if (ConnectGPSArgs.LastRadioChannel.IntValue != _comboBox.SelectedIndex)
          channelChanged = true;

        SetIntParamValue(ConnectGPSArgs.LastRadioChannel, _comboBox.SelectedIndex);
        SetParamValue(ConnectGPSArgs.LastRadioFrequency, _comboBox.SelectedItem.ToSmartString());
      }
      else
      {
        // This reverses the base mapping. With bTx values 1,0,1,1 and combo index 2, the third
        // transmit channel is chosen, and its index in the full list is 3. It assumes the combo
        // was filled from the current radioChannels, or ElementAt throws.
        int channel = radioChannels.IndexOf(radioChannels.Where(c => c.bTx == 1).ElementAt(_comboBox.SelectedIndex));
        if (ConnectGPSArgs.LastBaseRadioChannel.IntValue != channel)
          channelChanged = true;

        SetIntParamValue(ConnectGPSArgs.LastBaseRadioChannel, channel);
        SetParamValue(ConnectGPSArgs.LastBaseRadioFrequency, _comboBox.SelectedItem.ToSmartString());
      }
    }
    else
    {
      if (isRover)
      {
        // Without a channel list, the stored channel index is written again only when it is valid,
        // and the frequency is taken from the combo text.
        if (ConnectGPSArgs.LastRadioChannel.IsValid)
          SetIntParamValue(ConnectGPSArgs.LastRadioChannel, ConnectGPSArgs.LastRadioChannel.IntValue);
        SetParamValue(ConnectGPSArgs.LastRadioFrequency, _comboBox.SelectedItem.ToSmartString());
      }
      else
      {
        if (ConnectGPSArgs.LastBaseRadioChannel.IsValid)
          SetIntParamValue(ConnectGPSArgs.LastBaseRadioChannel, ConnectGPSArgs.LastBaseRadioChannel.IntValue);
        SetParamValue(ConnectGPSArgs.LastBaseRadioFrequency, _comboBox.SelectedItem.ToSmartString());
      }
    }

    // This code only ever sets the reinit flag to true and never clears it.
    if (channelChanged)
      SetBoolParamValue(ConnectGPSArgs.ReinitRtkEngine, true);

    return true;
  }

  protected override bool OnAction()
  {
    return true;
  }
  #endregion
}

//////////////////////////////////////////////////////////////
// Get radio channels from receiver.
class GetRadioChannelsCommand : AsynchronousCommand
{
  #region Private members
  private RadioChannelTask _task = null;
  private NLManualResetEvent _resetEvent = new NLManualResetEvent(false);
  #endregion

  #region Get Value
  /// <summary>
  /// Cancel is disabled, so OnCancel is not expected to run from the button.
  /// </summary>
  public override bool IsCancelEnabled { get { return false; } }
  #endregion

  #region Constructor
  public GetRadioChannelsCommand(RadioChannelTask task)
    : base(task)
  {
    _task = task;
  }
  #endregion

  #region AsynchronousCommand members
  /// <summary>
  /// Do User Interface related work here
  /// </summary>
  /// <returns></returns>
  protected override Boolean OnStart()
  {
    UpdateWaitMessageBox(SCS900Strings.Wait_GettingChannelSettings);
    return true;
  }

  /// <summary>
  /// Do actual work here
  /// </summary>
  /// <returns></returns>
  protected override Boolean OnExecute()
  {
    // On failure the method returns before the channel parameters are touched. On success, the
    // radio's current channel is stored for whichever side the task serves.
    if (!GPSInterface.TheReceivers.GetRadioChannels(out _task.radioChannels, out _task.selectedChannel))
      return false;

    //update paramerter
    if (_task.isRover)
      SetIntParamValue(ConnectGPSArgs.LastRadioChannel, (int)(_task.selectedChannel));
    else
      SetIntParamValue(ConnectGPSArgs.LastBaseRadioChannel, (int)(_task.selectedChannel));
    return true;
  }

  /// <summary>
  /// Do Finish UI - must execute on UI thread.
  /// </summary> 
  /// <returns></returns>
  protected override Boolean OnFinish()
  {
    // A failure is reported only here, after the work is done; this method returns true either
    // way.
    Boolean success = IsSuccess;
    if (!success)
      ShowErrorMessage(SCS900Strings.Err_FailedGettingChannelList);

    return true;
  }

  /// <summary>
  /// Cancel from the Cancel button.
  /// </summary>
  /// <returns></returns>
  protected override Boolean OnCancel()
  {
    UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
    _resetEvent.Set();
    return true;
  }
  #endregion
}
