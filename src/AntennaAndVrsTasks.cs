using System;
using System.Collections.Generic;
using Brimeto.TELMELIX.Driver.Instrument;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework.Converter;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using Brimeto.Notelib;

#region ConnectGpsAntennaPanelTask Class
/// <summary>
/// This Workflow is used to set GPS Antenna Type
/// </summary>
internal class ConnectGpsAntennaPanelTask : WorkflowPanelTask
{
    #region Private Members

    /// <summary>
    /// list of available atenna types
    /// </summary>
    private List<AntennaNameFormatter> m_antennaList = new List<AntennaNameFormatter>();
    /// <summary>
    /// GUI combo box for selecting atenna type
    /// </summary>
    protected IGCComboBoxControl antennaCombo = null;
    /// <summary>
    /// GUI button for requesting atenna resource extraction
    /// </summary>
    protected IGCBitmapButtonControl antennaButton = null;
    /// <summary>
    /// data-driven GUI provider
    /// </summary>
    protected IGCUIFactory uiFactory = null;

    #endregion

    public ConnectGpsAntennaPanelTask(IWorkflowArgs args)
        : base(args)
    {
        // The antennas the driver names, then those whose firmware OnValidateData checks, in the order of
        // their values: the combo index is the antenna type.
        for (SUPPORTEDANTENNAS antenna = SUPPORTEDANTENNAS.ANT_2700LGG; antenna <= SUPPORTEDANTENNAS.AT_ZEPHYR_XL2; antenna++)
        {
            m_antennaList.Add(new AntennaNameFormatter(antenna));
        }
    }

