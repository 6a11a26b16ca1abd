/*
 * Lets the user pick the radio wireless mode for a rover or a base setup, which is decided once in
 * the constructor from the last setup mode. A pre-command reads the receiver's current mode and
 * the list of available modes into this task's public fields, then fills the combo box. Validation
 * maps the selected index back into that list, stores the value in the rover or base mode argument
 * and asks for an RTK engine reinit when the value differs. The post-command then writes the
 * stored value to the receiver, and OnAction records that a mode was set.
 */
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;

namespace Brimeto.TELMELIX.Driver.GPS
{
  class RadioModeTask : WorkflowPanelTask
  {
    private IGCComboBoxControl modeComboBox;
    /// <summary>
    /// Filled by the pre-command. Entry i is the mode value behind combo item i, so the combo order
    /// must match this list.
    /// </summary>
    public List<int> modeList;
    public int currentMode;
    public bool isRoverSetup;
    public bool modeChanged;
    public override NLSmartString TaskName
    {
      get { return SCS900Strings.Task_SelectXFormat(SCS900Strings.Lbl_RadioModeLC); }
    }

    public RadioModeTask(IWorkflowArgs args) : base(args)
    {
      SetPreCommand(new GetRadioModesCommand(this), new Action(this.FillModeList));
      SetPostCommands(new WorkflowCommand[]
                              {
                                new SetRadioModeCommand(this),
                              });
      // Decides which argument, rover or base, FillModeList, OnValidateData and both commands read
      // and write.
      isRoverSetup = ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Rover;
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
      this.modeComboBox = UIFactory.CreateComboBoxControl();
      this.modeComboBox.LabelText = SCS900Strings.Lbl_RadioMode;
      this.modeComboBox.WidthType = UIControlWidthType.VeryLong;
      this.modeComboBox.AutoPopupInTask = true;
      panel.AddControl(this.modeComboBox);
      // The panel may be built after the pre-command has already run, so the list is filled here
      // as well as by the pre-command callback; each fill starts from an empty list.
      this.FillModeList();
      return true;
    }

    protected void FillModeList()
    {
      this.modeComboBox.RemoveAll();
      for (int i = 0; i < this.modeList.Count; i++)
      {
        this.modeComboBox.AddItem(GPSInterface.TheReceivers.GetBaseModeNames(this.modeList[i]));
      }

      // With no modes nothing is selected and the saved mode is left as it is. OnValidateData also
      // skips this case.
      if (this.modeList.Count <= 0)
      {
        return;
      }

      if (this.isRoverSetup)
      {
        // If no mode has been saved yet, the first entry is shown. Otherwise the saved mode is
        // selected by its display name.
        if (WirelessModeArgs.LastRadioWirelessMode.IsValid == false)
        {
          this.modeComboBox.SelectedIndex = 0;
        }
        else
        {
          this.modeComboBox.SelectedItem = GPSInterface.TheReceivers.GetBaseModeNames(WirelessModeArgs.LastRadioWirelessMode.IntValue);
        }
      }
      else
      {
        if (WirelessModeArgs.LastBaseRadioWirelessMode.IsValid == false)
        {
          this.modeComboBox.SelectedIndex = 0;
        }
        else
        {
          this.modeComboBox.SelectedItem = GPSInterface.TheReceivers.GetBaseModeNames(WirelessModeArgs.LastBaseRadioWirelessMode.IntValue);
        }
      }
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
      errorMsg = null;
      if (this.modeList.Count <= 0)
      {
        return true;
      }

      // Example: with the list [3, 5] and index 1 selected, the value is 5. If the saved value was
      // 3, modeChanged becomes true and the reinit flag is set.
      int selectedValue = this.modeList[this.modeComboBox.SelectedIndex];
      if (this.isRoverSetup)
      {
        if (WirelessModeArgs.LastRadioWirelessMode.IntValue != selectedValue)
        {
          this.modeChanged = true;
        }

        this.SetIntParamValue(WirelessModeArgs.LastRadioWirelessMode, selectedValue);
      }
      else
      {
        if (WirelessModeArgs.LastBaseRadioWirelessMode.IntValue != selectedValue)
        {
          this.modeChanged = true;
        }

        this.SetIntParamValue(WirelessModeArgs.LastBaseRadioWirelessMode, selectedValue);
      }

      if (this.modeChanged == true)
      {
        this.SetBoolParamValue(ConnectGPSArgs.ReinitRtkEngine, true);
      }

      return true;
    }

    protected override bool OnAction()
    {
      this.SetBoolParamValue(WirelessModeArgs.HasSetMode, true);
      return true;
    }
  }
}
