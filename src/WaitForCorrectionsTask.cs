using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;

/// <summary>
/// Wait for corrections to arrive from the base station.
/// </summary>
class WaitForCorrectionsTask : WorkflowPanelTask
{
    private NLManualResetEvent m_startEvent;

    #region Task definition
    /// <summary>
    /// The task name.
    /// </summary>
    public override NLSmartString TaskName
    {
        get
        {
            return SCS900Strings.Task_WaitForCorrections;
        }
    }
    #endregion


    #region Constructors and Loading

    /// <summary>
    /// Constructor for waiting for corrections.
    /// </summary>
    /// <returns></returns>
    public WaitForCorrectionsTask(IWorkflowArgs workflowargs)
        : base(workflowargs)
    {
        m_startEvent = new NLManualResetEvent( false );
        
        //WaitForRtkCorrectionsCommand is a post command. We always want to run it when moving either forward or backward through the GPS workflow,
        //but we don't want to store any results from it in the undo stack.
        PostCommandOnly = true;
        SetPostCommand(new WaitForRtkCorrectionsCommand(this));
    }
	#endregion

	#region Loading
	/// <summary>
	/// No panel controls are needed.
	/// </summary>
	/// <returns></returns>
	protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory )
	{
		return true;
	}

	/// <summary>
	/// Nothing to validate. Always return true.
	/// </summary>
	/// <returns></returns>
	protected override bool OnValidateData( out NLSmartString errorMsg )
	{
        errorMsg = null;
        return true;
	}
	#endregion

	#region OnAction

	/// <summary>
	/// Nothing to do here. Always return true.
	/// </summary>
	/// <returns></returns>
	protected override bool OnAction()
	{
		return true;
	}
	#endregion
}


#region Cmd Data

/// <summary>
/// For cmd data screen to show progress.
/// </summary>
internal class WaitForRtkCorrectionsCommand : AsynchronousCommand
{
	private NLManualResetEvent m_cancelEvent;
	private bool m_bSucceeded;
	private WorkflowPanelTask m_WorkflowTask;

	#region Constructor
	/// <summary>
	/// Constructor for waiting for RTK corrections.
	/// </summary>
	/// <returns></returns>
	public WaitForRtkCorrectionsCommand(WorkflowPanelTask task)
        : base(task)
    {
        m_WorkflowTask = task;
		m_cancelEvent = new NLManualResetEvent( false );
	}

	#endregion
	/// <summary>
	/// Must implement this interface to support cancel functionality.
	/// </summary>
	public override bool IsCancelEnabled
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Show the checking for corrections message.
	/// </summary>
    protected override bool OnStart()
    {
        UpdateWaitMessageBox( SCS900Strings.Wait_CheckingForRTKCorrections );
        return true;
    }

	/// <summary>
	/// Get corrections.
	/// </summary>
	protected override bool OnExecute()
	{
		bool bMultipleBases = false;
		bool bCorrectionMethod5 = false;
		bool bCorrectionMethod12 = false;

		// Clears any cancel left from an earlier run before the waits below receive the event.
		m_cancelEvent.Reset( );
		// Resets the flag first so a failed or cancelled wait never leaves a multiple-bases result
		// from an earlier run.
		SetBoolParamValue( ConnectGPSArgs.MultipleBasesFound, false );

		// Only methods 5 and 12 are passed on as flags; any other method leaves both false.
		if ( ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)ReceiverSetupParameters.ReceiverCorrectionOptions.ThirdPartyRadio )
		{
			bCorrectionMethod5 = true;
		}
		else if ( ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)ReceiverSetupParameters.ReceiverCorrectionOptions.ControllersRadio )
		{
			bCorrectionMethod12 = true;
		}
        
        // Blocks until corrections arrive, the wait fails, or the cancel event is set;
        // bMultipleBases is filled in by this call.
        if ( GPSInterface.TheReceivers.HaveReceivedCorrections( m_cancelEvent, 
            ConnectGPSArgs.LastRadio900Mhz.BoolValue, ConnectGPSArgs.ReinitRtkEngine.BoolValue,
            ref bMultipleBases, bCorrectionMethod5, bCorrectionMethod12 ) == false )
        {
            m_bSucceeded = false;
            return false;
        }

        //Have corrections from one or multiple bases.
        if ( bMultipleBases == true )
        {
            SetBoolParamValue( ConnectGPSArgs.MultipleBasesFound, true );
            UpdateWaitMessageBox( SCS900Strings.Wait_MultipleBasesDetected );

            List<GPSInterface.MultiBaseInfo> baseList = new List<GPSInterface.MultiBaseInfo>();
            GPSInterface.TheReceivers.CheckMultipleBaseList( m_cancelEvent, ref baseList );
            // A non-empty base list ends the step successfully without reading a single base name.
            // An empty list falls through to the single-base path below, with MultipleBasesFound
            // still true.
            if ( baseList.Count > 0 )
            {
                m_bSucceeded = true;
                return true;
            }
        }
        else
        {
            SetBoolParamValue( ConnectGPSArgs.MultipleBasesFound, false );
        }

        GpsAPIWrapper.RTK_BASEINFO baseInfo;
        
        UpdateWaitMessageBox(SCS900Strings.Info_WaitForBaseInfo);
		// Reads the base name and position; on failure or cancel none of the received base values
		// are written.
		if ( GPSInterface.TheReceivers.HaveReceivedBaseName( m_cancelEvent, 
            ConnectGPSArgs.LastRadio900Mhz.BoolValue, out baseInfo ) == false )
		{
			m_bSucceeded = false;
			return false;
		}

        // The base name, latitude, longitude and height are stored together only after the base
        // info has been received.
        SetParamValue    ( ConnectGPSArgs.ReceivedBaseName, NLSmartString.FromFixedText( baseInfo.strBaseName ) );
        SetDoubleParamValue( ConnectGPSArgs.ReceivedBaseLatitude,  baseInfo.basePosition.dLat );
        SetDoubleParamValue( ConnectGPSArgs.ReceivedBaseLongitude, baseInfo.basePosition.dLng );
        SetDoubleParamValue( ConnectGPSArgs.ReceivedBaseHeight,    baseInfo.basePosition.dHt  );
		m_bSucceeded = true;
		return true;
	}


	/// <summary>
	/// Show an error if no corrections were received.
	/// </summary>
	protected override bool OnFinish()
	{
		// Every path that sets m_bSucceeded to false, including a cancel that ends a wait, shows
		// the same failure message and returns false.
		if ( m_bSucceeded == true )
		{
			return true;
		}

		ShowErrorMessage( SCS900Strings.Err_FailedToGetCorrectionsExFormat( SCS900Strings.Err_CheckRadioSettings ) );
		return false;
	}

	/// <summary>
	/// Cancel it.
	/// </summary>
	protected override bool OnCancel()
	{
		NLSmartString SSmsg;

		//Messge to user
		SSmsg = SCS900Strings.Wait_Cancelling;
		while ( SSmsg != null )
		{
			//Trigger the thread to Cancel
			m_cancelEvent.Set( );	

			UpdateWaitMessageBox( SSmsg );
			break;
		}
		return true;
	}
} //	End Internal Class Cmd_WaitForCorrections
#endregion