    /// <summary>
    /// Task name override
    /// </summary>
    public override NLSmartString TaskName
    {
        get
        {
            if (ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Rover)
            {
                NLSmartString antennaName = GPSInterface.TheReceivers.GetAntennaName((SUPPORTEDANTENNAS)ConnectGPSArgs.LastAntennaType.IntValue);

                return (ConnectGPSArgs.LastAntennaType.IsValid) ? SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_AntennaName, antennaName) : SCS900Strings.Lbl_SelectAntenna;
            }

            NLSmartString baseAntennaName = GPSInterface.TheReceivers.GetAntennaName((SUPPORTEDANTENNAS)ConnectGPSArgs.LastBaseAntennaType.IntValue);

            return (ConnectGPSArgs.LastBaseAntennaType.IsValid) ? SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_AntennaName, baseAntennaName) : SCS900Strings.Lbl_SelectAntenna;
        }
    }

    #region Panel Life Cycle Methods

    /// <summary>
    /// Panel Creation
    /// </summary>
    /// <param name="panel">the expandable panel</param>
    /// <param name="UIFactory">the UI construction factory</param>
    /// <returns>
    /// True, if panel created
    /// False, if panel creation not required
    /// </returns>
    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        uiFactory = UIFactory;

        antennaCombo = UIFactory.CreateComboBoxControl();
        antennaCombo.LabelText = SCS900Strings.Lbl_AntennaName;
        antennaCombo.WidthType = UIControlWidthType.Expand; //expand the combo to look like text

        //add the types
        foreach(AntennaNameFormatter info in m_antennaList)
        {
            antennaCombo.AddItem(info);
        }

        // default the selection
        if (ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Rover)
        {
            if (ConnectGPSArgs.LastAntennaType.IsValid)
            {
                antennaCombo.SelectedIndex = ConnectGPSArgs.LastAntennaType.IntValue;
            }
        }
        else
        {
            if (ConnectGPSArgs.LastBaseAntennaType.IsValid)
            {
                antennaCombo.SelectedIndex = ConnectGPSArgs.LastBaseAntennaType.IntValue;
            }
        }

        antennaCombo.OnSelectedItemChanged += new EventHandler(RefreshPanelEvent);
        
        panel.AddControl(antennaCombo);

        antennaCombo.AutoPopupInTask = true;

        antennaButton = UIFactory.CreateBitmapButtonControl(UIBitmapButton.NullGPS26x26, false);
        antennaButton.Click += new EventHandler(ExtractAntennaResources);
        antennaCombo.AddBitmapButton(antennaButton);

        return true;
    }

    /// <summary>
    /// Validate user input data
    /// </summary>
    /// <param name="errorMsg">out - the error message to return</param>
    /// <returns>
    /// True, if data validated
    /// If False the validation fails and the workflow is stopped
    /// </returns>
    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;

        if (antennaCombo.SelectedItem == null)
        {
            errorMsg = SCS900Strings.Err_SelectAnItem;
            return false;
        }

        AntennaNameFormatter antennaInfo = antennaCombo.SelectedItem as AntennaNameFormatter;

        SUPPORTEDANTENNAS antennaType = antennaInfo.Value;

        if ( antennaType == SUPPORTEDANTENNAS.AT_SURVEYPRO_L2)
        {
            if (!GPSInterface.TheReceivers.IsCurrentFirmwareGoodForAntenna(new Version("1.68")))
            {
                errorMsg = SCS900Strings.Err_FirmwareVersionRequiredFormat(NLFixedTextSmartString.ConvertFixedText("1.68"));
                return false;
            }
        }
        if ((antennaType == SUPPORTEDANTENNAS.AT_SIGMA_XL2) ||
            (antennaType == SUPPORTEDANTENNAS.AT_SIGMA_L2) ||
            (antennaType == SUPPORTEDANTENNAS.AT_ZEPHYR_XL2))
        {
            if (!GPSInterface.TheReceivers.IsCurrentFirmwareGoodForAntenna(new Version("1.69")))
            {
                errorMsg = SCS900Strings.Err_FirmwareVersionRequiredFormat(NLFixedTextSmartString.ConvertFixedText("1.69"));
                return false;
            }
        }
        if ((antennaType == SUPPORTEDANTENNAS.AT_SURVEYPRO_GEODETIC2) &&
            !GPSInterface.TheReceivers.IsCurrentFirmwareGoodForAntenna(new Version("2.03")))
        {
            errorMsg = SCS900Strings.Err_FirmwareVersionRequiredFormat(NLFixedTextSmartString.ConvertFixedText("2.03"));
            return false;
        }


        //store the selection...
        if (ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Rover)
        {
            SetIntParamValue(ConnectGPSArgs.LastAntennaType, (int)antennaInfo.Value);
        }
        else
        {
            SetIntParamValue(ConnectGPSArgs.LastBaseAntennaType, (int)antennaInfo.Value);
        }
        return true;
    }

    /// <summary>
    /// Main action
    /// </summary>
    /// <returns>True, if action succeed</returns>
    protected override bool OnAction()
    {
        if (ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Rover)
        {
            GPSInterface.TheReceivers.SetRoverAntennaType((SUPPORTEDANTENNAS)ConnectGPSArgs.LastAntennaType.IntValue);
        }
        else
        {
            GPSInterface.TheReceivers.SetBaseAntennaType((SUPPORTEDANTENNAS)ConnectGPSArgs.LastBaseAntennaType.IntValue);
        }

        return true;
    }

    /// <summary>
    /// Panel Destruction
    /// </summary>
    protected override void OnDestroyPanel()
    {
        antennaCombo.OnSelectedItemChanged -= new EventHandler(RefreshPanelEvent);
    }

    #endregion

    #region Event handlers

    /// <summary>
    /// request to refresh this workflow
    /// </summary>
    /// <param name="sender">the event source</param>
    /// <param name="e">the event arguments</param>
    void RefreshPanelEvent(object sender, EventArgs e)
    {
        RefreshPanelDisplay();
    }

    /// <summary>
    /// For all the antenna models, extract resource files from the GPS receiver.
    /// </summary>
    /// <param name="sender">Object</param>
    /// <param name="e">EventArgs</param>
    void ExtractAntennaResources(Object sender, EventArgs e)
    {

        //Request the generation of the resource file for each antenna,
        //and download them
        IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.EXTRACT_GPS_ANTENNA);
        ExecuteWorkflow(workflow);
    }
    #endregion
}
#endregion

