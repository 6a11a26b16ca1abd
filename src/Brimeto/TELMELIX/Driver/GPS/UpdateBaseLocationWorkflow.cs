/*
 * Builds the update-base-location workflow and the emulator task it can branch to. The workflow
 * starts with UpdateBaseLocationTask and then follows one of two links, chosen by the fake-GPS
 * flag that task saved. One link leads to Bluetooth device selection and the other to a panel
 * listing only the emulator. Both branch tasks are final, so finishing either one creates an
 * UpdateBaseLocationCommand for that task. A small class pairs a Bluetooth address with a name.
 */
using System.Windows.Forms;
using Brimeto.Notelib;

using Brimeto.TELMELIX.Resources;

using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Driver.Instrument;

namespace Brimeto.TELMELIX.Driver.GPS
{
    /// <summary>
    /// The end step on the emulator branch. Its combo has a single entry, it validates with no
    /// checks, and its action does nothing beyond returning success.
    /// </summary>
    public class GpsBaseSelectEmulatorTask : Framework.Workflow.WorkflowPanelTask
    {
        private UI.IGCComboBoxControl devicesCombo;

        public override NLSmartString TaskName
        {
            get
            {
                return SCS900Strings.Lbl_BluetoothDevice;
            }
        }

#region "Construction"
        public GpsBaseSelectEmulatorTask(Framework.Workflow.IWorkflowArgs args) : base(args)
        {
        }
#endregion
        protected override bool OnCreatePanel(UI.IGCExpandablePanel panel, UI.IGCUIFactory uiFactory)
        {
            devicesCombo = uiFactory.CreateComboBoxControl();
            devicesCombo.LabelText = SCS900Strings.Lbl_BluetoothDevice;
            // Auto-popup and favorites are turned off. Only the emulator item is added, so there
            // is nothing else to choose.
            devicesCombo.AutoPopupInTask = false;
            devicesCombo.FavoriteEnabled = false;
            devicesCombo.AddItem(SCS900Strings.Item_Emulator);
            panel.AddControl(devicesCombo);
            return true;
        }

        protected override bool OnValidateData(out NLSmartString errorMsg)
        {
            errorMsg = null;
            return true;
        }

        protected override bool OnAction()
        {
            return true;
        }
    }

    public class UpdateBaseLocationWorkflow : GPSBasePanelWorkflow
    {
        /// <summary>
        /// The shared first task. Its IsFakeGps and IsNotFakeGps methods drive the branching.
        /// </summary>
        protected UpdateBaseLocationTask m_updateBaseLocationTask;

        protected GPSBaseSelectBtDevicesTask m_selectBtDevicesTask;
        protected GpsBaseSelectEmulatorTask m_fakeGpsTask;

        /// <summary>
        /// Gets the name of the workflow.
        /// </summary>
        /// <value>The name of the workflow.</value>
        public override NLSmartString WorkflowName
        {
            get
            {
                return SCS900Strings.Workflow_UpdateBaseLocation;
            }
        }

        /// <summary>
        /// Called when [create final command].
        /// </summary>
        protected override Framework.Workflow.WorkflowCommand OnCreateFinalCommand(Framework.Workflow.WorkflowPanelTask task)
        {
            // The command receives whichever final task finished, either the Bluetooth selection
            // task or the emulator task.
            return new UpdateBaseLocationCommand(task);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateBaseLocationWorkflow"/> class.
        /// </summary>
        /// <param name="args">The args.</param>
        public UpdateBaseLocationWorkflow(Framework.Workflow.IWorkflowArgs args)
            : base(args)
        {
            // All three tasks receive the same args object. That is how the flag written in
            // UpdateBaseLocationTask.OnAction reaches the condition checkers here.
            m_updateBaseLocationTask = new UpdateBaseLocationTask(args);
            m_selectBtDevicesTask = new GPSBaseSelectBtDevicesTask(args);
            m_fakeGpsTask = new GpsBaseSelectEmulatorTask(args);

            base.AddInitialTask(m_updateBaseLocationTask);

            UpdateBaseLocationTask updateLocationTask = m_updateBaseLocationTask;
            // The conditions are delegates bound to the task's methods, so the flag is read when
            // the link is evaluated, not when the workflow is constructed.
            Framework.Workflow.ConditionChecker notFakeGpsCondition = this.CreateConditionChecker(new Framework.Workflow.ConditionChecker(this.m_updateBaseLocationTask.IsNotFakeGps));
            GPSBaseSelectBtDevicesTask selectBtDevicesTask = m_selectBtDevicesTask;
            base.AddTaskLink(updateLocationTask, notFakeGpsCondition, selectBtDevicesTask);

            // Uses the opposite condition, so only one of the two links out of the first task can
            // apply.
            base.AddTaskLink(m_updateBaseLocationTask, this.CreateConditionChecker(new Framework.Workflow.ConditionChecker(this.m_updateBaseLocationTask.IsFakeGps)), m_fakeGpsTask);

            // Both branch ends are marked final, so either path leads to OnCreateFinalCommand.
            base.SetFinalTask(m_selectBtDevicesTask);
            base.SetFinalTask(m_fakeGpsTask);

            // The two wizard sequences share the first task and the title. They differ only in the
            // second step, which matches the two branches.
            base.AddWizard(SCS900Strings.Workflow_ReceiverWlanInfo, new Framework.Workflow.WorkflowPanelTask[2] { m_updateBaseLocationTask, m_selectBtDevicesTask });
            base.AddWizard(SCS900Strings.Workflow_ReceiverWlanInfo, new Framework.Workflow.WorkflowPanelTask[2] { m_updateBaseLocationTask, m_fakeGpsTask });
        }

        /// <summary>
        /// Called when [workflow accept].
        /// </summary>
        protected override bool OnWorkflowAccept()
        {
            // Accepts without further checks; the actual update runs in UpdateBaseLocationCommand.
            return true;
        }
    }


    /// <summary>
    /// A plain holder for a 64-bit Bluetooth address and a display name. Both can still be changed
    /// through the setters after construction.
    /// </summary>
    public class BtDevice : object
    {
        private ulong m_address;
        private string m_sName;

        public ulong Address
        {
            get { return m_address; }
            set { m_address = value; }
        }

        public string Name
        {
            get { return m_sName; }
            set { m_sName = value; }
        }

        public BtDevice(ulong address, string sName)
        {
            Address = address;
            Name = sName;
        }        
    }
}
