using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using HostApp;
using Xunit;

namespace DriverTests
{
    /// <summary>
    /// Receiver setup with setup mode Base: connection, correction link, location, antenna and output
    /// format, and the final command that puts the receiver in base mode. The application stands for a
    /// field controller (as HostApp.exe --controller), where the base connection page offers Bluetooth and
    /// cable; on the desktop it offers none.
    /// </summary>
    public class BaseSetupTests : DriverTest
    {
        private const int ClearChannelTimeout = 60000;

        public override void Dispose()
        {
            base.Dispose();
            HostStartup.Application.Emulated = true;
            // The simulated receivers outlive the test: those made bases become rovers again.
            foreach (int port in new[] { 1, 2, 3 })
            {
                ConnectOnCom(port);
                Gps.ReceiverSetRoverMode(false, -1);
                Gps.SetAutoBaseFlag(0);
                Gps.DisconnectGps(false);
            }
        }

        // ---- driving the workflow as a user does ----

        private void NewSession()
        {
            Session?.Dispose();
            Param.ResetAll();
            HostStartup.Application.Emulated = false;
            Start(HostStartup.CreateWorkflow("ReceiverSetupWorkflow"));
            Set(SCS900Strings.Lbl_GpsSetupMode, SCS900Strings.Value_Base);
            Next();
            Assert.Equal("GpsConnectionTask", Page);
        }

        private void ConnectOnCable(int port)
        {
            NewSession();
            Set(SCS900Strings.Lbl_ConnectionType, SCS900Strings.Item_Cable);
            Next();
            Assert.Equal("ComPortSelectPanelTask", Page);
            Set(SCS900Strings.Lbl_COMPort, "COM" + port);
            Next();
        }

        private void ConnectOverBluetooth(string device)
        {
            NewSession();
            Set(SCS900Strings.Lbl_ConnectionType, SCS900Strings.Item_Bluetooth);
            Next();
            Assert.Equal("GPSBaseSelectBtDevicesTask", Page);
            Set(SCS900Strings.Lbl_BluetoothDevice, SCS900Strings.Item_ScanForDevice);
            Set(SCS900Strings.Lbl_BluetoothDevice, device);
            Next();
        }

        /// <summary>Picks the list item showing this text, or types the text into the field.</summary>
        private void Set(NLSmartString label, NLSmartString item) => base.Set(label, item.ToString());

        /// <summary>Picks a list item by its place (the output formats are hidden strings, all empty).</summary>
        private void ChooseIndex(NLSmartString label, int index)
        {
            GCComboBoxControl list = Session.CurrentPanel.AllControls().OfType<GCComboBoxControl>().Single(c => c.DisplayLabel == label.ToString());
            Session.Post(() => list.SelectedIndex = index);
            Idle();
        }

        private void Press(NLSmartString button)
        {
            Session.Press(button.ToString());
            Idle();
        }

        private void Answer(string expected)
        {
            Assert.Equal(expected, Session.Message?.Text.ToString());
            Session.AnswerMessage();
            Idle();
        }

        /// <summary>Adds a control point to the site from a file the user names (as HostApp.exe --points file.csv).</summary>
        private static void AddControlPoint(string name, double latitudeDegrees, double longitudeDegrees, double height, out double northing, out double easting)
        {
            Assert.True(GPSInterface.TheReceivers.GetProjectionEngine().GeodeticToPlaneCoordinate(
                latitudeDegrees * Math.PI / 180, longitudeDegrees * Math.PI / 180, height, out northing, out easting, out double _));
            string file = Path.GetTempFileName();
            File.WriteAllText(file, string.Format(CultureInfo.InvariantCulture, "{0},{1:F3},{2:F3},{3:F3},brass cap\n", name, northing, easting, height));
            HostStartup.Initialize(file);
            File.Delete(file);
        }

        // ---- the base connection ----

