/*
 * Configures the receiver's inertial and dynamic model settings from the workflow arguments and
 * then hands off to a ReceiverResetCommand. OnCreatePanel reads the measure mode and applies the
 * settings through InitializeData. It then marks the panel as post-command only, so the reset runs
 * after the settings are sent. Validation and action always succeed.
 */
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.UI;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources;
using System.Windows.Forms;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Driver.GPS;

class ResetTiltPanelTask : WorkflowPanelTask
{
    private MEASUREMODE _oldMeasureMode;
    private MEASUREMODE _measureMode;
    public ResetTiltPanelTask(IWorkflowArgs args) : base(args)
    {
    }

    public override NLSmartString TaskName
    {
        get { return NLSmartString.FromFixedText(TSCStrings.ResetVehicleDynamic_Title); }
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        // If this argument is missing, _measureMode keeps its default value and InitializeData
        // configures the receiver from that.
        object obj = this.Args.GetData("ENABLE_TILT");
        if (obj != null)
            _measureMode = (MEASUREMODE)obj;
       
        obj = this.Args.GetData("PREVIUOS_MEASURE_MODE");
        if (obj != null)
        {
            _oldMeasureMode = (MEASUREMODE)obj;
        }
        InitializeData();
        
        this.PostCommandOnly = true;
        SetPostCommand(new ReceiverResetCommand(this));

        return true;
    }
   
    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = NLSmartString.Empty;
        return true;
    }
    

    protected override bool OnAction()
    {
        return true;
    }

    private void InitializeData()
    {
        GPSInterface.TheReceivers.EnableINS(_measureMode == MEASUREMODE.AutomaticDynamic);
        bool optionInstalled = GPSInterface.TheReceivers.Application.IsOptionInstalled("3030");
        if (optionInstalled)
        {
            // The bench-testing setting is sent only when the option is installed, and then always
            // with true.
            GPSInterface.TheReceivers.EnableStaticBenchTestingINS(optionInstalled, 90.0f);
        }
        int model = 0;
        // Dynamic model 3 is chosen only for AutomaticDynamic; every other mode sends 0.
        if (_measureMode == MEASUREMODE.AutomaticDynamic)
            model = 3;
        GPSInterface.TheReceivers.SetDynamicModel(model);

        GPSInterface.TheReceivers.RestoreAntennaHeightOnConnection();
    }

}
