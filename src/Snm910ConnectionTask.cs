/*
 * Collects the APN, CID, user name and password for a connection through the SNM910 on a workflow
 * panel, then tries to connect in the background. The fields start from the values last saved in
 * ConnectGPSArgs. Validation rejects an empty APN and otherwise writes all four values back to
 * those parameters. The post command set in the constructor reads the same parameters into a
 * receiver settings structure and passes it to the receiver interface. A button opens a separate
 * APN selection workflow whose results refill three of the fields.
 */
using System;
using System.IO;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;

internal class Snm910ConnectionTask : WorkflowPanelTask
{
  private IGCEditableTextControl apnTextControl;
  private IGCEditableTextControl cidTextControl;
  private IGCEditableTextControl usernameTextControl;
  private IGCEditableTextControl passwordTextControl;
  private IGCButtonGroupControl apnDatabaseButtonGroup;

  public override NLSmartString TaskName
  {
    get
    {
      // Once an APN has been stored, the title shows the saved APN and CID; otherwise it shows a
      // fixed no-data text.
      if (ConnectGPSArgs.LastSNM910Apn.IsValid)
        return SCS900Strings.Task_SNM910_ExistingDataFormat(ConnectGPSArgs.LastSNM910Apn.Value, ConnectGPSArgs.LastSNM910Cid.Value);
      else
        return SCS900Strings.Task_SNM910_NoExistingData;
    }
  }

  public Snm910ConnectionTask(IWorkflowArgs workflowArgs)
    : base(workflowArgs)
  {
    // The command reads the saved parameters rather than the controls, so it sees only values that
    // OnValidateData has stored.
    this.SetPostCommand(new Snm910ConnectionTask.ConnectSnm910Command(this));
  }

  protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
  {
    this.apnTextControl = UIFactory.CreateEditableTextControl();
    this.apnTextControl.ValueWidthType = UIControlWidthType.Narrow;
    this.apnTextControl.LabelText = SCS900Strings.Lbl_SNM910_AccessPtName;
    this.apnTextControl.ValueText = ConnectGPSArgs.LastSNM910Apn.Value;
    panel.AddControl(this.apnTextControl);
    // Only the CID control is created with the true flag; OnExecute later reads this parameter
    // through IntValue.
    this.cidTextControl = UIFactory.CreateEditableTextControl(true);
    this.cidTextControl.ValueWidthType = UIControlWidthType.Narrow;
    this.cidTextControl.LabelText = SCS900Strings.Lbl_CID;
    this.cidTextControl.ValueText = ConnectGPSArgs.LastSNM910Cid.Value;
    panel.AddControl(this.cidTextControl);
    this.usernameTextControl = UIFactory.CreateEditableTextControl();
    this.usernameTextControl.ValueWidthType = UIControlWidthType.Narrow;
    this.usernameTextControl.LabelText = SCS900Strings.Lbl_UserName;
    this.usernameTextControl.ValueText = ConnectGPSArgs.LastSNM910Username.Value;
    panel.AddControl(this.usernameTextControl);
    this.passwordTextControl = UIFactory.CreateEditableTextControl();
    this.passwordTextControl.ValueWidthType = UIControlWidthType.Narrow;
    this.passwordTextControl.LabelText = SCS900Strings.Lbl_Password;
    this.passwordTextControl.ValueText = ConnectGPSArgs.LastSNM910Password.Value;
    panel.AddControl(this.passwordTextControl);
    this.apnDatabaseButtonGroup = UIFactory.CreateButtonGroupControl();
    this.apnDatabaseButtonGroup.AddButton(SCS900Strings.Btn_ApnDatabase, new EventHandler(this.OnApnDatabaseButtonClick));
    panel.AddControl(this.apnDatabaseButtonGroup);
    return true;
  }

