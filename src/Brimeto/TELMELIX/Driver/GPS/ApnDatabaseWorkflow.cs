/*
 * Lets the user pick a mobile data service by country, provider and plan, then stores the chosen
 * plan's settings as workflow parameters. ApnDatabaseWorkflow wraps a single ApnSelectionPanelTask
 * that is both its first and last task. When the panel is built, the task reloads the country list
 * from an XML file in the executable folder, fills three cascading combo boxes and restores the
 * indexes saved on the previous run. Changing the country or provider clears and refills the lower
 * boxes and resets them to their first entry. On validation the current indexes and names, plus
 * the selected plan's APN, dial string, credentials and typical flag, are written to
 * ApnDatabaseArgs parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Framework;
using GPSInterface = Brimeto.TELMELIX.Driver.GPS.GPSInterface;

namespace Brimeto.TELMELIX.Driver.GPS
{
    /// <summary>
    /// The ApnDatabaseWorkflow class provides a workflow to list the available ApnDatabases to the user so that
    /// one can be selected.
    /// </summary>
    ///
    public class ApnDatabaseWorkflow : GPSBasePanelWorkflow
    {
        /// <summary>
        /// The name of the workflow.
        /// </summary>
        /// 
        public override NLSmartString WorkflowName { get { return SCS900Strings.Workflow_APNDatabase; } }

        /// <summary>
        /// Initialises a new instance of the ApnDatabaseWorkflow class.
        /// </summary>         
        /// <param name="args"></param>
        /// <remarks>
        /// The ApnDatabaseWorkflow class initialises a new instance of itself. It creates instance variables.
        /// </remarks>
        public ApnDatabaseWorkflow(IWorkflowArgs args) : base(args)
        {
            // Create the task and add it to the workflow.
            ApnSelectionPanelTask task = new ApnSelectionPanelTask(Args);                 
            // The same task is registered as initial and final, so the workflow has one step and
            // accepting that panel ends it.
            AddInitialTask(task);
            SetFinalTask(task);
        }  
      
        /// <summary>
        /// Cancel and accept add nothing to the base behaviour; both only forward to it.
        /// </summary>
        protected override bool OnWorkflowCancel()
        {
            return base.OnWorkflowCancel();
        }
        
        protected override bool OnWorkflowAccept()
        {
            return base.OnWorkflowAccept();
        }
    }
}

/// <summary>
/// Holds the parsed country, provider and plan tree. The three selected indexes address that tree
/// level by level, so the provider index only has meaning for the current country and the plan
/// index only for the current provider.
/// </summary>
class ApnSelectionPanelTask : WorkflowPanelTask
{
    private int selectedCountryIndex;
    private int selectedProviderIndex;
    private int selectedPlanIndex;
    public override NLSmartString TaskName { get { return SCS900Strings.Task_SelectGPRSService; } }
    private List<GPSInterface.SERVICECOUNTRYSINFO> countryList = new List<GPSInterface.SERVICECOUNTRYSINFO>();

    private IGCComboBoxControl cbCountry;
    private IGCComboBoxControl cbProvider;
    private IGCComboBoxControl cbPlan;
    
    public ApnSelectionPanelTask(IWorkflowArgs args) : base(args)
    {
    }
   
    /// <summary>
    /// Creates the boxes in the fixed order country, provider, plan and adds all three to the
    /// panel. They are filled and wired to handlers only when the file yields at least one country;
    /// otherwise the panel shows empty boxes. Always returns true.
    /// </summary>
    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        // Country combobox.
        cbCountry = UIFactory.CreateComboBoxControl();
        cbCountry.LabelText = SCS900Strings.Lbl_ApnCountry;
        cbCountry.WidthType = UIControlWidthType.Stretch;
        panel.AddControl(cbCountry);

        // Provider cobobox.
        cbProvider = UIFactory.CreateComboBoxControl();
        cbProvider.LabelText = SCS900Strings.Lbl_ApnProvider;
        cbProvider.WidthType = UIControlWidthType.Stretch;
        panel.AddControl(cbProvider);

        // Plan combobox.
        cbPlan = UIFactory.CreateComboBoxControl();
        cbPlan.LabelText = SCS900Strings.Lbl_ApnPlan;
        cbPlan.WidthType = UIControlWidthType.Stretch;
        panel.AddControl(cbPlan);

        // Re-open XML database each time in used.
        countryList.Clear();
        // Because the list is cleared and reloaded each time the panel is created, changes to the
        // file appear the next time the panel opens; if the file does not exist the list stays
        // empty.
        string configFileName = NLHelpers.GetExecutableFolder() + StringDecryptor.Decrypt("", 57394);
        // The file name is a hidden string: without it the path is the program folder, and there is no list.
        if (System.IO.File.Exists(configFileName))
            GPSInterface.TheReceivers.LoadServiceProvidersXmlFile(configFileName, ref countryList);

        // If list contains entires, display following widgets.
        if (countryList.Count > 0)
        {
            // The indexes saved by OnValidateData on a previous run are used directly: saved
            // values 2, 1, 0 select the first plan of the second provider of the third country.
            this.selectedCountryIndex = ApnDatabaseArgs.LastSelectedCountry.IntValue;
            this.selectedProviderIndex = ApnDatabaseArgs.LastSelectedProvider.IntValue;
            this.selectedPlanIndex = ApnDatabaseArgs.LastSelectedPlan.IntValue;

            // Country selected & displayed.
            for (int i = 0; i < countryList.Count; i++)
            {
                cbCountry.AddItem(NLSmartString.FromFixedText(countryList[i].sCountry));
            }
            cbCountry.SelectedIndex = selectedCountryIndex;

            // Provider selected & displayed to user.
            for (int searchProvider = 0; searchProvider < countryList[selectedCountryIndex].providerList.Count; searchProvider++)
            {
                cbProvider.AddItem(NLSmartString.FromFixedText(countryList[selectedCountryIndex].providerList[searchProvider].sProvider));
            }
            cbProvider.SelectedIndex = this.selectedProviderIndex;

            // Plan selected & displayed to user.
            for (int searchPlan = 0; searchPlan < countryList[selectedCountryIndex].providerList[selectedProviderIndex].planList.Count; searchPlan++)
            {
                cbPlan.AddItem(NLSmartString.FromFixedText(countryList[selectedCountryIndex].providerList[selectedProviderIndex].planList[searchPlan].sPlanname));
            }
            cbPlan.SelectedIndex = this.selectedPlanIndex;

            // Attach event handlers.
            this.cbCountry.OnSelectedItemChanged += new EventHandler(this.HandleCountryComboBox);
            // Handlers are attached only after all three boxes are filled and their saved
            // selections set, so the restore above runs before any refill handler is attached.
            this.cbProvider.OnSelectedItemChanged += new EventHandler(this.OnProviderSelectedChanged);
            this.cbPlan.OnSelectedItemChanged += new EventHandler(this.OnPlanSelectedChanged);
        }
        return true;
    }

    /// <summary>
    /// Always succeeds with no error message. With an empty list nothing is stored, so the
    /// parameters keep their earlier values. Otherwise the indexes are read from the combo boxes
    /// rather than the fields, saved for the next panel creation, and the matching names and plan
    /// details are saved alongside them.
    /// </summary>
    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;
        if (countryList.Count == 0)
            return true;

        // read current selections
        selectedCountryIndex = cbCountry.SelectedIndex;
        selectedProviderIndex = cbProvider.SelectedIndex;
        selectedPlanIndex = cbPlan.SelectedIndex;

        // store selections               
        base.SetIntParamValue(ApnDatabaseArgs.LastSelectedCountry, selectedCountryIndex);
        base.SetIntParamValue(ApnDatabaseArgs.LastSelectedProvider, selectedProviderIndex);
        base.SetIntParamValue(ApnDatabaseArgs.LastSelectedPlan, selectedPlanIndex);            

        // store selected values
        base.SetParamFixedTextValue(ApnDatabaseArgs.LastCountryName, countryList[selectedCountryIndex].sCountry);
        base.SetParamFixedTextValue(ApnDatabaseArgs.LastProviderName, countryList[selectedCountryIndex].providerList[selectedProviderIndex].sProvider);
        base.SetParamFixedTextValue(ApnDatabaseArgs.LastPlanName, countryList[selectedCountryIndex].providerList[selectedProviderIndex].planList[selectedPlanIndex].sPlanname);               
        
        // Every connection setting comes from the one plan reached through all three indexes, so a
        // stale provider or plan index would pick details from a different entry.
        base.SetParamFixedTextValue(ApnDatabaseArgs.LastAPN, this.countryList[selectedCountryIndex].providerList[selectedProviderIndex].planList[selectedPlanIndex].sAPN);
        base.SetParamFixedTextValue(ApnDatabaseArgs.LastDialString, this.countryList[selectedCountryIndex].providerList[selectedProviderIndex].planList[selectedPlanIndex].sDialString);
        base.SetParamFixedTextValue(ApnDatabaseArgs.LastUsername, this.countryList[selectedCountryIndex].providerList[selectedProviderIndex].planList[selectedPlanIndex].sUsername);
        base.SetParamFixedTextValue(ApnDatabaseArgs.LastPassword, this.countryList[selectedCountryIndex].providerList[selectedProviderIndex].planList[selectedPlanIndex].sPassword);            
        base.SetBoolParamValue(ApnDatabaseArgs.LastIsTypical, this.countryList[selectedCountryIndex].providerList[selectedProviderIndex].planList[selectedPlanIndex].isTypical);
                    
        return true;
    }
    
    /// <summary>
    /// The task has no action of its own; its result is the parameter storage done in
    /// OnValidateData.
    /// </summary>
    protected override bool OnAction()
    {
        return true;
    }

    /// <summary>
    /// Handler method for the country combobox.
    /// </summary>
    private void HandleCountryComboBox(Object sender, EventArgs e)
    {
        // also store value for next time.
        selectedCountryIndex = cbCountry.SelectedIndex;
        // A new country makes the old provider and plan indexes meaningless, since they pointed
        // into the previous country's lists, so both fall back to the first entry.
        selectedProviderIndex = 0;
        selectedPlanIndex = 0;

        // Remove all items from the comboboxes.
        this.cbProvider.RemoveAll();
        // Both lower boxes are emptied before refilling so no entries from the previous country
        // remain.
        this.cbPlan.RemoveAll();

        // Add the list of newly {country..provider..plan} names.
        NLSmartString smartChildString;
        for (int loopIndex = 0; loopIndex < countryList[selectedCountryIndex].providerList.Count; loopIndex++)
        {
            smartChildString = NLSmartString.FromFixedText(countryList[selectedCountryIndex].providerList[loopIndex].sProvider);
            cbProvider.AddItem(smartChildString);
        }
        cbProvider.SelectedIndex = 0;
        // Plans are listed for provider 0, matching the provider selection just set, not for any
        // provider index stored earlier.
        for (int loopIndex = 0; loopIndex < countryList[selectedCountryIndex].providerList[0].planList.Count; loopIndex++)
        {                   
            smartChildString = NLSmartString.FromFixedText(countryList[selectedCountryIndex].providerList[0].planList[loopIndex].sPlanname);
            cbPlan.AddItem(smartChildString);
        }
        this.cbPlan.SelectedIndex = 0;
        this.RefreshPanelDisplay();
    }
         
    /// <summary>
    /// Refills only the plan box for the newly chosen provider within the current country and
    /// selects its first plan; the country box and its index are untouched.
    /// </summary>
    private void OnProviderSelectedChanged(Object sender, EventArgs e)
    {
        this.selectedProviderIndex = cbProvider.SelectedIndex;
        this.selectedPlanIndex = 0;
        this.cbPlan.RemoveAll();
        NLSmartString smartChildString;                                            
        for (int loopIndex = 0; loopIndex < countryList[selectedCountryIndex].providerList[selectedProviderIndex].planList.Count; loopIndex++)
        {
            smartChildString = NLSmartString.FromFixedText(countryList[selectedCountryIndex].providerList[selectedProviderIndex].planList[loopIndex].sPlanname);
            cbPlan.AddItem(smartChildString);
        }
        // Set the index.
        this.cbPlan.SelectedIndex = 0;            
        this.RefreshPanelDisplay();
    }

    /// <summary>
    /// Only records the new plan index and redraws; nothing is refilled because no box depends on
    /// the plan.
    /// </summary>
    private void OnPlanSelectedChanged(Object sender, EventArgs e)
    {
        this.selectedPlanIndex = cbPlan.SelectedIndex;
        this.RefreshPanelDisplay();
    }

    /// <summary>
    /// Detaches the three handlers added in OnCreatePanel. A new delegate for the same method and
    /// instance compares equal to the one added, so it removes it; when the list was empty and
    /// nothing was added, removal leaves the events unchanged.
    /// </summary>
    protected override void OnDestroyPanel()
    {
        this.cbCountry.OnSelectedItemChanged -= new EventHandler(this.HandleCountryComboBox);
        this.cbProvider.OnSelectedItemChanged -= new EventHandler(this.OnProviderSelectedChanged);
        this.cbPlan.OnSelectedItemChanged -= new EventHandler(this.OnPlanSelectedChanged);
    }
}
