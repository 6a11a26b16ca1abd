using System;

using Brimeto.TELMELIX.Resources;

using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.Notelib;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Framework;

namespace Brimeto.TELMELIX.Driver.GPS
{
    /// <summary>
    /// Task that allows the selection of the radio network.
    /// </summary>    
    public class RadioNetworksSetChannelTask : WorkflowPanelTask
    {
        /// <summary>
        /// Channel selection combo box control.
        /// </summary>
        protected IGCComboBoxControl m_comboBoxControl;

       /// <summary>
        /// Returns the name of the task.
        /// </summary>
        public override NLSmartString TaskName
        {
            get { return SCS900Strings.Task_SelectXFormat(SCS900Strings.Lbl_RadioNetworkLC); }
        }

        /// <summary>
        /// Creates a new instance of the class.
        /// </summary>
        /// <param name="args">Workflow arguments.</param>
        public RadioNetworksSetChannelTask(IWorkflowArgs args)
            : base(args)
        {
            // The current network is read from the receiver before the panel is shown, then the
            // combo box is moved to the value the read stored.
            SetPreCommand(new RadioNetworkReadCommand(this), ()=> 
                { 
                    m_comboBoxControl.SelectedItem = ConnectGPSArgs.LastRadioNetwork.Value; 
                });
            // Runs in order after the panel is accepted: the chosen network is sent to the
            // receiver, then the task waits for RTK corrections.
            SetPostCommands(new RadioNetworkApplyCommand(this), new WaitForRtkCorrectionsCommand(this));
        }

        /// <summary>
        /// Creates user interface controls.
        /// </summary>
        /// <param name="panel">Panel container.</param>
        /// <param name="UIFactory">UI element factory.</param>
        /// <returns>True if successful.</returns>
        protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
        {
            m_comboBoxControl = UIFactory.CreateComboBoxControl();
            m_comboBoxControl.LabelText = SCS900Strings.Lbl_SelectRadioNetwork;
            m_comboBoxControl.WidthType = UIControlWidthType.Full;
            panel.AddControl(m_comboBoxControl);

            // Networks are offered as 1 to 40 inclusive, so 40 items; the stored value must match
            // one of these strings for the selection to take.
            for (int i = 1; i <= 40; i++)
            {
                m_comboBoxControl.AddItem(NLSmartString.From(i));
            }

            // Preselects the last stored network; the read command's callback selects it again
            // once the receiver's value is known.
            m_comboBoxControl.SelectedItem = ConnectGPSArgs.LastRadioNetwork.Value;
            return true;
        }
 
         /// <summary>
        /// Compares the selected value with preselected value and sets the bool value to reinitialize.
        /// </summary>
        /// <param name="errorMsg">Not used in this override.</param>
        /// <returns>True if successful. False if a general error has occurred.</returns>
        protected override bool OnValidateData(out NLSmartString errorMsg)
        {
            errorMsg = null;
            if (m_comboBoxControl.SelectedItem == null)
            {
                errorMsg = SCS900Strings.Err_SelectAnItem;
                return false;
            }
            // A changed network flags the RTK engine for reinitialisation; an unchanged one leaves
            // the flag as it was. For example, stored 3 and selected 7 sets the flag.
            if (ConnectGPSArgs.LastRadioNetwork.IntValue != Convert.ToInt32(m_comboBoxControl.SelectedItem.ToString()))
            {
                SetBoolParamValue(ConnectGPSArgs.ReinitRtkEngine, true);
            }
            // Stored even when unchanged, so the apply command always sends the selected value.
            SetIntParamValue(ConnectGPSArgs.LastRadioNetwork, Convert.ToInt32(m_comboBoxControl.SelectedItem.ToString()));
            return true;
        }
        /// <summary>
        /// Override for to save any parameter values specific to this panel.
        /// </summary>
        /// <returns>True if successful, False if there is a general error.</returns>
        protected override bool OnAction()
        {
            // Only acts when a base name was received; the user is told if it differs from the
            // last one, and the received name then becomes the last name.
            if (ConnectGPSArgs.ReceivedBaseName.IsValid)
            {
                if (ConnectGPSArgs.LastBaseName.Value != ConnectGPSArgs.ReceivedBaseName.Value)
                {
                    ShowInfoMessage(SCS900Strings.Info_NewBaseUsed);
                }
                //store received base name to last base name param
                SetParamValue(ConnectGPSArgs.LastBaseName, ConnectGPSArgs.ReceivedBaseName.Value);
            }
            return true;
        }
    }
}
