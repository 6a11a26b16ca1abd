/*
 * Shows a combo box of channels 0 to 15 and keeps the stored LastRadioChannel in step with it.
 * PacCrestGetChannelCommand first reads the receiver's channel into LastRadioChannel, and
 * SetChannelComboBox then selects that entry. On validation the selected index becomes the new
 * LastRadioChannel, and a change also flags an RTK engine reinit. The post commands then write the
 * channel to the receiver and wait for RTK corrections.
 */
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.UI;
using static Brimeto.TELMELIX.Driver.GPS.GpsAPIWrapper;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Driver.Instrument;
using WorkflowArgs = Brimeto.TELMELIX.Framework.WorkflowArgs;

namespace Brimeto.TELMELIX.Driver.GPS
{
    public class PacCrestRadioSetChannelTask : WorkflowPanelTask
    {
        protected IGCComboBoxControl m_comboBoxControl;
        public List<int> m_channelList = new List<int>();
        public uint m_iCurrentChannel;

        public override NLSmartString TaskName { get { return SCS900Strings.Task_SelectXFormat(SCS900Strings.Lbl_RadioChannelLC); } }

        public PacCrestRadioSetChannelTask(IWorkflowArgs args) : base(args)
        {
            SetPreCommand(new PacCrestGetChannelCommand(this), SetChannelComboBox);

            SetPostCommands(new WorkflowCommand[] { new PacCrestSetChannelCommand(this), new WaitForRtkCorrectionsCommand(this) });
        }

        protected void AutoScanClicked()
        {
        }

        protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
        {
            // Appends the 16 values 0 through 15 to m_channelList, so each combo item's index
            // equals the channel number it displays.
            for (int i = 0; i <= 15; i++)
            {
                m_channelList.Add(i);
            }
            m_comboBoxControl = UIFactory.CreateComboBoxControl();
            m_comboBoxControl.LabelText = SCS900Strings.Lbl_SelectPacCrestRadioChannel;
            m_comboBoxControl.WidthType = UIControlWidthType.Normal;
            panel.AddControl(m_comboBoxControl);
            for (int i = 0; i < m_channelList.Count; i++)
            {
                m_comboBoxControl.AddItem(NLSmartString.From(i));
            }
            // This works because index and channel coincide: a stored channel of 7 selects the
            // item showing "7".
            m_comboBoxControl.SelectedIndex = WorkflowArgs.ConnectGPSArgs.LastRadioChannel.IntValue;
            
            return true;
        }

        /// <summary>
        /// Runs after the pre-command has stored the receiver's current channel, so the selection
        /// reflects the radio rather than the earlier stored value.
        /// </summary>
        private void SetChannelComboBox()
        {
            m_comboBoxControl.SelectedIndex = WorkflowArgs.ConnectGPSArgs.LastRadioChannel.IntValue;
        }

        protected override bool OnValidateData(out NLSmartString errorMsg)
        {
            errorMsg = null;
            // A reinit is requested only on a real change: stored 3 with selection 5 sets
            // ReinitRtkEngine, while stored 3 with selection 3 leaves it untouched.
            if (WorkflowArgs.ConnectGPSArgs.LastRadioChannel.IntValue != m_comboBoxControl.SelectedIndex)
            {
                SetBoolParamValue(WorkflowArgs.ConnectGPSArgs.ReinitRtkEngine, true);
            }
            // Written even when unchanged, so the post command that sets the receiver channel
            // always has the selected value.
            SetIntParamValue(WorkflowArgs.ConnectGPSArgs.LastRadioChannel, m_comboBoxControl.SelectedIndex);
            return true;
        }

        protected override bool OnAction()
        {
            // Acts only when a base name was received: it records that name and shows
            // Info_NewBaseUsed only if it differs from the previous one.
            if (WorkflowArgs.ConnectGPSArgs.ReceivedBaseName.IsValid)
            {
                if (WorkflowArgs.ConnectGPSArgs.LastBaseName.Value != WorkflowArgs.ConnectGPSArgs.ReceivedBaseName.Value)
                {
                    ShowInfoMessage(SCS900Strings.Info_NewBaseUsed);
                }
                SetParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseName, WorkflowArgs.ConnectGPSArgs.ReceivedBaseName.Value);
            }
            return true;
        }
    }
}
