using Brimeto.TELMELIX.Framework.Workflow;

namespace Brimeto.TELMELIX.Driver.GPS
{
	/// <summary>
	/// Refreshes the Bluetooth device list after a receiver was picked: the scan results are
	/// dropped, so the list is built again from the saved devices.
	/// </summary>
	public class RefreshBtDevicesCommand : AsynchronousCommand
	{
		public override bool IsCancelEnabled
		{
			get { return false; }
		}

		public RefreshBtDevicesCommand(WorkflowPanelTask task)
			: base(task)
		{
		}

		protected override bool OnStart()
		{
			return true;
		}

		protected override bool OnExecute()
		{
			GPSInterface.TheReceivers.ClearBtDevicesList();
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
	}
}
