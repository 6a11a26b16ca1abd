/*
 * Collects the VRS server address, port, user name and password in a workflow panel, pre-filled
 * from the last values stored in the workflow's GPS connection arguments. Validation writes the
 * edited values back into those arguments. The action step then marks the server as confirmed,
 * records whether a direct stream is used, and clears the stored correction stream when it is not.
 * The constructor registers a post command built from the task itself. The public predicates
 * combine the stored direct-stream, antenna and receiver flags for other code to query.
 */
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Resources;
using WorkflowArgs = Brimeto.TELMELIX.Framework.WorkflowArgs;

class VrsConnectionTask : WorkflowPanelTask
{
    IGCEditableTextControl serverAddressControl;
    IGCEditableTextControl portControl;
    IGCEditableTextControl userNameControl;
    IGCEditableTextControl passwordControl;
	/// <summary>
	/// Defaults to false and is read only in OnAction, so unless it is set before then, the
	/// direct-stream flag is stored as false and the correction stream is cleared.
	/// </summary>
	public bool useDirectStream;

    public override NLSmartString TaskName {
        get {
            // Once a server address is stored, the title shows the address label with that address
            // instead of the generic settings title.
            if (WorkflowArgs.ConnectGPSArgs.LastServerAddress.IsValid) {
                return SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_InternetServerAddress, WorkflowArgs.ConnectGPSArgs.LastServerAddress.Value);
            } else {
				return SCS900Strings.Task_VRSConnectionSettings;
            }
        }
    }

    public VrsConnectionTask(IWorkflowArgs args): base(args)
    {
        SetPostCommand(new VrsConnectCommand(this));
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory) {
		serverAddressControl = UIFactory.CreateEditableTextControl(true);
        serverAddressControl.ValueWidthType = UIControlWidthType.property;
        panel.AddControl(serverAddressControl);
        serverAddressControl.LabelText = SCS900Strings.Lbl_InternetServerAddress;
        // Each control starts from the last stored value, so reopening the panel shows what was
        // entered before.
        serverAddressControl.ValueText = WorkflowArgs.ConnectGPSArgs.LastServerAddress.Value;

        portControl = UIFactory.CreateEditableTextControl(true);
        portControl.ValueWidthType = UIControlWidthType.property;
        panel.AddControl(portControl);
        portControl.LabelText = SCS900Strings.Lbl_InternetPort;
        portControl.ValueText = WorkflowArgs.ConnectGPSArgs.LastPortNumber.Value;

        userNameControl = UIFactory.CreateEditableTextControl();
        userNameControl.ValueWidthType = UIControlWidthType.property;
        panel.AddControl(userNameControl);
        userNameControl.LabelText = SCS900Strings.Lbl_InternetServerUserName;
        userNameControl.ValueText = WorkflowArgs.ConnectGPSArgs.LastServerUsername.Value;

        passwordControl = UIFactory.CreateEditableTextControl();
        passwordControl.ValueWidthType = UIControlWidthType.property;
        panel.AddControl(passwordControl);
        passwordControl.LabelText = SCS900Strings.Lbl_InternetServerPassword;
        passwordControl.UsePasswordMask = true;
        passwordControl.ValueText = WorkflowArgs.ConnectGPSArgs.LastServerPassword.Value;

        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg) {
        errorMsg = null;
        // Only the server address is required; an empty port, user name or password passes and is
        // stored as is.
        if (serverAddressControl.ValueText.IsEmpty()) {
            errorMsg = SCS900Strings.Err_NotAValidValue;
            return false;
        }
        // Values are stored only after the address check passes, so a rejected entry leaves the
        // previous arguments unchanged.
        SetParamValue(WorkflowArgs.ConnectGPSArgs.LastPortNumber, portControl.ValueText);
        SetParamValue(WorkflowArgs.ConnectGPSArgs.LastServerAddress, serverAddressControl.ValueText);
        SetParamValue(WorkflowArgs.ConnectGPSArgs.LastServerUsername, userNameControl.ValueText);
        SetParamValue(WorkflowArgs.ConnectGPSArgs.LastServerPassword, passwordControl.ValueText);
		return true;
    }
	
    protected override bool OnAction() {
        // The confirmed flag is only written when it is not already set, and this task never sets
        // it back to false.
        if (!WorkflowArgs.ConnectGPSArgs.LastServerIsConfirmed.BoolValue) {
            SetParamBoolValue(WorkflowArgs.ConnectGPSArgs.LastServerIsConfirmed, true);
        }
        SetBoolParamValue(WorkflowArgs.ConnectGPSArgs.LastIsDirectConnectStream, useDirectStream);
        // For a non-direct connection the stored correction stream is reset to empty, so a
        // previously chosen stream is not carried over.
        if (!useDirectStream) {
            SetParamValue(WorkflowArgs.ConnectGPSArgs.LastCorrectionStream, NLSmartString.Empty);
        }
		return true;
	}

    public bool IsDirectWithExternalAntenna() {
        return (WorkflowArgs.ConnectGPSArgs.LastIsDirectConnectStream.BoolValue && WorkflowArgs.ConnectGPSArgs.LastIsExternalAntenna.BoolValue);
    }

    public bool IsDirectWithInternalAntenna() {
        // Internal antenna means the external-antenna flag is false; with the direct-stream flag
        // false, this and IsDirectWithExternalAntenna both return false while IsNotDirectConnect
        // returns true.
        return (WorkflowArgs.ConnectGPSArgs.LastIsDirectConnectStream.BoolValue && (!WorkflowArgs.ConnectGPSArgs.LastIsExternalAntenna.BoolValue));
    }

    public bool IsDirectInternalSps985() {
        return ((IsDirectWithInternalAntenna()) && (IsSps985Receiver()));
    }

    public bool IsDirectInternalOtherReceiver() {
        return ((IsDirectWithInternalAntenna()) && (IsNeitherSps()));
    }

    public bool IsDirectInternalSps585() {
        return ((IsDirectWithInternalAntenna()) && (IsSps585Receiver()));
    }

    public bool IsNotDirectConnect() {
        return (!WorkflowArgs.ConnectGPSArgs.LastIsDirectConnectStream.BoolValue);
    }

    public bool IsSps985Receiver() {
        return WorkflowArgs.ConnectGPSArgs.LastReceiverIsSPS985();
    }

    public bool IsSps585Receiver() {
        return WorkflowArgs.ConnectGPSArgs.LastReceiverIsSPS585();
    }

    /// <summary>
    /// True when both receiver checks are false; IsDirectInternalOtherReceiver uses it as the
    /// remaining case beside the two named receivers.
    /// </summary>
    public bool IsNeitherSps() {
        return ((!IsSps985Receiver()) && (!IsSps585Receiver()));
    }

}