        [Fact]
        public void BaseConnectsOverBluetoothAndCable()
        {
            // The SPS986 (Bluetooth "GM-SPS986 5432A10003", also on COM3) would start as a base by itself.
            ConnectOnCom(3);
            Assert.True(Gps.SetAutoBaseFlag(2));
            Gps.DisconnectGps(false);

            ConnectOverBluetooth("GM-SPS986 5432A10003");
            Assert.Equal("BaseCorrectionTask", Page);
            Assert.True(Gps.IsReceiverConnected());
            Assert.Equal("Value_ReceiverNameFormat Brimeto SPS986 5432A10003", ConnectGPSArgs.LastBaseReceiverName.StringValue);
            Assert.Equal(2, ConnectGPSArgs.AutoBaseFlag.IntValue);
            int flag = -1;
            Assert.True(Gps.GetAutoBaseFlag(ref flag));
            Assert.Equal(0, flag);
            Assert.Contains("GM-SPS986 5432A10003", ConnectGPSArgs.UsedBaseBtDevices.StringValue);

            ConnectOnCable(1);
            Assert.Equal("BaseCorrectionTask", Page);
            Assert.Equal("Value_ReceiverNameFormat Brimeto SPS985 5432A10001", ConnectGPSArgs.LastBaseReceiverName.StringValue);
            Assert.Equal(27, ConnectGPSArgs.LastBaseReceiverModel.IntValue);
            Assert.Equal(GpsAPIWrapper.BrimetoModel.rtkBrimetoSPS985, (GpsAPIWrapper.BrimetoModel)Gps.GetReceiverModel());

        }

        // ---- the correction link ----

        private void ChooseMethod(NLSmartString method)
        {
            Assert.Equal("BaseCorrectionTask", Page);
            Set(SCS900Strings.Lbl_CorrectionMethod, method);
            Next();
        }

        /// <summary>TCC (IBSS) through the SNM910 or another modem, with the TCC login.</summary>
        private void Tcc(NLSmartString modem)
        {
            ChooseMethod(SCS900Strings.Item_IBSS);
            Assert.Equal("InternetOptionTask", Page);
            Set(SCS900Strings.Task_InternetOption, modem);
            Next();
            if (modem == SCS900Strings.Item_SNM910)
            {
                Assert.Equal("Snm910ConnectionTask", Page);
                Set(SCS900Strings.Lbl_SNM910_AccessPtName, "internet.example");
                Set(SCS900Strings.Lbl_CID, "1");
                Next();
            }
            Assert.Equal("BaseLoginTask", Page);
            Set(SCS900Strings.Lbl_TccOrganization, "caster.example.org");
            Set(SCS900Strings.Lbl_Password, "secret");
            Next();
        }

