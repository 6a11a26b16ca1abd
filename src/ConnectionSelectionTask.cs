/*
 * Supplies display names for two enum types and a workflow panel task that lets the user pick a
 * blade side, then reconnects the receivers through the mouse-as-GPS path. GpsBladeSelectionTask
 * fills a combo box with the three blade formatters and preselects the stored choice. During
 * validation it writes the chosen blade into ConnectGPSArgs.LastGCSBladeType. OnAction reads that
 * parameter back rather than the combo, so the connection uses the value validation stored.
 */
using System;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;

internal class BladeTypeNameFormatter : NLEnumFormatWrapper<GCSBladeTypes>
{
    public BladeTypeNameFormatter(GCSBladeTypes value)
        : base(value)
    {
    }

    /// <summary>
    /// Only Center, Left and Right have names; any other value, such as an out-of-range integer
    /// cast from stored settings, throws when its name is requested.
    /// </summary>
    protected override NLSmartString GetName(GCSBladeTypes value)
    {
        switch (value)
        {
            case GCSBladeTypes.Center:
                return NLFixedTextSmartString.ConvertFixedText("GPSBladeType_Center");
            
            case GCSBladeTypes.Left:
                return NLFixedTextSmartString.ConvertFixedText("GPSBladeType_Left");
            
            case GCSBladeTypes.Right:
                return NLFixedTextSmartString.ConvertFixedText("GPSBladeType_Right");
            
            default:
                throw new ArgumentOutOfRangeException("value");
        }
    }
}

internal class ConnectionTypeNameFormatter : NLEnumFormatWrapper<GPSConnectionTypes>
{
    /// <summary>
    /// Stays null unless the formatter was built for Emulator, since the constructor only assigns
    /// it in that case.
    /// </summary>
    private string mFilename;

    public string SourceFilePath
    {
        get { return mFilename; }
        private set { mFilename = value; }
    }

    public ConnectionTypeNameFormatter(GPSConnectionTypes value)
        : this(value, "")
    {
    }

    public ConnectionTypeNameFormatter(GPSConnectionTypes value, string filename)
        : base(value)
    {
        if (value == GPSConnectionTypes.Emulator)
            SourceFilePath = filename;
    }

    protected override NLSmartString GetName(GPSConnectionTypes value)
    {
        return FormatConnectionName(value, SourceFilePath);
    }

    /// <summary>
    /// For Emulator with a non-empty path only the file part is shown, so "C:\logs\run1.dat"
    /// becomes "run1.dat". An empty path, or any other connection type, falls back to the generic
    /// type name. The filename is only read for Emulator, so a null path is harmless for other
    /// types but must not be passed with Emulator.
    /// </summary>
    public static NLSmartString FormatConnectionName(GPSConnectionTypes value, string filename)
    {
        switch (value)
        {
            case GPSConnectionTypes.Emulator:
                if (filename.Length > 0)
                    return NLSmartString.FromFixedText(System.IO.Path.GetFileName(filename));
                break;
        }

        return GpsConnectionTask.GetConnectionTypeName(value);
    }
}

internal class GpsBladeSelectionTask : WorkflowPanelTask
{
    private IGCComboBoxControl mBladeTypeCombo;

    public override NLSmartString TaskName
    {
        get { return NLFixedTextSmartString.ConvertFixedText("WorkflowHeading_GPSBlade"); }
    }

    public GpsBladeSelectionTask(IWorkflowArgs args)
        : base(args)
    {
        SetActionButtonText(SCS900Strings.Btn_Select);
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        mBladeTypeCombo = UIFactory.CreateComboBoxControl();

        mBladeTypeCombo.LabelText = NLFixedTextSmartString.ConvertFixedText("WorkflowHeading_GPSBlade");

        mBladeTypeCombo.WidthType = UIControlWidthType.HalfWidth;

        mBladeTypeCombo.AutoPopupInTask = true;

        panel.AddControl(mBladeTypeCombo);

        // Items are added in Left, Center, Right order, which is the order the user sees,
        // independent of the enum's own ordering.
        mBladeTypeCombo.AddItem(new BladeTypeNameFormatter(GCSBladeTypes.Left));
        mBladeTypeCombo.AddItem(new BladeTypeNameFormatter(GCSBladeTypes.Center));
        mBladeTypeCombo.AddItem(new BladeTypeNameFormatter(GCSBladeTypes.Right));

        // A fresh formatter is built from the stored integer, so the preselection reflects the
        // last saved blade type rather than the first item.
        mBladeTypeCombo.SelectedItem = new BladeTypeNameFormatter((GCSBladeTypes)ConnectGPSArgs.LastGCSBladeType.IntValue);

        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;

        // The cast holds because every item added in OnCreatePanel is a BladeTypeNameFormatter.
        var bladeType = (BladeTypeNameFormatter)mBladeTypeCombo.SelectedItem;

        // set the chosen blade type to the params
        SetIntParamValue(ConnectGPSArgs.LastGCSBladeType, (int)bladeType.Value);

        return true;
    }

    /// <summary>
    /// Any existing receiver connection is dropped before the new one is made, and the blade type
    /// comes from the parameter written in OnAction's validation step, not from the combo.
    /// </summary>
    protected override bool OnAction()
    {
        // first disconnect it if it is connected
        if (GPSInterface.TheReceivers.IsReceiverConnected())
            GPSInterface.TheReceivers.DisconnectGps();

        // we're going to assume this is a gcs900
        GPSInterface.TheReceivers.ConnectToMouseAsGps(false, false, false, (GCSBladeTypes)ConnectGPSArgs.LastGCSBladeType.IntValue);

        GPSInterface.TheReceivers.SetElevationMask(true, false);

        // Both the receiver name and the receiver type are recorded as the same fixed literal.
        SetParamValue(ConnectGPSArgs.LastReceiverName, NLSmartString.FromFixedText("MouseEmulator"));

        SetParamValue(ConnectGPSArgs.LastReceiverType, NLSmartString.FromFixedText("MouseEmulator"));

        // turn off the automatic logging of the files
        GPSInterface.ReceiverManager.SetGPSLogFile(string.Empty);

        return true;
    }
}
