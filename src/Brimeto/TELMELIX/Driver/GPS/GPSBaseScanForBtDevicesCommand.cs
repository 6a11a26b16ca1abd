using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;

namespace Brimeto.TELMELIX.Driver.GPS
{
	/// <summary>
	/// Scan for paired BT devices command
	/// </summary>
	public class GPSBaseScanForBtDevicesCommand : AsynchronousCommand
	{
		/// <summary>
		/// Event that cancels the scan for BT devices
		/// </summary>
		private NLManualResetEvent _btScanCancelEvent;

		/// <summary>
		/// Gets a value indicating whether to display the cancel button.
		/// </summary>
		public override bool IsCancelEnabled
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the init message to display to the user when this command starts.
		/// </summary>
		protected override NLSmartString InitMsg
		{
			get
			{
				return SCS900Strings.Wait_BluetoothQueryDevices;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the command should delay the calling background thread 
		/// to allow the UI to update/snap the control state of selected controls/grid views.
		/// </summary>
		protected override bool ShouldDelayStart
		{
			get { return true; }
		}

		#region Constructor

		/// <summary>
		/// Public constructor that constructs an instance of this class.
		/// </summary>
		/// <param name="task">The workflow task panel that invoked the instance of this command.</param>
		/// <remarks>The workflow task panel is used to interact with a parent UI through the command.</remarks>
		public GPSBaseScanForBtDevicesCommand(WorkflowPanelTask task)
			: base(task)
		{
			// Created unsignalled; GPSInterface.CancelCommand signals it to stop the scan.
			_btScanCancelEvent = new NLManualResetEvent(false);
		}
		#endregion

		/// <summary>
		/// Called when command is Started to allow some initialization.
		/// </summary>
		/// <returns>true if no issue encountered</returns>
		protected override bool OnStart()
		{
			// clear start event
			_btScanCancelEvent.Reset();

			// call update msg, in case UI didn't load in time
			UpdateWaitMessageBox(SCS900Strings.Wait_BluetoothQueryDevices);

			return true;
		}

		/// <summary>
		/// Called when the command is executed.
		/// </summary>
		/// <returns>true if no issue encountered</returns>
		protected override bool OnExecute()
		{
			// The same event instance is handed to the receivers on every run; OnStart resets it
			// first so a signal left over from an earlier cancel does not stop this scan at once.

			// issue async request
			GPSInterface.TheReceivers.ScanForBtDevices(_btScanCancelEvent);

			// get out of here if cancelled
			if (IsCancelled)
			{
				// False here reports the step as not completed; the scan request has already been
				// issued and is only stopped through OnCancel.
				return false;
			}

			// success return
			return true;
		}

		/// <summary>
		/// Called when the command is Finished to allow conclusion.
		/// </summary>
		/// <returns>true if no issue encountered</returns>
		protected override bool OnFinish()
		{
			// A cancelled scan skips the device lookup and the no-devices message, so cancelling
			// never shows Err_NoBluetoothDevicesFound.
			if (IsCancelled)
			{
				return false;
			}

			// The list assigned here is always replaced by the out parameter of GetFoundBtDevices,
			// so an empty result reaches the count check as found by the receivers, not this
			// initial value.
			List<BtDevice> btDevices = new List<BtDevice>();

			// retrieve the devices we found
			GPSInterface.TheReceivers.GetFoundBtDevices(out btDevices);

			// check if we have any, if not, inform the customer
			if (btDevices.Count != 0)
			{
				// return success!
				return true;
			}

			// inform user of error
			ShowErrorMessage(SCS900Strings.Err_NoBluetoothDevicesFound);

			return false;
		}

		/// <summary>
		/// Called when the command is cancelled.
		/// </summary>
		/// <returns>true if no issue encountered</returns>
		protected override bool OnCancel()
		{
			// The cancelling message is shown only when CancelCommand returns true; OnCancel
			// returns true whether or not the receivers accepted the cancel.
			// ask receivers to cancel
			if (GPSInterface.TheReceivers.CancelCommand())
			{
				// still waiting, inform the user
				UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
			}

			// success
			return true;
		}
	}
}