        [Fact]
        public void CorrectionLinksLeadToTheBaseLocation()
        {
            // Internal UHF radio, one base, no repeater: the field base's channel is in use, channel 0 is clear.
            ConnectOnCable(1);
            ChooseMethod(SCS900Strings.Item_InternalRadio);
            Assert.Equal("BaseCountTask", Page);
            Set(SCS900Strings.Lbl_NumBasesOnChannel, "1");
            Next();
            Assert.Equal("RepeaterSelectTask", Page);
            Set(SCS900Strings.Lbl_NumberOfRepeaters, "0");
            Next();
            Assert.Equal("BaseRadioChannelSelectionTask", Page);
            ChooseIndex(SCS900Strings.Lbl_RadioChannel, 4);
            Next();
            Answer("Err_BaseSettingsInUseFormat FIELD BASE");
            ChooseIndex(SCS900Strings.Lbl_RadioChannel, 0);
            Next(ClearChannelTimeout);
            Assert.Equal("BaseLocationPanelTask", Page);
            uint channel = 99, frequency = 0;
            Assert.True(Gps.GetCurrentRadioChannel(ref channel, ref frequency));
            Assert.Equal(0u, channel);
            Assert.Equal(464500000u, frequency);

            // Cabled UHF radio, three bases: this base's index, and no clear-channel check.
            ConnectOnCable(1);
            ChooseMethod(SCS900Strings.Item_Gps_Cable);
            Set(SCS900Strings.Lbl_NumBasesOnChannel, "3");
            Next();
            Assert.Equal("BaseIndexTask", Page);
            Set(SCS900Strings.Lbl_BaseIndex, "2");
            Next();
            ChooseIndex(SCS900Strings.Lbl_RadioChannel, 6);
            Next();
            Assert.Equal("BaseLocationPanelTask", Page);
            Assert.Equal("EXTERNAL UHF 450", Gps.GetRadioId());
            Assert.Equal(new[] { 3, 2, 6 }, new[] { ConnectGPSArgs.NumOfBases.IntValue, ConnectGPSArgs.BaseIndex.IntValue, ConnectGPSArgs.LastBaseRadioChannel.IntValue });

            // The R10's internal 900 MHz radio: the field base's network is in use, network 7 is clear.
            ConnectOverBluetooth("R8-BT1 5432A10004");
            ChooseMethod(SCS900Strings.Item_InternalRadio);
            Assert.Equal("BaseRadioNetworkTask", Page);
            Set(SCS900Strings.Lbl_NetworkID, "12");
            Next();
            Answer("Err_BaseSettingsInUseFormat FIELD BASE");
            Set(SCS900Strings.Lbl_NetworkID, "7");
            Next(ClearChannelTimeout);
            Assert.Equal("BaseLocationPanelTask", Page);
            uint network = 0;
            Assert.True(Gps.GetCurrentRadioNetwork(ref network));
            Assert.Equal(7u, network);
            // On to the output formats: a 900 MHz radio offers CMRx and CMR+, no RTCM.
            HereNamed("R10");
            Set(SCS900Strings.Lbl_AntennaSlopeHeight, "1.800");
            Next();
            Assert.Equal("GpsBaseCorrectionTask", Page);
            Assert.Equal(2, Session.CurrentPanel.AllControls().OfType<GCComboBoxControl>().Single().Items.Count());

            // The PacCrest radio on the SPS986's port: channel.
            ConnectOnCable(3);
            ChooseMethod(SCS900Strings.Item_Gps_Cable);
            Assert.Equal("BaseRadioChannelComboTask", Page);
            Set(SCS900Strings.Lbl_RadioChannel, "2");
            Next(ClearChannelTimeout);
            Assert.Equal("BaseLocationPanelTask", Page);
            Assert.True(Gps.IsPacCrestRadio());
            Assert.True(Gps.GetCurrentRadioChannel(ref channel, ref frequency));
            Assert.Equal(2u, channel);

            // A Bluetooth radio the receiver finds and links: the 900 MHz one goes on to its network.
            ConnectOnCable(1);
            ChooseMethod(SCS900Strings.Item_BluetoothRadio);
            Assert.Equal("RadioSetupPanel", Page);
            Set(SCS900Strings.Lbl_BluetoothRadio, SCS900Strings.Item_ScanForDevice);
            Set(SCS900Strings.Lbl_BluetoothRadio, "Trm-928 7002");
            Next();
            Assert.Equal("BaseRadioNetworkTask", Page);
            Assert.Equal("BT 900 7002", Gps.GetRadioId());
            Assert.True(ConnectGPSArgs.LastBaseRadio900Mhz.BoolValue);

            // A third-party radio on the receiver's port 44 (listed as port 1), at 9600 baud.
            ConnectOnCable(1);
            ChooseMethod(SCS900Strings.Item_3rdPartyRadio);
            Assert.Equal("RadioComPortTask", Page);
            Set(SCS900Strings.Lbl_RadioCOMPort, "1");
            Next();
            Assert.Equal("BaseRadioBaudRateTask", Page);
            Set(SCS900Strings.Lbl_ReceiverToRadioBaudRate, "9600");
            Next();
            Assert.Equal("BaseLocationPanelTask", Page);
            Assert.True(Gps.HasActiveRadio());
            Assert.Equal(9600, ConnectGPSArgs.LastBaseRadioBaudRate.IntValue);

            // TCC (IBSS) through the SNM910 modem, whose PPP link comes up, then through another modem.
            foreach (NLSmartString modem in new[] { SCS900Strings.Item_SNM910, SCS900Strings.Item_Other })
            {
                ConnectOnCable(1);
                Tcc(modem);
                Assert.Equal("BaseLocationPanelTask", Page);
                Assert.Equal("SPS985 - 5432A10001", ConnectGPSArgs.LastBaseDeviceId.StringValue);
                Assert.True(ConnectGPSArgs.HasBaseDeviceInfo.BoolValue);
            }

            // WLAN on the SPS585, and a GeoRadio on the SPS985's port 44.
            ConnectOnCable(2);
            ChooseMethod(SCS900Strings.Item_WLAN);
            Assert.Equal("BaseLocationPanelTask", Page);
            Assert.True(Gps.IsWiFiOn());

            ConnectOnCable(1);
            ChooseMethod(SCS900Strings.Item_Georadio);
            Assert.Equal("BaseLocationPanelTask", Page);
            Assert.True(Gps.HasActiveRadio());
        }

