using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;

class RadioNetworkPanelTask : WorkflowPanelTask
{
	#region Task definition
	/// <summary>
	/// The task name.
	/// </summary>
	public override NLSmartString TaskName
	{
		get
		{
			return SCS900Strings.Task_SelectXFormat(SCS900Strings.Lbl_RadioChannel);
		}
	}
	#endregion

	#region Constructors and Loading

	/// <summary>
	/// Public Constructor.
	/// </summary>
	/// <param name="workflowargs"></param>
	public RadioNetworkPanelTask(IWorkflowArgs workflowargs)
		: base(workflowargs)
	{
        // The radio connection runs as a post command after the panel, so the chosen network is
        // stored by validation before the connect step starts.
        SetPostCommand(new ConnectRadioCommand(this));
	}
	#endregion

    IGCComboBoxControl m_comboRadioCombinations;
	#region Loading
	/// <summary>
	/// Creates the radio network selection panel.
	/// </summary>
	/// <returns></returns>
	protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory )
	{
		int i;
		//Radio Channel
        m_comboRadioCombinations = UIFactory.CreateComboBoxControl();
        m_comboRadioCombinations.LabelText = SCS900Strings.Lbl_RadioNetwork; 
		m_comboRadioCombinations.WidthType = UIControlWidthType.UIControlWidthSingle;
		m_comboRadioCombinations.AutoPopupInTask = true;
        for (i = 1; i <= 64; ++i)
        {
            m_comboRadioCombinations.AddItem( NLSmartString.From( i ) );
        }

		//set default
		m_comboRadioCombinations.SelectedIndex = ConnectGPSArgs.LastControllerRadioNetwork.IntValue - 1;
       
		//Add
		panel.AddControl( m_comboRadioCombinations );
		return true;
	}

	/// <summary>
	/// Verify that the RadioChannel has been chosen
	/// </summary>
	/// <returns></returns>
	protected override bool OnValidateData( out NLSmartString errorMsg )
	{
		//store the initial value
		this.SetIntParamValue( ConnectGPSArgs.LastControllerRadioNetwork, m_comboRadioCombinations.SelectedIndex + 1 );
		return base.OnValidateData( out errorMsg );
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

	#region Cancel CmdData

	internal class ConnectRadioCommand : AsynchronousCommand
	{
		#region Constructor
		/// <summary>
		/// Constructor for connecting to the controller radio.
		/// </summary>
		/// <returns></returns>
        public ConnectRadioCommand(WorkflowPanelTask task)
            : base(task)
        {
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
		/// Show the connecting message.
		/// </summary>
		protected override bool OnStart()
		{
			NLSmartString SSmsg;

			//Messge to user
			SSmsg = SCS900Strings.Wait_Connecting;
			// The loop runs at most once; break leaves it after the first pass, so it acts as a
			// null check on the message.
			while ( SSmsg != null )
			{
				// The event is cleared here so a cancel from an earlier run does not carry over
				// into this connect attempt.
				m_cancelEvent.Reset( );
				UpdateWaitMessageBox( SSmsg );
				break;
			}
			return true;
		}

		private NLSmartString		m_ErrorMsg;
		private NLManualResetEvent	m_cancelEvent;

		/// <summary>
		/// Connect to the controller's radio.
		/// </summary>
		protected override bool OnExecute()
		{
			m_ErrorMsg = null;

			while ( true )
			{
				// Without a built-in radio the connect step ends with an error message that
				// OnFinish shows, rather than trying to connect.
				if ( GPSInterface.TheReceivers.DoesControllerhaveRadio( ) == false )
				{
					m_ErrorMsg = SCS900Strings.Err_ControllerNoRadio;
					return false;
				}

				GPSInterface.TheReceivers.ConnectToControllersRadio( );
				break;
			}

			return true;
		}


		/// <summary>
		/// Show the error, if any.
		/// </summary>
		protected override bool OnFinish()
		{
			// A null message means the connect step did not fail on a missing radio, so no error
			// is shown.
			if ( m_ErrorMsg != null )
			{
				Task.GetUIFactory().ShowErrorMessage( m_ErrorMsg );
			}
			return true;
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
	} //	End Internal Class Cmd_Data

	#endregion
}
