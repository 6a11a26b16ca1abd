/*
 * Lets the user pick a radio channel from 0 to 15 for the rover (primary) receiver or for the base
 * receiver, then applies it through GPSInterface.TheReceivers. The chosen channel is kept in
 * ConnectGPSArgs.LastRadioChannel for the rover or LastBaseRadioChannel for the base. A
 * pre-command fetches or reads the channel before the list is filled, and post-commands write the
 * stored value back. Base tasks then clear the radio check and set up the base radio, while rover
 * tasks wait for RTK corrections. Commands learn which receiver they serve from the task's isRover
 * or isPrimaryChannel flag, which the subclass constructors set.
 */
using System.Collections.Generic;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;
using Brimeto.Notelib;
using Brimeto.TELMELIX.UI;

namespace Brimeto.TELMELIX.Driver.GPS
{
		/// <summary>
		/// Writes the stored channel to the receivers, choosing the rover or base value by
		/// task.isRover; for a base, it also applies a radio base mode.
		/// </summary>
		internal class ConfigureRadioChannelCommand : AsynchronousCommand
	{
		private RadioChannelTask task;
		private NLManualResetEvent cancelEvent;
		public override bool IsCancelEnabled { get { return true; } }

		public ConfigureRadioChannelCommand(RadioChannelTask task) : base(task) { this.task = task; this.cancelEvent = new NLManualResetEvent(false); }

		protected override bool OnStart()
		{
			// show wait message box with Cancel button enabled
			UpdateWaitMessageBox(SCS900Strings.Wait_ConfiguringRadio);
			// Clears any earlier cancel signal so that a new run does not start already cancelled.
			cancelEvent.Reset();
			return true;
		}

		protected override bool OnExecute()
		{
			int channel;
			if (task.isRover)
			{
				channel = ConnectGPSArgs.LastRadioChannel.IntValue;
			}
			else
			{
				channel = ConnectGPSArgs.LastBaseRadioChannel.IntValue;
			}

			// A false return here ends the run before any base-mode step, so OnFinish sees a
			// failure and shows the error.
			if (GPSInterface.TheReceivers.SetCurrentRadioChannel((uint)channel) == false) { return false; }

			// A rover only needs the channel; base and wireless mode settings are applied only for
			// a base.
			if (task.isRover)
			{
				return true;
			}

			List<int> list;
			// When the generated list has entries, the first one becomes both the base mode and
			// the wireless mode; otherwise the receiver's current base mode is read back and
			// reused for the wireless mode. These calls' results are ignored, so success depends
			// only on the channel write.
			GPSInterface.TheReceivers.GetAndGenerateBaseModeList(false, out list);

			if (list.Count > 0)
			{
				GPSInterface.TheReceivers.SetRadioBaseMode(list[0]);
				GPSInterface.TheReceivers.SetRadioWirlessMode(false, list[0]);
			}
			else
			{
				// The zero is used only if GetRadioBaseMode returns true and so has filled it.
				int mode = 0;
				if (GPSInterface.TheReceivers.GetRadioBaseMode(ref mode))
				{
					GPSInterface.TheReceivers.SetRadioWirlessMode(false, mode);
				}
			}

			return true;
		}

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

		protected override bool OnCancel()
		{
			// show wait message box and signal NL Wait Handle
			UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
			cancelEvent.Set();
			return true;
		}
	}
    /// <summary>
    /// Base variant, whose post-commands run in order: set the channel and modes, clear the radio
    /// check, then set up the base radio.
    /// </summary>
    internal class BaseRadioChannelSelectionTask : RadioChannelTask
	{
		public override NLSmartString TaskName { get { return this.GetDefaultSelectionTaskName(SCS900Strings.Lbl_RadioChannel, ConnectGPSArgs.LastBaseRadioChannel); } }
		public BaseRadioChannelSelectionTask(IWorkflowArgs workflowArgs) : base(workflowArgs)
		{
			this.SetPreCommand(new GetRadioChannelsCommand(this), PopulateChannelList);
			
			// Set in the constructor so that ConfigureRadioChannelCommand later reads
			// LastBaseRadioChannel.
			this.isRover = false;

			this.SetPostCommands(new WorkflowCommand[] { new ConfigureRadioChannelCommand(this), new ClearRadioCheckCommand(this), new SetupBaseRadioCommand(this) });
		}
	}

		internal class RadioChannelSelectionTask : RadioChannelTask
	{
		public override NLSmartString TaskName { get { return this.GetDefaultSelectionTaskName(SCS900Strings.Lbl_RadioChannel, ConnectGPSArgs.LastRadioChannel); } }
		public RadioChannelSelectionTask(IWorkflowArgs workflowArgs) : base(workflowArgs)
		{
			this.SetPreCommand(new GetRadioChannelsCommand(this), PopulateChannelList);
			
			// Makes ConfigureRadioChannelCommand use LastRadioChannel and skip the base-mode
			// steps.
			this.isRover = true;

			// need to configure radio only for main receiver
			this.SetPostCommands(new WorkflowCommand[] { new ConfigureRadioChannelCommand(this), new WaitForRtkCorrectionsCommand(this) });
		}
	}
    /// <summary>
    /// Panel task with a combo box whose item index is the channel number, so a selection maps
    /// straight to a stored channel value.
    /// </summary>
    internal class RadioChannelComboTask : WorkflowPanelTask
	{
		List<int> channels = new List<int>();

