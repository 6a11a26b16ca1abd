/*
 * Builds and runs a settings panel for the eBubble tilt sensor. OnCreatePanel creates the
 * controls, fills each one from the values in WorkflowArgs.eBubbleSettingsArgs and then attaches
 * the change handlers. Each handler writes its value straight back into those args. A
 * response-time change must first be accepted by the connected receiver, while sensitivity, tilt
 * tolerance and the warning checkbox are stored directly. A three-second timer keeps the
 * calibration-expiry text current; calibration pauses it, and OnDestroyPanel stops it and releases
 * the tilt passthrough.
 */
using System;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Converter;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using System.Windows.Forms;
using DRIVER_GPS = Brimeto.TELMELIX.Driver.GPS.GPSInterface;
using WorkflowArgs = Brimeto.TELMELIX.Framework.WorkflowArgs;

/// <summary>
/// Panel task that shows the tilt bubble and edits the eBubble response time, sensitivity and
/// tilt-tolerance settings.
/// </summary>
class EBubbleSettingsPanel : WorkflowPanelTask
{

    /* Panel/task controls */
    private IGCComboBoxControl m_responseTime;
    private IGCComboBoxControl m_sensitivity;
    private IGCButtonGroupControl m_calibrateButtonGroupControl;
    private IGCTiltBubbleControl m_tiltBubbleImage;
    private IGCEditableTextControl m_tiltTolerance;
    private IGCStaticTextControl m_calibrationTime;
    private IGCCheckBoxGroupControl m_enableTiltToleranceCheckBox;

    /* Ref to a wrapper class around the Tilt State and the UI TiltBubbleDrawer. */
    private GnssTiltUIPassthrough m_gnssTilt;

    /// <summary>
    /// Set by OnToleranceTextChanged to record whether the last typed tolerance was accepted into
    /// the settings.
    /// </summary>
    private bool m_toleranceInRange;

    /* Response time index restored when the receiver rejects a change. */
    private int m_savedResponseIndex = 1;

    /* Updates the calibration time each time it runs. */
    private System.Windows.Forms.Timer m_timer = new System.Windows.Forms.Timer();

    /**
     * All public.
     */
    public EBubbleSettingsPanel(IWorkflowArgs iWArgs)
      : base(iWArgs)
    { }

    public override NLSmartString TaskName
    { get { return SCS900Strings.Menu_eBubbleSettings; } }

    #region WorkflowTask override funcs
    /// <summary>
    /// Combo items are added before the Init helpers select an index, because the helpers select by
    /// position. Handlers are attached only after the initial selection, so filling the controls
    /// does not run OnResponseChanged or OnSensitivityChanged and send anything to the receiver.
    /// </summary>
    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        m_responseTime = UIFactory.CreateComboBoxControl();
        m_responseTime.AddItem(SCS900Strings.Item_eBubbleResponse_Slow);
        m_responseTime.AddItem(SCS900Strings.Item_eBubbleResponse_Medium);
        m_responseTime.AddItem(SCS900Strings.Item_eBubbleResponse_Fast);
        m_responseTime.LabelText = SCS900Strings.Lbl_eBubbleResponse;
        m_responseTime.WidthType = UIControlWidthType.USE_MINIMUM_WIDTH;

        InitResponseTime();
        m_responseTime.OnSelectedItemChanged += new EventHandler(OnResponseChanged);
        panel.AddControl(m_responseTime);

        m_sensitivity = UIFactory.CreateComboBoxControl();
        m_sensitivity.AddItem(SCS900Strings.Item_eBubbleSensitivity_Low);
        m_sensitivity.AddItem(SCS900Strings.Item_eBubbleSensitivity_Medium);
        m_sensitivity.AddItem(SCS900Strings.Item_eBubbleSensitivity_High);
        m_sensitivity.LabelText = SCS900Strings.Lbl_eBubbleSensitivity;
        m_sensitivity.WidthType = UIControlWidthType.USE_MINIMUM_WIDTH;

        InitSensitivity();
        m_sensitivity.OnSelectedItemChanged += new EventHandler(OnSensitivityChanged);
        panel.AddControl(m_sensitivity);