#region AntennaHeightPanelTask Class
/// <summary>
/// This Workflow is used to set GPS Antenna Height
/// </summary>
internal class AntennaHeightPanelTask : WorkflowPanelTask
{
    #region Private Members

    /// <summary>
    /// The line control for antenna height
    /// </summary>
    private IGCEditableTextControl m_antHeight = null;

    #endregion

    /// <summary>
    /// Task name override
    /// </summary>
    public override NLSmartString TaskName
    {
        get
        {
            return ConnectGPSArgs.LastAntennaHeight.IsValid ? SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_AntennaHeight, ConnectGPSArgs.LastAntennaHeight.ValueWithUnit) : SCS900Strings.Lbl_EnterAntennaHeight;
        }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="args">the workflow args for this panel</param>
    public AntennaHeightPanelTask(IWorkflowArgs args) : base(args)
    {
        base.ShouldUpdateQuickAcceptState = false;
    }

    #region Panel Life Cycle Methods

    /// <summary>
    /// Panel Creation
    /// </summary>
    /// <param name="panel">the expandable panel</param>
    /// <param name="UIFactory">the UI construction factory</param>
    /// <returns>
    /// True, if panel created
    /// False, if panel creation not required
    /// </returns>
    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        m_antHeight = UIFactory.CreateEditableTextControl(true);
        m_antHeight.LabelText = SCS900Strings.Lbl_AntennaHeight;
        m_antHeight.ValueWidthType = UIControlWidthType.Expand; //expand the combo to look like text

        m_antHeight.ValueText = ConnectGPSArgs.LastAntennaHeight.ValueWithUnit;

        panel.AddControl(m_antHeight);

        return true;
    }

    /// <summary>
    /// Validate user input data
    /// </summary>
    /// <param name="errorMsg">out - the error message to return</param>
    /// <returns>
    /// True, if data validated
    /// If False the validation fails and the workflow is stopped
    /// </returns>
    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;

        IDoubleFormatter df = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DefaultMeasurementFormat);
        double antHeight = df.FromString(m_antHeight.ValueText.ToString());

        SetDoubleParamValue(ConnectGPSArgs.LastAntennaHeight, antHeight);
        
        return true;
    }

    /// <summary>
    /// Main action
    /// </summary>
    /// <returns>True, if action succeed</returns>
    protected override bool OnAction()
    {
        GPSInterface.TheReceivers.SetRoverAntennaHeight(ConnectGPSArgs.LastAntennaHeight.DoubleValue, MEASUREMODE.MEASURED_ARP);
        return true;
    }
    #endregion
}
#endregion

#region ConnectVRSCorrectionStream WORKFLOW CLASSES
#region VrsStreamCommand Class
internal class VrsStreamCommand : AsynchronousCommand
{
    private NLSmartString errorMessage = null;

    public override bool IsCancelEnabled
    {
        get
        {
            return true;
        }
    }
    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="task">the monitor which has executed this command</param>
    public VrsStreamCommand(WorkflowPanelTask task) : base(task)
    {

    }

    #endregion

    #region Overrides

    /// <summary>
    /// Start the command (UI thread)
    /// </summary>
    /// <returns>
    /// True, if successful
    /// </returns>
    protected override bool OnStart()
    {
        UpdateWaitMessageBox(SCS900Strings.Wait_ConnectToVrsStream);
        return true;
    }