        [Fact]
        public void Sps585BaseTakesNoRadioOrModem()
        {
            ConnectOnCable(2);
            GCComboBoxControl methods = Session.CurrentPanel.AllControls().OfType<GCComboBoxControl>().Single();
            Assert.DoesNotContain(SCS900Strings.Item_Georadio.ToString(), methods.Items.Select(i => i.ToSmartString().ToString()));
            foreach (NLSmartString method in new[] { SCS900Strings.Item_InternalRadio, SCS900Strings.Item_Gps_Cable, SCS900Strings.Item_BluetoothRadio,
                                                     SCS900Strings.Item_IBSS, SCS900Strings.Item_3rdPartyRadio })
            {
                ChooseMethod(method);
                Answer("Err_Device_DoesNotSupportThisOption");
                Assert.Equal("BaseCorrectionTask", Page);
            }
        }

        // ---- the base location, its name and the internal radio's transmission ----

        private void ThirdPartyRadio()
        {
            ChooseMethod(SCS900Strings.Item_3rdPartyRadio);
            Set(SCS900Strings.Lbl_RadioCOMPort, "1");
            Next();
            Next();
            Assert.Equal("BaseLocationPanelTask", Page);
        }

        private void ChooseLocation(NLSmartString option)
        {
            Assert.Equal("BaseLocationPanelTask", Page);
            Set(SCS900Strings.Lbl_BasePosition, option);
            Next();
        }

        /// <summary>The base stands here (an unknown point) and has this name.</summary>
        private void HereNamed(string name)
        {
            ChooseLocation(SCS900Strings.Item_SetupUnknownPos);
            Set(SCS900Strings.Lbl_BaseName, name);
            Next();
        }

        private string Shown(NLSmartString label) =>
            Session.CurrentPanel.AllControls().Single(c => c.DisplayLabel == label.ToString()).DisplayValue;

        private static double Degrees(Param radians) => radians.DoubleValue * 180 / Math.PI;