		IGCComboBoxControl channelCombo;
		public bool channelChanged = false;
		public bool isPrimaryChannel = true;
		public uint currentChannel;
		public override NLSmartString TaskName { get { return SCS900Strings.Task_SelectXFormat(SCS900Strings.Lbl_RadioChannelLC); } }

		public RadioChannelComboTask(IWorkflowArgs workflowArgs) : base(workflowArgs) { }
		protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
		{
			channels.Clear();
			// Builds sixteen entries, channels 0 through 15.
			for (int channel = 0; channel <= 15; channel++)
			{
				channels.Add(channel);
			}
			// Resets change tracking each time the panel is built; OnValidateData only ever sets
			// this flag to true.
			channelChanged = false;

			channelCombo = UIFactory.CreateComboBoxControl();

			channelCombo.LabelText = SCS900Strings.Lbl_RadioChannel;
			channelCombo.WidthType = UIControlWidthType.OneColumn;
			channelCombo.AutoPopupInTask = true;
			panel.AddControl(channelCombo);
			PopulateChannelList();
			return true;
		}

		protected void PopulateChannelList()
		{
			int i;
			channelCombo.RemoveAll();
			for (i = 0; i < channels.Count; i++)
			{
				// Each item shows its index i, which equals channels[i] because the list holds 0
				// through 15 in order.
				channelCombo.AddItem(NLSmartString.From(i));
			}

			// last selected settings in local radio and base radio
			if (isPrimaryChannel)
			{
				// local
				if (ConnectGPSArgs.LastRadioChannel.IsValid)
				{
					// Uses the stored channel as the index, so a stored 7 selects the item "7".
					channelCombo.SelectedIndex = ConnectGPSArgs.LastRadioChannel.IntValue;
					return;
				}
			}

			if (!isPrimaryChannel)
			{
				// base
				if (ConnectGPSArgs.LastBaseRadioChannel.IsValid)
				{
					channelCombo.SelectedIndex = ConnectGPSArgs.LastBaseRadioChannel.IntValue;
					return;
				}
			}
			// Falls back to channel 0 when the stored value for this receiver is not valid.
			channelCombo.SelectedIndex = 0;
		}

		/// <summary>
		/// Compares the selection with the stored value before overwriting it. For example, with 3
		/// stored and 5 picked, channelChanged becomes true, 5 is stored and ReinitRtkEngine is
		/// set. Picking 3 again leaves the flag as it was.
		/// </summary>
		protected override bool OnValidateData(out NLSmartString errorMsg)
		{
			errorMsg = null;
			if (isPrimaryChannel)
			{
				// local radio
				if (ConnectGPSArgs.LastRadioChannel.IntValue != channelCombo.SelectedIndex)
				{
					channelChanged = true;
				}
				this.SetIntParamValue(ConnectGPSArgs.LastRadioChannel, channelCombo.SelectedIndex);
			}
			else
			{
				if (ConnectGPSArgs.LastBaseRadioChannel.IntValue != channelCombo.SelectedIndex)
				{
					channelChanged = true;
				}
				this.SetIntParamValue(ConnectGPSArgs.LastBaseRadioChannel, channelCombo.SelectedIndex);
			}

			if (channelChanged)
			{
				// Only sets the RTK reinit flag; nothing here clears it when the channel is
				// unchanged.
				this.SetBoolParamValue(ConnectGPSArgs.ReinitRtkEngine, true);
			}

			return true;
		}
		protected override bool OnAction() { return true; }
	}
		/// <summary>
		/// Reads the receiver's current channel into task.currentChannel and stores it as the rover
		/// or base value, so that PopulateChannelList then selects it. Cancel is disabled.
		/// </summary>
		internal class ReadRadioChannelCommand : AsynchronousCommand
	{
		private RadioChannelComboTask task;
		private NLManualResetEvent cancelEvent;
		public override bool IsCancelEnabled { get { return false; } }

		public ReadRadioChannelCommand(RadioChannelComboTask task) : base(task) { this.task = task; this.cancelEvent = new NLManualResetEvent(false); }

		/// <summary>
		/// Pauses the status thread for the read; OnFinish resumes it whether or not the read
		/// succeeded.
		/// </summary>
		protected override bool OnStart()
		{
			// show wait message box
			GPSInterface.TheReceivers.PauseStatusThread();
			UpdateWaitMessageBox(SCS900Strings.Wait_GettingChannelSettings);
			return true;
		}

