/*
 * Shows a live read-out of the receiver's OmniSTAR state, RTK quality, current horizontal and
 * vertical RMS precision and the configured precision thresholds in a workflow panel.
 * OnCreatePanel lays out caption and value text controls, fills them once from the receiver
 * without refreshing, then starts a one-second timer whose ticks re-read the receiver and call
 * UpdateInfo with display refresh enabled. UpdateInfo only writes controls whose text changed, and
 * asks the panel to re-layout when a value's text length or a threshold, quality or status text
 * changes. The task owns the timer: it is created in OnCreatePanel and is unhooked and disposed in
 * OnDestroyPanel.
 */
using System;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Driver.Instrument;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.Framework.Settings;
using Brimeto.TELMELIX.Framework.Converter;
using Brimeto.TELMELIX.Framework.Utilities;

namespace Brimeto.TELMELIX.Driver.GPS
{
	/// <summary>
	/// This task displays the information about the current OmniSTAR and
	/// positioning status.
	/// </summary>
	public class GpsOmniSTARStatusTask : WorkflowPanelTask
	{
		/// <summary>
		/// Caption and value controls come in pairs; captions are set once in OnCreatePanel, while
		/// value controls start empty and are rewritten only by UpdateInfo.
		/// </summary>
		protected IGCStaticTextControl m_StatusLabel;
		protected IGCStaticTextControl m_Status;

		protected IGCStaticTextControl m_QualityLabel;
		protected IGCStaticTextControl m_Quality;

		/// <summary>
		/// Each precision block has a full-width heading line followed by short H and V captions,
		/// each with its value control; the same layout is repeated for the thresholds.
		/// </summary>
		protected IGCStaticTextControl m_CurrentPrecisionLine;
		protected IGCStaticTextControl m_HorzPrecisionLabel;
		protected IGCStaticTextControl m_HorzPrecision;
		protected IGCStaticTextControl m_VertPrecisionLabel;
		protected IGCStaticTextControl m_VertPrecision;

		protected IGCStaticTextControl m_PrecisionThreshholdLine;
		protected IGCStaticTextControl m_HorzPrecisionThreshholdLabel;
		protected IGCStaticTextControl m_HorzPrecisionThreshhold;
		protected IGCStaticTextControl m_VertPrecisionThreshholdLabel;
		protected IGCStaticTextControl m_VertPrecisionThreshhold;

		/// <summary>
		/// Created and started in OnCreatePanel, then disabled, unhooked, disposed and set to null
		/// in OnDestroyPanel, so it is null outside a panel's lifetime.
		/// </summary>
		protected System.Windows.Forms.Timer m_UpdateTimer;

		#region Public Methods

		public GpsOmniSTARStatusTask(IWorkflowArgs args)
			: base(args)
		{
			// The action button only closes the panel, since OnAction does nothing.
			SetActionButtonText(SCS900Strings.Btn_Close);
		}

		/// <summary>
		/// The name of this task
		/// </summary>
		public override NLSmartString TaskName { get { return SCS900Strings.Task_OmniSTARInfo; } }

		#endregion

		#region Protected methods