        [Fact]
        public void BaseLocationComesFromAPointHereCoordinatesOrAnywhere()
        {
            AddControlPoint("CP7", 44.5503, -123.2705, 51.0, out double northing, out double easting);
            ConnectOnCable(1);
            ThirdPartyRadio();

            // A control point picked on the map: its name is the base name offered.
            ChooseLocation(SCS900Strings.Item_PickControlPoint);
            Assert.Equal("SelectBasePointTask", Page);
            Session.TapMap(new NLLocation(easting + 0.4, northing - 0.3, 0));
            Idle();
            Next();
            ChooseLocation(SCS900Strings.Item_PickControlPoint);
            Assert.Equal("BaseNameTask", Page);
            Assert.Equal("CP7", Shown(SCS900Strings.Lbl_BaseName));
            Assert.Equal("brass cap", ConnectGPSArgs.LastBasePointCode.StringValue);
            Assert.Equal(44.5503, Degrees(ConnectGPSArgs.LastBaseLatitude), 6);
            Assert.Equal(-123.2705, Degrees(ConnectGPSArgs.LastBaseLongitude), 6);

            // Here (an unknown point): straight on to the name.
            Session.Back();
            Idle();
            ChooseLocation(SCS900Strings.Item_SetupUnknownPos);
            Assert.Equal("BaseNameTask", Page);

            // Grid coordinates typed in.
            Session.Back();
            Idle();
            ChooseLocation(SCS900Strings.Item_EnterPtLocalCoords);
            Assert.Equal("BasePointInfoTask", Page);
            Set(SCS900Strings.Lbl_Northing, "4933150.250");
            Set(SCS900Strings.Lbl_Easting, "477820.500");
            Set(SCS900Strings.Lbl_Elevation, "52.100");
            Next();
            ChooseLocation(SCS900Strings.Item_EnterPtLocalCoords);
            Assert.Equal("BaseNameTask", Page);
            Assert.Equal(new[] { 4933150.25, 477820.5, 52.1 }, new[] { ConnectGPSArgs.LastBaseNorthing.DoubleValue, ConnectGPSArgs.LastBaseEasting.DoubleValue, ConnectGPSArgs.LastBaseElevation.DoubleValue });

            // Latitude, longitude and height: Here fills in the receiver's position.
            Session.Back();
            Idle();
            ChooseLocation(SCS900Strings.Item_EnterPtsLatLonHeight);
            Assert.Equal("BasePointInfoTask", Page);
            Press(SCS900Strings.Btn_HerePosition);
            Assert.StartsWith("44°3", Shown(SCS900Strings.Lbl_Latitude));
            Next();
            ChooseLocation(SCS900Strings.Item_EnterPtsLatLonHeight);
            Assert.Equal("BaseNameTask", Page);
            Assert.Equal(44.55, Degrees(ConnectGPSArgs.LastBaseLatitude), 3);
            Assert.Equal(-123.27, Degrees(ConnectGPSArgs.LastBaseLongitude), 3);

            // Base anywhere; then the name, which must not be empty.
            Session.Back();
            Idle();
            ChooseLocation(SCS900Strings.Item_BaseAnywhere);
            Assert.Equal("BaseNameTask", Page);
            Set(SCS900Strings.Lbl_BaseName, "");
            Next();
            Answer("Err_NotAValidValue");
            Set(SCS900Strings.Lbl_BaseName, "ANYWHERE");
            Next();
            Assert.Equal("BaseAntennaHeightTask", Page);
            Assert.Equal("ANYWHERE", ConnectGPSArgs.LastBasePointName.StringValue);
            Assert.Equal((int)BaseLocationTypes.BaseAnywhere, ConnectGPSArgs.LastBaseLocationOption.IntValue);

            // TCC from a receiver with an internal radio: the corrections may also go out by radio.
            ConnectOnCable(1);
            Tcc(SCS900Strings.Item_Other);
            HereNamed("TCC1");
            Assert.Equal("RadioTransmitTask", Page);
            Set(SCS900Strings.Lbl_TransmitByRadio, SCS900Strings.Value_Yes);
            Next();
            Assert.Equal("BaseCountTask", Page);
            Assert.True(ConnectGPSArgs.TransmitByRadio.BoolValue);
            Assert.Equal("INTERNAL UHF 450", Gps.GetRadioId());
            Assert.False(ConnectGPSArgs.LastBaseRadio900Mhz.BoolValue);
        }

        // ---- the antenna and the output format ----