        m_tiltTolerance = UIFactory.CreateEditableTextControl(true);
        m_tiltTolerance.LabelText = SCS900Strings.Lbl_TiltTolerance;
        m_tiltTolerance.ValueWidthType = UIControlWidthType.USE_MINIMUM_WIDTH;
        // Starts from the stored tolerance shown with its unit. Later edits are reformatted by
        // OnToleranceEdited.
        m_tiltTolerance.ValueText = WorkflowArgs.eBubbleSettingsArgs.eBubbleTiltTolerance.ValueWithUnit;
        panel.AddControl(m_tiltTolerance);
        m_tiltTolerance.TextChanged += OnToleranceTextChanged;
        m_tiltTolerance.ValueEdited += OnToleranceEdited;

        m_enableTiltToleranceCheckBox = UIFactory.CreateCheckBoxGroupControl();
        m_enableTiltToleranceCheckBox.AddCheckBox(SCS900Strings.Lbl_EnableTiltWarningMsg);
        // The group holds a single checkbox, so index 0 is the tilt-warning option.
        m_enableTiltToleranceCheckBox.SetChecked(0,
            WorkflowArgs.eBubbleSettingsArgs.EnableTiltToleranceWarning.BoolValue);
        panel.AddControl(m_enableTiltToleranceCheckBox);
        m_enableTiltToleranceCheckBox.ItemClick += OnTiltWarningItemClick;

        m_calibrationTime = UIFactory.CreateStaticTextControl();
        m_calibrationTime.HasBorder = false;
        m_calibrationTime.AutoWidth = 100;
        // Fills the expiry text once now, so it is not empty during the first three seconds before
        // the timer's first tick.
        SetCalibrationTime(false);
        panel.AddControl(m_calibrationTime);

        m_calibrateButtonGroupControl = UIFactory.CreateButtonGroupControl();
        m_calibrateButtonGroupControl.AddButton(SCS900Strings.Btn_CalibrateTiltSensor, new EventHandler(OnCalibrateTiltSensors));

        m_tiltBubbleImage = UIFactory.CreateTiltEbubbleControl();
        IGCCompoundControl bubbleAndCalibrate = UIFactory.CreateCompoundControl();
        bubbleAndCalibrate.AddLeftControl(m_tiltBubbleImage);
        bubbleAndCalibrate.AddRightControl(m_calibrateButtonGroupControl);
        panel.AddControl(bubbleAndCalibrate);
        // Links the receiver's tilt state to this panel's bubble drawer. OnDestroyPanel disposes
        // it when the panel closes.
        m_gnssTilt = new GnssTiltUIPassthrough(DRIVER_GPS.TheReceivers.TiltState, m_tiltBubbleImage.TiltBubbleDrawer);

        m_timer.Tick += CalibrationTimeUpdate;
        m_timer.Interval = 3000; // 3 Secs. Calibration expiration time is accurate within seconds, but we don't need that level of accuracy on the screen. Use less CPU.
        m_timer.Enabled = true;