		/// <summary>
		/// This is the main method for the task.  This method builds the actual 
		/// panel.
		/// </summary>
		override protected bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
		{
			// These receiver structures are filled through the ref calls below and are discarded
			// if any read fails.
			gpsSvOutputData gpssvData = new gpsSvOutputData();
			GpsAPIWrapper.RTK_OMNISTARINFO omnistarInfo = new GpsAPIWrapper.RTK_OMNISTARINFO();
			GpsAPIWrapper.RTK_POSITIONOUTPUTDATA_V3 positionOutputdata = new GpsAPIWrapper.RTK_POSITIONOUTPUTDATA_V3();


			#region Status
			m_StatusLabel = UIFactory.CreateStaticTextControl();
			m_StatusLabel.StaticTextLabel = SCS900Strings.Lbl_Status;
			m_StatusLabel.HasBorder = false;
			// Each label and value width pair adds up to 100, as do the four widths on each
			// precision row and the width of each heading line.
			m_StatusLabel.AutoWidth = 40;
			panel.AddControl(m_StatusLabel);

			m_Status = UIFactory.CreateStaticTextControl();
			m_Status.StaticText = NLSmartString.Empty;
			m_Status.HasBorder = false;
			m_Status.AutoWidth = 60;
			panel.AddControl(m_Status);
			#endregion

			#region Quality  
			m_QualityLabel = UIFactory.CreateStaticTextControl();
			m_QualityLabel.StaticTextLabel = SCS900Strings.Lbl_Quality;
			m_QualityLabel.HasBorder = false;
			m_QualityLabel.AutoWidth = 40;
			panel.AddControl(m_QualityLabel);

			m_Quality = UIFactory.CreateStaticTextControl();
			m_Quality.StaticText = NLSmartString.Empty;
			m_Quality.HasBorder = false;
			// Only the quality value wraps onto several lines, since its text may be longer than
			// one line.
			m_Quality.IsMultiLine = true;
			m_Quality.AutoWidth = 60;
			panel.AddControl(m_Quality);
			#endregion

			#region Current RTK Precision
			m_CurrentPrecisionLine = UIFactory.CreateStaticTextControl();
			m_CurrentPrecisionLine.StaticTextLabel = SCS900Strings.Lbl_CurrentPrecisions;
			m_CurrentPrecisionLine.HasBorder = false;
			m_CurrentPrecisionLine.AutoWidth = 100;
			panel.AddControl(m_CurrentPrecisionLine);

			m_HorzPrecisionLabel = UIFactory.CreateStaticTextControl();
			m_HorzPrecisionLabel.StaticText = SCS900Strings.Lbl_HorzSmallAbbr;
			m_HorzPrecisionLabel.HasBorder = false;
			m_HorzPrecisionLabel.AutoWidth = 15;
			panel.AddControl(m_HorzPrecisionLabel);

			m_HorzPrecision = UIFactory.CreateStaticTextControl();
			m_HorzPrecision.StaticText = NLSmartString.Empty;
			m_HorzPrecision.HasBorder = false;
			m_HorzPrecision.AutoWidth = 35;
			panel.AddControl(m_HorzPrecision);

			m_VertPrecisionLabel = UIFactory.CreateStaticTextControl();
			m_VertPrecisionLabel.StaticText = SCS900Strings.Lbl_VertSmallAbbr;
			m_VertPrecisionLabel.HasBorder = false;
			m_VertPrecisionLabel.AutoWidth = 15;
			panel.AddControl(m_VertPrecisionLabel);

			m_VertPrecision = UIFactory.CreateStaticTextControl();
			m_VertPrecision.StaticText = NLSmartString.Empty;
			m_VertPrecision.HasBorder = false;
			m_VertPrecision.AutoWidth = 35;
			panel.AddControl(m_VertPrecision);
			#endregion

			#region RTK Precision Thresholds
			m_PrecisionThreshholdLine = UIFactory.CreateStaticTextControl();
			m_PrecisionThreshholdLine.StaticTextLabel = SCS900Strings.Lbl_PrecisionThreshholds;
			m_PrecisionThreshholdLine.HasBorder = false;
			m_PrecisionThreshholdLine.AutoWidth = 100;
			panel.AddControl(m_PrecisionThreshholdLine);

			m_HorzPrecisionThreshholdLabel = UIFactory.CreateStaticTextControl();
			m_HorzPrecisionThreshholdLabel.StaticTextLabel = SCS900Strings.Lbl_HorzSmallAbbr;
			m_HorzPrecisionThreshholdLabel.HasBorder = false;
			m_HorzPrecisionThreshholdLabel.AutoWidth = 15;
			panel.AddControl(m_HorzPrecisionThreshholdLabel);

			m_HorzPrecisionThreshhold = UIFactory.CreateStaticTextControl();
			m_HorzPrecisionThreshhold.StaticText = NLSmartString.Empty;
			m_HorzPrecisionThreshhold.HasBorder = false;
			m_HorzPrecisionThreshhold.AutoWidth = 35;
			panel.AddControl(m_HorzPrecisionThreshhold);

			m_VertPrecisionThreshholdLabel = UIFactory.CreateStaticTextControl();
			m_VertPrecisionThreshholdLabel.StaticText = SCS900Strings.Lbl_VertSmallAbbr;
			m_VertPrecisionThreshholdLabel.HasBorder = false;
			m_VertPrecisionThreshholdLabel.AutoWidth = 15;
			panel.AddControl(m_VertPrecisionThreshholdLabel);

			m_VertPrecisionThreshhold = UIFactory.CreateStaticTextControl();
			m_VertPrecisionThreshhold.StaticText = NLSmartString.Empty;
			m_VertPrecisionThreshhold.HasBorder = false;
			m_VertPrecisionThreshhold.AutoWidth = 35;
			panel.AddControl(m_VertPrecisionThreshhold);
			#endregion

			#region Show initial info

			// All three reads must succeed. Because && short-circuits, a failed SV read skips the
			// OmniSTAR and position reads, and on any failure the value controls stay empty until
			// a timer tick succeeds.
			if ((GPSInterface.TheReceivers.GetCurrentSVInfo(ref gpssvData) == true) &&
				(GPSInterface.TheReceivers.GetOmnistarSv(ref omnistarInfo) == true) &&
				(GPSInterface.TheReceivers.GetCurrentPosition(ref positionOutputdata) == true))
			{
				// RefreshDisplay is false because the panel is still being built, so no re-layout
				// is requested here.
				this.UpdateInfo(gpssvData, omnistarInfo, positionOutputdata, false);
			}
			#endregion

			#region Register for periodic updates
			// The timer is enabled last, after the initial fill, so the first tick comes about one
			// second after the panel is built.
			m_UpdateTimer = TimerManager.CreateTimer(TimerType.GPSThread);
			m_UpdateTimer.Interval = 1000;	// Every Second
			m_UpdateTimer.Tick += new EventHandler(UpdateTimer_Tick);
			m_UpdateTimer.Enabled = true;

			#endregion

			return true;

		}

