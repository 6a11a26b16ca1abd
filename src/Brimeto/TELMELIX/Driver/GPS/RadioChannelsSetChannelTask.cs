/*
 * Lets the user pick a radio channel from m_channelList, showing each entry as its channel number
 * and frequency divided by 1e6. RadioChannelReadCommand runs first, and SetChannelComboBox then
 * rebuilds the combo from whatever m_channelList holds. Validation stores the selected index and
 * its display text as LastRadioChannel and LastRadioFrequency. The post commands apply the channel
 * and wait for RTK corrections. When the auto-scan option is installed and the correction method
 * is the internal radio, a search button can launch a separate workflow.
 */
using System;
using Brimeto.Notelib;
using System.Collections.Generic;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework;
using static Brimeto.TELMELIX.Driver.GPS.GpsAPIWrapper;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Driver.Instrument;
using WorkflowArgs = Brimeto.TELMELIX.Framework.WorkflowArgs;


namespace Brimeto.TELMELIX.Driver.GPS
{
    public class RadioChannelsSetChannelTask : WorkflowPanelTask
    {
        protected IGCComboBoxControl m_comboBoxControl;

        protected IGCBitmapButtonControl m_bitmapButtonCtrl;

        public List<RTK_RADIOCHANNELINFO> m_channelList = new List<RTK_RADIOCHANNELINFO>();

        public uint m_iCurrentChannel;

        public override NLSmartString TaskName { get { return SCS900Strings.Task_SelectXFormat(SCS900Strings.Lbl_RadioChannelLC); } }

        public RadioChannelsSetChannelTask(IWorkflowArgs args) : base(args)
        {
            SetPreCommand(new RadioChannelReadCommand(this), SetChannelComboBox);

            SetPostCommands(new WorkflowCommand[] { new RadioChannelApplyCommand(this), new WaitForRtkCorrectionsCommand(this) });
        }

        protected void AutoScanClicked()
        {
        }

        /// <summary>
        /// Auto scan needs both an active receiver and an active radio handle; if either is
        /// IntPtr.Zero, an error is shown and no workflow starts.
        /// </summary>
        private void OnAutoScanClick(object sender, EventArgs e)
        {   
            if (GPSInterface.ReceiverManager.GetActiveReceiver() == System.IntPtr.Zero || GPSInterface.ReceiverManager.GetActiveRadio() == System.IntPtr.Zero) 
            {
                base.ShowErrorMessage(NLSmartString.FromFixedText("Not supported!"));
                return;
            }

            IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.WORKFLOW_AVAIL_IDLE);
            base.ExecuteWorkflow(workflow);
        }
        
        protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
        {
            m_comboBoxControl = UIFactory.CreateComboBoxControl();
            m_comboBoxControl.LabelText = SCS900Strings.Lbl_SelectRadioChannel;
            m_comboBoxControl.WidthType = UIControlWidthType.Wide;
            panel.AddControl(m_comboBoxControl);

            // Before the channel list is shown, the combo holds only the stored frequency text as
            // a placeholder, and only if a channel was stored.
            if (WorkflowArgs.ConnectGPSArgs.LastRadioChannel.IsValid)
            {
                m_comboBoxControl.AddItem(WorkflowArgs.ConnectGPSArgs.LastRadioFrequency.Value);
            }

            // The search button exists only when both conditions hold; otherwise
            // m_bitmapButtonCtrl stays null and no click handler is attached.
            if (GPSInterface.TheReceivers.Application.IsOptionInstalled("d_autoScan") 
                && WorkflowArgs.ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)ReceiverSetupParameters.ReceiverCorrectionOptions.InternalRadio)
            {
                m_bitmapButtonCtrl = UIFactory.CreateBitmapButtonControl(UIBitmapButton.Search, false);
                m_bitmapButtonCtrl.Click += new System.EventHandler(OnAutoScanClick);
                m_comboBoxControl.AddBitmapButton(m_bitmapButtonCtrl); 
            }

            return true;
        }

        private void SetChannelComboBox()
        {
            // Clears the placeholder added in OnCreatePanel so that it is not duplicated alongside
            // the rebuilt items.
            m_comboBoxControl.RemoveAll();
            if (m_channelList.Count > 0)
            {
                for (int i = 0; i < m_channelList.Count; i++)
                {
                   NLIntSmartString channelNumber = NLSmartString.From(m_channelList[i].iChannel);
                   // Divides dwFrequency by 1e6, so a value of 450000000 is shown as 450 in the
                   // channel format string.
                   NLDoubleSmartString frequencyMHz = NLSmartString.From(m_channelList[i].dwFrequency / 1e6, FormatControl.FLOAT);
                   m_comboBoxControl.AddItem(SCS900Strings.Value_RadioChannelFormat(channelNumber, frequencyMHz));
                }

                if (WorkflowArgs.ConnectGPSArgs.LastRadioChannel.IsValid)
                {
                    // The stored channel is used as a list index because validation saves
                    // SelectedIndex rather than iChannel, so position 2 is reselected even if its
                    // iChannel is something else.
                    m_comboBoxControl.SelectedIndex = WorkflowArgs.ConnectGPSArgs.LastRadioChannel.IntValue;
                }
            }
            else
            {
                if (WorkflowArgs.ConnectGPSArgs.LastRadioChannel.IsValid)
                {
                    // With an empty list, the combo falls back to the stored frequency text alone,
                    // and validation then leaves LastRadioChannel unchanged.
                    m_comboBoxControl.AddItem(WorkflowArgs.ConnectGPSArgs.LastRadioFrequency.Value);
                }
            }
        }

        protected override bool OnValidateData(out NLSmartString errorMsg)
        {
            errorMsg = null;
            // An empty selection, for example an empty list with no stored channel, blocks the
            // task with Err_SelectAnItem.
            if (m_comboBoxControl.SelectedItem == null)
            {
                errorMsg = SCS900Strings.Err_SelectAnItem;
                return false;
            }
            // Without a channel list the combo shows only the stored channel's frequency: the stored channel stays.
            if (m_channelList.Count > 0)
            {
                if (WorkflowArgs.ConnectGPSArgs.LastRadioChannel.IntValue != m_comboBoxControl.SelectedIndex)
                {
                    SetBoolParamValue(WorkflowArgs.ConnectGPSArgs.ReinitRtkEngine, true);
                }
                SetIntParamValue(WorkflowArgs.ConnectGPSArgs.LastRadioChannel, m_comboBoxControl.SelectedIndex);
            }
            // Saves the text shown in the combo. This is the formatted channel and frequency
            // string when a list exists, or the previously stored frequency text otherwise.
            SetParamValue(WorkflowArgs.ConnectGPSArgs.LastRadioFrequency, m_comboBoxControl.SelectedItem.ToSmartString());
            return true;
        }

        protected override bool OnAction()
        {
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
