using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Converter;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Framework.Settings;
using Brimeto.TELMELIX.Framework.Data;
using System.Linq;
using Brimeto.TELMELIX.Driver.Instrument;

namespace Brimeto.TELMELIX.Driver.GPS {
	/// @addtogroup GPS_Driver_Workflow_Tasks
	/// @{

	/// <summary>
	/// This task allows the user to specify settings for static mode.
	/// </summary>
	public class StaticModeSettingsTask : WorkflowPanelTask {
		/// <summary>
		/// Name that is displayed when this task is executed
		/// </summary>
		public override NLSmartString TaskName {
			get {
				return SCS900Strings.Task_StaticModeSettings;
			}
		}

		IGCComboBoxControl timeUnitCombo = null;
		IGCEditableTextControl minMeasureTimeCtrl = null;
		IGCEditableTextControl horzPrecisionCtrl = null;
		IGCEditableTextControl vertPrecisionCtrl = null;
		IGCComboBoxControl measureMethodCombo = null;
		IGCEditableTextControl antHeightCtrl = null;
		IGCBitmapButtonControl measInfoButton = null;
		IGCCheckBoxGroupControl m_dataLoggingCtrl = null;
		IGCEditableTextControl m_recordingIntervalCtrl;
		IGCEditableTextControl m_pointNameCtrl;

		protected IGCStaticTextControl m_StatusLabel;
		protected IGCStaticTextControl m_Status;
		IGCStaticTextControl m_CurrentHorzPrecisionsLabel;
		IGCStaticTextControl m_CurrentHorzPrecisions;
		IGCStaticTextControl m_CurrentVertPrecisions;

		double antennaHeight = 0.0;
		double slopeHeight = 0.0;
		bool slopeHeightField = false;
		bool loggingAvailable = false;

		bool m_IsDcmLogging = false;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="args">The arguments that this task is to have access to</param>
		public StaticModeSettingsTask(IWorkflowArgs args)
			: base(args) {
			SetActionButtonText(SCS900Strings.Btn_Start);
		}

		/// <summary>
		/// This task provides the UI for the user.
		/// </summary>
		/// <param name="panel">The panel that this task will work on</param>
		/// <param name="UIFactory">The factory to create UI controls with</param>
		/// <returns>True if the panel successfully creates</returns>
		protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory) {
			loggingAvailable = GPSInterface.TheReceivers.DoesReceiverSupportDataLogging();

			bool showStatus = false;
			if (base.Args.GetData(WorkflowActionParameters.GpsLastDataLoggingEnabled) != null) {
				showStatus = (bool)base.Args.GetData(WorkflowActionParameters.GpsLastDataLoggingEnabled);
			}

			if (showStatus) {
				m_StatusLabel = UIFactory.CreateStaticTextControl();
				m_StatusLabel.StaticTextLabel = SCS900Strings.Lbl_Status;
				m_StatusLabel.AutoWidth = 50;
				panel.AddControl(m_StatusLabel);

				m_Status = UIFactory.CreateStaticTextControl();
				m_Status.StaticText = SCS900Strings.Value_OmniSTAR_Status_Initializing;
				m_Status.AutoWidth = 50;
				panel.AddControl(m_Status);

				m_CurrentHorzPrecisionsLabel = UIFactory.CreateStaticTextControl();
				m_CurrentHorzPrecisionsLabel.HasBorder = false;
				m_CurrentHorzPrecisionsLabel.AutoWidth = 100;
				m_CurrentHorzPrecisionsLabel.StaticTextLabel = SCS900Strings.Lbl_CurrentPrecisions;
				panel.AddControl(m_CurrentHorzPrecisionsLabel);

				m_CurrentHorzPrecisions = UIFactory.CreateStaticTextControl();
				m_CurrentHorzPrecisions.HasBorder = false;
				m_CurrentHorzPrecisions.AutoWidth = 50;
				m_CurrentHorzPrecisions.StaticText = SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_HorzSmallAbbr, NLConstants.NL_MISSING_SMARTSTRING);
				panel.AddControl(m_CurrentHorzPrecisions);

				m_CurrentVertPrecisions = UIFactory.CreateStaticTextControl();
				m_CurrentVertPrecisions.HasBorder = false;
				m_CurrentVertPrecisions.AutoWidth = 50;
				m_CurrentVertPrecisions.StaticText = SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_VertSmallAbbr, NLConstants.NL_MISSING_SMARTSTRING);
				panel.AddControl(m_CurrentVertPrecisions);