        return true;
    }

    private void CalibrationTimeUpdate(System.Object sender, EventArgs e)
    {
        SetCalibrationTime(false);
    }

    /// <summary>
    /// Always asks the receiver for its status first. When showUnavailable is true, that status is
    /// replaced by the 'unavailable' text before the label is formatted.
    /// </summary>
    private void SetCalibrationTime(bool showUnavailable)
    {
        NLSmartString calibrationTime = GetEbubbleCalibrationStatus();
        if (showUnavailable)
        {
            calibrationTime = GnssSensorTiltState.CalibrationStatusUnavailable;
        }
        m_calibrationTime.StaticText = SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_CalibrationExpiresIn,
            calibrationTime);

    }

    private NLSmartString GetEbubbleCalibrationStatus()
    {
        return DRIVER_GPS.TheReceivers.TiltState.GetEbubbleCalibrationStatusText();
    }

    /// <summary>
    /// Stops the timer and removes its handler before disposing the passthrough. The null check and
    /// the reset to null let this run more than once without disposing twice.
    /// </summary>
    protected override void OnDestroyPanel()
    {
        m_timer.Enabled = false;
        m_timer.Tick -= CalibrationTimeUpdate;
        if (m_gnssTilt != null)
        {
            m_gnssTilt.Dispose();
            m_gnssTilt = null;
        }
        base.OnDestroyPanel();
    }

    #endregion

    /// <summary>
    /// Checks the connection first and the satellite count second, so only one message appears and
    /// the workflow starts only when both checks pass.
    /// </summary>
    private void CalibrateTiltSensors()
    {
        if (DRIVER_GPS.TheReceivers.IsConnectedToReceiver() == false)
        {
            ShowMessageBox(SCS900Strings.Err_RoverConnectionRequired,
                MessageBoxType.OK);
        }
        else if (DRIVER_GPS.TheReceivers.HasEnoughSattiltes() == false)
        {
            ShowMessageBox(SCS900Strings.Msg_NotEnoughSVs,
                MessageBoxType.OK);
        }
        else
        {
            // The timer is paused so a tick cannot replace the 'unavailable' text while
            // calibration runs. Once it is enabled again, the next tick shows the new expiry.
            m_timer.Enabled = false;

            // Now show the countdown to being okay
            SetCalibrationTime(true);

            IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow
              (WORKFLOW_TYPE.CALIBRATE_TILT_SENSORS);
            ExecuteWorkflow(workflow);
            // Zero out the bubble display.
            m_tiltBubbleImage.TiltBubbleDrawer.SetTilt(null, null);

            m_timer.Enabled = true;
        }
    }

    /// <summary>
    /// The clicked index is ignored; the stored flag always copies the state of box 0.
    /// </summary>
    protected void OnTiltWarningItemClick(int index)
    {
        SetBoolParamValue(WorkflowArgs.eBubbleSettingsArgs.EnableTiltToleranceWarning,
            m_enableTiltToleranceCheckBox.IsChecked(0));
    }

    /// <summary>
    /// If no receiver is connected, InitResponseTime puts the selection back to the stored value
    /// and nothing is sent. Otherwise the new depth is stored only if the receiver accepts it or
    /// IsFakeChinstrap is set. If it is rejected, the selection returns to the index last set by
    /// InitResponseTime.
    /// </summary>
    protected void OnResponseChanged(object sender, EventArgs e)
    {
        int smoothingDepth;

        /* Check to see if connected */
        if (DRIVER_GPS.TheReceivers.IsConnectedToReceiver() == false)
        {
            InitResponseTime();
            ShowMessageBox(SCS900Strings.Err_RoverConnectionRequired,
                MessageBoxType.OK);
        }
        else
        {
            // Maps the list position to a smoothing depth. For example, choosing Fast (index 2)
            // sends 22, and any index other than 0 or 2 is treated as Medium and sends 44.
            switch (m_responseTime.SelectedIndex)
            {
                case 0:
                    smoothingDepth = 88; // Slow Response
                    break;
                case 2:
                    smoothingDepth = 22; // Fast Response
                    break;
                default:
                case 1:
                    smoothingDepth = 44; // Medium Response
                    break;
            }

            if (DRIVER_GPS.TheReceivers.SendEbubbleSmoothingDepth(smoothingDepth)
                || DRIVER_GPS.TheReceivers.IsFakeChinstrap)
            {
                // Update workflowArgs on success.
                SetIntParamValue(WorkflowArgs.eBubbleSettingsArgs.eBubbleResponse, smoothingDepth);
            }
            else
            {
                m_responseTime.SelectedIndex = m_savedResponseIndex;
            }
        }
    }

    /// <summary>
    /// Not checked against the receiver. Index 0 stores 130, index 2 stores 8, and any other index
    /// stores 40, which is the reverse of the mapping in InitSensitivity.
    /// </summary>
    protected void OnSensitivityChanged(object sender, EventArgs e)
    {
        int sensitivityValue;

        switch (m_sensitivity.SelectedIndex)
        {
            case 0:
                sensitivityValue = 130; // Low Sensitivity
                break;
            case 2:
                sensitivityValue = 8; // High Sensitivity
                break;
            default:
            case 1:
                sensitivityValue = 40; // Medium Sensitivity
                break;
        }

        SetIntParamValue(WorkflowArgs.eBubbleSettingsArgs.eBubbleSensitivity, sensitivityValue);
    }

    /// <summary>
    /// Runs on every text change. Empty text keeps 0.0 and is accepted. Text that fails to parse
    /// becomes -999 so it fails the range test, except a lone '.' or ',', which counts as 0.0 so
    /// the user can keep typing a fraction.
    /// </summary>
    protected void OnToleranceTextChanged(object sender, EventArgs e)
    {
        double newTolerance = 0.0;
        string input = "";
        try
        {
            input = m_tiltTolerance.ValueText.ToString();
            if (input.Length > 0)
            {
                newTolerance = WorkflowArgs.eBubbleSettingsArgs.formatterTolerance.FromString(input);
            }
        }
        catch
        {
            //  Force it out of the normal range and to an error state on invalid entry.
            newTolerance = -999.0;

            // A lone decimal separator is the start of a value, not an error.
            if (input.Length == 1 && (input[0] == '.' || input[0] == ','))
            {
                newTolerance = 0.0;
            }
        }

        // Check the tolerance range w/o throwing an exception.
        m_toleranceInRange = (newTolerance >= 0.0 && newTolerance <= 1.0);

        // Second chance for values just above 1. For example, if 1.0004 formats to three decimals
        // as the same text as 1.0, it is accepted.
        if (m_toleranceInRange == false)
        {
            NLSmartString formattedTolerance = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.BriefType).ToString(newTolerance, false, true, 3);
            NLSmartString formattedOne = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.BriefType).ToString(1.0, false, true, 3);
            m_toleranceInRange = formattedTolerance.Equals(formattedOne);
        }

        if (m_toleranceInRange)
        {
            // The parsed value is stored as typed, not clamped, so a value accepted by the
            // formatting check above can be slightly over 1.
            SetDoubleParamValue(WorkflowArgs.eBubbleSettingsArgs.eBubbleTiltTolerance, newTolerance);
        }
        else
        {
            // Because this runs on each keystroke, every keystroke that leaves the text out of
            // range shows this message.
            ShowMessageBox(formatRangeErr(), MessageBoxType.OK);
        }
    }

    /// <summary>
    /// After an edit, replaces the text with the stored tolerance at three decimals. A rejected
    /// entry therefore shows the last accepted value again.
    /// </summary>
    private void OnToleranceEdited(object sender, EventArgs e)
    {
        m_tiltTolerance.ValueText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.BriefType).ToString(
            WorkflowArgs.eBubbleSettingsArgs.eBubbleTiltTolerance.DoubleValue, false, true, 3);
    }

    #region UI Helpers
    /// <summary>
    /// The bounds 0 and 1 are formatted the same way as the value check, so the message matches
    /// what the user sees.
    /// </summary>
    private NLSmartString formatRangeErr()
    {
        return SCS900Strings.Err_ValueOutsideMinMaxRangeFormat(
            Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.BriefType).ToString(0.0, false, true, 3),
            Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.BriefType).ToString(1.0, false, true, 3));
    }
    #endregion
