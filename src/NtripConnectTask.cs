/*
 * Two workflow panel tasks collect login data for a device: organization and password, shown next
 * to a device ID. In both, OnCreatePanel builds the fields pre-filled from the stored args, and
 * OnValidateData rejects empty input. On success it sets a has-info flag and writes organization
 * and password into TccArgs through a quick modifier. NtripConnectTask also registers an
 * asynchronous post command. That command builds NTRIP settings from TccArgs and the last device
 * ID, then asks the receivers for the VRS source table. BaseLoginTask additionally writes the base
 * device ID field back into ConnectGPSArgs.
 */
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Driver.GPS;
using static Brimeto.TELMELIX.Driver.GPS.GpsAPIWrapper;

/// <summary>
/// login data 
/// </summary>
class NtripConnectTask : WorkflowPanelTask
{
    /// <summary>
    /// OnValidateData reads these controls without null checks, so it relies on OnCreatePanel
    /// having created them first.
    /// </summary>
    private IGCEditableTextControl _orgText;
    private IGCEditableTextControl _passwdText;
    private IGCStaticTextControl _deviceIdLabel;
    private IGCStaticTextControl _deviceIdText;

    public override NLSmartString TaskName
    {
        get
        {
            // The title shows the last device ID when one is valid, otherwise the generic login
            // title.
            if (ConnectGPSArgs.LastDeviceId.IsValid)
            {
                return SCS900Strings.ValueLabelWithValueFormat(
                    SCS900Strings.Lbl_DeviceId, ConnectGPSArgs.LastDeviceId.Value);
            }
            else
            {
                return SCS900Strings.Task_TCCLoginInfo;
            }
        }
    }

    public NtripConnectTask(IWorkflowArgs args)
        : base(args)
    {
        // The post command connects using the organization and password kept in TccArgs, which
        // OnValidateData writes.
        SetPostCommand(new VrsConnectCommand(this));
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        // Show device ID
        _deviceIdLabel = UIFactory.CreateStaticTextControl();
        _deviceIdLabel.StaticTextLabel = SCS900Strings.Lbl_DeviceId;
        _deviceIdLabel.AutoWidth = 40;

        _deviceIdText = UIFactory.CreateStaticTextControl();
        // The device ID is shown as static text only and is never written back, unlike in
        // BaseLoginTask.
        _deviceIdText.StaticText = ConnectGPSArgs.LastDeviceId.Value;
        _deviceIdText.AutoWidth = 60;

        panel.AddControl(_deviceIdLabel);
        panel.AddControl(_deviceIdText);

        // organization
        _orgText = UIFactory.CreateEditableTextControl();
        _orgText.LabelText = SCS900Strings.Lbl_TccOrganization;
        // Pre-filling from TccArgs offers the previously saved organization again.
        _orgText.ValueText = TccArgs.Org.Value;
        _orgText.ValueWidthType = UIControlWidthType.FillRemain;

        panel.AddControl(_orgText);

        // password
        _passwdText = UIFactory.CreateEditableTextControl();
        _passwdText.LabelText = SCS900Strings.Lbl_Password;
        _passwdText.ValueText = TccArgs.Password.Value;
        _passwdText.UsePasswordMask = true;
        _passwdText.ValueWidthType = UIControlWidthType.FillRemain;

        panel.AddControl(_passwdText);

        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;

        // Both fields must be non-empty; when either is empty, nothing is written to the args.
        if (_orgText.ValueText.IsEmpty() ||
            _passwdText.ValueText.IsEmpty())
        {
            errorMsg = SCS900Strings.Err_NotAValidValue;
            return false;
        }

        // The flag is set only after both fields pass the check.
        SetParamBoolValue(ConnectGPSArgs.HasDeviceInfo, true);

        WorkflowArgsQuickModifier quickMod;

        // The quick modifier writes the entered values into the shared TccArgs, where the post
        // command and later panels read them.
        quickMod = WorkflowManager.Instance.CreateWorkflowArgsQuickModifier(typeof(TccArgs));
        quickMod.SetValue(TccArgs.Org, _orgText.ValueText);
        quickMod.SetValue(TccArgs.Password, _passwdText.ValueText);

        return true;
    }

    protected override bool OnAction()
    {
        // No work is done here; the connection attempt is made by the post command.
        return true;
    }
    
    /// <summary>
    /// An asynchronous workflow command 
    /// </summary>
    private class VrsConnectCommand : AsynchronousCommand
    {
        /// <summary>
        /// The wait can be cancelled; OnCancel does no cleanup and simply reports success.
        /// </summary>
        public override bool IsCancelEnabled
        {
            get
            {
                return true;
            }
        }

        public VrsConnectCommand(WorkflowPanelTask Task)
            : base(Task)
        {
        }

