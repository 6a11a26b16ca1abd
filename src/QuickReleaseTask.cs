/*
 * A workflow panel step asks whether the antenna uses a quick release mount, shown as a Yes/No
 * combo box. OnCreatePanel builds the combo, preselects it from the stored
 * ConnectGPSArgs.LastUseQuickRelease value, and attaches a bitmap button. OnValidateData writes
 * the user's choice back to that same parameter. The bitmap button opens an online diagram
 * workflow whose picture depends on the current selection. The combo field is only assigned in
 * OnCreatePanel, so the validation and click handlers rely on the panel having been created first.
 */
using System;

using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Resources;

	//------------------------------------------------------------------------------------------------
	/// <exclude/>
	//------------------------------------------------------------------------------------------------            
    class QuickReleaseTask : WorkflowPanelTask
    {
        #region controls
            /// <summary>
            /// Both controls are created in OnCreatePanel and stay null until then.
            /// </summary>
            private IGCComboBoxControl m_comboBoxControl;
            private IGCBitmapButtonControl m_bmpButton;
        #endregion

        //------------------------------------------------------------------------------------------------
        public override NLSmartString TaskName
        {
            get
            {
                return SCS900Strings.Lbl_UsingQuickRelease;
            }
        }

        //------------------------------------------------------------------------------------------------
        /// <summary>
        /// Constructor - initialises the class instance.
        /// </summary>
        //------------------------------------------------------------------------------------------------
        public QuickReleaseTask (IWorkflowArgs inputData) : 
            base (inputData)
        {
            // The flag is switched off at construction, before any panel exists, and the action
            // button is labelled Select for this step.
            this.ShouldUpdateQuickAcceptState = false;
            SetActionButtonText(SCS900Strings.Btn_Select);
        }    

        //------------------------------------------------------------------------------------------------
        /// <summary>
        /// Creates user controls and UI factory.
        /// </summary>
        //------------------------------------------------------------------------------------------------
        protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
        {
            m_bmpButton = UIFactory.CreateBitmapButtonControl(UIBitmapButton.Glyph, false);
            
            // The handler is wired before the button is attached to the combo box, so it responds
            // as soon as the control is shown.
            m_bmpButton.Click += new System.EventHandler(OnDiagramButtonClick);

            m_comboBoxControl = UIFactory.CreateComboBoxControl();
			m_comboBoxControl.LabelText = SCS900Strings.Lbl_UsingQuickRelease;
			m_comboBoxControl.WidthType = UIControlWidthType.TwoLargeControlsAndPrompt;
			m_comboBoxControl.AutoPopupInTask = true;

            m_comboBoxControl.AddBitmapButton(m_bmpButton);

            panel.AddControl(m_comboBoxControl);

            // Yes is added first, so it sits at index 0. OnValidateData depends on this order when
            // it tests SelectedIndex, so reordering these lines would invert the stored choice.
            m_comboBoxControl.AddItem(SCS900Strings.Btn_Yes);
            m_comboBoxControl.AddItem(SCS900Strings.Btn_No);

            // The items must exist before SelectedItem is assigned. The value saved on an earlier
            // run becomes the default, so a stored true preselects Yes and anything else
            // preselects No.
            if (ConnectGPSArgs.LastUseQuickRelease.BoolValue)
            {
                m_comboBoxControl.SelectedItem = SCS900Strings.Btn_Yes;
            }
            else
            {
                m_comboBoxControl.SelectedItem = SCS900Strings.Btn_No;
            }

            return true;
        }

        //------------------------------------------------------------------------------------------------
        /// <summary>
        /// Function to validate the data entered in the GUI controls.
        /// </summary>
        //------------------------------------------------------------------------------------------------
        protected override bool OnValidateData(out NLSmartString errorMsg)
        {
            errorMsg = null;

            // Any index other than 0, including No at index 1, stores false. Because errorMsg
            // stays null and the method always returns true, this step never rejects input.
            if(m_comboBoxControl.SelectedIndex==0)//yes
            {
                SetBoolParamValue(ConnectGPSArgs.LastUseQuickRelease, true);
            }
            else
            {
                SetBoolParamValue(ConnectGPSArgs.LastUseQuickRelease, false);
            }    
            return true;
        }

        //------------------------------------------------------------------------------------------------
        /// <summary>
        /// Function to perform the action on when user selects 'Select' button
        /// </summary>
        //------------------------------------------------------------------------------------------------
        protected override bool OnAction()
        {
            return true;
        }

        //------------------------------------------------------------------------------------------------
        /// <summary>
        /// Function to perform the action on click of bitmap button
        /// </summary>
        //------------------------------------------------------------------------------------------------
        protected void OnDiagramButtonClick(object sender, System.EventArgs e)
        {
            IWorkflow onlineDiagramWorkflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.OnlineDiagram);
			
            ShowDiagramWorkflowArgs args = (ShowDiagramWorkflowArgs) onlineDiagramWorkflow.Args;
            // Both branches use the antenna height title, and only the picture changes: the quick
            // release mount for Yes, the standing height otherwise. The choice reflects the
            // combo's current selection, which may not yet have been validated or stored.
            if (m_comboBoxControl.SelectedItem == SCS900Strings.Btn_Yes)
            {
                args.WorkflowTitle = SCS900Strings.Workflow_AntennaHeight;
                args.WorkflowBitmap = SCS900Bitmaps.Quick_release_mount;
            }
            else
            {
                args.WorkflowTitle = SCS900Strings.Workflow_AntennaHeight;
                args.WorkflowBitmap = SCS900Bitmaps.StandingHeight;
            }
            ExecuteWorkflow(onlineDiagramWorkflow);
        }
    }
