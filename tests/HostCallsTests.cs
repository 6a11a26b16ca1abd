/*
 * Tests the calls the host makes on the GPS driver outside workflows, first against the receiver
 * connected on COM1 and then against the mouse emulator. Each test connects the rover through
 * ConnectRover, checks readings, settings or hooks, and puts back any receiver setting it changed
 * (radio channel, elevation mask, satellite systems) before calling StartEmulator, because the
 * receiver keeps those settings into later sessions. Report turns the single component item into
 * trimmed lines so assertions can match whole lines. Dispose clears the battery variable and all
 * eight action handlers the hook test installs, so no later test gets callbacks into a finished
 * test's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Utilities;
using Brimeto.TELMELIX.Resources;
using Xunit;

namespace DriverTests
{
    /// <summary>
    /// The calls the host makes on the driver outside its workflows (about box, survey, map, status bar):
    /// with the simulated SPS985 on COM1 connected, then with the emulator where the code has a branch for it.
    /// </summary>
    public class HostCallsTests : DriverTest
    {
        /// <summary>
        /// The place handed to the emulator as the mouse click. StartEmulator and the emulator
        /// assertions accept a map coordinate within 0.006 of it.
        /// </summary>
        private static readonly NLLocation Clicked = new NLLocation(4933100.0, 477700.0, 50.0);

        /// <summary>
        /// Turns the two switchable actions off before setting every handler to null, then lets the
        /// base class finish. A test that installed no hooks passes through these calls unchanged.
        /// </summary>
        public override void Dispose()
        {
            // Removes the battery level the hook test sets to 15, so the low-power condition does
            // not carry into the next test.
            Environment.SetEnvironmentVariable("CONSTGPS_BATTERY", null);
            Gps.EnablePowerLowWarningAction(false);
            Gps.EnableConnectionLostAction(false);
            Gps.SetPowerLowWarningAction(null);
            Gps.SetConnectionLostAction(null);
            Gps.SetConnectionRecoveredAction(null);
            Gps.SetNewBaseAction(null);
            Gps.SetXFillActivatedAction(null);
            Gps.SetXFillDeactivatedAction(null);
            Gps.SetRtxWetAction(null);
            Gps.SetRtxDryAction(null);
            base.Dispose();
        }

        /// <summary>Connects the SPS985 on COM1 and waits for its position, status and satellites.</summary>
        private IntPtr ConnectRover() => ConnectAndWaitForData(1);

        /// <summary>The emulator (started behind Option.Gps, which is not installed) at a clicked place.</summary>
        private void StartEmulator()
        {
            // Drops the receiver connection first so that the emulator becomes the driver's GPS.
            Gps.DisconnectGps(false);
            Gps.ConnectToMouseAsGps(true, false, false, null);
            // Gives the emulator its position. Until the driver reports this place, map readings
            // may still show an earlier one.
            Gps.UpdateMouseClickedPosition(Clicked);
            NLLocation map = null;
            // Waits until the map x is within 0.006 of the clicked x and the status reports 11
            // locked satellites. The ?. makes a missing status compare as not equal to 11, so the
            // wait keeps polling instead of throwing.
            WaitFor(() => Gps.GetLastMapLocation(ref map) && map.IsValid() && Math.Abs(map.x - Clicked.x) < 0.006 &&
                          Gps.GetLastStatusData()?.m_iNumSatLock == 11, "the emulator's position and status");
        }

        /// <summary>The receiver's internal radio as a rover radio on a UHF channel index (the field base sends on 4).</summary>
        private void TuneInternalRadio(uint channel)
        {
            // Connects the internal radio only when no radio is active, then sets rover mode and
            // the channel, asserting each step.
            if (!Gps.HasActiveRadio())
                Assert.True(Gps.ConnectToInternalRadio());
            Assert.True(Gps.SetRadioMode(true, -1));
            Assert.True(Gps.SetCurrentRadioChannel(channel));
        }

        /// <summary>The rover's radio tuned to the field base, waiting for its corrections as the rover setup does.</summary>
        private void HearFieldBase()
        {
            TuneInternalRadio(4);
            bool multipleBases = false;
            // Uses a new unsignalled event and a flag for multiple bases that this helper never
            // reads. Only the reported reception of corrections is asserted.
            Assert.True(Gps.HaveReceivedCorrections(new NLManualResetEvent(false), false, false, ref multipleBases, false, false));
        }

        /// <summary>
        /// Single() requires exactly one component item. Its text is split on Environment.NewLine
        /// with empty lines kept, and each line is trimmed. An indented line "  Lbl_ExpiryDate
        /// Value_N_A" therefore matches the string "Lbl_ExpiryDate Value_N_A" exactly.
        /// </summary>
        private List<string> Report()
        {
            var items = new List<ComponentItem>();
            Gps.GetComponentItems(items);
            return items.Single().ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None).Select(l => l.Trim()).ToList();
        }

        [Fact]
        public void ComponentReportSaysTheReceiverHasNoSubscriptionAndNoWarranty()
        {
            // The connected receiver has no RTX or xFill subscription. The report shows N/A end
            // dates and the out-of-date warning, and the date calls return no end date.
            ConnectRover();
            List<string> report = Report();
            // The model's name and the firmware it should have are hidden texts: no name, no version to compare.
            Assert.EndsWith(": Value_ReceiversFirmware 5.42", report[0]);
            Assert.Contains("Lbl_SerialNumber 5432A10001", report);
            Assert.Contains("Lbl_ExpiryDate Value_N_A", report);
            Assert.Contains(report, l => l.StartsWith("Receiver's NoStatic CMR Ouput is") && l.EndsWith("Value_SettingOff"));
            // A count rather than Contains: the warning line must appear exactly twice.
            Assert.Equal(2, report.Count(l => l == "!  Value_SubscriptionOutOfDate"));
            Assert.Contains("Lbl_RtxSubscriptionEndDate Value_N_A", report);
            Assert.Contains("Lbl_xFillSubscriptionEnd Value_N_A", report);
            // For RTX, the date query fails and leaves the end date null. For xFill, the query
            // succeeds and still gives a null end.
            Assert.False(Gps.GetRTXSubscriptionDates(out DateTime? start, out DateTime? end, out bool ram));
            Assert.Null(end);
            Assert.True(Gps.GetxFillSubscriptionDates(out start, out end));
            Assert.Null(end);
            Assert.Equal(RTX_Condition.RTXFence_All, Gps.GetRTXConditions(RTX_Type.RTX_xFill));
            Assert.False(Gps.IsRtxInWetArea());

            StartEmulator();
            report = Report();
            // Builds the expected date with the same NLSmartString call and "d" format, so the
            // line is compared without a hard-coded date pattern.
            Assert.Contains("Lbl_RtxSubscriptionEndDate " + NLSmartString.From(new DateTime(2021, 10, 30), "d"), report);
            Assert.DoesNotContain("!  Value_SubscriptionOutOfDate", report);
            Assert.True(Gps.GetRTXSubscriptionDates(out start, out end, out ram));
            Assert.Equal(new DateTime(2014, 2, 14), start);
            Assert.True(Gps.GetxFillSubscriptionDates(out start, out end));
            Assert.Equal(new DateTime(2021, 9, 20), end);
            // The emulator reports a semi-wet fence condition for this RTX type, yet
            // IsRtxInWetArea still answers false.
            Assert.Equal(RTX_Condition.RTXFence_SemiWet, Gps.GetRTXConditions(RTX_Type.RTX_CtrPtStd));
            Assert.False(Gps.IsRtxInWetArea());
        }

        [Fact]
        public void StaticObservationKeepsThePositionRecorded()
        {
            ConnectRover();
            // Static session settings: a file name, a 5 record interval, and the station name and
            // code.
            var info = new GpsAPIWrapper.RTK_STATICRECORDINFO { sFileName = "STAT0001", iRecordInterval = 5, sStationName = "PT1", sStationCode = "CP" };
            Assert.True(Gps.StartStaticMeasurement(true, info));
            var position = new GpsAPIWrapper.RTK_POSITIONOUTPUTDATA_V3();
            Assert.True(Gps.GetCurrentPosition(ref position));
            // While a static session runs, the position output reports operation mode 1. Once
            // EndStaticMeasurement is called it reports 0 again.
            Assert.Equal(1, position.iReceiverOperationMode);

            // Recording takes the position at that moment. The stored map x equals the live map x
            // read right after it.
            Assert.True(Gps.RecordStaticMeasurement());
            NLLocation recorded = null, now = null;
            Gps.GetLastMapLocation(ref now);
            Assert.True(Gps.GetLastStaticMapLocation(ref recorded));
            Assert.Equal(now.x, recorded.x);
            Assert.True(Gps.GetLastStaticRawPosition(out IDeviceData raw));
            // The raw latitude is in radians. Multiplying by 180/π gives 44.55 degrees, compared
            // to 3 decimals.
            Assert.Equal(44.55, ((GpsDeviceData)raw).GPSData.m_dLat * 180 / Math.PI, 3);
            // Waits until the live position has moved, then checks that the stored one has not
            // followed it.
            WaitFor(() => Gps.GetLastMapLocation(ref now) && now.IsValid() && now.x != recorded.x, "a later position");
            Assert.True(Gps.GetLastStaticMapLocation(ref recorded));
            Assert.NotEqual(now.x, recorded.x);

            Assert.True(Gps.EndStaticMeasurement(true));
            Assert.True(Gps.GetCurrentPosition(ref position));
            Assert.Equal(0, position.iReceiverOperationMode);

            StartEmulator();
            // Runs the same start, record and end sequence on the emulator with false as the first
            // argument. The stored x must fall within the click tolerance.
            Assert.True(Gps.StartStaticMeasurement(false, info));
            Assert.True(Gps.RecordStaticMeasurement());
            Assert.True(Gps.GetLastStaticMapLocation(ref recorded));
            Assert.InRange(recorded.x, Clicked.x - 0.006, Clicked.x + 0.006);
            Assert.True(Gps.EndStaticMeasurement(false));
        }

        [Fact]
        public void ReadOutsAndActionHooksFollowTheReceiver()
        {
            ConnectRover();
            var hooks = new List<string>();
            // Every hook appends its name under a lock on the list, and the final comparison takes
            // the same lock before reading it.
            Action<string> call = name => { lock (hooks) hooks.Add(name); };
            // The low-power handler also sets the ref flag the driver passes it to true.
            Gps.SetPowerLowWarningAction((ref bool warned) => { warned = true; call("power low"); });
            Gps.EnablePowerLowWarningAction(true);
            Gps.SetConnectionLostAction(() => call("connection lost"));
            Gps.SetConnectionRecoveredAction(() => call("connection recovered"));
            Gps.EnableConnectionLostAction(true);
            Gps.SetNewBaseAction(name => call("new base " + name));
            Gps.SetXFillActivatedAction(() => call("xFill on"));
            Gps.SetXFillDeactivatedAction(() => call("xFill off"));
            Gps.SetRtxWetAction(() => call("RTX wet"));
            Gps.SetRtxDryAction(() => call("RTX dry"));
            // The receiver keeps what an earlier session set: SBAS off (as the correction-method page turns
            // off what the internal radio does not use), the radio on a channel no base uses.
            Assert.True(Gps.TurnOffUnusedDevices(GPSCorrectionTypes.Internal, true));
            // Channel 0 has no base, so no corrections arrive and the solution type stays the
            // autonomous one this wait looks for.
            TuneInternalRadio(0);
            WaitFor(() => Gps.GetLastStatusData().SolutionType == rtkSolutionType.rtkFLOAT, "an autonomous solution");
            Gps.SetFinishedRoverSetup();

            NLLocation map = null;
            Assert.True(Gps.GetLastMapLocation(ref map) && map.IsValid());
            Assert.True(Gps.GetLastRawPosition(out IDeviceData raw));
            gpsData gps = ((GpsDeviceData)raw).GPSData;
            // The raw longitude is in radians. Multiplying by 180/π gives -123.27 degrees.
            Assert.Equal(-123.27, gps.m_dLng * 180 / Math.PI, 3);
            var position = new GpsAPIWrapper.RTK_POSITIONOUTPUTDATA_V3();
            Assert.True(Gps.GetCurrentPosition(ref position));
            Assert.Equal(50.0, position.dHt, 0);
            var satellites = new gpsSvOutputData();
            Assert.True(Gps.GetCurrentSVInfo(ref satellites));
            Assert.Equal(12, satellites.m_iNumSatsLocked);
            gpsRtkStatusData status = Gps.GetLastStatusData();
            Assert.Equal(rtkSolutionType.rtkFLOAT, status.SolutionType);      // autonomous
            // Maps the autonomous solution type to the single-point precision type, and that type
            // to the autonomous display text.
            Assert.Equal(jobPrecisionType.SinglePoint, Gps.GetPrecisionType(status.SolutionType));
            Assert.Equal(DriversStrings.GPS_PRECISION_TYPE_AUTON.ToString(), Gps.GetPrecisionTypeName(Gps.GetPrecisionType(status.SolutionType)));
            Assert.False(Gps.IsFixedSolution(status.SolutionType));
            // GPS week and milliseconds to a date: GPS time, the UTC offset (18 s) is not taken off.
            Assert.InRange((Gps.ConvertGPStimetoUTC(gps.m_iGpsWeek, gps.m_lGpsTime) - DateTime.UtcNow).TotalSeconds, 16, 20);
            // From (100, 200) to (103, 196): the near form gives the two legs, 4.00 south for the
            // 4 drop in y and 3.00 east for the 3 rise in x. The far form below gives one
            // direction and the straight distance √(3² + 4²) = 5.00.
            Assert.Equal("Lbl_Go_Near_DirectionFormat Lbl_South_Abbr 4.00 Lbl_East_Abbr 3.00",
                         Gps.GetGpsDirectionText(new NLLocation(100, 200, 0), new NLLocation(103, 196, 0), true).ToString());
            Assert.Equal("Lbl_Go_Far_DirectionFormat Lbl_SouthEast_Abbr 5.00",
                         Gps.GetGpsDirectionText(new NLLocation(100, 200, 0), new NLLocation(103, 196, 0), false).ToString());

            // A battery level of 15 is low enough to make the driver call the low-power hook.
            Environment.SetEnvironmentVariable("CONSTGPS_BATTERY", "15");
            WaitFor(() => hooks.Contains("power low"), "the power low warning");
            // Resetting the receiver breaks the link, so the lost hook fires and then the
            // recovered hook.
            Assert.True(Gps.ResetReceiver());
            WaitFor(() => hooks.Contains("connection recovered"), "the connection lost and recovered");
            HearFieldBase();
            // The new-base hook passes the heard base's name, so the entry ends with that name.
            WaitFor(() => hooks.Contains("new base FIELD BASE"), "the new base");
            // With corrections arriving, the solution goes to float before it goes fixed. Both are
            // waited for so the hook list below is complete.
            WaitFor(() => (status = Gps.GetLastStatusData()).SolutionType == rtkSolutionType.FloatSolution, "a float solution");
            Assert.Equal(DriversStrings.GPS_PRECISION_TYPE_FLOATRTK.ToString(), Gps.GetPrecisionTypeName(Gps.GetPrecisionType(status.SolutionType)));
            WaitFor(() => Gps.IsFixedSolution(Gps.GetLastStatusData().SolutionType), "a fixed solution");
            // No subscription: the solution never turns xFill or RTX.
            lock (hooks)
                Assert.Equal(new[] { "power low", "connection lost", "connection recovered", "new base FIELD BASE" }, hooks);
            // Puts the radio back on the no-base channel that the next session expects to find.
            TuneInternalRadio(0);

            StartEmulator();
            status = Gps.GetLastStatusData();
            // The emulator already reports a fixed solution with 11 satellites, with no
            // corrections or waiting needed.
            Assert.True(Gps.IsFixedSolution(status.SolutionType));
            Assert.Equal(11, status.m_iNumSatLock);
            Assert.True(Gps.GetCurrentPosition(ref position));
            Assert.True(Gps.GetLastMapLocation(ref map));
            Assert.InRange(map.y, Clicked.y - 0.006, Clicked.y + 0.006);
        }

        [Fact]
        public void ReceiverSettingsReachTheReceiver()
        {
            IntPtr receiver = ConnectRover();
            // SetElevationMask(true, false) puts the mask back to 10. ChangeReceiverElevationMask
            // then sets 30, which the getter and the position output's cutoff both report.
            Assert.True(Gps.SetElevationMask(true, false));
            Assert.Equal(10, Gps.GetElevationMask());
            Assert.True(Gps.ChangeReceiverElevationMask(30));
            Assert.Equal(30, Gps.GetElevationMask());
            var position = new GpsAPIWrapper.RTK_POSITIONOUTPUTDATA_V3();
            Assert.True(Gps.GetCurrentPosition(ref position));
            Assert.Equal(30, position.iElevCutoff);

            // Other satellite systems start enabled. With them off only the 8 GPS satellites lock,
            // and turning them back on brings 16.
            Assert.True(Gps.NonGpsSVsEnabled());
            Assert.True(Gps.EnableNonGpsSvs(false));
            Assert.False(Gps.NonGpsSVsEnabled());
            var satellites = new gpsSvOutputData();
            WaitFor(() => Gps.GetCurrentSVInfo(ref satellites) && satellites.m_iNumSatsLocked == 8, "the GPS satellites only");
            Assert.True(Gps.EnableNonGpsSvs(true));
            WaitFor(() => Gps.GetCurrentSVInfo(ref satellites) && satellites.m_iNumSatsLocked == 16, "the satellites of every system");
            Gps.SetDitherForSPS985L(true);       // an SPS985, not an SPS985L: nothing is sent
            Assert.True(Gps.SetBandWidthLimit(2, 50, 1));

            HearFieldBase();
            // CheckMultipleBaseList fills the list first and GetMultipleBaseList reads it. Only
            // the field base is heard, and it is chosen by its station index.
            var bases = new List<GPSInterface.MultiBaseInfo>();
            Assert.True(Gps.CheckMultipleBaseList(new NLManualResetEvent(false), ref bases));
            Assert.True(Gps.GetMultipleBaseList(ref bases));
            Assert.Equal("FIELD BASE", bases.Single().baseName);
            Assert.True(Gps.SelectBase(bases.Single().iStationIndex));
            double deg = Math.PI / 180;
            // Inputs are latitude and longitude in radians (degrees times deg) and heights in
            // metres. The two points are 0.001° apart on each axis and 1.8 m apart in height, and
            // the result is compared to 0.1 m.
            Assert.Equal(136.6, Gps.CalculateDistanceBetweenTwoLLHs(44.55 * deg, -123.27 * deg, 50, 44.551 * deg, -123.271 * deg, 48.2), 1);
            // The receiver as it came: mask 10, GPS and GLONASS, radio on a channel without a base.
            Assert.True(Gps.SetElevationMask(true, false));
            // Turns these systems off straight through the wrapper on the handle ConnectRover
            // returned, since EnableNonGpsSvs(true) had turned them on.
            GpsAPIWrapper.rtkEnableGalileoSvs(receiver, false);
            GpsAPIWrapper.rtkEnableCompassSvs(receiver, false);
            GpsAPIWrapper.rtkEnableQZSSSvs(receiver, false);
            TuneInternalRadio(0);

            StartEmulator();
            Assert.True(Gps.SetElevationMask(true, false));
            Assert.Equal(10, Gps.GetElevationMask());
            Assert.True(Gps.EnableNonGpsSvs(true));
            Assert.True(Gps.NonGpsSVsEnabled());
            WaitFor(() => Gps.GetCurrentSVInfo(ref satellites) && satellites.m_iNumSatsLocked == 11, "the emulator's satellites of every system");
            // The emulator offers two bases. Selecting index 1 through SelectBase fails.
            Assert.True(Gps.CheckMultipleBaseList(new NLManualResetEvent(false), ref bases));
            Assert.True(Gps.GetMultipleBaseList(ref bases));
            Assert.Equal(new[] { "RTX BASE", "KEOPS BASE" }, bases.Select(b => b.baseName));
            Assert.False(Gps.SelectBase(1));
        }

        [Fact]
        public void WiFiAndInternetCallsReachTheReceiverAndItsModem()
        {
            ConnectRover();
            // Starts from Wi-Fi off so that the client connection below restarts the receiver.
            Assert.True(Gps.TurnOffWiFi());
            Assert.False(Gps.IsWiFiOn());
            bool reset = false;
            Assert.False(Gps.ConnectToWiFi(true, ref reset));      // the SPS985 restarts as a WLAN client
            Assert.True(reset);
            // The restart takes time, so the test polls until Wi-Fi reports on.
            WaitFor(() => Gps.IsWiFiOn(), "the WLAN client");
            Assert.True(Gps.ScanWiFiNetwork());
            Assert.True(Gps.GetWiFiNetworkScanResult(out List<GpsAPIWrapper.SSID_INFO> networks, out int baseCount));
            // Besides these, receivers that other tests left as access points are heard too.
            Assert.Contains("BRIMETO_BASE_FIELD", networks.Select(n => n.ssid));
            Assert.Contains("SITE_OFFICE", networks.Select(n => n.ssid));
            // The base count the driver returns equals the number of scanned networks whose SSID
            // has the base prefix.
            Assert.Equal(networks.Count(n => n.ssid.StartsWith("BRIMETO_BASE_")), baseCount);
            Assert.True(Gps.TurnOffWiFi());
            Assert.False(Gps.IsWiFiOn());

            // The modem's link first (as the internet set-up does), then the receiver's own NTRIP client.
            Assert.True(Gps.CheckIfSNM910Connected(new GpsAPIWrapper.RTK_PPP_SETTINGS { strCPN = "internet", iCID = 1 }));
            var caster = new GpsAPIWrapper.RTK_NTRIPSETTINGS { sServerName = "caster.example.com", iPort = 2101, sUserName = "surveyor", sPassword = "secret" };
            var streams = new List<GpsAPIWrapper.RTK_STREAMINFO>();
            // Reads the caster's source table with the caster settings, then starts the receiver's
            // client on one of the listed streams.
            Assert.True(Gps.GetIbssSourceTable(ref caster, ref streams));
            Assert.Contains("FIELD_CMRP", streams.Select(s => s.sName));
            Assert.True(Gps.StartNtripClient(new GpsAPIWrapper.RTK_NTRIPCLIENT_SETTINGS
            {
                sServerName = "caster.example.com", iPort = 2101, sUserName = "surveyor", sPassword = "secret", sStream = "FIELD_CMRP"
            }, false));
            // A reception value of 100 means the stream's corrections are reaching the receiver.
            WaitFor(() => Gps.GetLastStatusData().m_iReception == 100, "the stream's corrections");
            Assert.True(Gps.CheckInternetConnection("http://caster.example.com"));   // wininet.dll, mapped to the stand-in
            // Yuma2Api.dll (mapped to the stand-in): the expansion bay's power, which the driver switches on
            // only on the YA58 controller (TryEnableXBay), not on the desktop PC.
            Assert.Equal(0, GPSInterface.SetXBayStatus(1));
            // Ends the modem link opened by CheckIfSNM910Connected.
            Assert.True(Gps.StopPPPConnection());

            StartEmulator();
            // The emulator's Wi-Fi answers with a single simulated network and an empty source
            // table. Starting a client with empty settings still succeeds.
            Assert.True(Gps.TurnOffWiFi());
            Assert.False(Gps.IsWiFiOn());
            Assert.True(Gps.ScanWiFiNetwork());
            Assert.True(Gps.GetWiFiNetworkScanResult(out networks, out baseCount));
            Assert.Equal("SIMULATED_SSID", networks.Single().ssid);
            Assert.True(Gps.GetIbssSourceTable(ref caster, ref streams));
            Assert.Empty(streams);
            Assert.True(Gps.StartNtripClient(new GpsAPIWrapper.RTK_NTRIPCLIENT_SETTINGS(), false));
        }
    }
}