        [Fact]
        public void AntennaHeightAndOutputFormatOfTheBase()
        {
            // TCC without the radio: the antenna type page, then the height measured on the slope.
            ConnectOnCable(1);
            Tcc(SCS900Strings.Item_Other);
            HereNamed("TCC3");
            Set(SCS900Strings.Lbl_TransmitByRadio, SCS900Strings.Value_No);
            Next();
            Assert.Equal("ConnectGpsAntennaPanelTask", Page);
            Set(SCS900Strings.Lbl_AntennaName, "GPS900 LGG");
            Next();
            Assert.Equal("BaseAntennaHeightTask", Page);
            Assert.Equal((int)Brimeto.TELMELIX.Framework.Position.SUPPORTEDANTENNAS.ANT_GPS900LGG, ConnectGPSArgs.LastBaseAntennaType.IntValue);
            Set(SCS900Strings.Lbl_Measuring, "Bottom of quick release");
            Set(SCS900Strings.Lbl_AntennaSlopeHeight, "1.800");
            Next();
            Assert.Equal("GpsBaseCorrectionTask", Page);
            double vertical = Math.Sqrt(1.8 * 1.8 - 0.08 * 0.08);
            Assert.Equal(vertical, ConnectGPSArgs.LastBaseAntennaHeight.DoubleValue, 6);
            Assert.Equal(vertical + 0.05, ConnectGPSArgs.LastBaseAntennaAPCHeight.DoubleValue, 6);
            Gps.GetBaseAntennaInfo(out GpsAPIWrapper.RTK_ANTENNAINFO antenna);
            Assert.Equal(147, antenna.iType);
            Assert.Equal("Bottom of quick release", antenna.strMeasureTo);
            Assert.Equal(1.8, antenna.dMeasured, 6);

            // CMRx, RTCM and CMR+ (their names are hidden strings): RTCM asks for the station id, in hex.
            Assert.Equal(3, Session.CurrentPanel.AllControls().OfType<GCComboBoxControl>().Single().Items.Count());
            ChooseIndex(SCS900Strings.Lbl_GpsBaseUsesCMRx, 1);
            Next();
            Assert.Equal("BaseStationIdTask", Page);
            Assert.True(ConnectGPSArgs.UseRTCM.BoolValue);
            Assert.False(ConnectGPSArgs.UseCMRx.BoolValue);
            Assert.Equal("Accept", Session.CurrentButtons.ActionText.ToString());
        }

        // ---- the final command puts the receiver in base mode ----

        private void Accept(string doneMessage)
        {
            Assert.Equal("Accept", Session.CurrentButtons.ActionText.ToString());
            Next();
            Assert.StartsWith(doneMessage, Session.Message?.Text.ToString());
            Session.AnswerMessage();
            WaitFor(() => Session.HasEnded, "the workflow's end");
            Assert.Equal(WorkflowResult.Accepted, Session.Result);
            Assert.False(Gps.IsReceiverConnected());
        }

        /// <summary>What the receiver on the port says of itself as a base: name, station id, position and antenna height.</summary>
        private (string Name, string Id, double Lat, double Lng, double Ht, double Antenna) BaseOnCom(int port)
        {
            IntPtr receiver = ConnectOnCom(port);
            Assert.Equal(GpsAPIWrapper.rtkReceiverMode.modeBase, Gps.GetReceiverMode());
            var position = new GpsAPIWrapper.RTK_POSITIONOUTPUTDATA_V3();
            StringBuilder id = new StringBuilder(16), name = new StringBuilder(16);
            Assert.True(GpsAPIWrapper.rtkGetBasePositionFromRoverNoUIV3(receiver, ref position, id, name));
            Gps.DisconnectGps(false);
            return (name.ToString(), id.ToString(), position.dLat * 180 / Math.PI, position.dLng * 180 / Math.PI, position.dHt, position.RoverBaseAntenna_Ht);
        }

