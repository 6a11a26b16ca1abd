/*
 * Builds a panel that holds one centered bitmap control showing an antenna-height diagram. The
 * diagram is chosen from the workflow arguments and the current receiver. OnCreatePanel reads
 * three optional boolean flags from Args and treats any missing flag as false. It combines the
 * AntennaType flag with the current receiver kind to pick a bitmap, then scales the bitmap and
 * adds it to the panel. OnAction does no work, and GetAntennaRadius asks the receiver driver for
 * an antenna radius for a given measure-to setting.
 */
using System.Drawing;
using Brimeto.TELMELIX;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Driver;
using Brimeto.TELMELIX.Driver.GPS;
using WFA = Brimeto.TELMELIX.Framework.Workflow.WorkflowActionParameters;

internal class AntennaBitmapTask : WorkflowPanelTask
{
    /// <summary>
    /// Indicates whether this task should show the soft keyboard; it is not shown in WVGA mode.
    /// </summary>
    protected override bool ShouldShowKeyboard
    {
        get
        {
            // The keyboard is hidden in WVGA UI mode and shown in every other mode.
            if (GetUIFactory().Application.IsWVGAUIMode)
                return (false);
            else
                return (true);
        }
    }

    /// <summary>
    /// The bitmap control for antenna height measurement types successive measurement. (Fixed quick release mount)
    /// </summary>
    protected IGCBitmapControl AntennaBitmap;

    public override NLSmartString TaskName
    {
        get { return SCS900Strings.Lbl_AntennaName; }
    }
    public AntennaBitmapTask(IWorkflowArgs args) : base(args) { }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        // The control is kept in the field and is the same control that is added to the panel at
        // the end.
        AntennaBitmap = UIFactory.CreateBitmapControl();
        NLSmartBitmap bitmap;

        AntennaBitmap.Alignment = StringAlignment.Center;

        // Each argument may be absent. A missing entry leaves its flag false, while a present one
        // is cast straight to bool.
        object Args4AntType = Args.GetData(WFA.AntennaType);
        object Args4PostExtSets = Args.GetData(WFA.PostExtensionHeightSettings);
        object Args4ReceiverType = Args.GetData(WFA.ReceiverModel);
        bool IsRocky = (false), ShowPHBitmap = false, PostExtensionHeightSettings = false;

        if (Args4AntType != null)
            IsRocky = (bool)Args4AntType;

        if (Args4PostExtSets != null)
            PostExtensionHeightSettings = (bool)Args4PostExtSets;

        if (Args4ReceiverType != null)
            ShowPHBitmap = (bool)Args4ReceiverType;
        
        // When the AntennaType flag is false, Rocky receivers get an extension picture, with the
        // QR variant when the post-extension flag is set. Tennisball receivers get the same pair,
        // keyed on the ReceiverModel flag. Any other receiver gets the slope diagram. For example,
        // flag false, a Rocky receiver and post-extension true give SPS985ExtensionQR.
        if (!IsRocky)
        {
            if (GPSInterface.TheReceivers.IsCurrentReceiverRocky())
            {
                if (PostExtensionHeightSettings)
                    bitmap = SCS900Bitmaps.SPS985ExtensionQR;
                else
                    bitmap = SCS900Bitmaps.SPS985Extension;
            }
            else if (GPSInterface.TheReceivers.IsCurrentReceiverTennisball())
            {
                if (ShowPHBitmap)
                    bitmap = SCS900Bitmaps.SPS985ExtensionQR;
                else
                    bitmap = SCS900Bitmaps.SPS985Extension;
            }
            else
            {
                bitmap = SCS900Bitmaps.roverantenna_height_slope;
            }
        }
        else 
        {
            // When the AntennaType flag is true, Rocky receivers get the quick-release or
            // pole-mount picture according to the post-extension flag. Tennisball receivers get
            // the standing-antenna picture, and any other receiver gets the vertical diagram.
            if (GPSInterface.TheReceivers.IsCurrentReceiverRocky())
            {
                if (PostExtensionHeightSettings)
                {
                    bitmap = SCS900Bitmaps.Quick_release_mount;
                }
                else
                {
                    bitmap = SCS900Bitmaps.NoQuickRelease_Pole_mount;
                }
            }
            else if (GPSInterface.TheReceivers.IsCurrentReceiverTennisball())
            {
                if (ShowPHBitmap)
                    bitmap = SCS900Bitmaps.SPS585_Standing_Antenna;
                else
                    bitmap = SCS900Bitmaps.SPS585_Standing_Antenna;
            }
            else
            { 
                bitmap = SCS900Bitmaps.roverantenna_height_vertical;
            }
        }

        // The chosen bitmap is scaled through the UI factory before it is set on the control.
        AntennaBitmap.SetBitmap(UIFactory.ScaleBitmap(bitmap), true, "gnssscreen_antennaheight");

        panel.AddControl(AntennaBitmap);
        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        return base.OnValidateData(out errorMsg);
    }

    /// <summary>
    /// Accepting the task performs no action and always succeeds.
    /// </summary>
    protected override bool OnAction()
    {
        return true;
    }

    /// <summary>
    /// Reads the current antenna info, then overrides iMeasureTo with the caller's value. It resets
    /// dRadius to 0.0 before the driver fills in the parameters.
    /// </summary>
    protected double GetAntennaRadius(int MeasureTo)
    {
        Brimeto.TELMELIX.Driver.GPS.GpsAPIWrapper.RTK_ANTENNAINFO AntennaInfo;
        GPSInterface.TheReceivers.GetAntenna(true, out AntennaInfo);
        AntennaInfo.iMeasureTo = MeasureTo;
        AntennaInfo.dRadius = 0.0;
        GPSInterface.TheReceivers.GetAntennaParameters(ref AntennaInfo);

        // A radius equal to the driver's MISSING_VALUE marker is returned as 0.0 instead of the
        // marker itself.
        if (AntennaInfo.dRadius == GpsAPIWrapper.MISSING_VALUE)
        {
            return 0.0;
        }

        return AntennaInfo.dRadius;
    }
}
