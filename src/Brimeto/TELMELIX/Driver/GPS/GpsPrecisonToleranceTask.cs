/*
 * Lets the user edit the horizontal and vertical GPS precision tolerances held in
 * WorkflowArgs.ConnectGPSArgs, then pushes them to the connected receiver. OnCreatePanel fills two
 * editable text controls from the stored LastGpsHorzPrecision and LastGpsVertPrecision values.
 * OnValidateData writes the edited text back through SetParamValue, and OnAction then sends the
 * stored values to the receiver. OnAction reads the stored parameters, not the controls, so it
 * relies on validation having written them first. TaskName shows the current tolerances once the
 * horizontal value is valid.
 */
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using WorkflowArgs = Brimeto.TELMELIX.Framework.WorkflowArgs;

namespace Brimeto.TELMELIX.Driver.GPS
{
    public class GpsPrecisonToleranceTask : WorkflowPanelTask
    {
        
        /// <summary>
        /// Created in OnCreatePanel and read in OnValidateData, so validation depends on the panel
        /// having been built first.
        /// </summary>
        private IGCEditableTextControl edHorzPrecisionControl;

        
        private IGCEditableTextControl edVertPrecisionControl;

        
        
        public override NLSmartString TaskName
        {
            get
            {
                // Only the horizontal value's IsValid is checked. When it is not valid, the plain
                // label is shown with no values appended.
                if (WorkflowArgs.ConnectGPSArgs.LastGpsHorzPrecision.IsValid)
                {
                    return SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_GpsPrecisionTolerance, this.GpsPrecisionTolerancePlaceholder);
                }
                return SCS900Strings.Lbl_GpsPrecisionTolerance;
            }
        }

        
        private NLSmartString GpsPrecisionTolerancePlaceholder
        {
            get
            {
                return SCS900Strings.Value_GpsPrecToleranceFormat(WorkflowArgs.ConnectGPSArgs.LastGpsHorzPrecision.ValueWithUnit, WorkflowArgs.ConnectGPSArgs.LastGpsVertPrecision.ValueWithUnit);
            }
        }

        
        public GpsPrecisonToleranceTask(IWorkflowArgs args) : base(args)
        {
        }

        
        protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
        {
            this.edHorzPrecisionControl = UIFactory.CreateEditableTextControl(true);
            this.edHorzPrecisionControl.LabelText = SCS900Strings.Lbl_GpsHorzPrecision;
            this.edHorzPrecisionControl.ValueText = WorkflowArgs.ConnectGPSArgs.LastGpsHorzPrecision.ValueWithUnit;
            panel.AddControl(this.edHorzPrecisionControl);
            this.edVertPrecisionControl = UIFactory.CreateEditableTextControl(true);
            this.edVertPrecisionControl.LabelText = SCS900Strings.Lbl_GpsVertPrecision;
            this.edVertPrecisionControl.ValueText = WorkflowArgs.ConnectGPSArgs.LastGpsVertPrecision.ValueWithUnit;
            panel.AddControl(this.edVertPrecisionControl);
            return true;
        }

        
        
        protected override bool OnValidateData(out NLSmartString errorMsg)
        {
            // An empty field in either control rejects the whole edit. Neither parameter is
            // written in that case, so both stored tolerances stay as they were.
            if (this.edHorzPrecisionControl.ValueText.IsEmpty() || this.edVertPrecisionControl.ValueText.IsEmpty())
            {
                errorMsg = SCS900Strings.Err_NotAValidValue;
                return false;
            }
            base.SetParamValue(WorkflowArgs.ConnectGPSArgs.LastGpsHorzPrecision, this.edHorzPrecisionControl.ValueText);
            base.SetParamValue(WorkflowArgs.ConnectGPSArgs.LastGpsVertPrecision, this.edVertPrecisionControl.ValueText);
            errorMsg = null;
            return true;
        }

        
        /// <summary>
        /// Static, so it needs no task instance. It does nothing unless a receiver is connected and
        /// IsCurrentReceiverTennisball returns true.
        /// </summary>
        public static void SendPrecisionsToSupportedReceivers()
        {
            if (GPSInterface.TheReceivers.IsReceiverConnected())
            {
                if (GPSInterface.TheReceivers.IsCurrentReceiverTennisball())
                {
                    double[] precisions = new double[2];
                    precisions[0] = WorkflowArgs.ConnectGPSArgs.LastGpsHorzPrecision.DoubleValue;
                    precisions[1] = WorkflowArgs.ConnectGPSArgs.LastGpsVertPrecision.DoubleValue;
                    // Both values go into one array so AreValuesAllPresent can check them
                    // together. The thresholds are sent only when that check passes.
                    if (NLConstants.AreValuesAllPresent(precisions))
                    {
                        GPSInterface.TheReceivers.SetReceiverPrecisionThresholds(WorkflowArgs.ConnectGPSArgs.LastGpsHorzPrecision.DoubleValue, WorkflowArgs.ConnectGPSArgs.LastGpsVertPrecision.DoubleValue);
                    }
                }
            }
        }

        
        
        /// <summary>
        /// Sends the values that OnValidateData stored in the workflow arguments, not the raw text
        /// in the controls.
        /// </summary>
        protected override bool OnAction()
        {
            GpsPrecisonToleranceTask.SendPrecisionsToSupportedReceivers();
            return true;
        }
    }
}
