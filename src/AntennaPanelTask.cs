/*
 * Shows, as a workflow panel step, a picture of the antenna used in the last GPS setup. It shows
 * the rover antenna type when the last setup mode was Rover, and the base antenna type otherwise.
 * The create hook builds a bitmap control, centers it and adds it to the panel. Validation defers
 * to the base class and the action always succeeds, so the panel writes nothing back to the
 * workflow arguments. The on-screen keyboard is shown in every UI mode except WVGA.
 */
using System.Drawing;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;

internal class AntennaPanelTask : WorkflowPanelTask
{
    protected IGCBitmapControl antennaBitmap;

    protected override bool ShouldShowKeyboard
    {
        get
        {
            if (GetUIFactory().Application.IsWVGAUIMode)
            {
                return false;
            }
            return true;
        }
    }

    public override NLSmartString TaskName
    {
        get
        {
            return SCS900Strings.Lbl_AntennaName;
        }
    }

    public AntennaPanelTask(IWorkflowArgs args) : base(args)
    {
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        antennaBitmap = UIFactory.CreateAntennaBitmapControl();
        int iLastSetupMode = ConnectGPSArgs.LastSetupMode.IntValue;
        // Any mode other than Rover, not only a base mode, falls through to the base antenna
        // branch.
        if (iLastSetupMode == (int)GpsSetupMode.Rover)
        {
            // The stored integer is cast straight to the enum with no range check, so
            // GetAntennaImage receives whatever value was saved.
            SUPPORTEDANTENNAS supportedAntennas = (SUPPORTEDANTENNAS) ConnectGPSArgs.LastAntennaType.IntValue;
            antennaBitmap.SetBitmap(UIFactory.GetAntennaImage(supportedAntennas), true, null);
        }
        else
        {
            int baseAntennaType = ConnectGPSArgs.LastBaseAntennaType.IntValue;
            SUPPORTEDANTENNAS supportedAntennas = (SUPPORTEDANTENNAS) baseAntennaType;
            antennaBitmap.SetBitmap(UIFactory.GetAntennaImage(supportedAntennas), true, null);
        }
        // Alignment is set after the bitmap is assigned and before the control joins the panel.
        antennaBitmap.Alignment = StringAlignment.Center;
        panel.AddControl(antennaBitmap);
        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        return base.OnValidateData(out errorMsg);
    }

    protected override bool OnAction()
    {
        // Nothing is stored here; the step only displays the image and then lets the workflow
        // continue.
        return true;
    }
}
