/*
 * Lets the user choose how the base antenna height was measured, enter that height, and send it to
 * the base receiver. OnCreatePanel builds a method combo, a height text box and a diagram, seeded
 * from the last saved base antenna settings. Each method change rereads the receiver's antenna
 * radius for that index: a nonzero radius switches the field to a slope height derived from
 * verticalHeight, and a zero radius keeps it vertical. OnValidateData parses the entry, turns a
 * slope height back into a vertical one and saves it. OnAction then reads the heights that the
 * last validation left in the two height fields.
 */
using System;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Framework.Converter;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.GISFramework.Drawing;
using ConnectGPSArgs = Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs;

internal class BaseAntennaHeightTask : WorkflowPanelTask
{
    /// <summary>
    /// Its SelectedIndex is passed straight to the receiver as the measure-to index.
    /// </summary>
    IGCComboBoxControl measureMethodCombo;
	IGCEditableTextControl antennaHeightText;
    IGCBitmapControl antennaBitmap;

    public override NLSmartString TaskName
    {
        get
        {
            return GetDefaultSettingTaskName(SCS900Strings.Lbl_AntennaHeight, ConnectGPSArgs.LastBaseAntennaHeight);
        }
    }

    /// <summary>
    /// Vertical height behind the text box; when a radius applies, the slope height shown is
    /// derived from it.
    /// </summary>
    double verticalHeight = 0;
    /// <summary>
    /// Slope height as entered or derived; OnAction sends it to the receiver when the selected
    /// method has a radius.
    /// </summary>
    double slopeHeight = 0;

    public BaseAntennaHeightTask(IWorkflowArgs args)
        : base(args)
    {
    }

    #region Override
    IGCUIFactory uiFactory;
    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        uiFactory = UIFactory;
        // Method names come from the receiver for indices 0 to 3. Index 0 is always added; the
        // others are added only when the receiver returns a non-empty name.
        NLSmartString msrpole = GetMeasureMethodName(0);
        NLSmartString x = GetMeasureMethodName(1);
        NLSmartString y = GetMeasureMethodName(2);
        NLSmartString z = GetMeasureMethodName(3);
      
        //Set MeasureTo
        measureMethodCombo = UIFactory.CreateComboBoxControl();
        measureMethodCombo.LabelText = SCS900Strings.Lbl_Measuring;
        measureMethodCombo.WidthType = UIControlWidthType.LEVEL_1;

        measureMethodCombo.AddItem(msrpole);

        if (! x.IsEmpty())
            measureMethodCombo.AddItem(x);

        if (! y.IsEmpty())
            measureMethodCombo.AddItem(y);

        if (! z.IsEmpty())
            measureMethodCombo.AddItem(z);

        // Restores the last method by its stored item text.
        measureMethodCombo.SelectedItem = ConnectGPSArgs.LastBaseAntennaMeasureMethod.Value;
        panel.AddControl(measureMethodCombo);

        //Set Antenna Height
        antennaHeightText = UIFactory.CreateEditableTextControl(true);
        antennaHeightText.LabelText = SCS900Strings.Lbl_AntennaVerticalHeight;
        antennaHeightText.ValueText = ConnectGPSArgs.LastBaseAntennaHeight.ValueWithUnit;
        antennaHeightText.ValueWidthType = UIControlWidthType.LEVEL_1;
        panel.AddControl(antennaHeightText);
        // Seeded here so that the first diagram update can derive a slope height from it.
        verticalHeight = ConnectGPSArgs.LastBaseAntennaHeight.DoubleValue;

        //Set AntennaMoutPossBitmap
        antennaBitmap = UIFactory.CreateBitmapControl();
        panel.AddControl(antennaBitmap);

        // Draws the diagram once for the restored selection; the handler subscribed next keeps it
        // in step with later changes.
        UpdateAntennaDiagram(measureMethodCombo.SelectedIndex);
        measureMethodCombo.OnSelectedItemChanged += new EventHandler(OnMeasureMethodChanged);
       
