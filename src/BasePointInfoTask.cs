/*
 * Builds a base-position panel whose fields depend on LastBaseLocationOption. For RADIO_CALCULATED
 * it shows latitude, longitude and height, plus a button that fills them from the receiver's
 * current position. For SCLIB_BASE it shows northing, easting and elevation, ordered by the work
 * order's coordinate order; any other option shows no fields. Validation checks the same option
 * again, rejects any empty field, then parses each text with its formatter and stores the doubles
 * in ConnectGPSArgs. For DIRECT_RTCM it sets all six stored coordinates to MISSING_VALUE instead,
 * and OnAction only raises the ChangeBaseInfo flag.
 */
using System;

using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Converter;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using static Brimeto.TELMELIX.Driver.GPS.GpsAPIWrapper;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using WorkflowArgs = Brimeto.TELMELIX.Framework.WorkflowArgs;

class BasePointInfoTask : WorkflowPanelTask
{
    #region Member
    /// <summary>
    /// The grid fields stay null unless LastBaseLocationOption was SCLIB_BASE when the panel was
    /// created.
    /// </summary>
    private IGCEditableTextControl m_txtNorthing = null;
    private IGCEditableTextControl m_txtEasting = null;
    private IGCEditableTextControl m_txtElevation = null;

    /// <summary>
    /// The geographic fields stay null unless LastBaseLocationOption was RADIO_CALCULATED when the
    /// panel was created; FillFromReceiver writes into them.
    /// </summary>
    private IGCEditableTextControl m_txtLatitude = null;
    private IGCEditableTextControl m_txtLongitude = null;
    private IGCEditableTextControl m_txtHeight = null;

    /// <summary>
    /// Created only in the RADIO_CALCULATED branch; it holds the button that calls
    /// FillFromReceiver.
    /// </summary>
    private IGCButtonGroupControl m_buttonGroup;
    #endregion
    
    #region Properties
    public override NLSmartString TaskName
    {
        get
        {
            return SCS900Strings.Workflow_BasePointInfo;
        }
    }
    #endregion

    #region Constructor
    public BasePointInfoTask(IWorkflowArgs args)
        : base(args)
    {
    }
    #endregion

    #region Member functions
    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        // Both checks compare the same value with different enum members, so at most one branch
        // builds fields. Any other option leaves the panel empty and still returns true.
        if (WorkflowArgs.ConnectGPSArgs.LastBaseLocationOption.IntValue == (int)RefPositionCalcMethodEnum.RADIO_CALCULATED)
        {
            // POSITION
            // -----------------------------------
            //

            m_txtLatitude = UIFactory.CreateEditableTextControl(true);
            m_txtLatitude.ValueWidthType = UIControlWidthType.Narrow;
            m_txtLatitude.LabelText = SCS900Strings.Lbl_Latitude;
            // The stored value is shown with its unit; OnValidateData parses the text back with
            // the formatter of the same coordinate type.
            m_txtLatitude.ValueText = WorkflowArgs.ConnectGPSArgs.LastBaseLatitude.ValueWithUnit;

            m_txtLongitude = UIFactory.CreateEditableTextControl(true);
            m_txtLongitude.ValueWidthType = UIControlWidthType.Narrow;
            m_txtLongitude.LabelText = SCS900Strings.Lbl_Longitude;
            m_txtLongitude.ValueText = WorkflowArgs.ConnectGPSArgs.LastBaseLongitude.ValueWithUnit;

            m_txtHeight = UIFactory.CreateEditableTextControl(true);
            m_txtHeight.ValueWidthType = UIControlWidthType.Narrow;
            m_txtHeight.LabelText = SCS900Strings.Lbl_Height;
            m_txtHeight.ValueText = WorkflowArgs.ConnectGPSArgs.LastBaseHeight.ValueWithUnit;

            panel.AddControl(m_txtLatitude);
            panel.AddControl(m_txtLongitude);
            panel.AddControl(m_txtHeight);

            // Here position button
            m_buttonGroup = UIFactory.CreateButtonGroupControl();
            // The delegate ignores sender and event args. Each press overwrites whatever the user
            // typed with the receiver's current position.
            m_buttonGroup.AddButton(SCS900Strings.Btn_HerePosition, delegate(object sender, EventArgs e) { FillFromReceiver(); });
            panel.AddControl(m_buttonGroup);
        }

        
        // Grid position
        // -----------------------------------
        //
        if (WorkflowArgs.ConnectGPSArgs.LastBaseLocationOption.IntValue == (int)RefPositionCalcMethodEnum.SCLIB_BASE)
        {
            // north
            m_txtNorthing = UIFactory.CreateEditableTextControl(true);
            m_txtNorthing.ValueWidthType = UIControlWidthType.Narrow;
            m_txtNorthing.LabelText = SCS900Strings.Lbl_Northing;
            m_txtNorthing.ValueText = WorkflowArgs.ConnectGPSArgs.LastBaseNorthing.ValueWithUnit;

            // Easting
            m_txtEasting = UIFactory.CreateEditableTextControl(true);
            m_txtEasting.ValueWidthType = UIControlWidthType.Narrow;
            m_txtEasting.LabelText = SCS900Strings.Lbl_Easting;
            m_txtEasting.ValueText = WorkflowArgs.ConnectGPSArgs.LastBaseEasting.ValueWithUnit;

            // Elevation
            m_txtElevation = UIFactory.CreateEditableTextControl(true);
            m_txtElevation.ValueWidthType = UIControlWidthType.Narrow;
            m_txtElevation.LabelText = SCS900Strings.Lbl_Elevation;
            m_txtElevation.ValueText = WorkflowArgs.ConnectGPSArgs.LastBaseElevation.ValueWithUnit;

            // Layout
            if (WorkflowArgs.OpenWOWorkflowArgs.CoordinateOrder.IntValue == (int)Brimeto.TELMELIX.Framework.Variant.NECoordinateOrderEnum.NE_Order)
            {
                panel.AddControl(m_txtNorthing);
                panel.AddControl(m_txtEasting);
            }
            else
            {
                panel.AddControl(m_txtEasting);
                panel.AddControl(m_txtNorthing);
            }
            panel.AddControl(m_txtElevation);
        }

