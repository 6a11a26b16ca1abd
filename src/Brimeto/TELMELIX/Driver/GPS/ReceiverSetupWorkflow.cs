/*
 * Runs the receiver setup wizard, which puts one connected receiver into rover or base mode. The
 * constructor builds a graph of panel tasks. The first page picks the setup mode. Each link then
 * chooses the next page from a predicate on an earlier task, the argument parameters listed with
 * it, or both. When a final task is reached, OnCreateFinalCommand hands the move-base flag read in
 * OnInit to SetupCommand. That command sends rover or base settings to GPSInterface.TheReceivers,
 * records the outcome in ConnectGPSArgs and builds a report. Cancelling or accepting the whole
 * workflow then detaches the receiver or pushes precision settings.
 */
using System;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.Instrument;
using Brimeto.TELMELIX.Framework.Converter;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Utilities;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;

namespace Brimeto.TELMELIX.Driver.GPS
{
	/// <summary>
	/// The page graph is built once, in the constructor. OnInit runs before the pages and prepares
	/// per-run parameters and the hidden state of the base location page. Everything the pages
	/// collect goes into ConnectGPSArgs, and the final command reads it from there rather than from
	/// the task objects.
	/// </summary>
	public class ReceiverSetupWorkflow : GPSBasePanelWorkflow
	{
		/// <summary>
		/// Kept so that OnInit can hide this page after the constructor has returned; it is the
		/// same instance that the base location links use.
		/// </summary>
		BaseLocationPanelTask baseLocationTask_;
		/// <summary>
		/// Set in OnInit and passed into SetupCommand when the final command is created, so the
		/// command knows whether a move-base request was present when the workflow started.
		/// </summary>
		bool moveBasePoint_;

		public override NLSmartString WorkflowName
		{
			get { return SCS900Strings.Workflow_ReceiverSetup; }
		}

		/// <summary>
		/// Every final task, on both the rover and the base path, gets the same command type. The
		/// move-base flag captured in OnInit travels with it, and the command checks the argument
		/// again before it uses the flag.
		/// </summary>
		protected override WorkflowCommand OnCreateFinalCommand(WorkflowPanelTask task)
		{
			return new SetupCommand(task, moveBasePoint_);
		}