#region Error Checking
    /// <summary>
    /// Always passes, because tolerance checks happen as the text changes and the combo boxes can
    /// only hold listed values.
    /// </summary>
    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = NLSmartString.Empty;
        return true;
    }
#endregion

#region helper functions
    /// <summary>
    /// Reverse of the mapping in OnResponseChanged: 22 selects index 2, 88 selects index 0, and any
    /// other stored depth, including 44, selects Medium. It also resets the index that a rejected
    /// change returns to.
    /// </summary>
    private void InitResponseTime()
    {
        m_savedResponseIndex = 1;
        switch (WorkflowArgs.eBubbleSettingsArgs.eBubbleResponse.IntValue)
        {
            case 22:
                m_savedResponseIndex = 2;
                break;
            case 88:
                m_savedResponseIndex = 0;
                break;
        }

        m_responseTime.SelectedIndex = m_savedResponseIndex;
    }

    /// <summary>
    /// A stored value of 130 selects Low and 8 selects High; any other value shows Medium.
    /// </summary>
    private void InitSensitivity()
    {
        switch (WorkflowArgs.eBubbleSettingsArgs.eBubbleSensitivity.IntValue)
        {
            case 130:
                m_sensitivity.SelectedIndex = 0;
                break;
            case 8:
                m_sensitivity.SelectedIndex = 2;
                break;
            default:
                m_sensitivity.SelectedIndex = 1;
                break;
        }
    }
    #endregion

    /// <summary>
    /// Nothing else needs saving here, because each handler has already written its value into the
    /// workflow args.
    /// </summary>
    protected override bool OnAction()
    {
        return true;
    }

    /// <summary>
    /// Button callback that calls CalibrateTiltSensors, which runs the connection and satellite
    /// checks.
    /// </summary>
    private void OnCalibrateTiltSensors(object sender, EventArgs e)
    {
        CalibrateTiltSensors();
    }
} // EBubbleSettingsPanel