				GPSInterface.TheReceivers.NewStatusData += new GPSInterface.NewStatusDataDelegate(GPSManager_NewStatusData);
				SetCancelButtonText(SCS900Strings.Btn_Back);
			}

			GPSInterface.TheReceivers.GetReceiverModel();

			//List each measurement method in the combobox
			NLSmartString measQR = GetMeasureMethodName(0);
			NLSmartString measMarker = GetMeasureMethodName(1);
			NLSmartString measXYZ = GetMeasureMethodName(2);
			NLSmartString measAHARQ = GetMeasureMethodName(3);
			NLSmartString measAHARQE = GetMeasureMethodName(4);

			measureMethodCombo = UIFactory.CreateComboBoxControl();
			measureMethodCombo.LabelText = SCS900Strings.Lbl_Measuring;
			measureMethodCombo.WidthType = UIControlWidthType.Long;

			measureMethodCombo.AddItem(measQR);

			if (!measMarker.IsEmpty())
				measureMethodCombo.AddItem(measMarker);

			if (!measXYZ.IsEmpty())
				measureMethodCombo.AddItem(measXYZ);

			if (!measAHARQ.IsEmpty())
				measureMethodCombo.AddItem(measAHARQ);

			if (!measAHARQE.IsEmpty())
				measureMethodCombo.AddItem(measAHARQE);

			panel.AddControl(measureMethodCombo);

			int lastUsedMethod = ConnectGPSArgs.LastStaticAntMethod.IntValue;

			// if we are using tennis ball then we only allow Pole mount
			if (GPSInterface.TheReceivers.IsCurrentReceiverTennisball() &&
				measureMethodCombo.Items.Count() > 1) {
				lastUsedMethod = 1;
				measureMethodCombo.Enabled = false;
				SetBoolParamValue(ConnectGPSArgs.LastUsePoleMount, true);
			}
			// ensure valid selection
			else if (lastUsedMethod >= measureMethodCombo.Items.Count()) {
				lastUsedMethod = 0;
			} else if (lastUsedMethod < 0) {
				// a rocky receiver using quick release defaults to the second choice
				if (GPSInterface.TheReceivers.IsCurrentReceiverRocky() &&
					ConnectGPSArgs.LastUseQuickRelease.BoolValue && measureMethodCombo.Items.Count() > 1)
					lastUsedMethod = 1;
				else
					lastUsedMethod = 0;
			}

			measureMethodCombo.SelectedIndex = lastUsedMethod;
			measureMethodCombo.OnSelectedItemChanged += new EventHandler(measureMethodCombo_SelectedItemChanged);

			//Setup Antenna Height
			antHeightCtrl = UIFactory.CreateEditableTextControl(true);
			antHeightCtrl.ValueWidthType = UIControlWidthType.Long;

			if (!GetRadius(lastUsedMethod).Equals(0.0)) {
				antHeightCtrl.LabelText = SCS900Strings.Lbl_AntennaSlopeHeight;
				antHeightCtrl.ValueText = ConnectGPSArgs.LastStaticSlopeHeight.ValueWithUnit;
				slopeHeightField = true;
			} else {
				antHeightCtrl.LabelText = SCS900Strings.Lbl_AntennaVerticalHeight;
				antHeightCtrl.ValueText = NLConstants.IsMissingValue(ConnectGPSArgs.LastStaticAntennaHeight.DoubleValue) ? ConnectGPSArgs.LastAntennaHeight.ValueWithUnit : ConnectGPSArgs.LastStaticAntennaHeight.ValueWithUnit;
				slopeHeightField = false;
			}

			panel.AddControl(antHeightCtrl);

			measInfoButton = UIFactory.CreateBitmapButtonControl(UIBitmapButton.Info, false);
			measInfoButton.Click += new EventHandler(measInfoButton_Click);
			antHeightCtrl.AddBitmapButton(measInfoButton);

			// Horizontal Precision Tolerance control
			horzPrecisionCtrl = UIFactory.CreateEditableTextControl(true);
			horzPrecisionCtrl.LabelText = SCS900Strings.Lbl_HorizontalTolerance;
			horzPrecisionCtrl.ValueText = ConnectGPSArgs.LastGpsHorzPrecision.ValueWithUnit;
			horzPrecisionCtrl.ValueWidthType = UIControlWidthType.Long;
			panel.AddControl(horzPrecisionCtrl);

			// Vertical Precision Tolerance control
			vertPrecisionCtrl = UIFactory.CreateEditableTextControl(true);
			vertPrecisionCtrl.LabelText = SCS900Strings.Lbl_VerticalTolerance;
			vertPrecisionCtrl.ValueText = ConnectGPSArgs.LastGpsVertPrecision.ValueWithUnit;
			vertPrecisionCtrl.ValueWidthType = UIControlWidthType.Long;
			panel.AddControl(vertPrecisionCtrl);

			minMeasureTimeCtrl = UIFactory.CreateEditableTextControl(true);
			minMeasureTimeCtrl.LabelText = SCS900Strings.Lbl_MinMeasuringTime;
			minMeasureTimeCtrl.ValueText = ConnectGPSArgs.StaticModeTime.Value;
			minMeasureTimeCtrl.ValueWidthType = UIControlWidthType.Long;
			panel.AddControl(minMeasureTimeCtrl);

			timeUnitCombo = UIFactory.CreateComboBoxControl();
			timeUnitCombo.LabelText = SCS900Strings.Lbl_TimeUnit;
			timeUnitCombo.WidthType = UIControlWidthType.Long;
			timeUnitCombo.AddItem(SCS900Strings.Unit_Seconds);
			timeUnitCombo.AddItem(SCS900Strings.Unit_Minutes);
			panel.AddControl(timeUnitCombo);
			timeUnitCombo.SelectedIndex = 0;

			// logging status control 
			m_dataLoggingCtrl = UIFactory.CreateCheckBoxGroupControl();
			m_dataLoggingCtrl.AddCheckBox(SCS900Strings.Item_LogDataInReceiver);
			panel.AddControl(m_dataLoggingCtrl);

			// Data logging recording interval control
			m_recordingIntervalCtrl = UIFactory.CreateEditableTextControl(true);
			m_recordingIntervalCtrl.LabelText = SCS900Strings.Lbl_RecordingIntervalSecs;
			m_recordingIntervalCtrl.ValueText = ConnectGPSArgs.RecordingInterval.Value;
			panel.AddControl(m_recordingIntervalCtrl);

			// Point name control
			string pointName = string.Empty;
			object plugItemFileName = base.Args.GetData(WorkflowActionParameters.PlugInItemFileName);
			if (plugItemFileName != null) {
				pointName = (string)base.Args.GetData(WorkflowActionParameters.PlugInItemFileName);
			}

			m_pointNameCtrl = UIFactory.CreateEditableTextControl();
			m_pointNameCtrl.LabelText = SCS900Strings.Lbl_PointName;
			m_pointNameCtrl.ValueText = NLSmartString.FromFixedText(pointName);
			panel.AddControl(m_pointNameCtrl);

			// Determine if we support logging data in receiver or not.
			if (!showStatus && !GPSInterface.TheReceivers.IsCurrentReceiverTennisball()) {
				if (loggingAvailable && ConnectGPSArgs.DataLoggingEnabled.BoolValue) {
					m_dataLoggingCtrl.SetChecked(0, true);
					m_recordingIntervalCtrl.Enabled = true;
					m_pointNameCtrl.Enabled = true;
					m_pointNameCtrl.VisibleInLayout = true;
				} else {
					// by default turn off logging
					m_dataLoggingCtrl.SetChecked(0, false);

					m_recordingIntervalCtrl.Enabled = false;
					m_pointNameCtrl.Enabled = false;
					m_pointNameCtrl.VisibleInLayout = false;

					if (!loggingAvailable) {
						m_dataLoggingCtrl.Enabled = false;
					}
				}

				// Register handler
				m_dataLoggingCtrl.ItemClick += new ItemClickHandler(m_dataLoggingCtrl_ItemClick);
			} else {
				m_dataLoggingCtrl.SetChecked(0, false);
				m_dataLoggingCtrl.VisibleInLayout = false;
				m_recordingIntervalCtrl.VisibleInLayout = false;
				m_pointNameCtrl.VisibleInLayout = false;
			}

			if (showStatus) {
				base.Args.SetData(WorkflowActionParameters.GpsLastDataLoggingEnabled, false);
			}

			if (base.Args.GetData(WorkflowActionParameters.ControllerDcm) != null) {
				m_IsDcmLogging = (bool)base.Args.GetData(WorkflowActionParameters.ControllerDcm);
			}

			if (!m_IsDcmLogging) {
				m_pointNameCtrl.VisibleInLayout = false;
			}

			return true;
		}

		/// <summary>
		/// This is called by the GpsManager whenever a report comes in.
		/// Use this opportunity to refresh your displays.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="NewStatusDataArgs"></param>
		public void GPSManager_NewStatusData(Object sender, StatusUpdateEventArg NewStatusDataArgs) {
			NLSmartString HRMS = SCS900Strings.Value_N_A;
			NLSmartString VRMS = SCS900Strings.Value_N_A;

			if (NewStatusDataArgs.Data.m_bValidData) {
				HRMS = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.HorizontalPrecision).ToString(
					NewStatusDataArgs.Data.m_dHRms, false, true);

				VRMS = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.VerticalPrecision).ToString(
					NewStatusDataArgs.Data.m_dVRms, false, true);
			}

			m_CurrentHorzPrecisions.StaticText = SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_HorzSmallAbbr, HRMS);
			m_CurrentVertPrecisions.StaticText = SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_VertSmallAbbr, VRMS);

			// the status stays initializing while the position is out of the specified precisions.
			if (ConnectGPSArgs.IsGpsPositionOutOfAccuracy(GPSInterface.TheReceivers.IsUsingNmea(),
				NewStatusDataArgs.Data.m_dHRms, NewStatusDataArgs.Data.m_dVRms)) {
				m_Status.StaticText = SCS900Strings.Value_OmniSTAR_Status_Initializing;
			} else {
				m_Status.StaticText = SCS900Strings.Value_OmniSTAR_Status_Initialized;
			}
		}

		/// <summary>
		/// Validate the data on this controller's panel.
		/// </summary>
		/// <param name="errorMsg">If the validation step failed this is the error message that is returned</param>
		/// <returns></returns>
		protected override bool OnValidateData(out NLSmartString errorMsg) {
			errorMsg = null;

			// make sure antenna height is a valid value.
			if (antHeightCtrl.ValueText.IsEmpty()) {
				errorMsg = SCS900Strings.Err_NotAValidValue;
				return false;
			}

			int measureMethodIndex = measureMethodCombo.SelectedIndex;

			//Store the last used mesure method to be used if user presses back.
			SetIntParamValue(ConnectGPSArgs.LastStaticAntMethod, measureMethodIndex);

			if (GPSInterface.TheReceivers.IsCurrentReceiverRocky()) {
				bool usesQuickRelease = false;
				// if it's Rocky, store whether a quick release method is selected
				if (measureMethodCombo.SelectedItem == SCS900Strings.Lbl_AntMeas_BottonQuickRelease ||
					measureMethodCombo.SelectedItem == SCS900Strings.Lbl_AntMeas_LeverSPS985ExtensionQR) {
					usesQuickRelease = true;
				} else {
					usesQuickRelease = false;
				}
				SetBoolParamValue(ConnectGPSArgs.LastUseQuickRelease, usesQuickRelease);
			}

			double radius = GetRadius(measureMethodIndex);
			double minSlopeDistance = GetMinSlopeDistance();

			/*
			 * CALCULATE the antenna height and slope height
			 * 
			 * 1) First set the Value of antHeight and slopeHeight depending on what the user entered
			 * 
			 *		1a) If reading the slope height, then let slope = user input, and 
			 *			calculate the antenna height from it.
			 * 
			 *		1b) If reading from the antenna height vertical value, then let antenna height = user
			 *			input, and zero out the slope height.
			 *			
			 */
			if (radius != 0) {
				IDoubleFormatter slopeHeightFormatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DynamicMeasurementWithPositiveUnit,
					new MinValidator<double>(minSlopeDistance));

				slopeHeight = slopeHeightFormatter.FromString(antHeightCtrl.ValueText.ToString());
				antennaHeight = System.Math.Sqrt(slopeHeight * slopeHeight - radius * radius);

				SetDoubleParamValue(ConnectGPSArgs.LastStaticAntennaHeight, antennaHeight);
				SetDoubleParamValue(ConnectGPSArgs.LastStaticSlopeHeight, slopeHeight);
				SetBoolParamValue(ConnectGPSArgs.LastStaticIsSlopeHt, true);
			} else {
				IDoubleFormatter antHeightFormatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DynamicMeasurementWithPositiveUnit);

				antennaHeight = antHeightFormatter.FromString(antHeightCtrl.ValueText.ToString());
				SetDoubleParamValue(ConnectGPSArgs.LastStaticAntennaHeight, antennaHeight);

				slopeHeight = 0.0;
				SetBoolParamValue(ConnectGPSArgs.LastStaticIsSlopeHt, false);
			}

			//Store the horizontal precision tolerance
			SetDoubleParamValue(ConnectGPSArgs.LastGpsHorzPrecision,
				Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DynamicMeasurementWithPositiveUnit).FromString(horzPrecisionCtrl.ValueText.ToString()));

			if (ConnectGPSArgs.LastGpsHorzPrecision.DoubleValue == 0) {
				errorMsg = SCS900Strings.Err_NotAValidValue;
				return false;
			}

			//Store the vertical precision tolerance
			SetDoubleParamValue(ConnectGPSArgs.LastGpsVertPrecision,
				Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DynamicMeasurementWithPositiveUnit).FromString(vertPrecisionCtrl.ValueText.ToString()));

			if (ConnectGPSArgs.LastGpsVertPrecision.DoubleValue == 0) {
				errorMsg = SCS900Strings.Err_NotAValidValue;
				return false;
			}

			//Process the minimum measurement time based on selected units
			try {
				int convTime = Convert.ToInt16(minMeasureTimeCtrl.ValueText.ToString());
				if (convTime <= 0) {
					errorMsg = SCS900Strings.Err_NotAValidValue;
					return false;
				}
				if (this.timeUnitCombo.SelectedIndex == 1)
					SetIntParamValue(ConnectGPSArgs.StaticModeTime, convTime * 60);
				else
					SetIntParamValue(ConnectGPSArgs.StaticModeTime, convTime);
			} catch (Exception) {
				errorMsg = SCS900Strings.Err_NotAValidValue;
				return false;
			}

			// update data logging in receiver
			SetBoolParamValue(ConnectGPSArgs.DataLoggingEnabled, m_dataLoggingCtrl.IsChecked(0));

			// validate logging interval
			try {
				int logInterval = Convert.ToInt16(m_recordingIntervalCtrl.ValueText.ToString());
				SetIntParamValue(ConnectGPSArgs.RecordingInterval, logInterval);
			} catch (Exception) {
				errorMsg = SCS900Strings.Err_NotAValidValue;
				return false;
			}

			if (m_pointNameCtrl.VisibleInLayout) {
				// in case of logging, the point name must not be empty.
				if (ConnectGPSArgs.DataLoggingEnabled.BoolValue &&
					m_pointNameCtrl.ValueText.IsEmpty()) {
					errorMsg = SCS900Strings.Err_NotAValidValue;
					return false;
				}

				// keep the last Logging point name.
				if (!m_pointNameCtrl.ValueText.IsEmpty() && m_pointNameCtrl.ValueText.ToString().Length > 8) {
					errorMsg = SCS900Strings.Err_PointNameTooLong;

					return false;
				}

				SetParamValue(ConnectGPSArgs.DataLoggingPointName, m_pointNameCtrl.ValueText);
			}

			return true;
		}

		#region Private and Protected Functions

		/// <summary>
		/// Get the name of the measurement method.
		/// </summary>
		/// <param name="method">QuickRelease, XYZ, AHA+RQ, AHA+RQE, or Marker</param>
		/// <returns>Name Of the measurement method</returns>
		protected NLSmartString GetMeasureMethodName(int method) {
			return GPSInterface.TheReceivers.GetMeasureMethodName(method);
		}

		/// <summary>
		/// Get the distance from the bottom of antenna to where you're measuring.
		/// </summary>
		/// <param name="method">The method used. See measurement method above.</param>
		/// <returns></returns>
		protected double GetRadius(int method) {
			GpsAPIWrapper.RTK_ANTENNAINFO antInfo;
			GPSInterface.TheReceivers.GetAntenna(true, out antInfo);

			antInfo.iMeasureTo = method;
			antInfo.dRadius = 0.0;

			GPSInterface.TheReceivers.GetAntennaParameters(ref antInfo);

			if (antInfo.dRadius == GpsAPIWrapper.MISSING_VALUE) {
				return 0.0;
			}

			return antInfo.dRadius;
		}

		/// <summary>
		/// Gets the slope distance that the user must enter
		/// to ensure that the correct antenna height is measured
		/// </summary>
		/// <returns></returns>
		protected double GetMinSlopeDistance() {
			double radius;
			for (int i = 0; i < 4; ++i) {
				radius = GetRadius(i);

				if (radius != 0) {
					// round up to the next millimetre
					double minSlope = System.Math.Ceiling(radius * 1000.0);
					return minSlope / 1000.0;
				}
			}

			return 0.0;
		}

		/// <summary>
		/// Executes when the user presses Finish.
		/// </summary>
		/// <returns>we return false if we don't want to continue to the next step in the workflow</returns>
		protected override bool OnAction() {
			int time = ConnectGPSArgs.StaticModeTime.IntValue;
			const int minLoggingTime = 240; // 240 seconds, 4 minutes

			// If user wants to log data, make sure we have enough time
			if (time < minLoggingTime && ConnectGPSArgs.DataLoggingEnabled.BoolValue) {
				ShowErrorMessage(SCS900Strings.Err_DataLoggingNeedsMoreTime);
				return false;
			}

			if (ConnectGPSArgs.DataLoggingEnabled.BoolValue) {
				if (!GPSInterface.TheReceivers.DoesReceiverSupportDataLogging()) {
					ShowErrorMessage(SCS900Strings.Err_DataLoggingNotSupported);
					return false;
				} else if (!GPSInterface.TheReceivers.ReceiverMemoryInstalled()) {
					ShowErrorMessage(SCS900Strings.Err_DataLoggingNoMemory);
					return false;
				} else {
					gpsRtkStatusData status = GPSInterface.TheReceivers.GetLastStatusData();

					if (status != null && status.m_bValidData && status.m_dFreeMemoryInDecHrs < ConnectGPSArgs.StaticModeTime.IntValue / 3600.0) {
						ShowErrorMessage(SCS900Strings.Err_DataLoggingNotEnoughMemeory);
						return false;
					}
				}
			}

			// get last status data to verify we have enough sats and a position, if we don't the 
			// GPS Manager will just time out attempting to do stuff in the begin measurement method.
			IDeviceData data;
			GPSInterface.TheReceivers.GetLastRawPosition(out data);
			if (data != null && data.GetDataType() == DeviceDataType.Gps) {
				GpsDeviceData gpsData = (GpsDeviceData)data;

				if (gpsData.GPSData.m_iNumSatsUsedInPos < 4) {
					ShowErrorMessage(SCS900Strings.Msg_NotEnoughSVs);
					return false;
				}
			}

			GPSInterface.TheReceivers.SetRoverAntennaHeight(ConnectGPSArgs.LastStaticAntennaHeight.DoubleValue, MEASUREMODE.MM_STATIC);

			GpsPrecisonToleranceTask.SendPrecisionsToSupportedReceivers();
			base.Args.SetData(WorkflowActionParameters.PlugInItemFileName, ConnectGPSArgs.DataLoggingPointName.StringValue);

			IGCTaskLogger logger = GetData(RuntimeDataSymbols.TaskLogger) as IGCTaskLogger;
			if (logger != null) {
				IGCTaskSection section = logger.StartSection(SCS900Strings.Task_StaticModeSettings,
					LoggerFlags.CheckRoverTime | LoggerFlags.LogRoverAntennaHeight);

				ReportGroupItem reportGroupItem = new ReportGroupItem(0u, null, null);
				reportGroupItem.AddItem(SCS900Strings.Lbl_MinMeasuringTime, ConnectGPSArgs.StaticModeTime.Value);
				reportGroupItem.AddItem(SCS900Strings.Lbl_HorizontalTolerance, ConnectGPSArgs.LastGpsHorzPrecision.ValueWithUnit);
				reportGroupItem.AddItem(SCS900Strings.Lbl_VerticalTolerance, ConnectGPSArgs.LastGpsVertPrecision.ValueWithUnit);
				reportGroupItem.AddItem(SCS900Strings.Lbl_Measuring, measureMethodCombo.SelectedItem.ToSmartString());
				if (slopeHeightField) {
					reportGroupItem.AddItem(SCS900Strings.Lbl_AntennaSlopeHeight, ConnectGPSArgs.LastStaticSlopeHeight.ValueWithUnit);
				} else {
					reportGroupItem.AddItem(SCS900Strings.Lbl_AntennaVerticalHeight, ConnectGPSArgs.LastStaticAntennaHeight.ValueWithUnit);
				}

				if (GPSInterface.TheReceivers.IsCurrentReceiverRocky()) {
					reportGroupItem.AddItem(SCS900Strings.Lbl_UsingQuickRelease,
						(ConnectGPSArgs.LastUseQuickRelease.BoolValue ? SCS900Strings.Value_Yes : SCS900Strings.Value_No));
				}

				section.AddReportGroupItem(reportGroupItem);
				section.Save();

				// make sure to clear out this controller logger
				SetData(RuntimeDataSymbols.TaskLogger, null);
			}

			return true;
		}

		#endregion

		#region Event Handlers

		private void measureMethodCombo_SelectedItemChanged(object sender, EventArgs e) {
			int index = measureMethodCombo.SelectedIndex;

			if (GetRadius(index) != 0) {
				slopeHeightField = true;
				antHeightCtrl.LabelText = SCS900Strings.Lbl_AntennaSlopeHeight;
			} else {
				antHeightCtrl.LabelText = SCS900Strings.Lbl_AntennaVerticalHeight;
				slopeHeightField = false;
			}
			RefreshPanelDisplay();
		}

		/// <summary>
		/// Event handler for data logging check control.
		/// </summary>
		/// <param name="id"></param>
		protected void m_dataLoggingCtrl_ItemClick(int id) {
			// We attemtp to turn on logging, so make sure we have enough time.
			if (m_dataLoggingCtrl.IsChecked(0)) {
				int nominalTime;
				try {
					short measureTime = Convert.ToInt16(minMeasureTimeCtrl.ValueText.ToString());
					if (timeUnitCombo.SelectedIndex == 1) {
						nominalTime = 60 * measureTime;
					} else {
						nominalTime = measureTime;
					}
				} catch (Exception) {
					ShowErrorMessage(SCS900Strings.Err_NotAValidValue);

					m_dataLoggingCtrl.SetChecked(0, false);
					return;
				}

				if (nominalTime < 240) {
					ShowErrorMessage(SCS900Strings.Err_DataLoggingNeedsMoreTime);

					m_dataLoggingCtrl.SetChecked(0, false);
					return;
				}

				m_recordingIntervalCtrl.Enabled = true;
				m_pointNameCtrl.Enabled = true;
				m_pointNameCtrl.VisibleInLayout = true;

				if (!m_IsDcmLogging) {
					m_pointNameCtrl.VisibleInLayout = false;
				}
			} else {
				// We turn off data logging.
				m_recordingIntervalCtrl.Enabled = false;
				m_pointNameCtrl.Enabled = false;
				m_pointNameCtrl.VisibleInLayout = false;
			}

			RefreshPanelDisplay();
		}

		/// <summary>
		/// Event handler for the measInfoButton.
		/// Shows the antenna sketch information.
		/// </summary>
		/// <param name="sender"></param>
		private void measInfoButton_Click(Object sender, EventArgs e) {
			// create a copy new workflow of this type
			IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(
				WORKFLOW_TYPE.WF_SUBTASK_ANTENNA_HEIGHT_SETUP);

			// Feed in parameters
			// 1) whether to load previous values
			workflow.Args.SetData(WorkflowActionParameters.AntennaSetupLoadPrevValues, slopeHeightField);

			// 2) which method is used
			if (GPSInterface.TheReceivers.IsCurrentReceiverRocky()) {
				if (measureMethodCombo.SelectedItem == SCS900Strings.Lbl_AntMeas_BottonQuickRelease ||
					measureMethodCombo.SelectedItem == SCS900Strings.Lbl_AntMeas_LeverSPS985ExtensionQR) {
					workflow.Args.SetData(WorkflowActionParameters.AntennaSetupUseQuickRelease, true);
				} else {
					workflow.Args.SetData(WorkflowActionParameters.AntennaSetupUseQuickRelease, false);
				}
			}

			// 3) pole mount
			if (GPSInterface.TheReceivers.IsCurrentReceiverTennisball()) {
				if (measureMethodCombo.SelectedItem == SCS900Strings.Lbl_AntMeas_BottomPoleMount) {
					// feed in TRUE for pole mount
					workflow.Args.SetData(WorkflowActionParameters.AntennaSetupUsePoleMount, true);
				} else {
					workflow.Args.SetData(WorkflowActionParameters.AntennaSetupUsePoleMount, false);
				}
			}


			ExecuteWorkflow(workflow);
		}

		#endregion

		protected override void OnDestroyPanel() {
			base.OnDestroyPanel();
			m_dataLoggingCtrl.ItemClick -= new ItemClickHandler(m_dataLoggingCtrl_ItemClick);
			GPSInterface.TheReceivers.NewStatusData -= new GPSInterface.NewStatusDataDelegate(GPSManager_NewStatusData);
		}
	}
	/// @}
}