		/// <summary>
		/// This method is called to process the action of this task. In this case 
		/// it does nothing...
		/// </summary>
		override protected bool OnAction()
		{
			return true;
		}

		/// <summary>
		/// This method is called prior to exiting the task panel. It is in control
		/// of whether or not the current data is valid for the task. Depending on
		/// if the data is valid or not, errorMsg may never be used.
		/// </summary>
		/// <param name="errorMsg">the return message</param>
		override protected bool OnValidateData(out NLSmartString errorMsg)
		{
			// Validation always passes, so errorMsg is null and callers should not read it.
			errorMsg = null;
			return true;
		}

		override protected void OnDestroyPanel()
		{	
			
			base.OnDestroyPanel();

			// Disabling first stops further ticks. A new delegate for the same method and instance
			// compares equal, so -= removes the handler added in OnCreatePanel. OnCreatePanel must
			// have run before this, since the timer is used without a null check.
			m_UpdateTimer.Enabled = false;
			m_UpdateTimer.Tick -= new EventHandler(this.UpdateTimer_Tick);
			m_UpdateTimer.Dispose();
			m_UpdateTimer = null;
		}

		#endregion

		# region Protected Event Handlers

		/// <summary>
		/// This is the call back for the update timer. It reads the current receiver
		/// data and refreshes the display with it.
		/// </summary>
		protected void UpdateTimer_Tick(object sender, EventArgs args)
		{
			// New structures are allocated on each tick, so no receiver data carries over from an
			// earlier read.
			gpsSvOutputData gpssvData = new gpsSvOutputData();
			GpsAPIWrapper.RTK_OMNISTARINFO omnistarInfo = new GpsAPIWrapper.RTK_OMNISTARINFO();
			GpsAPIWrapper.RTK_POSITIONOUTPUTDATA_V3 positionOutputdata = new GpsAPIWrapper.RTK_POSITIONOUTPUTDATA_V3();


			if ((GPSInterface.TheReceivers.GetCurrentSVInfo(ref gpssvData) == true) &&
				(GPSInterface.TheReceivers.GetOmnistarSv(ref omnistarInfo) == true) &&
				(GPSInterface.TheReceivers.GetCurrentPosition(ref positionOutputdata) == true))
			{
				// RefreshDisplay is true here, so UpdateInfo may re-layout the panel when text
				// widths change.
				this.UpdateInfo(gpssvData, omnistarInfo, positionOutputdata, true);
			}
		}