        [Fact]
        public void FinalCommandPutsTheReceiverInBaseMode()
        {
            // Internal UHF radio shared by two bases (this one second: 500 ms later), on a control point, CMR+.
            AddControlPoint("CP8", 44.5507, -123.2698, 52.0, out double northing, out double easting);
            ConnectOnCable(1);
            ChooseMethod(SCS900Strings.Item_InternalRadio);
            Set(SCS900Strings.Lbl_NumBasesOnChannel, "2");
            Next();
            Set(SCS900Strings.Lbl_BaseIndex, "2");
            Next();
            ChooseIndex(SCS900Strings.Lbl_RadioChannel, 3);
            Next();
            ChooseLocation(SCS900Strings.Item_PickControlPoint);
            Session.TapMap(new NLLocation(easting, northing, 0));
            Idle();
            Next();
            ChooseLocation(SCS900Strings.Item_PickControlPoint);
            Next();
            Set(SCS900Strings.Lbl_AntennaSlopeHeight, "2.000");
            Next();
            ChooseIndex(SCS900Strings.Lbl_GpsBaseUsesCMRx, 2);
            Accept("Info_BaseSetupDoneFormat CP8 44°33'02.520");
            var cp8 = BaseOnCom(1);
            Assert.Equal(("CP8", 44.5507, -123.2698, 52.0, 2.0), (cp8.Name, Math.Round(cp8.Lat, 7), Math.Round(cp8.Lng, 7), Math.Round(cp8.Ht, 3), cp8.Antenna));
            Assert.Equal("CP8", BaseHeardOnChannel(3));

            // The PacCrest radio on the SPS986's port, its channel checked for other bases: still on CP8.
            ConnectOnCable(3);
            ChooseMethod(SCS900Strings.Item_Gps_Cable);
            Set(SCS900Strings.Lbl_RadioChannel, "2");
            Next(ClearChannelTimeout);
            ChooseLocation(SCS900Strings.Item_PickControlPoint);
            Set(SCS900Strings.Lbl_PointName, "CP8");
            Next();
            ChooseLocation(SCS900Strings.Item_PickControlPoint);
            Next();
            Set(SCS900Strings.Lbl_AntennaSlopeHeight, "2.000");
            Next();
            Accept("Info_BaseSetupDoneFormat CP8 44°33'02.520");
            Assert.Equal(44.5507, Math.Round(BaseOnCom(3).Lat, 7));

            // A GeoRadio on the SPS985 and the base anywhere: CMRx on the GeoRadio, the autonomous position,
            // and the receiver set to start as a base by itself.
            ConnectOnCable(1);
            ChooseMethod(SCS900Strings.Item_Georadio);
            ChooseLocation(SCS900Strings.Item_BaseAnywhere);
            Set(SCS900Strings.Lbl_BaseName, "ANY1");
            Next();
            Set(SCS900Strings.Lbl_AntennaSlopeHeight, "1.500");
            Accept("Info_BaseSetupDoneFormat ANY1 44°3");
            var any1 = BaseOnCom(1);
            Assert.Equal(("ANY1", 44.55, -123.27, 1.5), (any1.Name, Math.Round(any1.Lat, 3), Math.Round(any1.Lng, 3), any1.Antenna));
            ConnectOnCom(1);
            int flag = 0;
            Assert.True(Gps.GetAutoBaseFlag(ref flag));
            Assert.Equal((int)AutoSetBaseFlag.EGNOS, flag);
            Gps.DisconnectGps(false);

            // TCC through the SNM910 in RTCM with station id 0x1F: the receiver serves its mount point (the
            // base name) to the caster over the modem's PPP link; another receiver's modem lists it.
            ConnectOnCable(1);
            Tcc(SCS900Strings.Item_SNM910);
            HereNamed("TCCBASE");
            Set(SCS900Strings.Lbl_TransmitByRadio, SCS900Strings.Value_No);
            Next();
            Next();
            Set(SCS900Strings.Lbl_AntennaSlopeHeight, "1.800");
            Next();
            ChooseIndex(SCS900Strings.Lbl_GpsBaseUsesCMRx, 1);
            Next();
            Set(SCS900Strings.Lbl_BaseStationID, "1F");
            // With RTCM the message names the base by its station id, in a hidden format: an empty name.
            Accept("Info_BaseSetupDoneFormat  44°3");
            var tcc = BaseOnCom(1);
            Assert.Equal(("TCCBASE", "31"), (tcc.Name, tcc.Id));
            ConnectOnCom(3);
            var streams = new System.Collections.Generic.List<GpsAPIWrapper.RTK_STREAMINFO>();
            var caster = new GpsAPIWrapper.RTK_NTRIPSETTINGS();
            Assert.True(Gps.GetIbssSourceTable(ref caster, ref streams));
            Assert.Contains(streams, s => s.sName == "TCCBASE" && s.eStreamType == GpsAPIWrapper.rtkStreamTypes.rtkRTCM30);
            Gps.DisconnectGps(false);

            // WLAN on the SPS585: its access point is named after the base, and a rover's scan finds it.
            ConnectOnCable(2);
            ChooseMethod(SCS900Strings.Item_WLAN);
            HereNamed("WIFI1");
            Set(SCS900Strings.Lbl_AntennaSlopeHeight, "1.200");
            Next();
            Accept("Info_BaseSetupDoneFormat WIFI1 44°3");
            Assert.Equal("WIFI1", BaseOnCom(2).Name);
            ConnectOnCom(3);
            bool reset = false;
            Assert.True(Gps.ConnectToWiFi(true, ref reset));
            Assert.True(Gps.ScanWiFiNetwork());
            Assert.True(Gps.GetWiFiNetworkScanResult(out var networks, out int bases));
            Assert.Contains(networks, n => n.ssid == "BRIMETO_BASE_WIFI1");
            Gps.DisconnectGps(false);
        }