        return true;
    }

    /// <summary>
    /// Reads the option again rather than remembering it. Precondition: it must still match the
    /// value used in OnCreatePanel, because the other branch's fields are null.
    /// </summary>
    protected override bool OnValidateData(out Brimeto.Notelib.NLSmartString errorMsg)
    {
        errorMsg = null;

        // Position
        if (WorkflowArgs.ConnectGPSArgs.LastBaseLocationOption.IntValue == (int)RefPositionCalcMethodEnum.RADIO_CALCULATED)
        {
            // Any single empty field rejects the whole position, and nothing is stored, so no
            // partial set of values is written.
            if (m_txtLatitude.ValueText.IsEmpty() ||
                m_txtLongitude.ValueText.IsEmpty() ||
                m_txtHeight.ValueText.IsEmpty())
            {
                // Issue error if at least one of them was empty.
                errorMsg = SCS900Strings.Err_NotAValidValue;
                return false;
            }

            // Each text is parsed by the formatter of its own type; height is parsed with the
            // ELEVATION formatter.
            SetDoubleParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseLatitude, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.LATITUDE).FromString(m_txtLatitude.ValueText.ToString()));
            SetDoubleParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseLongitude, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.LONGITUDE).FromString(m_txtLongitude.ValueText.ToString()));
            SetDoubleParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseHeight, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ELEVATION).FromString(m_txtHeight.ValueText.ToString()));
        }
        else
        {
            // Grid
            if (WorkflowArgs.ConnectGPSArgs.LastBaseLocationOption.IntValue == (int)RefPositionCalcMethodEnum.SCLIB_BASE)
            {
                if (m_txtNorthing.ValueText.IsEmpty() ||
                    m_txtEasting.ValueText.IsEmpty() ||
                    m_txtElevation.ValueText.IsEmpty())
                {
                    // Issue error if at least one of them was empty.
                    errorMsg = SCS900Strings.Err_NotAValidValue;
                    return false;
                }

                // Grid values are stored as northing, easting, elevation, each parsed with its own
                // formatter type.
                SetDoubleParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseNorthing, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.NORTHING).FromString(m_txtNorthing.ValueText.ToString()));
                SetDoubleParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseEasting, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.EASTING).FromString(m_txtEasting.ValueText.ToString()));
                SetDoubleParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseElevation, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ELEVATION).FromString(m_txtElevation.ValueText.ToString()));
            }
            else if (WorkflowArgs.ConnectGPSArgs.LastBaseLocationOption.IntValue == (int)RefPositionCalcMethodEnum.DIRECT_RTCM)
            {
                SetDoubleParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseLatitude, GpsAPIWrapper.MISSING_VALUE);
                SetDoubleParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseLongitude, GpsAPIWrapper.MISSING_VALUE);
                SetDoubleParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseHeight, GpsAPIWrapper.MISSING_VALUE);
                SetDoubleParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseEasting, GpsAPIWrapper.MISSING_VALUE);
                SetDoubleParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseNorthing, GpsAPIWrapper.MISSING_VALUE);
                SetDoubleParamValue(WorkflowArgs.ConnectGPSArgs.LastBaseElevation, GpsAPIWrapper.MISSING_VALUE);
            }
        }


        return true;
    }

    /// <summary>
    /// The values were already stored during validation. This only sets ChangeBaseInfo to true,
    /// never to false.
    /// </summary>
    protected override bool OnAction()
    {
        // NOTE : Only set the change info flag here.

        SetParamBoolValue(WorkflowArgs.ConnectGPSArgs.ChangeBaseInfo, true);

        return true;
    }

    /// <summary>
    /// Read out the current position and show in the text box
    /// </summary>
    protected void FillFromReceiver()
    {
        RTK_POSITIONOUTPUTDATA_V3 posData = new RTK_POSITIONOUTPUTDATA_V3();

        // If GetCurrentPosition returns false, the three fields keep their text and the panel is
        // not refreshed.
        if (GPSInterface.TheReceivers.GetCurrentPosition(ref posData))
        {
            // Latitude
            m_txtLatitude.ValueText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.LATITUDE).ToString(posData.dLat, true, true);

            // Longitude
            m_txtLongitude.ValueText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.LONGITUDE).ToString(posData.dLng, true, true);

            // Height
            m_txtHeight.ValueText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.HEIGHT).ToString(posData.dHt, true, true);

            // refresh
            RefreshPanelDisplay();
        }
    }
    #endregion
}