		/// <summary>
		/// This checks whether the current horizontal and vertical precisions are
		/// both below the configured precision thresholds.
		/// </summary>
		protected bool IsOmnistarPositionInitialized(GpsAPIWrapper.RTK_POSITIONOUTPUTDATA_V3 posData)
		{
			// Both comparisons are strict. With thresholds of 0.10 and 0.10, RMS values of 0.08
			// horizontal and 0.10 vertical return false, because 0.10 is not below 0.10. The
			// thresholds are read from ConnectGPSArgs on every call, so a changed setting takes
			// effect on the next tick.
			double horzPrecision = posData.dHRms;
			double accuracyThreshholdHorz = ConnectGPSArgs.LastGpsHorzPrecision.DoubleValue;

			double vertPrecision = posData.dVRms;
			double accuracyThreshholdVert = ConnectGPSArgs.LastGpsVertPrecision.DoubleValue;

			if (horzPrecision < accuracyThreshholdHorz)
			{
				if (vertPrecision < accuracyThreshholdVert)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The subsystem for updating the information displayed on the task.
		/// </summary>
		protected void UpdateInfo(gpsSvOutputData svData, GpsAPIWrapper.RTK_OMNISTARINFO omnistarInfo, GpsAPIWrapper.RTK_POSITIONOUTPUTDATA_V3 posInfo, bool RefreshDisplay)
		{
			NLSmartString strStatus;
			NLSmartString strQuality;

			NLSmartString strHorzRMS = NLSmartString.Empty;
			NLSmartString strVertRMS = NLSmartString.Empty;

			bool UpdatePanelWidth = false;

			// A zero bValidData flag shows N/A for both RMS values instead of formatting the
			// position fields.
			if (posInfo.bValidData == 0)
			{
				strHorzRMS = SCS900Strings.Value_N_A;
				strVertRMS = SCS900Strings.Value_N_A; ;
			}
			else
			{
				// Horizontal values use the distance formatter and vertical values the height
				// formatter, which is the same pairing used for the thresholds below.
				strHorzRMS = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Distance).ToString(posInfo.dHRms, false, true);
				strVertRMS = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Height).ToString(posInfo.dVRms, false, true);
			}

			// A re-layout is requested only when the text length changes. For example, "0.012" to
			// "0.015" keeps five characters and just replaces the text, while "0.012" to "0.15"
			// sets UpdatePanelWidth.
			if (strHorzRMS != m_HorzPrecision.StaticText)
			{
				if (strHorzRMS.ToString().Length != m_HorzPrecision.StaticText.ToString().Length)
					UpdatePanelWidth = true;
				m_HorzPrecision.StaticText = strHorzRMS;
			}

			if (strVertRMS != m_VertPrecision.StaticText)
			{
				if (strVertRMS.ToString().Length != m_VertPrecision.StaticText.ToString().Length)
					UpdatePanelWidth = true;
				m_VertPrecision.StaticText = strVertRMS;
			}

			// Unlike the RMS values, any change of threshold text requests a re-layout. This
			// includes the first fill from OnCreatePanel, when these controls still hold empty
			// text.
			NLSmartString strThreshholdHorz = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Distance).ToString(ConnectGPSArgs.LastGpsHorzPrecision.DoubleValue, false, true);
			if (strThreshholdHorz != m_HorzPrecisionThreshhold.StaticText)
			{
				m_HorzPrecisionThreshhold.StaticText = strThreshholdHorz;
				UpdatePanelWidth = true;
			}

