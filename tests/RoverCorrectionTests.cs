/*
 * Runs each rover correction method of the receiver setup from the correction-method page to the
 * accepted end and checks what the driver then reports. RoverOnCable and RoverOnBluetooth reach
 * that page, Method picks a method by its enum value, and FinishRover walks the base, quick
 * release and antenna height pages and checks the final rover state. Methods behind a licence or
 * subscription check start through StartBehindTheCheck, which prepares the receiver and stored
 * args and starts the workflow at a later task by reflection. Refused and Answer check the message
 * a wrong entry produces, and Logged captures console output to check what reaches the receiver.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using HostApp;
using Xunit;

namespace DriverTests
{
    /// <summary>
    /// The receiver setup's rover correction methods, from the correction-method page to the end of the
    /// workflow, as a user runs them in the host example.
    /// </summary>
    public class RoverCorrectionTests : DriverTest
    {
        /// <summary>
        /// Rows given to Session.Pick count from 1, as Method and the antenna test build them; Idle
        /// lets the pick take effect before the next step.
        /// </summary>
        private void Pick(NLSmartString label, int row) { Session.Pick(label.ToString(), row); Idle(); }

        /// <summary>Answers the message shown and returns its text.</summary>
        private string Answer()
        {
            // Without a message, Text is never read and NotNull fails as a plain assertion rather
            // than a null reference.
            string text = Session.Message?.Text.ToString();
            Assert.NotNull(text);
            Session.AnswerMessage();
            Idle();
            return text;
        }

        /// <summary>
        /// The port decides the receiver the later tests rely on: COM2 has neither an internal
        /// radio nor RTX, and COM3 leads to the cabled radio's channel page.
        /// </summary>
        private void RoverOnCable(string port)
        {
            Start(HostStartup.CreateWorkflow("ReceiverSetupWorkflow"));
            Set(SCS900Strings.Lbl_GpsSetupMode, SCS900Strings.Value_Rover.ToString());
            Next();
            Set(SCS900Strings.Lbl_ConnectionType, SCS900Strings.Item_Cable.ToString());
            Next();
            Set(SCS900Strings.Lbl_COMPort, port);
            Next();
            Assert.Equal("GpsCorrectionMethodTask", Page);
        }

        private void RoverOnBluetooth(string device)
        {
            Start(HostStartup.CreateWorkflow("ReceiverSetupWorkflow"));
            Set(SCS900Strings.Lbl_GpsSetupMode, SCS900Strings.Value_Rover.ToString());
            Next();
            // The connection-type page is passed with its preset value, which leads to the
            // Bluetooth device page that the next Set needs.
            Next();
            Set(SCS900Strings.Lbl_BluetoothDevice, device);
            Next();
            Assert.Equal("GpsCorrectionMethodTask", Page);
        }

        /// <summary>Picks a correction method by its value: several show the same text.</summary>
        private void Method(GPSCorrectionTypes method)
        {
            // Single requires exactly one combo box on the panel and throws otherwise.
            var combo = Session.CurrentPanel.AllControls().OfType<GCComboBoxControl>().Single();
            // FindIndex gives -1 for a method that is not offered, so row 0 fails the assertion;
            // otherwise the index plus one is the 1-based row.
            int row = combo.Items.Cast<NLEnumFormatWrapper<GPSCorrectionTypes>>().ToList().FindIndex(i => i.Value == method) + 1;
            Assert.True(row > 0, method + " is not offered");
            Pick(SCS900Strings.Lbl_CorrectionMethod, row);
            Next();
        }

        /// <summary>From the base page on: quick release (SPS985), antenna height, the setup command and accept.</summary>
        private void FinishRover(bool quickRelease = false)
        {
            // Each optional page is handled only when it is shown: the base page is accepted as
            // is, and quick release appears only for some receivers.
            if (Page == "BaseSelectionPanelTask")
                Next();
            if (Page == "QuickReleaseTask")
            {
                Set(SCS900Strings.Lbl_UsingQuickRelease, (quickRelease ? SCS900Strings.Btn_Yes : SCS900Strings.Btn_No).ToString());
                Next();
            }
            Assert.Equal("AntennaHeightPanelTask", Page);
            Set(SCS900Strings.Lbl_AntennaHeight, "1.8");
            Next();
            // The last Next runs the setup command, so the end is waited for rather than assumed.
            WaitFor(() => Session.HasEnded, "the end of the receiver setup");
            Assert.Equal(WorkflowResult.Accepted, Session.Result);
            // A finished setup must leave the receiver in rover mode and record a rover setup in
            // the args.
            Assert.Equal(GpsAPIWrapper.rtkReceiverMode.modeRover, Gps.GetReceiverMode());
            Assert.True(ConnectGPSArgs.HasLastRoverSetup.BoolValue);
        }

        /// <summary>The simulated base's name arrived with its corrections.</summary>
        private static void BaseHeard() => Assert.Equal("FIELD BASE", ConnectGPSArgs.ReceivedBaseName.StringValue);

        /// <summary>
        /// LastStatus stays null until a status arrives, and the null-safe read keeps the wait
        /// going until then.
        /// </summary>
        private void WaitForFix() =>
            WaitFor(() => HostStartup.LastStatus?.Data.SolutionType == rtkSolutionType.FixedSolution, "a fixed position");

        // Internal and cabled radios; the base is found, the radio keeps the user's choice, the fix follows.

        [Fact]
        public void InternalUhfRadioListensOnTheChosenChannel()
        {
            RoverOnCable("COM1");
            Method(GPSCorrectionTypes.Internal);
            Assert.Equal("RadioChannelSelectionTask", Page);
            // The channel item is chosen by its shown text; the receiver must then report channel
            // 4.
            Set(SCS900Strings.Lbl_RadioChannel, "Value_RadioChannelFormat 4 464.55");
            Next();
            Assert.Equal("BaseSelectionPanelTask", Page);
            BaseHeard();
            uint channel = 0, frequency = 0;
            Assert.True(Gps.GetCurrentRadioChannel(ref channel, ref frequency));
            Assert.Equal(4u, channel);
            WaitForFix();
            FinishRover();
            Assert.Equal(GPSCorrectionTypes.Internal, Gps.CurrentCorrectionType);
        }

        [Fact]
        public void InternalRadioOf900MHzListensOnTheChosenNetwork()
        {
            RoverOnBluetooth("R8-BT1 5432A10004");
            Method(GPSCorrectionTypes.Internal);
            Assert.Equal("RoverRadioNetworkTask", Page);
            Set(SCS900Strings.Lbl_NetworkID, "12");
            Next();
            BaseHeard();
            uint network = 0;
            Assert.True(Gps.GetCurrentRadioNetwork(ref network));
            Assert.Equal(12u, network);
            WaitForFix();
            FinishRover();
        }

        [Fact]
        public void CabledIpRadioWaitsForCorrectionsOnItsOwnNetwork()
        {
            RoverOnBluetooth("R8-BT1 5432A10004");
            Method(GPSCorrectionTypes.Wired);
            // The IP radio needs no page: the corrections wait runs, then the base page.
            Assert.Equal("BaseSelectionPanelTask", Page);
            // No page asks for the IP radio's network, so the stored flag and network are checked
            // instead.
            Assert.True(ConnectGPSArgs.LastRadio900IP.BoolValue);
            Assert.Equal(12, ConnectGPSArgs.LastRadioNetwork.IntValue);
            BaseHeard();
            FinishRover();
            Assert.Equal(GPSCorrectionTypes.Wired, Gps.CurrentCorrectionType);
        }

        [Fact]
        public void CabledPacCrestRadioListensOnTheChosenChannel()
        {
            RoverOnCable("COM3");
            Method(GPSCorrectionTypes.Wired);
            Assert.Equal("PrimaryRadioChannelComboTask", Page);
            Set(SCS900Strings.Lbl_RadioChannel, "4");
            Next();
            BaseHeard();
            uint channel = 0, frequency = 0;
            Assert.True(Gps.GetCurrentRadioChannel(ref channel, ref frequency));
            Assert.Equal(4u, channel);
            FinishRover();
        }

        // Bluetooth and third-party radios.

        [Fact]
        public void BluetoothRadioIsScannedConnectedAndTuned()
        {
            RoverOnCable("COM1");
            Method(GPSCorrectionTypes.Bluetooth);
            Assert.Equal("RadioSetupPanel", Page);
            // Choosing the scan entry first runs the scan, which fills the list with the radio
            // picked next.
            Set(SCS900Strings.Lbl_BluetoothRadio, SCS900Strings.Item_ScanForDevice.ToString());
            Set(SCS900Strings.Lbl_BluetoothRadio, "Trm-UHF 7001");
            Next();
            Assert.Equal("PrimaryRadioChannelComboTask", Page);
            Set(SCS900Strings.Lbl_RadioChannel, "4");
            Next();
            BaseHeard();
            FinishRover();
            Assert.Equal(GPSCorrectionTypes.Bluetooth, Gps.CurrentCorrectionType);
        }

        [Fact]
        public void ThirdPartyRadioOnItsPortAndBaudRateBringsTheBase()
        {
            RoverOnCable("COM1");
            Method(GPSCorrectionTypes.SpecialRadio);
            Assert.Equal("RadioComPortTask", Page);
            // The radio port page is accepted with its preset port.
            Next();
            Assert.Equal("RadioBaudRateTask", Page);
            Set(SCS900Strings.Lbl_ReceiverToRadioBaudRate, "19200");
            Next();
            Assert.Equal("BaseSelectionPanelTask", Page);
            BaseHeard();
            FinishRover();
            Assert.Equal(GPSCorrectionTypes.SpecialRadio, Gps.CurrentCorrectionType);
        }

        // SBAS, beacon, WLAN, the controller's radio, autonomous.

        [Fact]
        public void SbasTracksWaasSatellites()
        {
            RoverOnCable("COM1");
            Method(GPSCorrectionTypes.Sbas);
            // SBAS has no page of its own, so enabling and tracking are checked right after the
            // method page.
            Assert.True(Gps.IsWAASEnabled());
            Assert.True(Gps.IsWAASTracked());
            FinishRover();
            Assert.Equal(GPSCorrectionTypes.Sbas, Gps.CurrentCorrectionType);
        }

        [Fact]
        public void BeaconGoesStraightToTheAntenna()
        {
            RoverOnCable("COM1");
            Method(GPSCorrectionTypes.Beacon);
            FinishRover();
            Assert.Equal(GPSCorrectionTypes.Beacon, Gps.CurrentCorrectionType);
        }

        [Fact]
        public void WlanBaseIsPickedFromTheScanAndSendsItsName()
        {
            // A receiver left in WLAN client mode: no restart (and its minute's wait) is needed.
            Assert.True(GpsAPIWrapper.rtkSetWiFiMode(ConnectOnCom(1), GpsAPIWrapper.WLAN_MODE.wlanClient));
            // The receiver was connected directly to set its WLAN mode and is disconnected again,
            // so the workflow connects it anew on COM1.
            Gps.DisconnectGps(false);
            RoverOnCable("COM1");
            Method(GPSCorrectionTypes.NetworkRTKiWLAN);
            Assert.Equal("WlanBaseSelectionTask", Page);
            Set(SCS900Strings.Item_Wlan_Base, "FIELD");
            Next();
            BaseHeard();
            FinishRover();
        }

        [Fact]
        public void ControllersRadioListensOnTheChosenNetwork()
        {
            RoverOnCable("COM1");
            Method(GPSCorrectionTypes.ControllerRadio);
            Assert.Equal("RadioNetworkPanelTask", Page);
            Set(SCS900Strings.Lbl_RadioNetwork, "12");
            Next();
            Assert.Equal("BaseSelectionPanelTask", Page);
            BaseHeard();
            FinishRover();
        }

        [Fact]
        public void AutonomousLeadsToTheInternalRadioAsBaseAnywhere()
        {
            RoverOnCable("COM1");
            Method(GPSCorrectionTypes.Autonomous);
            // Autonomous first shows GpsConnectTask and then the internal radio channel page.
            Assert.Equal("GpsConnectTask", Page);
            Next();
            Assert.Equal("RadioChannelSelectionTask", Page);
            Set(SCS900Strings.Lbl_RadioChannel, "Value_RadioChannelFormat 4 464.55");
            Next();
            BaseHeard();
            FinishRover();
            // Base anywhere: the correction type is the one chosen on the second page.
            Assert.Equal(GPSCorrectionTypes.GPS_None, Gps.CurrentCorrectionType);
        }

        // The methods behind a licence or subscription check, run from the first page behind it.

        /// <summary>
        /// A rover on COM1 set up as the correction-method command does before the check (unused devices
        /// off, then what the method needs), its method chosen, and the receiver setup started at its first
        /// page of this class: the pages behind the check run through the engine from there.
        /// </summary>
        private IntPtr StartBehindTheCheck(GPSCorrectionTypes method, string taskClass, Func<bool> beforeTheCheck = null)
        {
            // The receiver is connected and prepared as the command before the check would prepare
            // it; beforeTheCheck, when given, such as Gps.ConnectOmnistar, must return true.
            IntPtr receiver = ConnectOnCom(1);
            Gps.TurnOffUnusedDevices(method, true);
            Assert.True(beforeTheCheck?.Invoke() ?? true);
            // The setup mode, method and device id that the skipped pages would write are stored
            // first, because the workflow starts past those pages.
            var host = WorkflowManager.Instance.CreateWorkflowArgsQuickModifier(typeof(ConnectGPSArgs));
            host.SetValue(ConnectGPSArgs.LastSetupMode, NLSmartString.From((int)GpsSetupMode.Rover));
            host.SetValue(ConnectGPSArgs.LastCorrectionMethod, NLSmartString.From((int)method));
            host.SetValue(ConnectGPSArgs.LastDeviceId, NLSmartString.FromFixedText(TccArgs.GetDeviceId(HostStartup.Application)));
            PanelBasedWorkflow workflow = HostStartup.CreateWorkflow("ReceiverSetupWorkflow");
            const BindingFlags internals = BindingFlags.NonPublic | BindingFlags.Instance;
            // Links is a non-public field of PanelBasedWorkflow, and each link's To is a task; the
            // first task whose class name matches becomes the non-public InitialTask. First throws
            // when no link leads to such a task, so a wrong class name fails here.
            var links = (System.Collections.IEnumerable)typeof(PanelBasedWorkflow).GetField("Links", internals).GetValue(workflow);
            object task = links.Cast<object>().Select(link => link.GetType().GetProperty("To").GetValue(link))
                               .First(to => to?.GetType().Name == taskClass);
            typeof(PanelBasedWorkflow).GetProperty("InitialTask", internals).SetValue(workflow, task);
            Start(workflow);
            Assert.Equal(taskClass, Page);
            return receiver;
        }

        private void Precisions()
        {
            // The values 0.05 and 0.1 are read back by the Omnistar test as the receiver's
            // thresholds.
            Set(SCS900Strings.Lbl_GpsHorzPrecision, "0.05");
            Set(SCS900Strings.Lbl_GpsVertPrecision, "0.1");
            Next();
        }

        [Fact]
        public void VrsStreamFromTheCastersSourceTableFixesTheRover()
        {
            StartBehindTheCheck(GPSCorrectionTypes.Vrs, "VrsConnectionTask");
            Set(SCS900Strings.Lbl_InternetServerAddress, "caster.example.invalid");
            Set(SCS900Strings.Lbl_InternetPort, "2101");
            Set(SCS900Strings.Lbl_InternetServerUserName, "surveyor");
            Set(SCS900Strings.Lbl_InternetServerPassword, "secret");
            Next();
            Assert.Equal("CorrectionStreamTask", Page);
            // The stream is picked from the caster's source table shown on this page.
            Set(SCS900Strings.Lbl_DataStream, "FIELD_CMRP");
            Next();
            WaitForFix();
            FinishRover();
            Assert.Equal(GPSCorrectionTypes.Vrs, Gps.CurrentCorrectionType);
        }

        [Fact]
        public void TccOrganisationListsIbssBasesAndConnectsOne()
        {
            // The base chosen last time is not the first of the list: the page shows its details.
            WorkflowManager.Instance.CreateWorkflowArgsQuickModifier(typeof(ConnectGPSArgs))
                           .SetValue(ConnectGPSArgs.LastIbssBaseName, NLSmartString.FromFixedText("VRS_RTCM3"));
            StartBehindTheCheck(GPSCorrectionTypes.Tccmobile, "NtripConnectTask");
            Set(SCS900Strings.Lbl_TccOrganization, "fieldorg");
            Set(SCS900Strings.Lbl_Password, "secret");
            Next();
            Assert.Equal("IbssBaseSelectionTask", Page);
            Assert.Equal("VRS_RTCM3", Combo(SCS900Strings.Lbl_IBSSBase).DisplayValue);
            // Some control on the page must show the details text of the preselected base.
            Assert.Contains(Session.CurrentPanel.AllControls(), c => c.DisplayValue.EndsWith("Network VRS, RTCM 3"));
            Set(SCS900Strings.Lbl_IBSSBase, "FIELD_CMRP");
            Next();
            WaitForFix();
            FinishRover();
        }

        [Fact]
        public void OmnistarStartsFromTheHoldStillPage()
        {
            IntPtr receiver = StartBehindTheCheck(GPSCorrectionTypes.Omnistar, "OmnistarInitOptionTask", Gps.ConnectOmnistar);
            Set(SCS900Strings.Lbl_OmniSTAR_InitOption, SCS900Strings.Item_OmniSTAR_Dynamic.ToString());
            Next();
            Assert.Equal("GpsPrecisonToleranceTask", Page);
            Precisions();
            // FinishRover is not used because the hold-still page comes after antenna height; a
            // quick release page, if shown, is passed with its preset answer.
            if (Page == "QuickReleaseTask")
                Next();
            Set(SCS900Strings.Lbl_AntennaHeight, "1.8");
            Next();
            Assert.Equal("GpsHoldStillTask", Page);
            Next();
            WaitFor(() => Session.HasEnded, "the end of the receiver setup");
            Assert.Equal(WorkflowResult.Accepted, Session.Result);
            // The start-up command gave the receiver the precisions.
            var status = new GpsAPIWrapper.RTK_OMNISTARSTATUSINFO();
            Assert.True(GpsAPIWrapper.rtkGetOmnistarEngineStatus(receiver, ref status));
            // The thresholds must equal the precisions entered by Precisions.
            Assert.Equal(new[] { 0.05, 0.1 }, new[] { status.dThresholdH, status.dThresholdV });
        }

        [Fact]
        public void RtxStartUpPageFollowsThePrecisionPage()
        {
            // RTX starts on the precision page, and its start-up page follows it.
            IntPtr receiver = StartBehindTheCheck(GPSCorrectionTypes.RTXandxFill, "GpsPrecisonToleranceTask", Gps.ConnectRtx);
            Precisions();
            Assert.Equal("RtxInitTask", Page);
            Next();
            FinishRover();
            Assert.True(GpsAPIWrapper.rtkIsRtxEnabled(receiver));
            Assert.Equal(GPSCorrectionTypes.RTXandxFill, Gps.CurrentCorrectionType);
        }

        // The antenna tail.

        /// <summary>What the driver and the receiver stand-in log (to the console) while the action runs.</summary>
        private static string Logged(Action action)
        {
            // The original writer is put back in finally even when the action throws; the
            // synchronized wrapper serialises writes, so output from other threads lands whole.
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(log));
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }

        [Fact]
        public void ExternalAntennaTypeAndHeightReachTheReceiver()
        {
            RoverOnBluetooth("R8-BT2 5432A10006");
            Method(GPSCorrectionTypes.Sbas);
            Assert.Equal("ConnectGpsAntennaPanelTask", Page);
            Set(SCS900Strings.Lbl_AntennaName, "GPS900 LGG");
            Next();
            // Only output written while FinishRover runs is captured.
            string log = Logged(() => FinishRover());
            Assert.Equal((int)SUPPORTEDANTENNAS.ANT_GPS900LGG, ConnectGPSArgs.LastAntennaType.IntValue);
            // The log line must hold the antenna name, its type number, the height to three
            // decimals and the standard measure-to text.
            Assert.Contains("rover antenna \"GPS900 LGG\" (type 85), 1.800 m to \"" + GPS.rtkGPSStandardAntennaMeasureToText + "\"", log);
        }

        [Fact]
        public void QuickReleaseHeightIsMeasuredToTheQuickRelease()
        {
            RoverOnCable("COM1");
            Method(GPSCorrectionTypes.Beacon);
            Assert.Equal("QuickReleaseTask", Page);
            string log = Logged(() => FinishRover(quickRelease: true));
            Assert.True(ConnectGPSArgs.LastUseQuickRelease.BoolValue);
            // With quick release answered yes, the height is logged as measured to the quick
            // release point.
            Assert.Contains("1.800 m to \"" + GPS.rtkGPSQuickReleaseMeasureToText + "\"", log);
        }

        // A wrong entry on each page that checks one shows the driver's message and stays.

        private void Refused(string message)
        {
            // The page is remembered so the test can show that the refusal leaves the workflow on
            // it after the answer.
            string page = Page;
            Next();
            Assert.Equal(message, Answer());
            Assert.Equal(page, Page);
        }

        [Fact]
        public void CorrectionMethodsTheReceiverOrSiteCannotUseAreRefused()
        {
            RoverOnCable("COM2");
            Pick(SCS900Strings.Lbl_CorrectionMethod, 2);   // the internal radio: an SPS585 has none
            Refused("Err_Device_DoesNotSupportThisOption");
            // Method's own Next triggers the refusal, so its message is answered directly here.
            Method(GPSCorrectionTypes.RTXandxFill);        // nor RTX
            Assert.Equal("Err_ReceiverNotSupportRTX", Answer());
            Assert.Equal("GpsCorrectionMethodTask", Page);
        }

        [Fact]
        public void AntennaTheFirmwareIsTooOldForIsRefused()
        {
            RoverOnBluetooth("R8-BT2 5432A10006");
            Method(GPSCorrectionTypes.Sbas);
            // The enum value plus one is used as the row, so the antenna list is expected in enum
            // order.
            Pick(SCS900Strings.Lbl_AntennaName, (int)SUPPORTEDANTENNAS.AT_SIGMA_L2 + 1);
            Refused("Err_FirmwareVersionRequiredFormat 1.69");
            // Firmware 1.68 is enough for the SurveyPro L2.
            Pick(SCS900Strings.Lbl_AntennaName, (int)SUPPORTEDANTENNAS.AT_SURVEYPRO_L2 + 1);
            Next();
            Assert.Equal("AntennaHeightPanelTask", Page);
        }

        [Fact]
        public void InternetPagesRefuseAnEmptyServerAndAMissingLogin()
        {
            StartBehindTheCheck(GPSCorrectionTypes.Vrs, "VrsConnectionTask");
            // Next with the server address still empty is refused.
            Refused("Err_NotAValidValue");
            Set(SCS900Strings.Lbl_InternetServerAddress, "caster.example.invalid");
            Set(SCS900Strings.Lbl_InternetPort, "2101");
            // Without a user name and password the address page is still accepted; the caster
            // refuses only when a stream is chosen.
            Next();
            // No user name and password: the caster refuses the stream.
            Set(SCS900Strings.Lbl_DataStream, "FIELD_CMRP");
            Next();
            // The expected text comes from the driver's own message for the bad login error.
            Assert.Equal(Gps.GetVRSErrorMessage(GpsAPIWrapper.rtkConnectionError.rtkConnErrBadUserNameOrPassword).ToString(), Answer());
            Assert.Equal("CorrectionStreamTask", Page);
        }

        [Fact]
        public void TccPageRefusesAnEmptyOrganisation()
        {
            StartBehindTheCheck(GPSCorrectionTypes.Tccmobile, "NtripConnectTask");
            Set(SCS900Strings.Lbl_Password, "secret");
            Refused("Err_NotAValidValue");
        }

        [Fact]
        public void OmnistarPagesRefuseAMissingSeedAndNoPrecision()
        {
            StartBehindTheCheck(GPSCorrectionTypes.Omnistar, "OmnistarInitOptionTask", Gps.ConnectOmnistar);
            // Use-last-location is refused when no power-down location is known, while dynamic
            // init is accepted.
            Set(SCS900Strings.Lbl_OmniSTAR_InitOption, SCS900Strings.Item_OmniSTAR_UseLastLoc.ToString());
            Refused("Err_NoValidPowerDownLoc");
            Set(SCS900Strings.Lbl_OmniSTAR_InitOption, SCS900Strings.Item_OmniSTAR_Dynamic.ToString());
            Next();
            // An empty horizontal precision is refused on the precision page.
            Set(SCS900Strings.Lbl_GpsHorzPrecision, "");
            Refused("Err_NotAValidValue");
        }
    }
}