        return true;
    }

    protected NLSmartString GetMeasureMethodName(int measureToIndex)
    {
        // Starts from the current antenna record, sets the index and clears the name so that
        // GetAntennaParameters can fill in the name for that index.
        GpsAPIWrapper.RTK_ANTENNAINFO antinfo;
        GPSInterface rtk = GPSInterface.TheReceivers;
        rtk.GetAntenna(false, out antinfo);
        antinfo.iMeasureTo = measureToIndex;
        antinfo.strMeasureTo = "";
        rtk.GetAntennaParameters(ref antinfo);

        return GpsAPIWrapper.GetTranslatedMeasureToMethodName(antinfo.strMeasureTo);    
    }

    protected double GetAntennaRadius(int measureToIndex)
    {
        // Same lookup as GetMeasureMethodName, but it reads the radius instead of the name.
        GpsAPIWrapper.RTK_ANTENNAINFO antinfo;
        GPSInterface.TheReceivers.GetAntenna(false, out antinfo);
        antinfo.iMeasureTo = measureToIndex;
        antinfo.dRadius = 0;
        GPSInterface.TheReceivers.GetAntennaParameters(ref antinfo);

        double radius = antinfo.dRadius;
        // MISSING_VALUE becomes 0, so callers treat "no radius" and a zero radius alike.
        if (radius == GpsAPIWrapper.MISSING_VALUE)
            return 0;
       
        return antinfo.dRadius;
    }
   
    // The rounding adjustment of the antenna radius, rounded up to .001 
    protected double CalculateSlantCorrection()
    {
        // Scans indices 0 to 3, not only the selected one, and rounds the first nonzero radius up
        // to the millimetre: 0.0652 gives 65.2, then 66, then 0.066.
        double radius;
       
        for (int i = 0; i < 4; i++)
        {
            radius = GetAntennaRadius(i);
           if (radius != 0.0)
           {
               double millimetres = radius * 1000;
               double roundedUpMillimetres = Math.Ceiling(millimetres);
               double roundedRadius = roundedUpMillimetres / 1000;
               return roundedRadius;
           }
        
        }
       // No index has a radius, so there is no minimum.
       return 0.0;
       
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
	    errorMsg = null;
	    // An empty entry fails with an error message.
	    if(antennaHeightText.ValueText.IsEmpty())
	    {
	        errorMsg = SCS900Strings.Err_NotAValidValue;
		    return false;
		}

		// With no selection, validation fails and errorMsg stays null.
		if(measureMethodCombo.SelectedItem == null)
		    return false;
	    
		int measureToIndex = measureMethodCombo.SelectedIndex;
        // The method is saved before the height is parsed.
        base.SetParamValue(ConnectGPSArgs.LastBaseAntennaMeasureMethod, (NLSmartString)measureMethodCombo.SelectedItem);

		double radius = GetAntennaRadius(measureToIndex);
        // When the method has a radius, the formatter's validator takes the rounded-up radius as
        // its minimum.
        double minHeight = radius != 0.0 ? CalculateSlantCorrection() : 0.0;
        IDoubleFormatter formatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.V_HEIGHT_B_M, new MinValidator<double>(minHeight));

        if (radius == 0.0)
        {
            // With no radius, the entry is already a vertical height, so the typed text is saved
            // as it is.
            verticalHeight = formatter.FromString(antennaHeightText.ValueText.ToString());
            base.SetParamValue(ConnectGPSArgs.LastBaseAntennaHeight, antennaHeightText.ValueText);
            return true;
        }

        slopeHeight = formatter.FromString(antennaHeightText.ValueText.ToString());
        // Pythagoras with the radius as one leg. For example, a slope of 1.5 and a radius of
        // 0.0652 give sqrt(2.25 - 0.00425) ≈ 1.4986.
        verticalHeight = Math.Sqrt(slopeHeight * slopeHeight - radius * radius);
	    // Saves the derived vertical height as a number, not the typed text.
	    SetDoubleParamValue(ConnectGPSArgs.LastBaseAntennaHeight, verticalHeight);
		return true;
	}
   

    protected override bool OnAction()
    {
        double APCLength;
		GpsAPIWrapper.RTK_ANTENNAINFO info;
		GPSInterface rtk = GPSInterface.TheReceivers;
		rtk.GetAntenna(false, out info);

	    // With no selection, index 0 is used.
	    int measureToIndex = 0;
        if (measureMethodCombo.SelectedIndex >= 0)
            measureToIndex = measureMethodCombo.SelectedIndex;

        info.iMeasureTo = measureToIndex;
        // Loads the parameters for the chosen method, including dOffset, which is used below.
        rtk.GetAntennaParameters(ref info);
        // The receiver is given the raw measurement: the vertical height with no radius, or the
        // slope height with one.
        if (GetAntennaRadius(measureToIndex) == 0)
            info.dMeasured = verticalHeight;
        else
            info.dMeasured = slopeHeight;

	    rtk.SetBaseAntennaInfo(info);
        // APC height is the saved vertical height plus the antenna offset, for example 1.5 + 0.08
        // = 1.58.
        APCLength = ConnectGPSArgs.LastBaseAntennaHeight.DoubleValue+info.dOffset;
        SetDoubleParamValue(ConnectGPSArgs.LastBaseAntennaAPCHeight, APCLength);
	    
	    return true;
    }
        
    protected override void OnDestroyPanel()
    {
	    // Removing with a new delegate works because delegates compare equal by target and method.
	    measureMethodCombo.OnSelectedItemChanged -= new System.EventHandler(OnMeasureMethodChanged);
    }
    #endregion
       
    //Panel's Controls are freadly linked to One Comboox
    protected void UpdateAntennaDiagram(int measureToIndex/**include things[0-3]*/ )
    {
        // A negative index, meaning no selection, is treated as index 0.
        if (measureToIndex < 0)
            measureToIndex = 0;

        double radius = GetAntennaRadius(measureToIndex);
        double minHeight = radius != 0.0 ? CalculateSlantCorrection() : 0.0;
        IDoubleFormatter formatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.V_HEIGHT_B_M, new MinValidator<double>(minHeight));

        if (radius == 0.0)
        {
            antennaHeightText.LabelText = SCS900Strings.Lbl_AntennaVerticalHeight;
            antennaHeightText.ValueText = formatter.ToString(verticalHeight, false);
            // Picks the vertical diagram by the selected label first, then by the last base
            // receiver model, and falls back to a generic picture.
            if ((measureMethodCombo.SelectedItem == SCS900Strings.Lbl_AntMeas_BottonQuickRelease))
                antennaBitmap.SetBitmap(Brimeto.TELMELIX.Resources.SCS900Bitmaps.Quick_release_mount, true, Graphics2D.BackgroundColor);
             else if ((measureMethodCombo.SelectedItem == SCS900Strings.Lbl_AntMeas_BottomPoleMount))
                antennaBitmap.SetBitmap(Brimeto.TELMELIX.Resources.SCS900Bitmaps.SPS585_Standing_Antenna, true, Graphics2D.BackgroundColor);
             else if (ConnectGPSArgs.LastBaseReceiverModel.IntValue == (int)GpsAPIWrapper.BrimetoModel.rtkBrimetoSPS551 
             || ConnectGPSArgs.LastBaseReceiverModel.IntValue == (int)GpsAPIWrapper.BrimetoModel.rtkBrimetoSPS851 
             || ConnectGPSArgs.LastBaseReceiverModel.IntValue ==(int)GpsAPIWrapper.BrimetoModel.rtkBrimetoSPS852
             || ConnectGPSArgs.LastBaseReceiverModel.IntValue == (int)GpsAPIWrapper.BrimetoModel.rtkBrimetoSPS585)
                 antennaBitmap.SetBitmap(Brimeto.TELMELIX.Resources.SCS900Bitmaps.NoQuickRelease_Pole_mount, true, Graphics2D.BackgroundColor);
             else if (ConnectGPSArgs.LastBaseReceiverModel.IntValue == (int)GpsAPIWrapper.BrimetoModel.rtkBrimetoZXG15d)
                 antennaBitmap.SetBitmap(Brimeto.TELMELIX.Resources.SCS900Bitmaps.SPS585_magnetic_mount, true, Graphics2D.BackgroundColor);
             else
                antennaBitmap.SetBitmap(Brimeto.TELMELIX.Resources.SCS900Bitmaps.baseantenna_height_vertical, true, Graphics2D.BackgroundColor);
        }
        else
        {
            // The inverse of the validation step: a vertical height of 1.4986 and a radius of
            // 0.0652 give a slope of about 1.5.
            slopeHeight = Math.Sqrt(verticalHeight * verticalHeight + radius * radius);
            antennaHeightText.LabelText = SCS900Strings.Lbl_AntennaSlopeHeight;
            antennaHeightText.ValueText = formatter.ToString(slopeHeight, false);
            if (measureMethodCombo.SelectedItem == SCS900Strings.Lbl_AntMeas_LeverSPS985Extension)
                antennaBitmap.SetBitmap(Brimeto.TELMELIX.Resources.SCS900Bitmaps.SPS985Extension, true, Graphics2D.BackgroundColor);
            else if (measureMethodCombo.SelectedItem == SCS900Strings.Lbl_AntMeas_LeverSPS985ExtensionQR)
                antennaBitmap.SetBitmap(Brimeto.TELMELIX.Resources.SCS900Bitmaps.SPS985ExtensionQR, true, Graphics2D.BackgroundColor);
            else
                antennaBitmap.SetBitmap(Brimeto.TELMELIX.Resources.SCS900Bitmaps.baseantenna_height_slope, true, Graphics2D.BackgroundColor);
        }
     
    }
    private void OnMeasureMethodChanged(object sender, System.EventArgs e) {
        int measureToIndex = measureMethodCombo.SelectedIndex;
        // Every index, including -1, goes through the same diagram update.
        switch (measureToIndex)
        {
            case 0:
                UpdateAntennaDiagram(measureToIndex);
                break;
            case 1:
            case 2:
            case 3:
                UpdateAntennaDiagram(measureToIndex);
                break;
             default:
                UpdateAntennaDiagram(measureToIndex);
                break;
         }
        // Redraws the panel after the label, value and bitmap have changed.
        RefreshPanelDisplay();

    }
}
