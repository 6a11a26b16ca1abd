using System;
using System.IO;
using System.Linq;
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
        private string Page => Session.CurrentTask.GetType().Name;

        private void Set(NLSmartString label, string value) { Session.SetValue(label.ToString(), value); Idle(); }
        private void Next() { Session.Next(); Idle(); }

        private void Pick(NLSmartString label, int row) { Session.Pick(label.ToString(), row); Idle(); }

        /// <summary>Answers the message shown and returns its text.</summary>
        private string Answer()
        {
            string text = Session.Message?.Text.ToString();
            Assert.NotNull(text);
            Session.AnswerMessage();
            Idle();
            return text;
        }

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
            Next();
            Set(SCS900Strings.Lbl_BluetoothDevice, device);
            Next();
            Assert.Equal("GpsCorrectionMethodTask", Page);
        }

        /// <summary>Picks a correction method by its value: several show the same text.</summary>
        private void Method(GPSCorrectionTypes method)
        {
            var combo = Session.CurrentPanel.AllControls().OfType<GCComboBoxControl>().Single();
            int row = combo.Items.Cast<NLEnumFormatWrapper<GPSCorrectionTypes>>().ToList().FindIndex(i => i.Value == method) + 1;
            Assert.True(row > 0, method + " is not offered");
            Pick(SCS900Strings.Lbl_CorrectionMethod, row);
            Next();
        }

        /// <summary>From the base page on: quick release (SPS985), antenna height, the setup command and accept.</summary>
        private void FinishRover(bool quickRelease = false)
        {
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
            WaitFor(() => Session.HasEnded, "the end of the receiver setup");
            Assert.Equal(WorkflowResult.Accepted, Session.Result);
            Assert.Equal(GpsAPIWrapper.rtkReceiverMode.modeRover, Gps.GetReceiverMode());
            Assert.True(ConnectGPSArgs.HasLastRoverSetup.BoolValue);
        }

        private void WaitForFix() =>
            WaitFor(() => HostStartup.LastStatus?.Data.SolutionType == rtkSolutionType.FixedSolution, "a fixed position");

        // Job 1: internal and cabled radios; the base is found, the radio keeps the user's choice, the fix follows.

        [Fact]
        public void InternalUhfRadioListensOnTheChosenChannel()
        {
            RoverOnCable("COM1");
            Method(GPSCorrectionTypes.Internal);
            Assert.Equal("RadioChannelSelectionTask", Page);
            Set(SCS900Strings.Lbl_RadioChannel, "Value_RadioChannelFormat 4 464.55");
            Next();
            Assert.Equal("BaseSelectionPanelTask", Page);
            Assert.Equal("FIELD BASE", ConnectGPSArgs.ReceivedBaseName.StringValue);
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
            Assert.Equal("FIELD BASE", ConnectGPSArgs.ReceivedBaseName.StringValue);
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
            Assert.True(ConnectGPSArgs.LastRadio900IP.BoolValue);
            Assert.Equal(12, ConnectGPSArgs.LastRadioNetwork.IntValue);
            Assert.Equal("FIELD BASE", ConnectGPSArgs.ReceivedBaseName.StringValue);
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
            Assert.Equal("FIELD BASE", ConnectGPSArgs.ReceivedBaseName.StringValue);
            uint channel = 0, frequency = 0;
            Assert.True(Gps.GetCurrentRadioChannel(ref channel, ref frequency));
            Assert.Equal(4u, channel);
            FinishRover();
        }

        // Job 2: Bluetooth and third-party radios.

        [Fact]
        public void BluetoothRadioIsScannedConnectedAndTuned()
        {
            RoverOnCable("COM1");
            Method(GPSCorrectionTypes.Bluetooth);
            Assert.Equal("RadioSetupPanel", Page);
            Set(SCS900Strings.Lbl_BluetoothRadio, SCS900Strings.Item_ScanForDevice.ToString());
            Set(SCS900Strings.Lbl_BluetoothRadio, "Trm-UHF 7001");
            Next();
            Assert.Equal("PrimaryRadioChannelComboTask", Page);
            Set(SCS900Strings.Lbl_RadioChannel, "4");
            Next();
            Assert.Equal("FIELD BASE", ConnectGPSArgs.ReceivedBaseName.StringValue);
            FinishRover();
            Assert.Equal(GPSCorrectionTypes.Bluetooth, Gps.CurrentCorrectionType);
        }

        [Fact]
        public void ThirdPartyRadioOnItsPortAndBaudRateBringsTheBase()
        {
            RoverOnCable("COM1");
            Method(GPSCorrectionTypes.SpecialRadio);
            Assert.Equal("RadioComPortTask", Page);
            Next();
            Assert.Equal("RadioBaudRateTask", Page);
            Set(SCS900Strings.Lbl_ReceiverToRadioBaudRate, "19200");
            Next();
            Assert.Equal("BaseSelectionPanelTask", Page);
            Assert.Equal("FIELD BASE", ConnectGPSArgs.ReceivedBaseName.StringValue);
            FinishRover();
            Assert.Equal(GPSCorrectionTypes.SpecialRadio, Gps.CurrentCorrectionType);
        }

        // Job 3: SBAS, beacon, WLAN, the controller's radio, autonomous.

        [Fact]
        public void SbasTracksWaasSatellites()
        {
            RoverOnCable("COM1");
            Method(GPSCorrectionTypes.Sbas);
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
            Gps.DisconnectGps(false);
            RoverOnCable("COM1");
            Method(GPSCorrectionTypes.NetworkRTKiWLAN);
            Assert.Equal("WlanBaseSelectionTask", Page);
            Set(SCS900Strings.Item_Wlan_Base, "FIELD");
            Next();
            Assert.Equal("FIELD BASE", ConnectGPSArgs.ReceivedBaseName.StringValue);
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
            Assert.Equal("FIELD BASE", ConnectGPSArgs.ReceivedBaseName.StringValue);
            FinishRover();
        }

        [Fact]
        public void AutonomousLeadsToTheInternalRadioAsBaseAnywhere()
        {
            RoverOnCable("COM1");
            Method(GPSCorrectionTypes.Autonomous);
            Assert.Equal("GpsConnectTask", Page);
            Next();
            Assert.Equal("RadioChannelSelectionTask", Page);
            Set(SCS900Strings.Lbl_RadioChannel, "Value_RadioChannelFormat 4 464.55");
            Next();
            Assert.Equal("FIELD BASE", ConnectGPSArgs.ReceivedBaseName.StringValue);
            FinishRover();
            // Base anywhere: the correction type is the one chosen on the second page.
            Assert.Equal(GPSCorrectionTypes.GPS_None, Gps.CurrentCorrectionType);
        }
    }
}
