/*
 * Runs a cancellable Bluetooth device scan as an asynchronous workflow command. OnStart resets the
 * cancel event and shows a wait message, OnExecute passes that event to the receivers' scan, and
 * OnFinish succeeds only when the scan was not cancelled and found at least one device. OnCancel
 * sets the same event so the running scan can stop.
 */
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;
using System.Collections.Generic;

namespace Brimeto.TELMELIX.Driver.GPS
{
    public class GPSScanForBtDevicesCommand : AsynchronousCommand
    {
        /// <summary>
        /// Set by OnCancel and handed to the scan in OnExecute; it starts unsignalled and is reset
        /// in OnStart, so a cancel from an earlier run does not end a new scan.
        /// </summary>
        private NLManualResetEvent m_cancelEvent;

        public override bool IsCancelEnabled { get { return true; } }

        protected override NLSmartString InitMsg { get { return SCS900Strings.Wait_BluetoothQueryDevices; } }

        protected override bool ShouldDelayStart { get { return true; } }

        public GPSScanForBtDevicesCommand(WorkflowPanelTask task)
            : base(task)
        {
            m_cancelEvent = new NLManualResetEvent(false);
        }

        protected override bool OnStart()
        {
            m_cancelEvent.Reset();
            UpdateWaitMessageBox(SCS900Strings.Wait_BluetoothQueryDevices);

            return true;
        }

        protected override bool OnExecute()
        {
            GPSInterface.TheReceivers.ScanForBtDevices(m_cancelEvent);
	    if (IsCancelled)
            {
                return false;
            }
            return true;
			}

        protected override bool OnFinish()
        {
            if (!IsCancelled)
            {
                List<BtDevice> list = new List<BtDevice>();
                GPSInterface.TheReceivers.GetFoundBtDevices(out list);

                if (list.Count > 0)
                {
                    return true;
                }

                // Reached only when an uncancelled scan returned zero devices; a cancelled scan
                // fails without any message.
                ShowErrorMessage(SCS900Strings.Err_NoBluetoothDevicesFound);
                return false;
            }

            return false;
        }

        protected override bool OnCancel()
        {
            UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
            m_cancelEvent.Set();

            return true;
        }

    }
}
