/*
 * Lets the user pick a radio network ID from 1 to 40 and stores it. autoSelect decides which
 * parameter is read and written: LastRadioNetwork when true, LastBaseRadioNetwork when false. On
 * validation, a value that differs from the stored one sets networkChanged and requests an RTK
 * engine reinit. FetchNetworkCommand reads the receiver's current network into the same parameter
 * that autoSelect picks.
 */
using System;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Resources;
using Brimeto.Notelib;
using System.Windows.Forms;

#pragma warning disable 1591

/// <summary>
/// Workflow panel task - Select the radio network ID
/// </summary>
class NetworkSelectTask : WorkflowPanelTask
{
    public override NLSmartString TaskName
    {
        get { return SCS900Strings.Task_SelectXFormat(SCS900Strings.Lbl_RadioNetworkLC); }
    }

    /// <summary>
    /// Reset each time the panel is built; set by OnValidateData when the chosen ID differs from
    /// the stored one.
    /// </summary>
    public bool networkChanged = false;
    public bool autoSelect = true;
    IGCComboBoxControl m_networkIDComboBox;

    public NetworkSelectTask(IWorkflowArgs args)
        : base( args )
    {
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        networkChanged = false ;
        // The combo box is created on the first pass so it exists before any item is added. Items
        // are the numbers 1 to 40 as strings.
        for ( int i=1 ; i <= 40 ; i++ )
        {
            if ( i == 1 )
            {
                m_networkIDComboBox = UIFactory.CreateComboBoxControl();
                m_networkIDComboBox.AutoPopupInTask = true;
                m_networkIDComboBox.WidthType = UIControlWidthType.WIDER_THAN_DEFAULT;
                m_networkIDComboBox.LabelText = SCS900Strings.Lbl_NetworkID;
                panel.AddControl(m_networkIDComboBox);
            }
            m_networkIDComboBox.AddItem(NLSmartString.From(i));
        }

        SelectCurrentNetwork();
        return true;
    }

    protected void SelectCurrentNetwork()
    {
        // With autoSelect, only the rover parameter is applied; the early return keeps the base
        // value from overriding it.
        if ( autoSelect )
        {
            if ( ConnectGPSArgs.LastRadioNetwork.IsValid )
            {
                // Assumes the stored value matches an item; if it doesn't, the selection may not
                // change.
                m_networkIDComboBox.SelectedItem = ConnectGPSArgs.LastRadioNetwork.Value;
            }
            return;
        }
        if ( ConnectGPSArgs.LastBaseRadioNetwork.IsValid )
        {
            m_networkIDComboBox.SelectedItem = ConnectGPSArgs.LastBaseRadioNetwork.Value;
        }
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;
        // Fails validation when nothing is selected, so the parsing below always has an item.
        if ( m_networkIDComboBox.SelectedItem == null )
        {
            errorMsg = SCS900Strings.Err_SelectAnItem;
            return false;
        }
        if ( autoSelect )
        {
            int storedNetwork = ConnectGPSArgs.LastRadioNetwork.IntValue;
            // The item text is parsed back to an int. For example, selecting "7" while 5 is stored
            // sets networkChanged.
            int selectedNetwork = Convert.ToInt32( m_networkIDComboBox.SelectedItem.ToString() );
            if ( storedNetwork != selectedNetwork )
            {
                networkChanged = true ;
            }
            SetIntParamValue( ConnectGPSArgs.LastRadioNetwork , Convert.ToInt32( m_networkIDComboBox.SelectedItem.ToString() ) );
        }
        else
        {
            // Same comparison and store as above, but against the base network parameter.
            if ( ConnectGPSArgs.LastBaseRadioNetwork.IntValue != Convert.ToInt32( m_networkIDComboBox.SelectedItem.ToString() ) ) networkChanged = true ;
            SetIntParamValue( ConnectGPSArgs.LastBaseRadioNetwork , Convert.ToInt32( m_networkIDComboBox.SelectedItem.ToString() ) ) ;
        }
        if ( networkChanged )
        {
            // The flag is only ever set to true here, never cleared.
            SetBoolParamValue( ConnectGPSArgs.ReinitRtkEngine , true ) ;
        }
        return true;
    }

    protected override bool OnAction()
    {
        return true;
    }
}

/// <summary>
/// Reads the receiver's current radio network into whichever parameter the task's autoSelect
/// selects.
/// </summary>
class FetchNetworkCommand : AsynchronousCommand
{
    private NetworkSelectTask m_panelTask;
    private NLManualResetEvent m_cancelEvent;
    public override bool IsCancelEnabled
    {
        get { return false; }
    }

    public FetchNetworkCommand(NetworkSelectTask panelTask)
        : base( panelTask )
    {
        m_panelTask = panelTask ;
        m_cancelEvent = new NLManualResetEvent(false) ;
    }

    protected override bool OnStart()
    {
        UpdateWaitMessageBox(SCS900Strings.Wait_GettingNetworkSettings);
        return true;
    }

    protected override bool OnExecute()
    {
        uint radioNetwork = 0 ;
        // If the receiver call fails, nothing is stored and OnExecute still reports success.
        if ( GPSInterface.TheReceivers.GetCurrentRadioNetwork( ref radioNetwork ) )
        {
            if ( m_panelTask.autoSelect )
            {
                SetIntParamValue( ConnectGPSArgs.LastRadioNetwork , (int)radioNetwork ) ;
            }
            else
            {
                SetIntParamValue( ConnectGPSArgs.LastBaseRadioNetwork , (int)radioNetwork ) ;
            }
        }
        return true;
    }

    protected override bool OnFinish()
    {
        return true;
    }

    protected override bool OnCancel()
    {
        UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling)  ;
        m_cancelEvent.Set();
        return true;
    }
}