        protected override bool OnStart()
        {
            // The wait message is set before OnExecute runs the blocking request.
            UpdateWaitMessageBox(SCS900Strings.Wait_Connecting);

            return true;
        }


        protected override bool OnExecute()
        {
            RTK_NTRIPSETTINGS ntripParam = new RTK_NTRIPSETTINGS();
            // The server name is the organization text followed by the string returned by
            // StringDecryptor.Decrypt. The port is fixed, the user name is the last device ID, and
            // the password comes from TccArgs.
            ntripParam.sServerName = TccArgs.Org.Value + StringDecryptor.Decrypt("", 63527);
            ntripParam.iPort = 2101;
            ntripParam.sUserName = ConnectGPSArgs.LastDeviceId.StringValue;
            ntripParam.sPassword = TccArgs.Password.StringValue;
            // The call fills this list with stream entries, but success is decided only by the
            // boolean it returns.
            List<RTK_STREAMINFO> VRSList = new List<RTK_STREAMINFO>();
            if( !GPSInterface.TheReceivers.GetVrsSourceTable(ref ntripParam, ref VRSList, true) )
            {
                return false;
            }

            return true;
        }

        protected override bool OnFinish()
        {
            // On failure the user sees the bases-list error and false is returned; otherwise the
            // command finishes normally.
            if (!IsSuccess)
            {
                ShowErrorMessage(SCS900Strings.Err_FailedGettingIBSSBasesList);

                return false;
            }

            return true;
        }

        protected override bool OnCancel()
        {
            return true;
        }
    }
}

class BaseLoginTask : WorkflowPanelTask
{
    private IGCEditableTextControl _deviceIdtext;
    private IGCEditableTextControl _orgText;
    private IGCEditableTextControl _passwdText;

    public override NLSmartString TaskName
    {
        get
        {
            if (ConnectGPSArgs.LastDeviceId.IsValid)
            {
                // The title is chosen by LastDeviceId validity but displays LastBaseDeviceId.
                return SCS900Strings.ValueLabelWithValueFormat(
                    SCS900Strings.Lbl_DeviceId, ConnectGPSArgs.LastBaseDeviceId.Value);
            }
            else
            {
                return SCS900Strings.Task_TCCLoginInfo;
            }
        }
    }

    public BaseLoginTask(IWorkflowArgs args)
        : base(args)
    {
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {

        _deviceIdtext = UIFactory.CreateEditableTextControl();
        _deviceIdtext.LabelText = SCS900Strings.Lbl_DeviceId;
        _deviceIdtext.ValueText = ConnectGPSArgs.LastBaseDeviceId.Value;
        _deviceIdtext.ValueWidthType = UIControlWidthType.FillRemain;

        panel.AddControl(_deviceIdtext);

        _orgText = UIFactory.CreateEditableTextControl();
        _orgText.LabelText = SCS900Strings.Lbl_TccOrganization;
        _orgText.ValueText = TccArgs.Org.Value;
        _orgText.ValueWidthType = UIControlWidthType.FillRemain;

        panel.AddControl(_orgText);

        _passwdText = UIFactory.CreateEditableTextControl();
        _passwdText.LabelText = SCS900Strings.Lbl_Password;
        _passwdText.ValueText = TccArgs.Password.Value;
        _passwdText.UsePasswordMask = true;
        _passwdText.ValueWidthType = UIControlWidthType.FillRemain;

        panel.AddControl(_passwdText);


        // The device ID field is disabled after it is added, so users cannot edit it. It is still
        // checked for emptiness and written back on validation.
        _deviceIdtext.Enabled = false;
        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;
        // All three fields must be non-empty, so an empty stored base device ID blocks validation,
        // because the disabled field cannot be filled in.
        if (_deviceIdtext.ValueText.IsEmpty() ||
            _orgText.ValueText.IsEmpty() ||
            _passwdText.ValueText.IsEmpty())
        {
            errorMsg = SCS900Strings.Err_NotAValidValue;
            return false;
        }
        // The base device ID is stored before the flag is set, so anything that sees
        // HasBaseDeviceInfo finds the ID already in place.
        SetParamValue(ConnectGPSArgs.LastBaseDeviceId, _deviceIdtext.ValueText);

        SetParamBoolValue(ConnectGPSArgs.HasBaseDeviceInfo, true);

        WorkflowArgsQuickModifier quickMod;

        quickMod = WorkflowManager.Instance.CreateWorkflowArgsQuickModifier(typeof(TccArgs));
        quickMod.SetValue(TccArgs.Org, _orgText.ValueText);

        quickMod.SetValue(TccArgs.Password, _passwdText.ValueText);


        return true;
    }

    protected override bool OnAction()
    {
        return true;
    }
}
