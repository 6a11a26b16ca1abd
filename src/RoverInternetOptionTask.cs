/*
 * Shows a single combo box on a workflow panel for choosing how the rover reaches the internet,
 * and stores the choice as an integer in the shared ConnectGPSArgs.RoverInternetOption parameter.
 * The panel preselects the stored value when it is created, and validation writes the new
 * selection back. The three query methods read that same parameter, so they reflect the last
 * validated choice, not the live combo box.
 */
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;

internal class RoverInternetOptionTask : WorkflowPanelTask
{
  private IGCComboBoxControl internetOptionComboBox;

  public override NLSmartString TaskName
  {
    get
    {
      return SCS900Strings.Lbl_InternetOption;
    }
  }

  public RoverInternetOptionTask(IWorkflowArgs workflowArgs)
    : base(workflowArgs)
  {
    this.SetActionButtonText(SCS900Strings.Btn_Select);
  }

  protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
  {
    this.internetOptionComboBox = UIFactory.CreateComboBoxControl();
    this.internetOptionComboBox.LabelText = SCS900Strings.Lbl_InternetOption;
    this.internetOptionComboBox.WidthType = UIControlWidthType.Narrow;
    this.internetOptionComboBox.AutoPopupInTask = true;
    panel.AddControl(this.internetOptionComboBox);
    this.internetOptionComboBox.AddItem(SCS900Strings.Item_SNM910);
    this.internetOptionComboBox.AddItem(SCS900Strings.Item_Other);
    this.internetOptionComboBox.AddItem(SCS900Strings.Item_Controller);
    // The order in which the items are added makes each index equal its stored code: 0, 1 and 2
    // match the mapping in OnValidateData, so a stored 1 preselects the second item.
    this.internetOptionComboBox.SelectedIndex = ConnectGPSArgs.RoverInternetOption.IntValue;
    return true;
  }

  protected override bool OnValidateData(out NLSmartString errorMsg)
  {
    // The selected text is compared with the first two items; any other selection, including none,
    // is stored as 2.
    if (this.internetOptionComboBox.SelectedItem == SCS900Strings.Item_SNM910)
      this.SetIntParamValue(ConnectGPSArgs.RoverInternetOption, 0);
    else if (this.internetOptionComboBox.SelectedItem == SCS900Strings.Item_Other)
      this.SetIntParamValue(ConnectGPSArgs.RoverInternetOption, 1);
    else
      this.SetIntParamValue(ConnectGPSArgs.RoverInternetOption, 2);
    errorMsg = null;
    return true;
  }

  protected override bool OnAction()
  {
    return true;
  }

  public bool IsSnm910OptionSelected()
  {
    return ConnectGPSArgs.RoverInternetOption.IntValue == 0;
  }

  public bool IsOtherOptionSelected()
  {
    return ConnectGPSArgs.RoverInternetOption.IntValue == 1;
  }

  public bool IsControllerOptionSelected()
  {
    return ConnectGPSArgs.RoverInternetOption.IntValue == 2;
  }
}