        /// <summary>The name of the base a rover (the SPS986 on COM3) hears on this channel of its internal UHF radio.</summary>
        private string BaseHeardOnChannel(uint channel)
        {
            ConnectOnCom(3);
            Assert.True(Gps.ConnectToInternalRadio());
            Assert.True(Gps.SetCurrentRadioChannel(channel));
            string baseName = "";
            Assert.False(Gps.CheckIfRadioChannelClear(false, false, false, new NLManualResetEvent(false), ref baseName));
            Gps.DisconnectGps(false);
            return baseName;
        }

        [Fact]
        public void BaseTooFarFromTheReceiverIsRefused()
        {
            ConnectOnCable(1);
            ThirdPartyRadio();
            ChooseLocation(SCS900Strings.Item_EnterPtsLatLonHeight);
            Set(SCS900Strings.Lbl_Latitude, "44 33 20 N");
            Set(SCS900Strings.Lbl_Longitude, "123 16 12 W");
            Set(SCS900Strings.Lbl_Height, "50");
            Next();
            ChooseLocation(SCS900Strings.Item_EnterPtsLatLonHeight);
            Set(SCS900Strings.Lbl_BaseName, "FAR");
            Next();
            Set(SCS900Strings.Lbl_AntennaSlopeHeight, "1.800");
            Next();
            Next();
            Answer("Err_Gps_BaseTooFar");
            Assert.Equal("GpsBaseCorrectionTask", Page);
            Assert.True(Gps.IsReceiverConnected());
            Assert.Equal(GpsAPIWrapper.rtkReceiverMode.modeRover, Gps.GetReceiverMode());
        }

        [Fact]
        public void RtcmIsRefusedForSeveralBasesOnOneChannel()
        {
            ConnectOnCable(1);
            ChooseMethod(SCS900Strings.Item_InternalRadio);
            Set(SCS900Strings.Lbl_NumBasesOnChannel, "2");
            Next();
            Set(SCS900Strings.Lbl_BaseIndex, "1");
            Next();
            ChooseIndex(SCS900Strings.Lbl_RadioChannel, 5);
            Next();
            HereNamed("RTCM2");
            Set(SCS900Strings.Lbl_AntennaSlopeHeight, "1.800");
            Next();
            ChooseIndex(SCS900Strings.Lbl_GpsBaseUsesCMRx, 1);
            Next();
            Set(SCS900Strings.Lbl_BaseStationID, "5");
            Next();
            Answer("Err_MutipleBasesNotSupportedForRTCM");
            Assert.Equal("BaseStationIdTask", Page);
            Assert.Equal(GpsAPIWrapper.rtkReceiverMode.modeRover, Gps.GetReceiverMode());
        }
    }
}
