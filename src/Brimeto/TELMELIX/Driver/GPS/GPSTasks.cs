/*
 * Presents a workflow panel where the user picks how the GPS base position is set, and keeps that
 * choice in the shared connect-GPS workflow arguments. The formatter maps each base location value
 * to a display string, used both for the combo items and for the task title. The panel task builds
 * one formatter per enum value at construction, fills the combo when the panel is created with the
 * stored choice preselected, and writes the selection back on validation. Changing the selection
 * clears the base-info flags, and the query methods combine the stored option with those flags to
 * decide whether base setup is finished.
 */
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using WorkflowArgs = Brimeto.TELMELIX.Framework.WorkflowArgs;

using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Driver.GPS;

namespace Brimeto.TELMELIX.Driver.GPS
{
    internal class BaseLocationOptionNameFormatter : NLEnumFormatWrapper<BaseLocationTypes>
    {
        public BaseLocationOptionNameFormatter(BaseLocationTypes value) : base(value) { }
        protected override NLSmartString GetName(BaseLocationTypes value)
        {
            return ToSmartString(value);
        }

        /// <summary>
        /// Any value without a case here, such as an out-of-range stored integer, is shown with the
        /// unknown-position label.
        /// </summary>
        public static NLSmartString ToSmartString(BaseLocationTypes value)
        {
            switch (value)
            {
                case BaseLocationTypes.UseControlPoint:
                    return SCS900Strings.Item_PickControlPoint;
                case BaseLocationTypes.EnterNEZ:
                    return SCS900Strings.Item_EnterPtLocalCoords;
                case BaseLocationTypes.EnterLLH:
                    return SCS900Strings.Item_EnterPtsLatLonHeight;
                case BaseLocationTypes.BaseAnywhere:
                    return SCS900Strings.Item_BaseAnywhere;
                default:
                    return SCS900Strings.Item_SetupUnknownPos;
            }
        }
    }

	internal class BaseLocationPanelTask : WorkflowPanelTask
    {
        private IGCComboBoxControl baseLocationComboBox;
        private List<BaseLocationOptionNameFormatter> baseLocationOptions;
        private NLManualResetEvent readyEvent;

        public BaseLocationPanelTask(IWorkflowArgs args)
            : base(args)
        {
            baseLocationOptions = new List<BaseLocationOptionNameFormatter>();
            // Options are added in the order Enum.GetValues returns them, ascending by numeric
            // value, and the combo lists them in that order.
            foreach (BaseLocationTypes option in Enum.GetValues(typeof(BaseLocationTypes)))
            {
                baseLocationOptions.Add(new BaseLocationOptionNameFormatter(option));
            }
        }

        public override NLSmartString TaskName
        {
            get
            {
                // Without a valid stored option the title asks the user to select a base position;
                // otherwise it shows the label followed by the chosen option's name.
                if (WorkflowArgs.ConnectGPSArgs.LastBaseLocationOption.IsValid)
                {
                    return SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_BasePosition, BaseLocationOptionNameFormatter.ToSmartString((BaseLocationTypes)WorkflowArgs.ConnectGPSArgs.LastBaseLocationOption.IntValue));
                }
                else
                {
                    return SCS900Strings.Task_SelectXFormat(SCS900Strings.Lbl_BasePositionLC);
                }
            }
        }
		
		protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
        {
            this.baseLocationComboBox = UIFactory.CreateComboBoxControl();
            baseLocationComboBox.LabelText = SCS900Strings.Lbl_BasePosition;
            baseLocationComboBox.WidthType = UIControlWidthType.SpanExpandablePanel;
            baseLocationComboBox.AutoPopupInTask = true;
            panel.AddControl(baseLocationComboBox);
            foreach (BaseLocationOptionNameFormatter option in baseLocationOptions)
            {
                baseLocationComboBox.AddItem(option);
            }
            // The handler is attached only after this preselection, so setting the stored choice
            // here cannot reset the flags through it.
            baseLocationComboBox.SelectedItem = new BaseLocationOptionNameFormatter((BaseLocationTypes)WorkflowArgs.ConnectGPSArgs.LastBaseLocationOption.IntValue);
            baseLocationComboBox.OnSelectedItemChanged += OnBaseLocationSelectionChanged;
            return true;
        }

        protected override bool OnValidateData(out NLSmartString errorMsg)
        {
            errorMsg = null;
            // The cast holds because every item in the combo is a formatter added in
            // OnCreatePanel.
            BaseLocationOptionNameFormatter option = (BaseLocationOptionNameFormatter)baseLocationComboBox.SelectedItem;
            SetIntParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseLocationOption, (int)option.Value);
            return true;
        }

        protected override bool OnAction()
        {
            return true;
        }

        /// <summary>
        /// Picking another method makes previously gathered base data stale, so both flags are
        /// cleared, and IsBaseLocationComplete then depends on base info being supplied again.
        /// </summary>
        private void OnBaseLocationSelectionChanged(object sender, EventArgs e)
        {
            SetBoolParamValue(ConnectGPSArgs.ChangeBaseInfo, false);
            SetBoolParamValue(ConnectGPSArgs.HasBaseInfo, false);
        }
    
        protected override void OnDestroyPanel()
        {
            // Detaches the handler attached in OnCreatePanel.
            baseLocationComboBox.OnSelectedItemChanged -= OnBaseLocationSelectionChanged;
        }

        /// <summary>
        /// Setup counts as complete unless relocation is needed, control-point info is missing or
        /// no valid option is stored; in those cases the result is HasBaseInfo. Example:
        /// UseControlPoint with HasBaseInfo false makes IsBaseInfoMissing true and returns false.
        /// </summary>
        public bool IsBaseLocationComplete()
        {
            if (this.NeedsBaseRelocation() || this.IsBaseInfoMissing() || !WorkflowArgs.ConnectGPSArgs.LastBaseLocationOption.IsValid)
            {
                return WorkflowArgs.ConnectGPSArgs.HasBaseInfo.BoolValue;
            }
            return true;
        }
 
        public bool NeedsBaseRelocation()
        {
            // For both EnterNEZ and EnterLLH the result is true exactly when ChangeBaseInfo is
            // false. Example: EnterLLH with ChangeBaseInfo true returns false.
            if (WorkflowArgs.ConnectGPSArgs.LastBaseLocationOption.IntValue == (int)BaseLocationTypes.EnterNEZ && !WorkflowArgs.ConnectGPSArgs.ChangeBaseInfo.BoolValue)
            {
                return true;
            }
            if (WorkflowArgs.ConnectGPSArgs.LastBaseLocationOption.IntValue == (int)BaseLocationTypes.EnterLLH)
            {
                return !WorkflowArgs.ConnectGPSArgs.ChangeBaseInfo.BoolValue;
            }
            return false;
        }
        
        public bool IsBaseInfoMissing()
        {
            // Only the control-point option is checked here; the entered-coordinate options are
            // handled by NeedsBaseRelocation.
            return (WorkflowArgs.ConnectGPSArgs.LastBaseLocationOption.IntValue == (int)BaseLocationTypes.UseControlPoint) && !WorkflowArgs.ConnectGPSArgs.HasBaseInfo.BoolValue;
        }
    }
}