		protected override bool OnExecute()
		{
			uint channel = 0;
			// Only the first value, written to task.currentChannel, is used afterwards; the local
			// channel variable is not read again.
			if (GPSInterface.TheReceivers.GetCurrentRadioChannel(ref task.currentChannel, ref channel) == false)
			{
				// timed out or cancelled
				return false;
			}

			if (task.isPrimaryChannel)
			{
				this.SetIntParamValue(ConnectGPSArgs.LastRadioChannel, (int)task.currentChannel);
			}
			else
			{
				this.SetIntParamValue(ConnectGPSArgs.LastBaseRadioChannel, (int)task.currentChannel);
			}

			return true;
		}

		protected override bool OnFinish()
		{
			// Resumes the status thread before the success check, so a failed read does not leave
			// it paused.
			GPSInterface.TheReceivers.ResumeStatusThread();
			if (IsSuccess == false)
			{
				// show error message
				ShowErrorMessage(SCS900Strings.Err_FailedGettingChannelList);
				return false;
			}
			return true;
		}

		protected override bool OnCancel()
		{
			// show wait message box and signal NL Wait Handle
			UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
			cancelEvent.Set();
			return true;
		}
	}
		/// <summary>
		/// Writes the stored rover or base channel to the receivers while the status thread is
		/// paused; unlike ConfigureRadioChannelCommand, it applies no base or wireless mode.
		/// </summary>
		internal class SetRadioChannelCommand : AsynchronousCommand
	{
		private RadioChannelComboTask task;
		private NLManualResetEvent cancelEvent;
		public override bool IsCancelEnabled { get { return true; } }

		public SetRadioChannelCommand(RadioChannelComboTask task) : base(task) { this.task = task; this.cancelEvent = new NLManualResetEvent(false); }

		protected override bool OnStart()
		{
			GPSInterface.TheReceivers.PauseStatusThread();
			// Clears any earlier cancel signal before the write.
			cancelEvent.Reset();
			return true;
		}

		protected override bool OnExecute()
		{
			int channel;
			if (task.isPrimaryChannel)
			{
				channel = ConnectGPSArgs.LastRadioChannel.IntValue;
			}
			else
			{
				channel = ConnectGPSArgs.LastBaseRadioChannel.IntValue;
			}

			if (GPSInterface.TheReceivers.SetCurrentRadioChannel((uint)channel) == false) { return false; }

			return true;
		}

		protected override bool OnFinish()
		{
			// Resumes the status thread on both success and failure.
			GPSInterface.TheReceivers.ResumeStatusThread();
			if (IsSuccess == false)
			{
				// show error message
				ShowErrorMessage(SCS900Strings.Err_FailedToSetRadioChannel);
				return false;
			}
			return true;
		}

		protected override bool OnCancel()
		{
			// show wait message box and signal NL Wait Handle
			UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
			cancelEvent.Set();
			return true;
		}
	}
		/// <summary>
		/// Base combo task; its name shows the stored base channel when valid, otherwise a prompt
		/// to select one.
		/// </summary>
		internal class BaseRadioChannelComboTask : RadioChannelComboTask
	{
		public override NLSmartString TaskName { get {
			if (ConnectGPSArgs.LastBaseRadioChannel.IsValid)
				return SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_RadioChannel, ConnectGPSArgs.LastBaseRadioChannel.Value);
			else
				return SCS900Strings.Task_SelectXFormat(SCS900Strings.Lbl_RadioChannelLC);
		} }
		public BaseRadioChannelComboTask(IWorkflowArgs workflowArgs) : base(workflowArgs)
		{
			this.SetPreCommand(new ReadRadioChannelCommand(this), PopulateChannelList);
			
			// Makes PopulateChannelList, OnValidateData and both commands use
			// LastBaseRadioChannel.
			this.isPrimaryChannel = false;

			this.SetPostCommands(new WorkflowCommand[] { new SetRadioChannelCommand(this), new ClearRadioCheckCommand(this), new SetupBaseRadioCommand(this) });
		}
	}

		/// <summary>
		/// Primary combo task, which reads the channel first, then sets it and waits for RTK
		/// corrections.
		/// </summary>
		internal class PrimaryRadioChannelComboTask : RadioChannelComboTask
	{
		public override NLSmartString TaskName { get { return this.GetDefaultSelectionTaskName(SCS900Strings.Lbl_RadioChannel, ConnectGPSArgs.LastRadioChannel); } }
		public PrimaryRadioChannelComboTask(IWorkflowArgs workflowArgs) : base(workflowArgs)
		{
			this.SetPreCommand(new ReadRadioChannelCommand(this), PopulateChannelList);

			this.isPrimaryChannel = true;
			
			// need to configure radio only for main receiver
			this.SetPostCommands(new WorkflowCommand[] { new SetRadioChannelCommand(this), new WaitForRtkCorrectionsCommand(this) });
		}
	}
}