		/// <summary>
		/// Each page object is created once and then reused as the source or target of many links.
		/// For example, antennaPanelTask is reached from the rover correction branches, the base
		/// name branches and the IBSS branches. A change to one page's predicates therefore affects
		/// every path that passes through that page.
		/// </summary>
		public ReceiverSetupWorkflow(IWorkflowArgs args)
			: base(args)
		{
			// This is the only initial task. All later routing hangs off its two predicates, rover
			// mode or base mode, both evaluated against LastSetupMode.
			SetupModeTask setupModeTask = new SetupModeTask(Args);
			AddInitialTask(setupModeTask);

			ConnectGpsTask connectGpsTask = new ConnectGpsTask(Args);
			GpsConnectionTask baseConnectionTask = new GpsConnectionTask(Args);
			GPSSelectBtDevicesTask selectBtDevicesTask = new GPSSelectBtDevicesTask(Args);
			GPSBaseSelectBtDevicesTask baseSelectBtDevicesTask = new GPSBaseSelectBtDevicesTask(Args);
			ConnectToReceiverTask connectToReceiverTask = new ConnectToReceiverTask(Args);
			GpsCorrectionMethodTask correctionMethodTask = new GpsCorrectionMethodTask(Args);
			QuickReleaseTask quickReleaseTask = new QuickReleaseTask(Args);
			BaseRadioChannelSelectionTask baseRadioChannelTask = new BaseRadioChannelSelectionTask(Args);
			RadioChannelSelectionTask radioChannelTask = new RadioChannelSelectionTask(Args);
			BaseRadioNetworkTask baseRadioNetworkTask = new BaseRadioNetworkTask(Args);
			RoverRadioNetworkTask roverRadioNetworkTask = new RoverRadioNetworkTask(Args);
			BaseRadioChannelComboTask baseRadioChannelComboTask = new BaseRadioChannelComboTask(Args);
			PrimaryRadioChannelComboTask radioChannelComboTask = new PrimaryRadioChannelComboTask(Args);
			RadioNetworkPanelTask radioNetworkPanelTask = new RadioNetworkPanelTask(Args);
			BaseSelectionPanelTask baseSelectionPanelTask = new BaseSelectionPanelTask(Args);
			ConnectGpsAntennaPanelTask antennaPanelTask = new ConnectGpsAntennaPanelTask(Args);
			AntennaHeightPanelTask antennaHeightTask = new AntennaHeightPanelTask(Args);
			VrsConnectionTask vrsConnectionTask = new VrsConnectionTask(Args);
			CorrectionStreamTask correctionStreamTask = new CorrectionStreamTask(Args);
			Snm910ConnectionTask snm910ConnectionTask = new Snm910ConnectionTask(Args);
			RadioSetupPanel radioSetupPanel = new RadioSetupPanel(Args);
			NtripConnectTask ntripConnectTask = new NtripConnectTask(Args);
			BaseLoginTask baseLoginTask = new BaseLoginTask(Args);
			IbssBaseSelectionTask ibssBaseSelectionTask = new IbssBaseSelectionTask(Args);
			RadioComPortTask radioComPortTask = new RadioComPortTask(Args);
			RadioBaudRateTask radioBaudRateTask = new RadioBaudRateTask(Args);
			BaseRadioBaudRateTask baseRadioBaudRateTask = new BaseRadioBaudRateTask(Args);
			InternalGpsConnectTask internalGpsConnectTask = new InternalGpsConnectTask(Args);
			OmnistarInitOptionTask omnistarInitTask = new OmnistarInitOptionTask(Args);
			RtxInitTask rtxInitTask = new RtxInitTask(Args);
			GpsPrecisonToleranceTask precisionToleranceTask = new GpsPrecisonToleranceTask(Args);
			GpsHoldStillTask holdStillTask = new GpsHoldStillTask(Args);
			new PointSelectionTask(Args);
			BaseCorrectionTask baseCorrectionTask = new BaseCorrectionTask(Args);
			BaseLocationPanelTask baseLocationTask = new BaseLocationPanelTask(Args);
			BasePointInfoTask basePointInfoTask = new BasePointInfoTask(Args);
			RadioTransmitTask radioTransmitTask = new RadioTransmitTask(Args);
			BaseAntennaHeightTask baseAntennaHeightTask = new BaseAntennaHeightTask(Args);
			RepeaterSelectTask repeaterSelectTask = new RepeaterSelectTask(Args);
			BaseCountTask baseCountTask = new BaseCountTask(Args);
			BaseIndexTask baseIndexTask = new BaseIndexTask(Args);
			WaitForCorrectionsTask waitForCorrectionsTask = new WaitForCorrectionsTask(Args);
			WlanBaseSelectionTask wlanBaseSelectionTask = new WlanBaseSelectionTask(Args);
			GpsBaseCorrectionTask gpsBaseCorrectionTask = new GpsBaseCorrectionTask(Args);
			InternetOptionTask internetOptionTask = new InternetOptionTask(Args);
			BaseNameTask baseNameTask = new BaseNameTask(Args);
			SelectBasePointTask selectBasePointTask = new SelectBasePointTask(Args, this);
			BaseStationIdTask baseStationIdTask = new BaseStationIdTask(Args);
			GpsConnectTask gpsConnectTask = new GpsConnectTask(Args);
			GpsBladeSelectionTask bladeSelectionTask = new GpsBladeSelectionTask(Args);
			ComPortSelectPanelTask comPortSelectTask = new ComPortSelectPanelTask(Args);

			// Saves the base location page so that OnInit can hide it with SetTaskHidden when a
			// move-base request is present.
			baseLocationTask_ = baseLocationTask;

			// Setup mode and receiver connection
			AddTaskLink(setupModeTask, CreateConditionChecker(new ConditionChecker(setupModeTask.IsRoverSetupMode), new Param[] { ConnectGPSArgs.LastSetupMode }), connectGpsTask);
			// Base mode skips the rover connection page and goes to the base connection page.
			// After that, the two connection paths meet again only at comPortSelectTask and
			// connectToReceiverTask.
			AddTaskLink(setupModeTask, CreateConditionChecker(new ConditionChecker(setupModeTask.IsBaseSetupMode), new Param[] { ConnectGPSArgs.LastSetupMode }), baseConnectionTask);
			AddTaskLink(connectGpsTask, CreateConditionChecker(new ConditionChecker(connectGpsTask.IsBluetoothSetup), new Param[] { ConnectGPSArgs.LastConnectionType }), selectBtDevicesTask);
			AddTaskLink(baseConnectionTask, CreateConditionChecker(new ConditionChecker(baseConnectionTask.IsFirstConnectionTypeSelected), new Param[] { ConnectGPSArgs.LastBaseConnectionType }), baseSelectBtDevicesTask);
			AddTaskLink(connectGpsTask, CreateConditionChecker(new ConditionChecker(connectGpsTask.IsCableOrAltLinkSetup), new Param[] { ConnectGPSArgs.LastConnectionType }), comPortSelectTask);
			AddTaskLink(baseConnectionTask, CreateConditionChecker(new ConditionChecker(baseConnectionTask.IsSecondConnectionTypeSelected), new Param[] { ConnectGPSArgs.LastBaseConnectionType }), comPortSelectTask);
			AddTaskLink(comPortSelectTask, CreateConditionChecker(new ConditionChecker(connectGpsTask.IsGscStoScsSelected), new Param[] { ConnectGPSArgs.LastConnectionType }), bladeSelectionTask);
			// This checker has only a parameter list and no predicate. Once a COM port is chosen,
			// the flow goes on to connect to the receiver unless the blade selection link on the
			// line above applies.
			AddTaskLink(comPortSelectTask, CreateConditionChecker(new Param[] { ConnectGPSArgs.LastUsedComPort }), connectToReceiverTask);
			// Blade selection ends the workflow straight away. No correction, antenna or base
			// pages follow it, although the setup command still runs.
			SetFinalTask(bladeSelectionTask);
			// The emulator and internet-receiver connection types skip device and port selection
			// and jump straight to the rover correction method page.
			AddTaskLink(connectGpsTask, CreateConditionChecker(new ConditionChecker(connectGpsTask.IsEmulatorSelected), new Param[] { ConnectGPSArgs.LastConnectionType }), correctionMethodTask);
			AddTaskLink(connectGpsTask, CreateConditionChecker(new ConditionChecker(connectGpsTask.IsInternetReceiverSelected), new Param[] { ConnectGPSArgs.LastConnectionType }), correctionMethodTask);
			AddTaskLink(baseConnectionTask, CreateConditionChecker(new ConditionChecker(baseConnectionTask.ShouldScanBluetooth), new Param[] { ConnectGPSArgs.LastBaseConnectionType }), baseCorrectionTask);
			AddTaskLink(connectGpsTask, CreateConditionChecker(new ConditionChecker(connectGpsTask.IsInternalSetup), new Param[] { ConnectGPSArgs.LastConnectionType }), internalGpsConnectTask);
			// Three receiver-model predicates on the same selection task all lead to the
			// correction method page. The model only changes which predicate matches, not where
			// the flow goes next.
			AddTaskLink(selectBtDevicesTask, CreateConditionChecker(new ConditionChecker(selectBtDevicesTask.ReceiverIsSPS985), new Param[] { ConnectGPSArgs.LastBtDeviceIsConnected }), correctionMethodTask);
			AddTaskLink(selectBtDevicesTask, CreateConditionChecker(new ConditionChecker(selectBtDevicesTask.ReceiverIsNotSPSx85), new Param[] { ConnectGPSArgs.LastBtDeviceIsConnected }), correctionMethodTask);
			AddTaskLink(selectBtDevicesTask, CreateConditionChecker(new ConditionChecker(selectBtDevicesTask.ReceiverIsSPS585), new Param[] { ConnectGPSArgs.LastBtDeviceIsConnected }), correctionMethodTask);
			AddTaskLink(baseSelectBtDevicesTask, CreateConditionChecker(new Param[] { ConnectGPSArgs.LastBaseBtDeviceIsConnected }), baseCorrectionTask);
			// These links pass a bare ConditionChecker with no parameter list. Routing after the
			// receiver connection depends only on what connectToReceiverTask reports: rover models
			// go to the rover correction page and a base receiver goes to the base correction
			// page.
			AddTaskLink(connectToReceiverTask, new ConditionChecker(connectToReceiverTask.CanUseRoverSps985), correctionMethodTask);
			AddTaskLink(connectToReceiverTask, new ConditionChecker(connectToReceiverTask.CanUseRoverSps585), correctionMethodTask);
			AddTaskLink(connectToReceiverTask, new ConditionChecker(connectToReceiverTask.CanUseRoverNonSps), correctionMethodTask);
			AddTaskLink(connectToReceiverTask, new ConditionChecker(connectToReceiverTask.CanConnectBaseReceiver), baseCorrectionTask);

			// Base correction and radio
			AddTaskLink(baseCorrectionTask, CreateConditionChecker(new ConditionChecker(baseCorrectionTask.IsBluetoothRadioSelected), new Param[] { ConnectGPSArgs.LastBaseCorrectionMethod }), radioSetupPanel);
			// radioSetupPanel is also on the rover path (see the rover correction method links).
			// Here its base predicates are keyed on LastBaseBtRadioName, while the rover links
			// further down use LastBtRadioName.
			AddTaskLink(radioSetupPanel, CreateConditionChecker(new ConditionChecker(radioSetupPanel.IsBaseNon900IPRadio), new Param[] { ConnectGPSArgs.LastBaseBtRadioName }), baseRadioNetworkTask);
			AddTaskLink(radioSetupPanel, CreateConditionChecker(new ConditionChecker(radioSetupPanel.IsBase900IPRadio), new Param[] { ConnectGPSArgs.LastBaseBtRadioName }), baseLocationTask);
			// Base radios are split into several paths here. Some 900 MHz radios first ask how
			// many bases there are. Other 900 MHz radios go to the network page. IP radios, WLAN
			// and the radio selected by IsGeoRadioSelected go straight to base location. The radio
			// matched by UsesPacCrestRadio goes to its channel combo. Other radios go through port
			// and baud pages. The IBSS option goes to internet options.
			AddTaskLink(baseCorrectionTask, CreateConditionChecker(new ConditionChecker(baseCorrectionTask.Uses900MhzNonPacCrestRadio), new Param[] { ConnectGPSArgs.LastBaseCorrectionMethod }), baseCountTask);
			AddTaskLink(baseCorrectionTask, CreateConditionChecker(new ConditionChecker(baseCorrectionTask.Uses900MhzNonIpRadio), new Param[] { ConnectGPSArgs.LastBaseCorrectionMethod }), baseRadioNetworkTask);
			AddTaskLink(baseCorrectionTask, CreateConditionChecker(new ConditionChecker(baseCorrectionTask.Uses900MhzIpRadio), new Param[] { ConnectGPSArgs.LastBaseCorrectionMethod }), baseLocationTask);
			AddTaskLink(baseCorrectionTask, CreateConditionChecker(new ConditionChecker(baseCorrectionTask.UsesPacCrestRadio), new Param[] { ConnectGPSArgs.LastBaseCorrectionMethod }), baseRadioChannelComboTask);
			AddTaskLink(baseCorrectionTask, CreateConditionChecker(new ConditionChecker(baseCorrectionTask.IsOtherRadioSelected), new Param[] { ConnectGPSArgs.LastBaseCorrectionMethod }), radioComPortTask);
			AddTaskLink(baseCorrectionTask, CreateConditionChecker(new ConditionChecker(baseCorrectionTask.IsIbssRadioSelected), new Param[] { ConnectGPSArgs.LastBaseCorrectionMethod }), internetOptionTask);
			AddTaskLink(baseCorrectionTask, CreateConditionChecker(new ConditionChecker(baseCorrectionTask.IsWlanSelected), new Param[] { ConnectGPSArgs.LastBaseCorrectionMethod }), baseLocationTask);
			AddTaskLink(baseCorrectionTask, CreateConditionChecker(new ConditionChecker(baseCorrectionTask.IsGeoRadioSelected), new Param[] { ConnectGPSArgs.LastBaseCorrectionMethod }), baseLocationTask);
			// More than one base leads to picking this base's index. A single base leads to
			// repeater selection. Both then go to the channel page, so NumOfBases and BaseIndex
			// are filled before SetupCommand reads them for the multi-base fields.
			AddTaskLink(baseCountTask, CreateConditionChecker(new ConditionChecker(baseCountTask.HasMultipleBases), new Param[] { ConnectGPSArgs.NumOfBases }), baseIndexTask);
			AddTaskLink(baseCountTask, CreateConditionChecker(new ConditionChecker(baseCountTask.HasSingleBase), new Param[] { ConnectGPSArgs.NumOfBases }), repeaterSelectTask);
			AddTaskLink(baseIndexTask, CreateConditionChecker(new Param[] { ConnectGPSArgs.BaseIndex }), baseRadioChannelTask);
			AddTaskLink(repeaterSelectTask, CreateConditionChecker(new Param[] { ConnectGPSArgs.NumOfRepeaters }), baseRadioChannelTask);
			// The same channel and network pages serve the IBSS and non-IBSS base paths. IBSS
			// skips base location and goes straight to the antenna page.
			AddTaskLink(baseRadioChannelTask, CreateConditionChecker(new ConditionChecker(baseCorrectionTask.IsNotIbssRadioSelected), new Param[] { ConnectGPSArgs.LastBaseRadioChannel }), baseLocationTask);
			AddTaskLink(baseRadioChannelTask, CreateConditionChecker(new ConditionChecker(baseCorrectionTask.IsIbssRadioSelected), new Param[] { ConnectGPSArgs.LastBaseRadioChannel }), antennaPanelTask);
			AddTaskLink(baseRadioNetworkTask, CreateConditionChecker(new ConditionChecker(baseCorrectionTask.IsNotIbssRadioSelected), new Param[] { ConnectGPSArgs.LastBaseRadioNetwork }), baseLocationTask);
			AddTaskLink(baseRadioNetworkTask, CreateConditionChecker(new ConditionChecker(baseCorrectionTask.IsIbssRadioSelected), new Param[] { ConnectGPSArgs.LastBaseRadioNetwork }), antennaPanelTask);
			// These base pages are guarded by base mode because radioComPortTask is shared with
			// the rover path. The rover link out of it (in the rover radio section) is guarded by
			// rover mode, so only one of the two links can fire.
			AddTaskLink(baseRadioChannelComboTask, CreateConditionChecker(new ConditionChecker(setupModeTask.IsBaseSetupMode), new Param[] { ConnectGPSArgs.LastBaseRadioChannel }), baseLocationTask);
			AddTaskLink(radioComPortTask, CreateConditionChecker(new ConditionChecker(setupModeTask.IsBaseSetupMode), new Param[] { ConnectGPSArgs.LastBaseRadioPort }), baseRadioBaudRateTask);
			AddTaskLink(baseRadioBaudRateTask, CreateConditionChecker(new ConditionChecker(setupModeTask.IsBaseSetupMode), new Param[] { ConnectGPSArgs.LastBaseRadioBaudRate }), baseLocationTask);

			// Base location
			AddTaskLink(baseLocationTask, CreateConditionChecker(new ConditionChecker(baseLocationTask.IsBaseLocationComplete), new Param[0]), baseNameTask);
			// The base location page is a hub with three exits. Once location is complete the flow
			// moves to the base name. When information is missing, a point is picked. When
			// relocation is needed, base point details are shown.
			AddTaskLink(baseLocationTask, CreateConditionChecker(new ConditionChecker(baseLocationTask.IsBaseInfoMissing), new Param[] { ConnectGPSArgs.LastBaseLocationOption }), selectBasePointTask);
			AddTaskLink(baseLocationTask, CreateConditionChecker(new ConditionChecker(baseLocationTask.NeedsBaseRelocation), new Param[] { ConnectGPSArgs.LastBaseLocationOption }), basePointInfoTask);
			// These unconditional links send both detail pages back to the base location page. The
			// hub is revisited until IsBaseLocationComplete holds. When moveBasePoint_ hides the
			// hub, OnInit has already decided this part.
			AddTaskLink(basePointInfoTask, baseLocationTask);
			AddTaskLink(selectBasePointTask, baseLocationTask);
			// The IBSS path goes through internet options, an optional modem connection page and a
			// login page. It then rejoins the base location hub.
			AddTaskLink(internetOptionTask, CreateConditionChecker(new ConditionChecker(internetOptionTask.IsSnm910Selected), new Param[] { ConnectGPSArgs.BaseInternetOption }), snm910ConnectionTask);
			AddTaskLink(internetOptionTask, CreateConditionChecker(new ConditionChecker(internetOptionTask.IsOtherInternetOption), new Param[] { ConnectGPSArgs.BaseInternetOption }), baseLoginTask);
			AddTaskLink(snm910ConnectionTask, CreateConditionChecker(new Param[] { ConnectGPSArgs.LastSNM910Apn }), baseLoginTask);
			AddTaskLink(baseLoginTask, CreateConditionChecker(new Param[] { ConnectGPSArgs.LastBaseDeviceId, ConnectGPSArgs.HasBaseDeviceInfo }), baseLocationTask);
			// After the base name, the next page depends on how the base correction task is
			// configured. An internal radio first goes to the transmit question. An external
			// antenna, or the case where no internal radio is used, goes to the antenna type page.
			// An internal antenna goes straight to base antenna height.
			AddTaskLink(baseNameTask, CreateConditionChecker(new ConditionChecker(baseCorrectionTask.IsInternalRadioReceiverSetup), new Param[] { ConnectGPSArgs.LastBasePointName }), radioTransmitTask);
			AddTaskLink(baseNameTask, CreateConditionChecker(new ConditionChecker(baseCorrectionTask.IsNoInternalRadioReceiverSetup), new Param[] { ConnectGPSArgs.LastBasePointName }), antennaPanelTask);
			AddTaskLink(baseNameTask, CreateConditionChecker(new ConditionChecker(baseCorrectionTask.IsExternalAntennaSetup), new Param[] { ConnectGPSArgs.LastBasePointName }), antennaPanelTask);
			AddTaskLink(baseNameTask, CreateConditionChecker(new ConditionChecker(baseCorrectionTask.IsInternalAntennaSetup), new Param[] { ConnectGPSArgs.LastBasePointName }), baseAntennaHeightTask);
			// The transmit page decides whether the internal radio is set up here. It leads either
			// to base count, to the 900 MHz network page, or past the radio to the antenna page.
			AddTaskLink(radioTransmitTask, CreateConditionChecker(new ConditionChecker(radioTransmitTask.IsNotLastBase900Mhz), new Param[] { ConnectGPSArgs.TransmitByRadio }), baseCountTask);
			AddTaskLink(radioTransmitTask, CreateConditionChecker(new ConditionChecker(radioTransmitTask.IsLastBase900Mhz), new Param[] { ConnectGPSArgs.TransmitByRadio }), baseRadioNetworkTask);
			AddTaskLink(radioTransmitTask, CreateConditionChecker(new ConditionChecker(radioTransmitTask.IsMethod3WithoutRadio), new Param[] { ConnectGPSArgs.TransmitByRadio }), antennaPanelTask);
			AddTaskLink(antennaPanelTask, CreateConditionChecker(new ConditionChecker(setupModeTask.IsBaseSetupMode), new Param[] { ConnectGPSArgs.LastBaseAntennaType }), baseAntennaHeightTask);
			AddTaskLink(baseAntennaHeightTask, CreateConditionChecker(new ConditionChecker(baseCorrectionTask.DoesNotUseCustomLocation), new Param[] { ConnectGPSArgs.LastBaseAntennaHeight }), gpsBaseCorrectionTask);
			AddTaskLink(gpsBaseCorrectionTask, CreateConditionChecker(new ConditionChecker(gpsBaseCorrectionTask.IsRtcmEnabled), new Param[] { ConnectGPSArgs.UseRTCM }), baseStationIdTask);
			// The base path can end in three places: antenna height with a custom location, the
			// correction format page with UseCMRx, or the station ID page, which is reached only
			// when RTCM is enabled.
			SetFinalTask(baseAntennaHeightTask, CreateConditionChecker(new ConditionChecker(baseCorrectionTask.UsesCustomLocation), new Param[] { ConnectGPSArgs.LastBaseAntennaHeight }));
			SetFinalTask(gpsBaseCorrectionTask, CreateConditionChecker(new Param[] { ConnectGPSArgs.UseCMRx }));
			SetFinalTask(baseStationIdTask, CreateConditionChecker(new Param[] { ConnectGPSArgs.UseRTCM }));

			// Rover correction method
			AddTaskLink(correctionMethodTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsFourteenMethod), new Param[] { ConnectGPSArgs.LastCorrectionMethod }), gpsConnectTask);
			AddTaskLink(gpsConnectTask, CreateConditionChecker(new ConditionChecker(gpsConnectTask.CanUseRadio900), new Param[] { ConnectGPSArgs.LastCorrectionType }), roverRadioNetworkTask);
			AddTaskLink(gpsConnectTask, CreateConditionChecker(new ConditionChecker(gpsConnectTask.CanUsePacCrest), new Param[] { ConnectGPSArgs.LastCorrectionType }), radioChannelTask);
			AddTaskLink(gpsConnectTask, CreateConditionChecker(new ConditionChecker(gpsConnectTask.UsesWifiCorrection), new Param[] { ConnectGPSArgs.LastCorrectionType }), wlanBaseSelectionTask);
			// 900 MHz non-IP radios pick a network. The controller's own radio goes to its network
			// page and then waits. 900 MHz IP radios wait for corrections before the base list is
			// shown.
			AddTaskLink(correctionMethodTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsNot900MhzIpRadio), new Param[] { ConnectGPSArgs.LastCorrectionMethod }), roverRadioNetworkTask);
			AddTaskLink(correctionMethodTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsControllerRadioMethod), new Param[] { ConnectGPSArgs.LastCorrectionMethod }), radioNetworkPanelTask);
			AddTaskLink(correctionMethodTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.Is900MhzIpRadio), new Param[] { ConnectGPSArgs.LastCorrectionMethod }), waitForCorrectionsTask);
			// Waiting for corrections always continues to base selection, so the base list is
			// shown only after corrections have been awaited.
			AddTaskLink(waitForCorrectionsTask, baseSelectionPanelTask);
			AddTaskLink(correctionMethodTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsPacCrestRadio), new Param[] { ConnectGPSArgs.LastCorrectionMethod }), radioChannelComboTask);
			AddTaskLink(correctionMethodTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsNotPacCrestRadio), new Param[] { ConnectGPSArgs.LastCorrectionMethod }), radioChannelTask);
			AddTaskLink(correctionMethodTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsInternetMethod), new Param[] { ConnectGPSArgs.LastCorrectionMethod }), vrsConnectionTask);
			AddTaskLink(correctionMethodTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsCabledRadioMethod), new Param[] { ConnectGPSArgs.LastCorrectionMethod }), ntripConnectTask);
			// On the rover path, the Bluetooth radio page splits into three on LastBtRadioName:
			// other modems go to network selection, the radio matched by IsRemotePacCrestRadio
			// goes to its channel combo, and 900 MHz IP radios go to the wait page.
			AddTaskLink(correctionMethodTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsBluetoothRadioMethod), new Param[] { ConnectGPSArgs.LastCorrectionMethod }), radioSetupPanel);
			AddTaskLink(radioSetupPanel, CreateConditionChecker(new ConditionChecker(radioSetupPanel.IsRemoteRadioOtherModem), new Param[] { ConnectGPSArgs.LastBtRadioName }), roverRadioNetworkTask);
			AddTaskLink(radioSetupPanel, CreateConditionChecker(new ConditionChecker(radioSetupPanel.IsRemotePacCrestRadio), new Param[] { ConnectGPSArgs.LastBtRadioName }), radioChannelComboTask);
			AddTaskLink(radioSetupPanel, CreateConditionChecker(new ConditionChecker(radioSetupPanel.IsRemote900IPRadio), new Param[] { ConnectGPSArgs.LastBtRadioName }), waitForCorrectionsTask);
			AddTaskLink(correctionMethodTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsSpecialRadioMethod), new Param[] { ConnectGPSArgs.LastCorrectionMethod }), radioComPortTask);
			// The satellite-based methods branch four ways on the antenna. An external antenna
			// goes to the antenna type page. One receiver model goes to the quick release page.
			// The other models go straight to rover antenna height. The same four-way split
			// appears again for RTX, Omnistar, IBSS, VRS, correction stream and base selection.
			AddTaskLink(correctionMethodTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsWaasWithExternalAntenna), new Param[] { ConnectGPSArgs.LastCorrectionMethod }), antennaPanelTask);
			AddTaskLink(correctionMethodTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsWaasWithSps985Antenna), new Param[] { ConnectGPSArgs.LastCorrectionMethod }), quickReleaseTask);
			AddTaskLink(correctionMethodTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsWaasWithSps585Antenna), new Param[] { ConnectGPSArgs.LastCorrectionMethod }), antennaHeightTask);
			AddTaskLink(correctionMethodTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsWaasWithSpsNon585Antenna), new Param[] { ConnectGPSArgs.LastCorrectionMethod }), antennaHeightTask);
			AddTaskLink(correctionMethodTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsOmnistarMethod), new Param[] { ConnectGPSArgs.LastCorrectionMethod }), omnistarInitTask);
			AddTaskLink(correctionMethodTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsWifiMethod), new Param[] { ConnectGPSArgs.LastCorrectionMethod }), wlanBaseSelectionTask);
			AddTaskLink(correctionMethodTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsNineWithExternalAntenna), new Param[] { ConnectGPSArgs.LastCorrectionMethod }), antennaPanelTask);
			AddTaskLink(correctionMethodTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsNineWithSps985Antenna), new Param[] { ConnectGPSArgs.LastCorrectionMethod }), quickReleaseTask);
			AddTaskLink(correctionMethodTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsNineWithSps585Antenna), new Param[] { ConnectGPSArgs.LastCorrectionMethod }), antennaHeightTask);
			AddTaskLink(correctionMethodTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsNineWithSpsNon585Antenna), new Param[] { ConnectGPSArgs.LastCorrectionMethod }), antennaHeightTask);
			// RTX first goes to the precision tolerance page. From there a separate link goes to
			// RTX initialisation, and only after that to the antenna pages.
			AddTaskLink(correctionMethodTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsRtxMethod), new Param[] { ConnectGPSArgs.LastCorrectionMethod }), precisionToleranceTask);
			AddTaskLink(radioNetworkPanelTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsControllerRadioMethod), new Param[] { ConnectGPSArgs.LastCorrectionMethod }), waitForCorrectionsTask);
			// Omnistar runs initialisation options before the tolerance page, which is the reverse
			// of the RTX order.
			AddTaskLink(omnistarInitTask, CreateConditionChecker(new Param[] { ConnectGPSArgs.LastOmnistarInitOption }), precisionToleranceTask);
			AddTaskLink(rtxInitTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsExternalAntennaEnabled), new Param[] { ConnectGPSArgs.LastRtxInitOption }), antennaPanelTask);
			AddTaskLink(rtxInitTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsSps985WithoutExternalAntenna), new Param[] { ConnectGPSArgs.LastRtxInitOption }), quickReleaseTask);
			AddTaskLink(rtxInitTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsSps585WithoutExternalAntenna), new Param[] { ConnectGPSArgs.LastRtxInitOption }), antennaHeightTask);
			AddTaskLink(rtxInitTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsSpsNon585WithoutExternalAntenna), new Param[] { ConnectGPSArgs.LastRtxInitOption }), antennaHeightTask);
			AddTaskLink(precisionToleranceTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsOmnistarWithExternalAntenna), new Param[] { ConnectGPSArgs.LastGpsHorzPrecision }), antennaPanelTask);
			AddTaskLink(precisionToleranceTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsOmnistarWithSps985Antenna), new Param[] { ConnectGPSArgs.LastGpsHorzPrecision }), quickReleaseTask);
			AddTaskLink(precisionToleranceTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsOmnistarWithSps585Antenna), new Param[] { ConnectGPSArgs.LastGpsHorzPrecision }), antennaHeightTask);
			AddTaskLink(precisionToleranceTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsOmnistarWithSpsNon585Antenna), new Param[] { ConnectGPSArgs.LastGpsHorzPrecision }), antennaHeightTask);
			AddTaskLink(precisionToleranceTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsRtxMethod), new Param[] { ConnectGPSArgs.LastGpsHorzPrecision }), rtxInitTask);
			AddTaskLink(precisionToleranceTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsRtxWithExternalAntenna), new Param[] { ConnectGPSArgs.LastGpsHorzPrecision }), antennaPanelTask);
			AddTaskLink(precisionToleranceTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsRtxWithSps985Antenna), new Param[] { ConnectGPSArgs.LastGpsHorzPrecision }), quickReleaseTask);
			AddTaskLink(precisionToleranceTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsRtxWithSps585Antenna), new Param[] { ConnectGPSArgs.LastGpsHorzPrecision }), antennaHeightTask);
			AddTaskLink(precisionToleranceTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsRtxWithSpsNon585Antenna), new Param[] { ConnectGPSArgs.LastGpsHorzPrecision }), antennaHeightTask);

			// Rover radio and internet connection
			AddTaskLink(radioComPortTask, CreateConditionChecker(new ConditionChecker(setupModeTask.IsRoverSetupMode), new Param[] { ConnectGPSArgs.LastRadioPort }), radioBaudRateTask);
			AddTaskLink(ntripConnectTask, CreateConditionChecker(new ConditionChecker(setupModeTask.IsRoverSetupMode), new Param[] { ConnectGPSArgs.LastDeviceId, ConnectGPSArgs.HasDeviceInfo }), ibssBaseSelectionTask);
			AddTaskLink(ibssBaseSelectionTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsExternalAntennaEnabled), new Param[] { ConnectGPSArgs.LastIbssBaseName }), antennaPanelTask);
			AddTaskLink(ibssBaseSelectionTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsSps985WithoutExternalAntenna), new Param[] { ConnectGPSArgs.LastIbssBaseName }), quickReleaseTask);
			AddTaskLink(ibssBaseSelectionTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsSps585WithoutExternalAntenna), new Param[] { ConnectGPSArgs.LastIbssBaseName }), antennaHeightTask);
			AddTaskLink(ibssBaseSelectionTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsSpsNon585WithoutExternalAntenna), new Param[] { ConnectGPSArgs.LastIbssBaseName }), antennaHeightTask);
			// VRS has two kinds of exit. The direct-connection predicates (Param[0]) go straight
			// to the antenna pages. A non-direct connection first chooses a correction stream. A
			// confirmed server then also leads to the antenna pages, split by antenna.
			AddTaskLink(vrsConnectionTask, CreateConditionChecker(new ConditionChecker(vrsConnectionTask.IsNotDirectConnect), new Param[] { ConnectGPSArgs.LastServerIsConfirmed }), correctionStreamTask);
			AddTaskLink(vrsConnectionTask, CreateConditionChecker(new ConditionChecker(vrsConnectionTask.IsDirectWithExternalAntenna), new Param[0]), antennaPanelTask);
			AddTaskLink(vrsConnectionTask, CreateConditionChecker(new ConditionChecker(vrsConnectionTask.IsDirectInternalSps985), new Param[0]), quickReleaseTask);
			AddTaskLink(vrsConnectionTask, CreateConditionChecker(new ConditionChecker(vrsConnectionTask.IsDirectInternalSps585), new Param[0]), antennaHeightTask);
			AddTaskLink(vrsConnectionTask, CreateConditionChecker(new ConditionChecker(vrsConnectionTask.IsDirectInternalOtherReceiver), new Param[0]), antennaHeightTask);
			AddTaskLink(correctionStreamTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsExternalAntennaEnabled), new Param[] { ConnectGPSArgs.LastCorrectionStream }), antennaPanelTask);
			AddTaskLink(correctionStreamTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsSps985WithoutExternalAntenna), new Param[] { ConnectGPSArgs.LastCorrectionStream }), quickReleaseTask);
			AddTaskLink(correctionStreamTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsSps585WithoutExternalAntenna), new Param[] { ConnectGPSArgs.LastCorrectionStream }), antennaHeightTask);
			AddTaskLink(correctionStreamTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsSpsNon585WithoutExternalAntenna), new Param[] { ConnectGPSArgs.LastCorrectionStream }), antennaHeightTask);
			AddTaskLink(vrsConnectionTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsExternalAntennaEnabled), new Param[] { ConnectGPSArgs.LastServerIsConfirmed }), antennaPanelTask);
			AddTaskLink(vrsConnectionTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsSps985WithoutExternalAntenna), new Param[] { ConnectGPSArgs.LastServerIsConfirmed }), quickReleaseTask);
			AddTaskLink(vrsConnectionTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsSps585WithoutExternalAntenna), new Param[] { ConnectGPSArgs.LastServerIsConfirmed }), antennaHeightTask);
			AddTaskLink(vrsConnectionTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsSpsNon585WithoutExternalAntenna), new Param[] { ConnectGPSArgs.LastServerIsConfirmed }), antennaHeightTask);
			AddTaskLink(roverRadioNetworkTask, CreateConditionChecker(new Param[] { ConnectGPSArgs.LastRadioNetwork }), baseSelectionPanelTask);
			AddTaskLink(radioChannelTask, CreateConditionChecker(new Param[] { ConnectGPSArgs.LastRadioFrequency }), baseSelectionPanelTask);
			AddTaskLink(radioChannelComboTask, CreateConditionChecker(new Param[] { ConnectGPSArgs.LastRadioChannel }), baseSelectionPanelTask);
			// WLAN base selection has only two receiver-model exits: quick release for one model,
			// antenna height for the other.
			AddTaskLink(wlanBaseSelectionTask, CreateConditionChecker(new ConditionChecker(ConnectGPSArgs.LastReceiverIsSPS985), new Param[] { ConnectGPSArgs.LastConnectedWifiNetwork, ConnectGPSArgs.LastBaseName }), quickReleaseTask);
			AddTaskLink(wlanBaseSelectionTask, CreateConditionChecker(new ConditionChecker(ConnectGPSArgs.LastReceiverIsSPS585), new Param[] { ConnectGPSArgs.LastConnectedWifiNetwork, ConnectGPSArgs.LastBaseName }), antennaHeightTask);
			AddTaskLink(baseSelectionPanelTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsExternalAntennaEnabled), new Param[] { ConnectGPSArgs.LastBaseName }), antennaPanelTask);
			AddTaskLink(baseSelectionPanelTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsSps985WithoutExternalAntenna), new Param[] { ConnectGPSArgs.LastBaseName }), quickReleaseTask);
			AddTaskLink(baseSelectionPanelTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsSps585WithoutExternalAntenna), new Param[] { ConnectGPSArgs.LastBaseName }), antennaHeightTask);
			AddTaskLink(baseSelectionPanelTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsSpsNon585WithoutExternalAntenna), new Param[] { ConnectGPSArgs.LastBaseName }), antennaHeightTask);
			// In rover mode, the baud rate page leads to waiting for corrections, the same path
			// the controller radio and IP radios use.
			AddTaskLink(radioBaudRateTask, CreateConditionChecker(new ConditionChecker(setupModeTask.IsRoverSetupMode), new Param[] { ConnectGPSArgs.LastRadioBaudRate }), waitForCorrectionsTask);

			// Antenna
			AddTaskLink(antennaPanelTask, CreateConditionChecker(new ConditionChecker(setupModeTask.IsRoverSetupMode), new Param[] { ConnectGPSArgs.LastAntennaType }), antennaHeightTask);
			// A receiver inside the controller skips the correction pages and goes straight to
			// antenna height.
			AddTaskLink(internalGpsConnectTask, antennaHeightTask);
			AddTaskLink(quickReleaseTask, CreateConditionChecker(new Param[] { ConnectGPSArgs.LastUseQuickRelease }), antennaHeightTask);
			AddTaskLink(antennaHeightTask, CreateConditionChecker(new ConditionChecker(correctionMethodTask.IsOmnistarMethod), new Param[] { ConnectGPSArgs.LastAntennaHeight }), holdStillTask);
			SetFinalTask(holdStillTask);
			SetFinalTask(antennaHeightTask, CreateConditionChecker(new ConditionChecker(setupModeTask.IsRoverSetupMode), new Param[] { ConnectGPSArgs.LastAntennaHeight }));

			// These two pages are also registered as stand-alone wizards with their own titles.
			// They are the same instances that loop back to the base location hub.
			AddWizard(SCS900Strings.Workflow_BaseInformation, new WorkflowPanelTask[] { basePointInfoTask });
			AddWizard(SCS900Strings.Task_SelectXFormat(SCS900Strings.Item_PointLC), new WorkflowPanelTask[] { selectBasePointTask });
		}

		/// <summary>
		/// Runs before any page is shown. It clears results left over from an earlier run and
		/// pre-fills the setup mode from the host. It also decides whether the base location page
		/// is shown.
		/// </summary>
		protected override bool OnInit()
		{
			SetParamValue(ConnectGPSArgs.WlanEncryptionKey, ConnectGPSArgs.WlanEncryptionKey.Value);
			// These parameters are reset at the start of every run, so the received base name and
			// position, the temporary radio connection state and HasSetMode never carry over from
			// an earlier run.
			SetBoolParamValue(ConnectGPSArgs.ReinitRtkEngine, false);
			// The received base name and coordinates are cleared here. BuildRoverReport reads them
			// later, so a rover report shows only values set during this run.
			ResetParamValue(ConnectGPSArgs.ReceivedBaseName);
			ResetParamValue(ConnectGPSArgs.ReceivedBaseLatitude);
			ResetParamValue(ConnectGPSArgs.ReceivedBaseLongitude);
			ResetParamValue(ConnectGPSArgs.ReceivedBaseHeight);
			ResetParamValue(ConnectGPSArgs.TempConnectedToBtRadio);
			ResetParamValue(ConnectGPSArgs.TempBtRadioPort);
			SetBoolParamValue(WirelessModeArgs.HasSetMode, false);

			// The received base name is seeded from the last base name when that name is valid.
			// Because of this, the rover report can show a base name even when no new one arrives
			// during the run.
			if (ConnectGPSArgs.LastBaseName.IsValid)
			{
				SetParamValue(ConnectGPSArgs.ReceivedBaseName, ConnectGPSArgs.LastBaseName.Value);
			}
			// Reset here; SetupCommand reads MultipleBasesFound to choose between a specific base
			// index and -1.
			SetBoolParamValue(ConnectGPSArgs.MultipleBasesFound, false);

			// The setup mode and the move-base flag are read under hidden keys; without a setup mode from
			// the host, the user chooses it on the first page, and the base is not moved. The keys are one
			// empty key, under which the clear-channel check also stores its result: the flag counts only
			// when the host handed it in.
			object setupModeData = Args.GetData(StringDecryptor.Decrypt("", 63685));
			// The setup mode is taken only when the host passed a boxed int. Any other type, or no
			// value at all, leaves LastSetupMode untouched.
			if (setupModeData is int)
			{
				SetIntParamValue(ConnectGPSArgs.LastSetupMode, (int)setupModeData);
				GpsSetupMode setupMode = (GpsSetupMode)setupModeData;
				// A rover mode passed by the host, with no earlier completed rover setup, is
				// undone again. The mode and connection type are reset, so the first pages ask for
				// them instead of reusing defaults. HasLastRoverSetup is set only by a successful
				// rover setup in CompleteSetup.
				if (setupMode == GpsSetupMode.Rover && !ConnectGPSArgs.HasLastRoverSetup.BoolValue)
				{
					ResetParamValue(ConnectGPSArgs.LastSetupMode);
					ResetParamValue(ConnectGPSArgs.LastConnectionType);
				}
			}

			// Without a completed base setup, the stored base connection type is cleared, so the
			// base connection page starts with no earlier choice.
			if (!ConnectGPSArgs.HasLastBaseSetup.BoolValue)
			{
				ResetParamValue(ConnectGPSArgs.LastBaseConnectionType);
			}

			// The flag is true only when the stored object is a boxed bool equal to true. A
			// missing value, another type or false all give false.
			moveBasePoint_ = Args.GetData(StringDecryptor.Decrypt("", 63397)) as bool? == true;
			// While moving a base point, the base location hub is hidden, and SetupCommand later
			// copies the stored move-base coordinates into the base position.
			SetTaskHidden(baseLocationTask_, moveBasePoint_);

			// Runs the base initialisation only after all parameters are prepared, and returns its
			// result unchanged.
			return base.OnInit();
		}

		/// <summary>
		/// On cancel, a fake receiver is disconnected completely. A real receiver is only detached,
		/// by clearing the active receiver handle.
		/// </summary>
		protected override bool OnWorkflowCancel()
		{
			if (GPSInterface.TheReceivers.IsFakeGPS)
				GPSInterface.TheReceivers.DisconnectGps();
			else
				GPSInterface.TheReceivers.SetActiveReceiver(IntPtr.Zero);

			return base.OnWorkflowCancel();
		}

		/// <summary>
		/// On accept, the chosen precision tolerances are sent to the receivers first. After that,
		/// the version warning is checked against the connected receivers, and then the base accept
		/// logic runs.
		/// </summary>
		protected override bool OnWorkflowAccept()
		{
			GpsPrecisonToleranceTask.SendPrecisionsToSupportedReceivers();
			GPSInterface.TheReceivers.Application.ComponentController.DisplayVersionWarning(GPSInterface.TheReceivers, DisplayVersionWarningFlags.None);
			return base.OnWorkflowAccept();
		}

		/// <summary>
		/// Runs the final receiver configuration as an asynchronous step. OnStart shows the wait
		/// message. OnExecute configures a rover or a base, stores error_ on failure, and on
		/// success sets succeed_ and calls CompleteSetup. OnFinish then shows either the error or
		/// an optional information message.
		/// </summary>
		private class SetupCommand : AsynchronousCommand
		{
			/// <summary>
			/// The correction type value and solution type that together trigger the land-use-only
			/// notice in OnFinish.
			/// </summary>
			const int LandUseCheckCorrectionType = 10;
			const rtkSolutionType LandUseOnlySolution = (rtkSolutionType)22;

			/// <summary>
			/// The first failure message from OnExecute. It stays null when the failure came from a
			/// path that sets no message, and OnFinish shows nothing in that case.
			/// </summary>
			NLSmartString error_;
			bool succeed_;
			/// <summary>
			/// The move-base flag as read when the workflow started. OnExecute uses it only if the
			/// argument still says true at execution time.
			/// </summary>
			readonly bool moveBasePointAtStart_;

			/// <summary>
			/// The command cannot be cancelled. Cancel is disabled and its button is hidden, so
			/// OnCancel only updates the wait text if the framework calls it.
			/// </summary>
			public override bool IsCancelEnabled
			{
				get
				{
					return false;
				}
			}

			public override bool HideCancelButton
			{
				get { return true; }
			}

			/// <summary>
			/// Only the move-base flag is captured here. All other settings are read from
			/// ConnectGPSArgs during execution.
			/// </summary>
			public SetupCommand(WorkflowPanelTask task, bool moveBasePointAtStart)
				: base(task)
			{
				moveBasePointAtStart_ = moveBasePointAtStart;
			}

			/// <summary>
			/// Staggers transmissions when several bases share a radio. Two bases get delays 0 and
			/// 500 for indexes 1 and 2. Three bases get 0, 350 and 700. Any other count, or an
			/// index outside the range, gets 0. For example, GetTimeDelay(3, 2) returns 350, and
			/// GetTimeDelay(2, 3) returns 0.
			/// </summary>
			protected int GetTimeDelay(int numOfBases, int baseIndex)
			{
				if (numOfBases == 2)
				{
					switch (baseIndex)
					{
						case 1:
							return 0;
						case 2:
							return 500;
						default:
							return 0;
					}
				}
				else if (numOfBases == 3)
				{
					switch (baseIndex)
					{
						case 1:
							return 0;
						case 2:
							return 350;
						case 3:
							return 700;
						default:
							return 0;
					}
				}
				else
				{
					return 0;
				}
			}

			/// <summary>
			/// Only chooses the wait text from the stored setup mode: base text for base mode,
			/// rover text for every other value.
			/// </summary>
			protected override bool OnStart()
			{
				int setupMode = ConnectGPSArgs.LastSetupMode.IntValue;
				if ((GpsSetupMode)setupMode == GpsSetupMode.Base)
					this.UpdateWaitMessageBox(SCS900Strings.Wait_FinishingSetupFormat(SCS900Strings.Subtext_Base));
				else
					this.UpdateWaitMessageBox(SCS900Strings.Wait_FinishingSetupFormat(SCS900Strings.SubText_Rover));

				return true;
			}

			/// <summary>
			/// Both branches read their settings from ConnectGPSArgs and return false with error_
			/// set at the first failure. The rover branch makes one mode call. The base branch
			/// builds an input record, checks the base position against the receiver's own
			/// position, switches to base mode and then sets up the output. succeed_ and
			/// CompleteSetup are reached only when neither branch returned early.
			/// </summary>
			protected override bool OnExecute()
			{
				int setupMode = ConnectGPSArgs.LastSetupMode.IntValue;
				int connectionType = ConnectGPSArgs.LastConnectionType.IntValue;

				//////////////////////////////////////////////////////////////////////////
				// Set Rover/Base
				if (setupMode == (int)GpsSetupMode.Rover)
				{
					// Reconnecting to the last used receiver needs no rover configuration.
					// Execution falls straight through to success, and CompleteSetup still runs.
					if (connectionType != ReceiverSetupParameters.ConnectLastUsedReceiver)
					{
						bool fixedLocation = false;
						// A fixed location is requested only for the TCC correction method.
						if (ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)ReceiverSetupParameters.ReceiverCorrectionOptions.TCC)
						{
							fixedLocation = true;
						}
						// -1 is passed when several bases were found, so no single base is forced.
						// Otherwise the base ID selected earlier is used.
						int baseStationIndex = -1;
						if (!ConnectGPSArgs.MultipleBasesFound.BoolValue)
						{
							baseStationIndex = ConnectGPSArgs.SelectedBaseId.IntValue;
						}
						// If the receiver refuses rover mode, setup stops here with the rover
						// error. The elevation mask is not changed.
						if (!GPSInterface.TheReceivers.ReceiverSetRoverMode(fixedLocation, baseStationIndex))
						{
							error_ = SCS900Strings.Err_FailedtoSetRover;
							return false;
						}
						GPSInterface.TheReceivers.SetElevationMask(true, ConnectGPSArgs.UseCMRx.BoolValue);
						// Cleared after a successful rover setup, so the next run starts with a
						// single-base assumption.
						SetBoolParamValue(ConnectGPSArgs.MultipleBasesFound, false);
						UpdateWaitMessageBox(SCS900Strings.Info_RoverSetupComplete);
					}
				}
				else
				{
					//////////////////////////////////////////////////////////////////////////
					// SetAutoBaseFlagWhenMovingModeSelected
					bool moveBasePoint = moveBasePointAtStart_ && base.Args.GetData(StringDecryptor.Decrypt("", 63397)) as bool? == true;
					// A move-base run replaces the stored base coordinates with the move-base
					// coordinates before any position logic below reads them.
					if (moveBasePoint == true)
					{
						SetDoubleParamValue(ConnectGPSArgs.LastBaseLatitude, ConnectGPSArgs.LastMoveBaseLatitude.DoubleValue);
						SetDoubleParamValue(ConnectGPSArgs.LastBaseLongitude, ConnectGPSArgs.LastMoveBaseLongitude.DoubleValue);
						SetDoubleParamValue(ConnectGPSArgs.LastBaseHeight, ConnectGPSArgs.LastMoveBaseHeight.DoubleValue);
					}

					//////////////////////////////////////////////////////////////////////////
					// Set the parameters to set the receiver in base mode
					GpsAPIWrapper.RTK_BASEINPUTDATA_NEW inData = new GpsAPIWrapper.RTK_BASEINPUTDATA_NEW();
					// The stream type has a fixed priority: UseCMRx wins over UseRTCM, and the
					// default applies when neither is set. The same priority is used again for the
					// NTRIP settings and the outgoing stream.
					if (ConnectGPSArgs.UseCMRx.BoolValue)
						inData.correctionType = GpsAPIWrapper.rtkStreamTypes.rtkCMRx;
					else if (ConnectGPSArgs.UseRTCM.BoolValue)
						inData.correctionType = GpsAPIWrapper.rtkStreamTypes.rtkRTCM30;
					else
						inData.correctionType = GpsAPIWrapper.rtkStreamTypes.rtkCMRPlus;
					// The station identifier comes from BaseStationIndex. CompleteSetup also
					// formats that value into the name shown for RTCM bases.
					inData.iStationId = ConnectGPSArgs.BaseStationIndex.IntValue;

					bool isIpRadio = false;
					// The stored multi-base settings apply only when there is an active radio that
					// is neither 900 MHz nor the radio IsPacCrestRadio detects. Without a radio,
					// or with either of those kinds, the base is sent as base 1 of 1 with no
					// delay. The IP flag filled in by Is900MhzRadio is not read.
					if (GPSInterface.TheReceivers.HasActiveRadio() &&
						!GPSInterface.TheReceivers.Is900MhzRadio(ref isIpRadio) &&
						!GPSInterface.TheReceivers.IsPacCrestRadio())
					{
						// Several bases are not allowed with the RTCM stream. For example,
						// NumOfBases 2 together with UseRTCM true fails here before anything is
						// sent to the receiver.
						if (ConnectGPSArgs.NumOfBases.IntValue > 1 &&
							inData.correctionType == GpsAPIWrapper.rtkStreamTypes.rtkRTCM30)
						{
							error_ = SCS900Strings.Err_MutipleBasesNotSupportedForRTCM;
							return false;
						}
						// The delay comes from GetTimeDelay. With NumOfBases 3 and BaseIndex 3,
						// iTimeDelay is 700.
						inData.iNumOfBases = ConnectGPSArgs.NumOfBases.IntValue;
						inData.iIndexOfBase = ConnectGPSArgs.BaseIndex.IntValue;
						inData.iTimeDelay = GetTimeDelay(ConnectGPSArgs.NumOfBases.IntValue, ConnectGPSArgs.BaseIndex.IntValue);
					}
					else
					{
						inData.iTimeDelay = 0;
						inData.iNumOfBases = 1;
						inData.iIndexOfBase = 1;
					}

					// Fills the antenna part of the input record directly from the receiver side,
					// before the position is checked.
					GPSInterface.TheReceivers.GetBaseAntennaInfo(out inData.Antenna);

					GpsAPIWrapper.RTK_POSITIONOUTPUTDATA_V3 lastPosition = new GpsAPIWrapper.RTK_POSITIONOUTPUTDATA_V3();
					// The receiver's current position serves as the reference for the distance
					// check. It is also the fallback base position. Without it, base setup cannot
					// go on.
					if (!GPSInterface.TheReceivers.ReceiverGetAutoPosForBase(ref lastPosition))
					{
						error_ = SCS900Strings.Err_Receiver_GetPositionFailed;
						return false;
					}

					// Base-anywhere takes the current position as the base position and overwrites
					// the stored coordinates. It also sets the auto base flag, which CompleteSetup
					// does not restore for this option.
					if (ConnectGPSArgs.LastBaseLocationOption.IntValue == (int)BaseLocationTypes.BaseAnywhere)
					{
						SetDoubleParamValue(ConnectGPSArgs.LastBaseLatitude, lastPosition.dLat);
						SetDoubleParamValue(ConnectGPSArgs.LastBaseLongitude, lastPosition.dLng);
						SetDoubleParamValue(ConnectGPSArgs.LastBaseHeight, lastPosition.dHt);
						// CompleteSetup restores the earlier auto base flag only for options other
						// than base-anywhere. So this setting remains after a base-anywhere setup.
						GPSInterface.TheReceivers.SetAutoBaseFlag((int)AutoSetBaseFlag.EGNOS);
					}

					// When all three stored coordinates are known, they are sent as the base
					// position. If any one of them equals MISSING_VALUE, the else branch decides.
					if (ConnectGPSArgs.LastBaseLatitude.DoubleValue != GpsAPIWrapper.MISSING_VALUE &&
						ConnectGPSArgs.LastBaseLongitude.DoubleValue != GpsAPIWrapper.MISSING_VALUE &&
						ConnectGPSArgs.LastBaseHeight.DoubleValue != GpsAPIWrapper.MISSING_VALUE)
					{
						inData.dLat = ConnectGPSArgs.LastBaseLatitude.DoubleValue;
						inData.dLng = ConnectGPSArgs.LastBaseLongitude.DoubleValue;
						inData.dHt = ConnectGPSArgs.LastBaseHeight.DoubleValue;

						double distance = GPSInterface.TheReceivers.CalculateDistanceBetweenTwoLLHs(
							inData.dLat, inData.dLng, inData.dHt,
							lastPosition.dLat, lastPosition.dLng, lastPosition.dHt);

						// The stored position must be closer than 500 in the units
						// CalculateDistanceBetweenTwoLLHs returns. A distance of 499.9 passes, and
						// 500 fails with the base-too-far error.
						if (distance >= 500)
						{
							error_ = SCS900Strings.Err_Gps_BaseTooFar;
							return false;
						}
					}
					else
					{
						// With at least one coordinate missing, the stored values are still used
						// for a control point on a calibrated projection and for entered
						// coordinates, and they pass the same 500 distance check. Every other
						// option falls back to the receiver's current position.
						if ((ConnectGPSArgs.LastBaseLocationOption.IntValue == (int)BaseLocationTypes.UseControlPoint &&
							GPSInterface.TheReceivers.GetProjectionEngine().IsCalibrated()) ||
							ConnectGPSArgs.LastBaseLocationOption.IntValue == (int)BaseLocationTypes.EnterLLH)
						{
							inData.dLat = ConnectGPSArgs.LastBaseLatitude.DoubleValue;
							inData.dLng = ConnectGPSArgs.LastBaseLongitude.DoubleValue;
							inData.dHt = ConnectGPSArgs.LastBaseHeight.DoubleValue;
							double distance = GPSInterface.TheReceivers.CalculateDistanceBetweenTwoLLHs(
								inData.dLat, inData.dLng, inData.dHt,
								lastPosition.dLat, lastPosition.dLng, lastPosition.dHt);

							if (distance >= 500)
							{
								error_ = SCS900Strings.Err_Gps_BaseTooFar;
								return false;
							}
						}
						else
						{
							// The fallback: the base is placed at the receiver's current position,
							// so no distance check is needed.
							inData.dLat = lastPosition.dLat;
							inData.dLng = lastPosition.dLng;
							inData.dHt = lastPosition.dHt;
						}
					}
					// The point name and code go into the record. The same name is used later as
					// the NTRIP mount point and the WLAN access point name.
					inData.strName = ConnectGPSArgs.LastBasePointName.StringValue;
					inData.strDescription = ConnectGPSArgs.LastBasePointCode.StringValue;

					if (GPSInterface.TheReceivers.ReceiverSetBaseMode(inData))
					{
						// The false first argument selects the base side of the elevation mask
						// call, while the rover path passes true.
						GPSInterface.TheReceivers.SetElevationMask(false, ConnectGPSArgs.UseCMRx.BoolValue);
						bool okToContinue = false;

						//////////////////////////////////////////////////////////////////////////
						// PostBaseRecord
						if (ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.InternetRadio)
						{
							GpsAPIWrapper.NTRIP_STATUS ntripStatus;
							// The NTRIP server settings use the same stream priority as the input
							// record. Exactly one of the two input types is enabled: the first
							// stream type, RTCM, or the default type.
							GpsAPIWrapper.RTK_NTRIPSERVER_SETTINGS stNtripServerSettings = new GpsAPIWrapper.RTK_NTRIPSERVER_SETTINGS();
							stNtripServerSettings.iPort = 2101;
							// The caster address and password come from TccArgs, and the user name
							// comes from the stored base device ID.
							stNtripServerSettings.strCasterAddress = TccArgs.Org.StringValue;
							if (ConnectGPSArgs.UseCMRx.BoolValue)
							{
								stNtripServerSettings.iCMRType = (int)GpsAPIWrapper.ntripCmrTypeEnum.NTRIP_CMR_INPUT_CMRX;
								stNtripServerSettings.iRTCMType = (int)GpsAPIWrapper.ntripRtcmTypeEnum.NTRIP_RTCM_INPUT_DISABLED;
							}
							else if (ConnectGPSArgs.UseRTCM.BoolValue)
							{
								stNtripServerSettings.iCMRType = (int)GpsAPIWrapper.ntripCmrTypeEnum.NTRIP_CMR_INPUT_DISABLED;
								stNtripServerSettings.iRTCMType = (int)GpsAPIWrapper.ntripRtcmTypeEnum.NTRIP_RTCM_INPUT_RTCM_V2_1_OR_V3_1;
							}
							else
							{
								stNtripServerSettings.iCMRType = (int)GpsAPIWrapper.ntripCmrTypeEnum.NTRIP_CMR_INPUT_CMRPLUS;
								stNtripServerSettings.iRTCMType = (int)GpsAPIWrapper.ntripRtcmTypeEnum.NTRIP_RTCM_INPUT_DISABLED;
							}
							stNtripServerSettings.sUserName = ConnectGPSArgs.LastBaseDeviceId.StringValue;
							stNtripServerSettings.sPassword = TccArgs.Password.StringValue;
							stNtripServerSettings.strMountPoint = ConnectGPSArgs.LastBasePointName.StringValue;
							ntripStatus = GpsAPIWrapper.NTRIP_STATUS.NTRIP_NOT_RUNNING;
							// retVal becomes 1 only when StartNtripServer returns true. In every
							// other case, the message for the returned status becomes the error.
							int retVal = 0;
							if (GPSInterface.TheReceivers.StartNtripServer(stNtripServerSettings, false, ref ntripStatus))
							{
								retVal = 1;
							}

							if (1 != retVal)
							{
								error_ = GPSInterface.TheReceivers.GetNtripErrorMessage(ntripStatus, true);
								return false;
							}

							// An internet base enables the outgoing stream only when it also
							// transmits by radio. Internet alone leaves okToContinue false.
							// Because InternetRadio is not in the list below, the stream step is
							// then skipped.
							if (ConnectGPSArgs.TransmitByRadio.BoolValue)
							{
								okToContinue = true;
							}
						}

						//////////////////////////////////////////////////////////////////////////
						// PostBaseRecordByRadio
						if (okToContinue == false &&
							(ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.InternalRadio ||
							ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.BluetoothRadio ||
							ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.SerialCable ||
							ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.ThirdPartyRadio ||
							ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.GeoRadio))
						{
							// Radio and cable methods always turn on the outgoing stream. WLAN is
							// not in this list, so a WLAN base only gets its access point and port
							// set up and no outgoing stream.
							okToContinue = true;
						}

						//////////////////////////////////////////////////////////////////////////
						// PostBaseRecordByWLAN
						if (ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.WLANRadio)
						{
							// The base point name doubles as the access point SSID, secured with
							// the stored WLAN key.
							GPSInterface.TheReceivers.SetAccessPointSSID(ConnectGPSArgs.LastBasePointName.StringValue, ConnectGPSArgs.WlanEncryptionKey.StringValue);
							GPSInterface.TheReceivers.ConfigureReceiverTcpIpPort(false);
						}

						//////////////////////////////////////////////////////////////////////////
						// Set OutGoingCorrectionStream
						if (okToContinue)
						{
							// The outgoing stream uses the same priority as before, with one
							// change: with UseCMRx, the correction method tested by the GeoRadio
							// check gets a separate stream type. For example, a cable base without
							// either flag sends the default stream.
							GpsAPIWrapper.rtkStreamTypes streamType = GpsAPIWrapper.rtkStreamTypes.rtkCMRPlus;
							if (ConnectGPSArgs.UseCMRx.BoolValue)
							{
								if (ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.GeoRadio)
								{
									streamType = GpsAPIWrapper.rtkStreamTypes.rtkCMRx4201;
								}
								else
								{
									streamType = GpsAPIWrapper.rtkStreamTypes.rtkCMRx;
								}
							}
							else if (ConnectGPSArgs.UseRTCM.BoolValue)
							{
								streamType = GpsAPIWrapper.rtkStreamTypes.rtkRTCM30;
							}
							// A failure to enable the stream fails the whole setup, even though
							// the receiver is already in base mode.
							if (!GPSInterface.TheReceivers.SetBaseOutgoingCorrectionStream(streamType))
							{
								error_ = SCS900Strings.Err_FailedToEnableOutgoingRTK;
								return false;
							}
						}

						// The stored coordinates are overwritten with those actually sent. The
						// information message and the base report then show the position that was
						// used, including a fallback to the current position.
						SetDoubleParamValue(ConnectGPSArgs.LastBaseLatitude, inData.dLat);
						SetDoubleParamValue(ConnectGPSArgs.LastBaseLongitude, inData.dLng);
						SetDoubleParamValue(ConnectGPSArgs.LastBaseHeight, inData.dHt);
					}
					else
					{
						error_ = SCS900Strings.Err_FailedSettingReceiverToBase;
						return false;
					}
				}

				// succeed_ has to be set before CompleteSetup, because CompleteSetup returns right
				// after clearing the Bluetooth list when it is false.
				succeed_ = true;
				CompleteSetup();
				return true;
			}

			/// <summary>
			/// Gives the radio detail for the base information message. For radio and cable methods
			/// this is the network on a 900 MHz radio, the channel on a radio with
			/// LastBaseRadioPacCrest set, and the frequency otherwise. Other methods get a fixed
			/// label, and any method not listed falls back to the third-party radio label.
			/// </summary>
			protected NLSmartString GetBaseRadioDescription()
			{
				if (ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.BluetoothRadio ||
					ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.SerialCable ||
					ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.InternalRadio)
				{
					if (ConnectGPSArgs.LastBaseRadio900Mhz.BoolValue)
					{
						return ConnectGPSArgs.LastBaseRadioNetwork.Value;
					}
					else
					{
						if (ConnectGPSArgs.LastBaseRadioPacCrest.BoolValue)
						{
							return ConnectGPSArgs.LastBaseRadioChannel.Value;
						}
						else
						{
							return ConnectGPSArgs.LastBaseRadioFrequency.Value;
						}
					}
				}
				else if (ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.WLANRadio)
				{
					return SCS900Strings.Item_WLAN;
				}
				else if (ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.InternetRadio)
				{
					return SCS900Strings.Item_IBSS;
				}
				else if (ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.GeoRadio)
				{
					return SCS900Strings.Item_Georadio;
				}

				return SCS900Strings.Item_3rdPartyRadio;
			}

			/// <summary>
			/// Returns the label for the base correction method. The out flag is true only for the
			/// Bluetooth, cable and internal radio methods; BuildBaseReport then adds the radio
			/// details to the report. Unknown values fall back to the third-party label with the
			/// flag false.
			/// </summary>
			protected NLSmartString GetBaseCorrectionLabel(ref bool isEqualToCorrectionMethod)
			{
				isEqualToCorrectionMethod = false;

				if (ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.BluetoothRadio)
				{
					isEqualToCorrectionMethod = true;
					return SCS900Strings.Item_BluetoothRadio;
				}
				else if (ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.SerialCable)
				{
					isEqualToCorrectionMethod = true;
					return SCS900Strings.Item_Gps_Cable;
				}
				else if (ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.InternalRadio)
				{
					isEqualToCorrectionMethod = true;
					return SCS900Strings.Item_InternalRadio;
				}
				else if (ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.WLANRadio)
				{
					return SCS900Strings.Item_WLAN;
				}
				else if (ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.InternetRadio)
				{
					return SCS900Strings.Item_IBSS;
				}
				else if (ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.GeoRadio)
				{
					return SCS900Strings.Item_Georadio;
				}

				return SCS900Strings.Item_3rdPartyRadio;
			}

			/// <summary>
			/// The rover counterpart of the base label. The flag is set for the same three radio
			/// methods. Several labels are fixed text rather than localized strings, and any value
			/// not matched returns the static label.
			/// </summary>
			protected NLSmartString GetRoverCorrectionLabel(ref bool isEqualToCorrectionMethod)
			{
				isEqualToCorrectionMethod = false;
				if (ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)ReceiverSetupParameters.ReceiverCorrectionOptions.BluetoothRadio)
				{
					isEqualToCorrectionMethod = true;
					return SCS900Strings.Item_BluetoothRadio;
				}
				else if (ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)ReceiverSetupParameters.ReceiverCorrectionOptions.SerialCable)
				{
					isEqualToCorrectionMethod = true;
					return SCS900Strings.Item_Gps_Cable;
				}
				else if (ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)ReceiverSetupParameters.ReceiverCorrectionOptions.InternalRadio)
				{
					isEqualToCorrectionMethod = true;
					return SCS900Strings.Item_InternalRadio;
				}
				else if (ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)ReceiverSetupParameters.ReceiverCorrectionOptions.WLANRadio)
				{
					return SCS900Strings.Item_WLAN;
				}
				else if (ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)ReceiverSetupParameters.ReceiverCorrectionOptions.IBSS)
				{
					return SCS900Strings.Item_IBSS;
				}
				else if (ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)ReceiverSetupParameters.ReceiverCorrectionOptions.ThirdPartyRadio)
				{
					return SCS900Strings.Item_3rdPartyRadio;
				}
				else if (ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)ReceiverSetupParameters.ReceiverCorrectionOptions.TCC)
				{
					return NLSmartString.FromFixedText("TCC");
				}
				else if (ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)ReceiverSetupParameters.ReceiverCorrectionOptions.RTX)
				{
					return NLSmartString.FromFixedText("RTX");
				}
				else if (ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)ReceiverSetupParameters.ReceiverCorrectionOptions.Static)
				{
					return SCS900Strings.Value_RTKCorrection_Static;
				}
				else if (ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)ReceiverSetupParameters.ReceiverCorrectionOptions.VRS)
				{
					return SCS900Strings.Value_RTKCorrection_VRS;
				}
				else if (ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)ReceiverSetupParameters.ReceiverCorrectionOptions.EGNOS)
				{
					return NLSmartString.FromFixedText("EGNOS");
				}
				else if (ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)ReceiverSetupParameters.ReceiverCorrectionOptions.ControllersRadio)
				{
					return SCS900Strings.Item_ControllersRadio;
				}
				else if (ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)ReceiverSetupParameters.ReceiverCorrectionOptions.BaseAnywhere)
				{
					return SCS900Strings.Item_BaseAnywhere;
				}

				return SCS900Strings.Value_RTKCorrection_Static;
			}

			/// <summary>
			/// When fault is true, the horizontal error is removed from the slant distance before
			/// the vertical error is added. For dist 5, horzError 3 and vertError 0.1, the result
			/// is 4 + 0.1 = 4.1. When fault is false, the result is simply dist + vertError. If
			/// horzError is larger than dist, Math.Sqrt returns NaN.
			/// </summary>
			protected double ComputeAdjustedHeight(bool fault, double dist, double horzError, double vertError)
			{
				return fault ? Math.Sqrt((dist * dist) - (horzError * horzError)) + vertError : dist + vertError;
			}

			/// <summary>
			/// Builds the base summary from ConnectGPSArgs and stores it in the command's arguments
			/// under a hidden key, for code that reads it later. It runs after OnExecute has
			/// written back the coordinates it used.
			/// </summary>
			protected void BuildBaseReport()
			{
				ReportGroupItem general = new ReportGroupItem(0u, null, null);
				general.AddItem(SCS900Strings.Lbl_BaseName, ConnectGPSArgs.LastBasePointName.Value);
				general.AddItem(SCS900Strings.Log_ReceiverType, ConnectGPSArgs.LastBaseReceiverName.Value);

				bool isEqualToCorrectionMethod = false;
				general.AddItem(SCS900Strings.Log_CorrectionType, GetBaseCorrectionLabel(ref isEqualToCorrectionMethod));
				// Radio details appear only for the methods where GetBaseCorrectionLabel set the
				// flag. The network, the channel or the frequency is chosen in the same order as
				// in GetBaseRadioDescription.
				if (isEqualToCorrectionMethod)
				{
					general.AddItem(SCS900Strings.Log_RadioType, NLSmartString.FromFixedText(GPSInterface.TheReceivers.GetRadioId()));
					if (ConnectGPSArgs.LastBaseRadio900Mhz.BoolValue)
					{
						general.AddItem(SCS900Strings.Lbl_RadioNetwork, ConnectGPSArgs.LastBaseRadioNetwork.Value);
					}
					else if (ConnectGPSArgs.LastBaseRadioPacCrest.BoolValue)
					{
						general.AddItem(SCS900Strings.Lbl_RadioChannel, ConnectGPSArgs.LastBaseRadioChannel.Value);
					}
					else
					{
						general.AddItem(SCS900Strings.Lbl_RadioChannel, ConnectGPSArgs.LastBaseRadioFrequency.Value);
						// The wireless mode is reported only on the frequency path.
						// GetRadioWirelessMode gets false here and true in the rover report.
						general.AddItem(SCS900Strings.Lbl_RadioWirelessMode, GPSInterface.TheReceivers.GetRadioBaseModeString(GPSInterface.TheReceivers.GetRadioWirelessMode(false)));
					}
				}
				else if (ConnectGPSArgs.LastBaseCorrectionMethod.IntValue == (int)ReceiverSetupParameters.BaseCorrectionOptions.InternetRadio)
				{
					// An internet base reports an internal radio only when it also transmits by
					// radio, with the network for 900 MHz and the frequency otherwise.
					if (ConnectGPSArgs.TransmitByRadio.BoolValue)
					{
						if (ConnectGPSArgs.LastBaseRadio900Mhz.BoolValue)
						{
							general.AddItem(SCS900Strings.Lbl_InternalRadio, ConnectGPSArgs.LastBaseRadioNetwork.Value);
						}
						else
						{
							general.AddItem(SCS900Strings.Lbl_InternalRadioChannel, ConnectGPSArgs.LastBaseRadioFrequency.Value);
						}
					}
				}

				// Coordinates and heights are formatted with fixed formatters. Latitude and
				// longitude use different angle formats.
				general.AddItem(SCS900Strings.Log_BaseAntHeight_APC, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ANT_HEIGHT).ToString(ConnectGPSArgs.LastBaseAntennaAPCHeight.DoubleValue, false, true));
				general.AddItem(SCS900Strings.Log_BaseLatitude, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.LAT_LON_DDD_MM_SSSSS).ToString(ConnectGPSArgs.LastBaseLatitude.DoubleValue, false, true));
				general.AddItem(SCS900Strings.Log_BaseLongitude, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.LAT_LON_DDDMMSSSSS).ToString(ConnectGPSArgs.LastBaseLongitude.DoubleValue, false, true));
				general.AddItem(SCS900Strings.Log_BaseHeight, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ANT_HEIGHT).ToString(ConnectGPSArgs.LastBaseHeight.DoubleValue, false, true));

				base.Args.SetData(StringDecryptor.Decrypt("", 62866), general);
			}

			/// <summary>
			/// Builds the rover summary and stores it under its own hidden key. The base fields
			/// come from the Received* values that OnInit reset and seeded.
			/// </summary>
			protected void BuildRoverReport()
			{
				ReportGroupItem general = new ReportGroupItem(0u, null, null);
				// Reconnecting to the last used receiver gives a minimal report. Only the antenna
				// height is filled in, the base fields show the missing placeholder, and the
				// receiver type is reported as internal.
				if (ConnectGPSArgs.LastConnectionType.IntValue == ReceiverSetupParameters.ConnectLastUsedReceiver)
				{
					general.AddItem(SCS900Strings.Lbl_BaseName, NLConstants.NL_MISSING_SMARTSTRING);
					general.AddItem(SCS900Strings.Log_ReceiverType, SCS900Strings.Item_Internal);
					general.AddItem(SCS900Strings.Lbl_AntennaHeight, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ANT_HEIGHT).ToString(ConnectGPSArgs.LastAntennaHeight.DoubleValue, false, true));
					general.AddItem(SCS900Strings.Log_BaseLatitude, NLConstants.NL_MISSING_SMARTSTRING);
					general.AddItem(SCS900Strings.Log_BaseLongitude, NLConstants.NL_MISSING_SMARTSTRING);
					general.AddItem(SCS900Strings.Log_BaseHeight, NLConstants.NL_MISSING_SMARTSTRING);
				}
				else
				{
					// The base name comes from ReceivedBaseName. OnInit set it from the last base
					// name when that name was valid, so it can be a carried-over value.
					general.AddItem(SCS900Strings.Lbl_BaseName, ConnectGPSArgs.ReceivedBaseName.Value);
					general.AddItem(SCS900Strings.Log_ReceiverType, ConnectGPSArgs.LastReceiverName.Value);

					bool isEqualToCorrectionMethod = false;
					general.AddItem(SCS900Strings.Log_CorrectionType_Rover, GetRoverCorrectionLabel(ref isEqualToCorrectionMethod));
					if (isEqualToCorrectionMethod)
					{
						if (ConnectGPSArgs.LastRadio900Mhz.BoolValue)
						{
							general.AddItem(SCS900Strings.Lbl_RadioNetwork, ConnectGPSArgs.LastRadioNetwork.Value);
						}
						else if (ConnectGPSArgs.LastRadioPacCrest.BoolValue)
						{
							general.AddItem(SCS900Strings.Lbl_RadioChannel, ConnectGPSArgs.LastRadioChannel.Value);
						}
						else
						{
							general.AddItem(SCS900Strings.Lbl_RadioChannel, ConnectGPSArgs.LastRadioFrequency.Value);
							general.AddItem(SCS900Strings.Lbl_RadioWirelessMode, GPSInterface.TheReceivers.GetRadioBaseModeString(GPSInterface.TheReceivers.GetRadioWirelessMode(true)));
						}
					}
					else if (ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)ReceiverSetupParameters.ReceiverCorrectionOptions.VRS)
					{
						general.AddItem(SCS900Strings.Lbl_InternetServerAddress, ConnectGPSArgs.LastServerAddress.Value);
						general.AddItem(SCS900Strings.Lbl_InternetPort, ConnectGPSArgs.LastPortNumber.Value);
						// The stream row is added only when a correction stream was chosen. Server
						// address and port are always listed for VRS.
						if (!ConnectGPSArgs.LastCorrectionStream.Value.IsEmpty())
							general.AddItem(SCS900Strings.Lbl_Stream, ConnectGPSArgs.LastCorrectionStream.Value);
					}
					general.AddItem(SCS900Strings.Lbl_AntennaHeight, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ANT_HEIGHT).ToString(ConnectGPSArgs.LastAntennaHeight.DoubleValue, false, true));

					general.AddItem(SCS900Strings.Log_BaseLatitude, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.LAT_LON_DDD_MM_SSSSS).ToString(ConnectGPSArgs.ReceivedBaseLatitude.DoubleValue, false, true));
					general.AddItem(SCS900Strings.Log_BaseLongitude, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.LAT_LON_DDDMMSSSSS).ToString(ConnectGPSArgs.ReceivedBaseLongitude.DoubleValue, false, true));
					general.AddItem(SCS900Strings.Log_BaseHeight, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ANT_HEIGHT).ToString(ConnectGPSArgs.ReceivedBaseHeight.DoubleValue, false, true));
				}

				base.Args.SetData(StringDecryptor.Decrypt("", 63579), general);
			}

			/// <summary>
			/// Clears the Bluetooth device list, then stops unless setup succeeded. The rover
			/// branch sets the antenna height, marks a completed rover setup, stores the report and
			/// sets the correction type. The base branch shows a summary, marks a completed base
			/// setup, restores the auto base flag and disconnects. Both branches set
			/// LastConnectionGps.
			/// </summary>
			protected void CompleteSetup()
			{
				GPSInterface gps_instance = GPSInterface.TheReceivers;
				// The device list is cleared before the success check, so it is cleared even on a
				// failed run.
				gps_instance.ClearBtDevicesList();

				if (!succeed_)
					return;

				// The mode is read again from ConnectGPSArgs rather than passed in, so it matches
				// the value OnExecute branched on.
				if (ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Rover)
				{
					double antennaHeight = ConnectGPSArgs.LastAntennaHeight.DoubleValue;
					GPSInterface.TheReceivers.SetRoverAntennaHeight(antennaHeight, MEASUREMODE.MeasuredToAPC);
					// This flag makes OnInit keep a host-supplied rover mode on the next run
					// instead of resetting it.
					SetBoolParamValue(ConnectGPSArgs.HasLastRoverSetup, true);

					BuildRoverReport();

					// With base-anywhere, the stored correction type is used. Otherwise the method
					// value is cast straight to GPSCorrectionTypes, so the numbering of the two
					// enumerations must match for every method.
					if (ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)ReceiverSetupParameters.ReceiverCorrectionOptions.BaseAnywhere)
					{
						GPSInterface.TheReceivers.SetCurrentCorrectionType((GPSCorrectionTypes)ConnectGPSArgs.LastCorrectionType.IntValue);
						GPSInterface.TheReceivers.SetUsingBaseAnywhere(true);
					}
					else
					{
						GPSInterface.TheReceivers.SetCurrentCorrectionType((GPSCorrectionTypes)ConnectGPSArgs.LastCorrectionMethod.IntValue);
						GPSInterface.TheReceivers.SetUsingBaseAnywhere(false);
					}
					GPSInterface.TheReceivers.SetFinishedRoverSetup();
				}
				else
				{
					// The name shown for RTCM bases is a format string filled with the station
					// index, formatted with a second hidden format string. It replaces the point
					// name only when UseRTCM is set.
					string rtcmBaseNameFormat = StringDecryptor.Decrypt("", 57454);
					int baseIndex = ConnectGPSArgs.BaseStationIndex.IntValue;
					string rtcmBaseName = string.Format(rtcmBaseNameFormat, baseIndex.ToString(StringDecryptor.Decrypt("", 58290)));
					NLSmartString baseName = ConnectGPSArgs.LastBasePointName.Value;

					if (ConnectGPSArgs.UseRTCM.BoolValue)
						baseName = NLSmartString.FromFixedText(rtcmBaseName);

					// The information message uses the coordinates OnExecute wrote back, and it is
					// shown before the receiver is disconnected.
					NLCompoundSmartString newBaseInfo = SCS900Strings.Info_BaseSetupDoneFormat(baseName,
						Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.LAT_LON_DDD_MM_SSSSS).ToString(ConnectGPSArgs.LastBaseLatitude.DoubleValue, false, true),
						Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.LAT_LON_DDDMMSSSSS).ToString(ConnectGPSArgs.LastBaseLongitude.DoubleValue, false, true),
						Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ANT_HEIGHT).ToString(ConnectGPSArgs.LastBaseHeight.DoubleValue, false, true),
						GetBaseRadioDescription(),
						Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ANT_HEIGHT).ToString(ConnectGPSArgs.LastBaseAntennaHeight.DoubleValue, false, true),
						Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ANT_HEIGHT).ToString(ConnectGPSArgs.LastBaseAntennaAPCHeight.DoubleValue, false, true));

					// This flag lets OnInit keep the last base connection type on the next run.
					SetBoolParamValue(ConnectGPSArgs.HasLastBaseSetup, true);

					BuildBaseReport();

					// The auto base flag is touched only when a value was recorded and the option
					// was not base-anywhere. A recorded EGNOS value is reset to Unused, and any
					// other recorded value is written back as it is.
					if (ConnectGPSArgs.AutoBaseFlag.IntValue != (int)AutoSetBaseFlag.Unused && ConnectGPSArgs.LastBaseLocationOption.IntValue != (int)BaseLocationTypes.BaseAnywhere)
					{
						// Restore the auto base flag to the old value only if it was changed
						if (ConnectGPSArgs.AutoBaseFlag.IntValue == (int)AutoSetBaseFlag.EGNOS)
							GPSInterface.TheReceivers.SetAutoBaseFlag((int)AutoSetBaseFlag.Unused);
						else
							GPSInterface.TheReceivers.SetAutoBaseFlag(ConnectGPSArgs.AutoBaseFlag.IntValue);
					}

					// The receiver model is read while still connected, because the disconnect
					// follows a few lines later.
					int receiverModelValue = GPSInterface.TheReceivers.GetReceiverModel();
					SetIntParamValue(ConnectGPSArgs.LastBaseReceiverModel, receiverModelValue);

					ShowInfoMessage(newBaseInfo);

					UpdateWaitMessageBox(SCS900Strings.Wait_Disconnecting);

					// A base ends the run disconnected, while a rover stays connected for use.
					GPSInterface.TheReceivers.DisconnectGps();
				}

				// Set for both modes, but only after a successful setup, since a failed run
				// returned early.
				SetBoolParamValue(ConnectGPSArgs.LastConnectionGps, true);
			}

			/// <summary>
			/// A failed run shows error_ when it has one and returns false. A successful run may
			/// add the land-use-only notice, and it still returns true after showing that notice.
			/// </summary>
			protected override bool OnFinish()
			{
				if (!succeed_)
				{
					if (error_ != null)
					{
						ShowErrorMessage(error_);
					}
					return false;
				}

				//////////////////////////////////////////////////////////////////////////
				// ConnectGPS - Success - RTX LandUse Only
				if ((int)GPSInterface.TheReceivers.CurrentCorrectionType == LandUseCheckCorrectionType)
				{
					IDeviceData lastPosition;
					// The notice is shown only when the current correction type equals the
					// land-use check value, a last raw position exists, and its solution type is
					// the land-use-only value. The cast assumes the raw position is a
					// GpsDeviceData.
					if (GPSInterface.TheReceivers.GetLastRawPosition(out lastPosition))
					{
						GpsDeviceData data = (GpsDeviceData)lastPosition;
						if (data.GPSData.SolutionType == LandUseOnlySolution)
						{
							ShowInfoMessage(SCS900Strings.Err_RTX_LandUseOnly);
						}
					}
				}

				return true;
			}

			/// <summary>
			/// The command reports cancellation as accepted after changing the wait text, and it
			/// does nothing to the receiver.
			/// </summary>
			protected override bool OnCancel()
			{
				UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
				return true;
			}
		}
	}
}