  protected override bool OnValidateData(out NLSmartString errorMsg)
  {
    // Only the APN is required; the CID, user name and password may be empty and are saved as they
    // are.
    if (this.apnTextControl.ValueText.IsEmpty())
    {
      errorMsg = SCS900Strings.Err_NotAValidValue;
      return false;
    }
    this.SetParamValue(ConnectGPSArgs.LastSNM910Apn, this.apnTextControl.ValueText);
    this.SetParamValue(ConnectGPSArgs.LastSNM910Cid, this.cidTextControl.ValueText);
    this.SetParamValue(ConnectGPSArgs.LastSNM910Username, this.usernameTextControl.ValueText);
    this.SetParamValue(ConnectGPSArgs.LastSNM910Password, this.passwordTextControl.ValueText);
    errorMsg = null;
    return true;
  }

  protected override bool OnAction()
  {
    return true;
  }

  protected void OpenApnDatabase()
  {
    string executableFolder = NLHelpers.GetExecutableFolder();
    string index1 = StringDecryptor.Decrypt("", 57394);
    string str = executableFolder + index1;
    // If the database file is missing, an error naming the file is shown and the fields stay
    // unchanged.
    if (!File.Exists(str))
    {
      this.ShowErrorMessage(SCS900Strings.Err_LoadingFileXFormat((NLSmartString) NLSmartString.FromFixedText(StringDecryptor.Decrypt("", 57715))));
    }
    else
    {
      IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.ApnDataBaseSelection);
      // If the workflow returns false, the fields are left alone. On success the APN, user name
      // and password chosen there replace the panel values while the CID is kept, and nothing is
      // saved to ConnectGPSArgs until the next validation.
      if (!this.ExecuteWorkflow(workflow))
        return;
      this.apnTextControl.ValueText = ApnDatabaseArgs.LastAPN.Value;
      this.usernameTextControl.ValueText = ApnDatabaseArgs.LastUsername.Value;
      this.passwordTextControl.ValueText = ApnDatabaseArgs.LastPassword.Value;
      this.RefreshPanelDisplay();
    }
  }

  private void OnApnDatabaseButtonClick(object sender, EventArgs e)
  {
    this.OpenApnDatabase();
  }

  private class ConnectSnm910Command : AsynchronousCommand
  {
    private Snm910ConnectionTask task;

    public override bool IsCancelEnabled
    {
      get
      {
        return true;
      }
    }

    public ConnectSnm910Command(Snm910ConnectionTask task)
      : base(task)
    {
      this.task = task;
    }

    protected override bool OnStart()
    {
      // This runs before OnExecute and sets the wait text shown during the connection attempt.
      this.UpdateWaitMessageBox(SCS900Strings.Wait_Connecting);
      return true;
    }

    protected override bool OnExecute()
    {
      // The four saved parameters are copied into the receiver settings: the APN goes into strCPN
      // and the CID is passed as an integer.
      GpsAPIWrapper.RTK_PPP_SETTINGS rtkPppSettings = new GpsAPIWrapper.RTK_PPP_SETTINGS();
      rtkPppSettings.strPassword = ConnectGPSArgs.LastSNM910Password.Value.ToString();
      rtkPppSettings.strCPN = ConnectGPSArgs.LastSNM910Apn.Value.ToString();
      rtkPppSettings.iCID = ConnectGPSArgs.LastSNM910Cid.IntValue;
      rtkPppSettings.strUsername = ConnectGPSArgs.LastSNM910Username.Value.ToString();
      GPSInterface.TheReceivers.CheckIfSNM910Connected(rtkPppSettings);
      return true;
    }

    protected override bool OnFinish()
    {
      // A device-not-found error is shown when the command did not succeed; the method returns
      // true in either case.
      if (!this.IsSuccess)
        this.ShowErrorMessage(SCS900Strings.Err_VariableDeviceNotFoundFormat((NLSmartString) NLSmartString.FromFixedText(StringDecryptor.Decrypt("", 60842))));
      return true;
    }

    protected override bool OnCancel()
    {
      return true;
    }
  }
}