    /// <summary>
    /// Execute the command (worker thread)
    /// </summary>
    /// <returns>
    /// True if the command is successful
    /// </returns>
    protected override bool OnExecute()
    {
        GpsAPIWrapper.RTK_NTRIPSETTINGS ntripsettings = new GpsAPIWrapper.RTK_NTRIPSETTINGS();

        GpsAPIWrapper.rtkConnectionError rtkError = GpsAPIWrapper.rtkConnectionError.rtkNoConnErr;

        ntripsettings.sServerName = ConnectGPSArgs.LastServerAddress.StringValue;
        ntripsettings.iPort = (UInt32)ConnectGPSArgs.LastPortNumber.IntValue;
        ntripsettings.sUserName = ConnectGPSArgs.LastServerUsername.StringValue;
        ntripsettings.sPassword = ConnectGPSArgs.LastServerPassword.StringValue;
        ntripsettings.sStream = ConnectGPSArgs.LastCorrectionStream.StringValue;

        if (ntripsettings.sStream.Length > 0)
        {
            if (!GPSInterface.TheReceivers.ConnectVRS(ref ntripsettings, ref rtkError))
            {
                if (rtkError != GpsAPIWrapper.rtkConnectionError.rtkNoConnErr)
                {
                    errorMessage = GPSInterface.TheReceivers.GetVRSErrorMessage(rtkError);
                    return false;
                }
                return (true);
            }
            else
            {
                return (true);
            }
        }
        else
        {
            //write error message
            errorMessage = SCS900Strings.Info_SpecifyDataStream;
            return (false);
        }
    }

    /// <summary>
    /// Finish the command (UI thread)
    /// </summary>
    /// <returns>
    /// True, if successful
    /// </returns>
    protected override bool OnFinish()
    {
        if (IsSuccess == false)
        {
            if (errorMessage != null)
            {
                ShowErrorMessage(errorMessage);
            }
        }

        return (true);
    }

    /// <summary>
    /// Cancel the command (UI thread)
    /// </summary>
    /// <returns>
    /// True, if successful
    /// </returns>
    protected override bool OnCancel()
    {
        return true;
    }

    #endregion
}
#endregion

#region VrsConnectCommand Class
/// <summary>
/// This Command is used to connect GPS
/// </summary>
internal class VrsConnectCommand : AsynchronousCommand
{
    private VrsConnectionTask connectWorkflow;
    private NLSmartString errorMessage = null;
    public override bool IsCancelEnabled
    {
        get
        {
            return true;
        }
    }
    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="monitor">the monitor which has executed this command</param>
    public VrsConnectCommand(VrsConnectionTask monitor)
        : base(monitor)
    {
        connectWorkflow = monitor;
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Start the command (UI thread)
    /// </summary>
    /// <returns>
    /// True, if successful
    /// </returns>
    protected override bool OnStart()
    {
        UpdateWaitMessageBox(SCS900Strings.Wait_Connecting);
        return true;
    }

    /// <summary>
    /// Execute the command (worker thread)
    /// </summary>
    /// <returns>
    /// True if the command is successful
    /// </returns>
    protected override bool OnExecute()
    {
        GpsAPIWrapper.RTK_NTRIPSETTINGS ntripsettings = new GpsAPIWrapper.RTK_NTRIPSETTINGS();

        GpsAPIWrapper.rtkConnectionError rtkError = GpsAPIWrapper.rtkConnectionError.rtkNoConnErr;

        ntripsettings.sServerName = ConnectGPSArgs.LastServerAddress.StringValue;
        ntripsettings.iPort = (UInt32)ConnectGPSArgs.LastPortNumber.IntValue;
        ntripsettings.sUserName = ConnectGPSArgs.LastServerUsername.StringValue;
        ntripsettings.sPassword = ConnectGPSArgs.LastServerPassword.StringValue;
        ntripsettings.sStream = "";

        if (!base.ShouldAllowQuickAccept)
        {
            if (GPSInterface.TheReceivers.ConnectVRS(ref ntripsettings, ref rtkError))
            {
                connectWorkflow.useDirectStream = true;
            }
            else
            {
                connectWorkflow.useDirectStream = false;
            }
        }
        else
        {
            connectWorkflow.useDirectStream = ConnectGPSArgs.LastIsDirectConnectStream.BoolValue;
        }
        return (true);
    }

    /// <summary>
    /// Finish the command (UI thread)
    /// </summary>
    /// <returns>
    /// True, if successful
    /// </returns>
    protected override bool OnFinish()
    {
        return (true);
    }

    /// <summary>
    /// Cancel the command (UI thread)
    /// </summary>
    /// <returns>
    /// True, if successful
    /// </returns>
    protected override bool OnCancel()
    {
        return true;
    }

    #endregion
}
#endregion
#endregion