			NLSmartString strThreshholdVert = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Height).ToString(ConnectGPSArgs.LastGpsVertPrecision.DoubleValue, false, true);
			if (strThreshholdVert != m_VertPrecisionThreshhold.StaticText)
			{
				m_VertPrecisionThreshhold.StaticText = strThreshholdVert;
				UpdatePanelWidth = true;
			}

			#region RTK Quality
			// Any quality indicator other than improving, not improving or stable is shown as N/A.
			if (posInfo.eQuality == GpsAPIWrapper.rtkQualityIndicator.rtkQualityImproving)
			{
				strQuality = SCS900Strings.Value_RtkQuality_Improving;
			}
			else if (posInfo.eQuality == GpsAPIWrapper.rtkQualityIndicator.rtkQualityNotImproving)
			{
				strQuality = SCS900Strings.Value_RtkQuality_NotImproving;
			}
			else if (posInfo.eQuality == GpsAPIWrapper.rtkQualityIndicator.rtkQualityStable)
			{
				strQuality = SCS900Strings.Value_RtkQuality_Stable;
			}
			else
			{
				strQuality = SCS900Strings.Value_N_A;
			}

			if (strQuality != m_Quality.StaticText)
			{
				m_Quality.StaticText = strQuality;
				UpdatePanelWidth = true;
			}


			#endregion

			#region Status

			// Status is chosen in this order. OmniSTAR off gives Off. Otherwise, an OmniSTAR fixed
			// or VBS solution is shown as Initialized or Initializing by comparing the RMS values
			// against the thresholds. Any other solution type falls back to the receiver's
			// OmniSTAR status.
			if (omnistarInfo.bIsOmnistarOn != 0)
			{
				if ((posInfo.eSolutionType == GpsAPIWrapper.rtkSolutionType.rtkSolutionOmnistarFixed) ||
					(posInfo.eSolutionType == GpsAPIWrapper.rtkSolutionType.rtkSolutionOmnistarVBS))
				{
					if (IsOmnistarPositionInitialized(posInfo))
					{
						strStatus = SCS900Strings.Value_OmniSTAR_Status_Initialized;
					}
					else
					{
						strStatus = SCS900Strings.Value_OmniSTAR_Status_Initializing;
					}
				}
				else
				{
					// The Init and Running variants of test and searching each collapse to one
					// label, and any status not listed is shown as Initializing.
					switch (omnistarInfo.eStatus)
					{
						case GpsAPIWrapper.OMNISTARSTATUS.osTestMode_Init:
						case GpsAPIWrapper.OMNISTARSTATUS.osTestMode_Running:
							strStatus = SCS900Strings.Value_OmniSTAR_Mode_Test;
							break;

						case GpsAPIWrapper.OMNISTARSTATUS.osSearching_Init:
						case GpsAPIWrapper.OMNISTARSTATUS.osSearching_Running:
							strStatus = SCS900Strings.Value_OmniSTAR_Mode_Searching;
							break;


						case GpsAPIWrapper.OMNISTARSTATUS.osTracking:
							strStatus = SCS900Strings.Value_OmniSTAR_Mode_Tracking;
							break;

						case GpsAPIWrapper.OMNISTARSTATUS.osVerifying:
							strStatus = SCS900Strings.Value_OmniSTAR_Mode_Verifying;
							break;

						default:
							strStatus = SCS900Strings.Value_OmniSTAR_Status_Initializing;
							break;
					}
				}


			}
			else
			{
				strStatus = SCS900Strings.Value_Off;
			}

			// Status follows the same length rule as the RMS values.
			if (strStatus != m_Status.StaticText)
			{
				if (strStatus.ToString().Length != m_Status.StaticText.ToString().Length)
					UpdatePanelWidth = true;

				m_Status.StaticText = strStatus;
			}

			#endregion

			// Both a width change and RefreshDisplay are needed. During OnCreatePanel, changes are
			// recorded but no re-layout is requested.
			if ((UpdatePanelWidth == true) && (RefreshDisplay == true))
				this.RefreshPanelDisplay();
		}
		#endregion
	}
}
