/*
 * Builds a one-field panel for the base name and writes the entered name back to the
 * LastBasePointName argument when the panel is validated. The starting value depends on the
 * power-on flag and on the stored base settings. When the base location is read from the receiver
 * and the correction method equals a fixed constant, the field is locked and filled from the
 * connected receiver's serial number. OnAction does nothing, so the name is stored only by a
 * successful validation.
 */
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Converter;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using static Brimeto.TELMELIX.Driver.GPS.GpsAPIWrapper;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using WorkflowArgs = Brimeto.TELMELIX.Framework.WorkflowArgs;

class BaseNameTask : WorkflowPanelTask
{
    #region Member
    /// <summary>
    /// Created in OnCreatePanel and read in OnValidateData, so the panel must be created before it
    /// is validated.
    /// </summary>
    IGCEditableTextControl m_txtBaseName = null;

    /// <summary>
    /// Compared with the integer value of LastBaseCorrectionMethod. Together with
    /// READ_FROM_RECEIVER, it selects the locked name taken from the receiver.
    /// </summary>
    private const int CORRECTION_METHOD_RECEIVER_BASE = 8;
    #endregion

    public override NLSmartString TaskName
    {
        get
        {
            return SCS900Strings.Workflow_BaseInformation;
        }
    }

    #region Constructor
    public BaseNameTask(IWorkflowArgs args)
        : base(args)
    {
    }
    #endregion

    #region Member functions

    /// <summary>
    /// Returns the last four characters of the receiver serial number, e.g. "ABC12345" gives
    /// "2345". If no receiver is connected, or the serial has fewer than four characters, it
    /// returns the stored LastBasePointName instead.
    /// </summary>
    private NLSmartString GetReceiverSerialNumber()
    {
        if (GPSInterface.TheReceivers.IsReceiverConnected())
        {
            RTK_RECEIVERINFO recvInfo = new RTK_RECEIVERINFO();

            GPSInterface.TheReceivers.GetReceiverInfo(ref recvInfo);
        
            string serialNumber = recvInfo.strSerialNumber;
            
            // Keeps Substring from getting a negative start index; a serial of exactly four
            // characters is returned whole.
            if (serialNumber.Length >= 4)
            { 
                return NLSmartString.FromFixedText(serialNumber.Substring(serialNumber.Length - 4, 4));
            }
        }

        return WorkflowArgs.ConnectGPSArgs.LastBasePointName.Value;
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        // The unboxing cast needs POWER_ON_BEGIN to hold a bool.
        bool bPowerOnBegin = (bool)base.Args.GetData(ParamNameConstants.POWER_ON_BEGIN);
        m_txtBaseName = UIFactory.CreateEditableTextControl();

        m_txtBaseName.LabelText = SCS900Strings.Lbl_BaseName;
        m_txtBaseName.ValueWidthType = UIControlWidthType.Narrow;

        if (bPowerOnBegin)
        {
            // At power-on the name comes from LastMoveBasePointName, not LastBasePointName, and
            // the field stays editable.
            m_txtBaseName.ValueText = WorkflowArgs.ConnectGPSArgs.LastMoveBasePointName.Value;
        }
        else
        {
            if (WorkflowArgs.ConnectGPSArgs.LastBaseLocationOption.IntValue == (int)RefPositionCalcMethodEnum.READ_FROM_RECEIVER &&
                WorkflowArgs.ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == CORRECTION_METHOD_RECEIVER_BASE)
            {
                // Disabled so the receiver-derived name can't be edited; validation still stores
                // it as the base name.
                m_txtBaseName.Enabled = false;
                m_txtBaseName.ValueText = GetReceiverSerialNumber();
            }
            else
            {
                m_txtBaseName.ValueText = WorkflowArgs.ConnectGPSArgs.LastBasePointName.Value;
            }
        }

        panel.AddControl(m_txtBaseName);

        return true;
    }

    protected override bool OnValidateData(out Brimeto.Notelib.NLSmartString errorMsg)
    {
        errorMsg = null;

        // Only empty text is rejected; any non-empty name is accepted.
        if (m_txtBaseName.ValueText.IsEmpty())
        {
            // Issue error if the base name was empty.
            errorMsg = SCS900Strings.Err_NotAValidValue;
            return false;
        }

        // Keep the change
        SetParamValue(WorkflowArgs.ConnectGPSArgs.LastBasePointName, m_txtBaseName.ValueText);

        return true;
    }

    protected override bool OnAction()
    {
        // No action here, all parameter handled in Validation

        return true;
    }
    #endregion


 
}
