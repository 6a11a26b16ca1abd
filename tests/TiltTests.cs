/*
 * Covers tilt and the e-bubble: the tilt-capable simulated receiver on COM3, the workflows for
 * e-bubble settings and calibration, tilt compensation and the vehicle-dynamic reset, and the
 * TiltState class fed with records directly. The helpers connect and wait for data, answer one
 * expected message and wait for the user's turn, force a receiver restart so that no rover counts
 * as connected, and turn INS off again. Tests that change the receiver's calibration expiry or its
 * INS settings put them back at the end. Dispose clears the obstruction environment variable that
 * one test sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using HostApp;
using Xunit;
using TiltState = Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt.GnssSensorTiltState;

namespace DriverTests
{
    /// <summary>
    /// Tilt and e-bubble: the SPS986 on COM3 (options 20 and 21) sends tilt data through the callbacks
    /// the driver sets; its workflows run as the host example runs them.
    /// </summary>
    public class TiltTests : DriverTest
    {
        /// <summary>The receiver restarts: the driver waits 40 s for it.</summary>
        private const int ResetTimeout = 60000;

        public override void Dispose()
        {
            // Removes the obstruction set by one test, so it does not carry over into later tests.
            Environment.SetEnvironmentVariable("CONSTGPS_OBSTRUCTION", null);
            base.Dispose();
        }

        /// <summary>
        /// Connects the SPS986 on COM3 and waits for a position and its satellites; restarted[0] (if given)
        /// turns true when the receiver then sends no position (it restarts).
        /// </summary>
        private IntPtr ConnectTiltReceiver(bool[] restarted = null)
        {
            // Returns only after a valid position, status and satellites have arrived from this
            // receiver.
            IntPtr receiver = ConnectAndWaitForData(3);
            // Subscribed only after valid data has arrived, so the flag turns true only for an
            // invalid position that comes later, during a restart. Callers pass an array so the
            // lambda can set the flag.
            if (restarted != null)
                Gps.NewPositionData += (s, e) => restarted[0] |= !e.NewLoc.IsValid();
            return receiver;
        }

        /// <summary>Waits for the message, checks its text and answers it; waits then for the user's turn.</summary>
        private void Answer(NLSmartString text, int timeout = Timeout)
        {
            // Polls until a message is open, then requires its text to match exactly. The answer
            // is sent with no choice. The longer timeout lets a reset finish before the user's
            // turn.
            WaitFor(() => Session.Message != null, "the message " + text);
            Assert.Equal(text.ToString(), Session.Message.Text.ToString());
            Session.AnswerMessage();
            Assert.True(Session.WaitIdle(timeout), "the workflow did not wait for the user");
        }

        /// <summary>
        /// The driver counts a rover as connected while it reports its satellites: restarts the receiver
        /// and waits until it reports none.
        /// </summary>
        private void WaitForNoRover()
        {
            // The reset must be accepted. The driver then stops counting the rover as connected
            // once it reports no satellites.
            Assert.True(Gps.ResetReceiver());
            WaitFor(() => !Gps.IsConnectedToReceiver(), "the receiver to stop answering");
        }

        /// <summary>INS off and dynamic model 0: the SPS986 as it comes.</summary>
        private void TurnInsOff()
        {
            // Tests that enable tilt call this at their end, so the receiver returns to INS off
            // and dynamic model 0.
            Gps.EnableINS(false);
            Gps.SetDynamicModel(0);
        }

        private List<string> RecordWaits()
        {
            var waits = new List<string>();
            // Only non-null waits are recorded, as text. The lock is needed because the test reads
            // the list while the handler may add to it.
            Session.WaitMessageChanged += (s, e) => { if (e.Wait != null) lock (waits) waits.Add(e.Wait.ToString()); };
            return waits;
        }

        private void Calibrate()
        {
            // Accept starts the calibration. Answer waits for the calibrated message and then for
            // the user's turn.
            Session.Accept();
            Answer(SCS900Strings.Info_eBubbleHasBeenCalibrated);
        }

        [Fact]
        public void EbubbleSettingsDrawTheLiveBubbleAndKeepTheSettings()
        {
            ConnectTiltReceiver();
            Start(HostStartup.CreateWorkflow("GnssEbubbleSettingsWorkflow"));
            var bubble = Control<GCTiltBubbleControl>();
            // TiltX has a value only once tilt data has been drawn. A level receiver must be
            // within 0.5 degree, about 0.00873 rad.
            WaitFor(() => bubble.TiltX.HasValue, "the bubble drawn from the receiver's tilt");
            Assert.InRange(Math.Abs(bubble.TiltX.Value), 0, 0.5 * Math.PI / 180);

            // Four values are set back to back, and a single Idle follows.
            Session.SetValue(SCS900Strings.Lbl_eBubbleResponse.ToString(), SCS900Strings.Item_eBubbleResponse_Fast.ToString());
            Session.SetValue(SCS900Strings.Lbl_eBubbleSensitivity.ToString(), SCS900Strings.Item_eBubbleSensitivity_High.ToString());
            Session.SetValue(SCS900Strings.Lbl_TiltTolerance.ToString(), "0.025");
            Session.SetChecked(SCS900Strings.Lbl_EnableTiltWarningMsg.ToString(), true);
            Idle();
            // The args store numeric codes for the chosen items: 22 for the Fast response and 8
            // for High sensitivity.
            Assert.Equal(22, eBubbleSettingsArgs.eBubbleResponse.IntValue);
            Assert.Equal(8, eBubbleSettingsArgs.eBubbleSensitivity.IntValue);
            Assert.Equal(0.025, eBubbleSettingsArgs.eBubbleTiltTolerance.DoubleValue);
            Assert.True(eBubbleSettingsArgs.EnableTiltToleranceWarning.BoolValue);

            // Out of range: its message, and the field shows the tolerance kept.
            Session.SetValue(SCS900Strings.Lbl_TiltTolerance.ToString(), "2");
            // The allowed range is 0.000 to 1.000, so 2 is refused. The stored tolerance and the
            // field both keep 0.025.
            Answer(SCS900Strings.Err_ValueOutsideMinMaxRangeFormat(NLSmartString.FromFixedText("0.000"), NLSmartString.FromFixedText("1.000")));
            Assert.Equal(0.025, eBubbleSettingsArgs.eBubbleTiltTolerance.DoubleValue);
            Assert.Equal("0.025", Control<GCEditableTextControl>().DisplayValue);

            // The calibrate button opens the calibration workflow inside the settings session.
            Session.Press(SCS900Strings.Btn_CalibrateTiltSensor.ToString());
            Idle();
            Assert.IsType<GnssEbubbleCalibrationWorkflow>(Session.CurrentWorkflow);
        }

        [Fact]
        public void EbubbleSettingsNeedAConnectedRoverWithFourSatellites()
        {
            ConnectTiltReceiver();
            Start(HostStartup.CreateWorkflow("GnssEbubbleSettingsWorkflow"));
            // The panel opened while the rover was connected; the restart now removes it before a
            // setting is changed.
            WaitForNoRover();
            Session.SetValue(SCS900Strings.Lbl_eBubbleResponse.ToString(), SCS900Strings.Item_eBubbleResponse_Fast.ToString());
            // Putting the stored choice back changes the selection once more: the message comes twice.
            Answer(SCS900Strings.Err_RoverConnectionRequired);
            Answer(SCS900Strings.Err_RoverConnectionRequired);
            // The refused choice is not stored, and the combo shows Medium again.
            Assert.False(eBubbleSettingsArgs.eBubbleResponse.IsValid);
            Assert.Equal(SCS900Strings.Item_eBubbleResponse_Medium.ToString(),
                         Session.CurrentPanel.AllControls().OfType<GCComboBoxControl>().First().DisplayValue);
            // The receiver reports satellites again after the first restart, so it is restarted
            // once more before the calibrate button is pressed.
            WaitForNoRover();
            Session.Press(SCS900Strings.Btn_CalibrateTiltSensor.ToString());
            Answer(SCS900Strings.Err_RoverConnectionRequired);

            // Trees hide the sky below 60 degrees: three satellites are left.
            Environment.SetEnvironmentVariable("CONSTGPS_OBSTRUCTION", "60");
            // The test polls the host's last satellite record until three satellites are used in
            // the position. Only then is calibration attempted.
            WaitFor(() => HostStartup.LastSatInfo?.Data.m_iNumSatsUsedInPos == 3, "three satellites");
            Session.Press(SCS900Strings.Btn_CalibrateTiltSensor.ToString());
            Answer(SCS900Strings.Msg_NotEnoughSVs);
            // The refusal leaves the settings workflow open.
            Assert.IsType<GnssEbubbleSettingsWorkflow>(Session.CurrentWorkflow);
        }

        [Fact]
        public void EbubbleCalibrationFollowsTheReceiverToTheEndAndExpires()
        {
            ConnectTiltReceiver();
            Start(HostStartup.CreateWorkflow("GnssEbubbleCalibrationWorkflow"));
            List<string> waits = RecordWaits();
            // Taken before calibrating; a completed calibration must leave a larger value.
            int before = Gps.GetSecondsSinceLastEbubbleCal();
            Calibrate();
            WaitFor(() => Session.HasEnded, "the workflow's end");

            Assert.Equal(WorkflowResult.Accepted, Session.Result);
            // Empty waits are dropped. The remaining waits must come in exactly this order, from
            // start through 25, 50, 75 and 100 percent to completion.
            lock (waits)
                Assert.Equal(new[] { "Info_StartingEbubbleCalibration", "Info_eBubbleCalibPercentFormat 25", "Info_eBubbleCalibPercentFormat 50",
                                     "Info_eBubbleCalibPercentFormat 75", "Info_eBubbleCalibPercentFormat 100", "Info_CalibrationComplete" },
                             waits.Where(w => w.Length > 0));
            Assert.True(Gps.GetEbubbleCalibStatus());
            Assert.True(Gps.GetSecondsSinceLastEbubbleCal() > before);
            Assert.Equal(TiltState.eBubbleCalibrationStatus.Calibrated, Gps.TiltState.GetEbubbleCalibrationStatus());
            // Matches the 720-hour expiry restored at the end. 720 hours is 30 days, and just
            // after calibration the time left reads as 29 days, 23 hours and 59 minutes.
            Assert.Equal("Info_DaysHoursMinutesFormat 29 23 59", Gps.TiltState.GetEbubbleCalibrationStatusText().ToString());
            Assert.True(Gps.IsEbubbleCalibrated());

            // The receiver keeps a calibration for the hours it is told: none, so it has expired.
            Assert.True(Gps.SetEbubbleCalibExpiry(0));
            WaitFor(() => Gps.TiltState.IsEbubbleCalibrationExpired(), "the calibration to expire");
            Assert.Equal(SCS900Strings.Value_Expired.ToString(), Gps.TiltState.GetEbubbleCalibrationStatusText().ToString());
            Assert.False(Gps.IsEbubbleCalibrated());
            // An expired calibration counts as exceeding the tilted-point limit.
            Assert.True(Gps.TiltState.ExceededTiltedPointLimit());
            // Restores the 720-hour expiry for later tests.
            Assert.True(Gps.SetEbubbleCalibExpiry(720));
        }

        [Fact]
        public void EbubbleSettingsKeepCountingTheCalibrationDown()
        {
            ConnectTiltReceiver();
            Start(HostStartup.CreateWorkflow("GnssEbubbleCalibrationWorkflow"));
            Calibrate();
            WaitFor(() => Session.HasEnded, "the calibration's end");
            // Start replaces Session without disposing it, so the finished session is disposed
            // first.
            Session.Dispose();
            Start(HostStartup.CreateWorkflow("GnssEbubbleSettingsWorkflow"));
            // True when any control's value ends with the text. The time left sits at the end of a
            // longer value.
            Func<string, bool> expiresIn = text => Session.CurrentPanel.AllControls().Any(c => c.DisplayValue.EndsWith(text));
            WaitFor(() => expiresIn("Info_DaysHoursMinutesFormat 29 23 59"), "the time left");
            // The panel's timer follows the receiver after its first refresh too.
            Thread.Sleep(4000);
            Assert.True(Gps.SetEbubbleCalibExpiry(0));
            try
            {
                WaitFor(() => expiresIn(SCS900Strings.Value_Expired.ToString()), "the calibration shown expired");
            }
            finally
            {
                // The 720-hour expiry is restored even when the wait times out.
                Assert.True(Gps.SetEbubbleCalibExpiry(720));
            }
        }

        [Fact]
        public void CancelAbortsTheEbubbleCalibration()
        {
            ConnectTiltReceiver();
            int before = Gps.GetSecondsSinceLastEbubbleCal();
            Start(HostStartup.CreateWorkflow("GnssEbubbleCalibrationWorkflow"));
            Session.Accept();
            // Cancel is sent only once progress is shown, so it lands while the receiver is
            // calibrating.
            WaitFor(() => Session.Wait?.ToString().StartsWith("Info_eBubbleCalibPercentFormat") == true, "the calibration's progress");
            Session.Cancel();
            Answer(SCS900Strings.Info_FailedToCalibrateEbubble);

            // The failure message leaves the workflow open rather than ending it.
            Assert.False(Session.HasEnded);
            // Aborted: the receiver calibrates no more (no progress: 0, or 255 for an earlier calibration)
            // and keeps the calibration it had.
            Assert.Contains(Gps.GetEbubbleCalibProgress(), new[] { 0, 255 });
            Assert.Equal(before, Gps.GetSecondsSinceLastEbubbleCal());
        }

        [Fact]
        public void TiltCompensationEnablesInsAndWaitsForTheReceiverToRestart()
        {
            // An array, so the lambda subscribed in ConnectTiltReceiver can set the flag.
            var restarted = new bool[1];
            ConnectTiltReceiver(restarted);
            TurnInsOff();
            Start(HostStartup.CreateWorkflow("GnssEnableTiltCompensationWorkflow"));
            // Tilt compensation starts unchecked because INS was just turned off.
            Assert.False(Control<GCCheckBoxGroupControl>().IsChecked(0));

            Session.SetChecked(SCS900Strings.Title_TiltCompensation.ToString(), true);
            Session.Accept();
            // The reset message is waited for with ResetTimeout, because the receiver restarts
            // before it comes.
            Answer(SCS900Strings.Msg_ReceiverWillReset, ResetTimeout);

            Assert.Equal(WorkflowResult.Accepted, Session.Result);
            Assert.True(eBubbleSettingsArgs.EnableTiltCompensation.BoolValue);
            Assert.Equal(GPSInterface.INSstate.INSenabled, Gps.INSenabled());
            // The receiver must now report INS enabled and dynamic model 3, and it must have
            // restarted.
            Assert.Equal(3, Gps.CurrentDynamicModel());
            Assert.True(restarted[0]);
            TurnInsOff();
        }

        [Fact]
        public void ResetVehicleDynamicTiltSetsWhatTheHostHandsOnAndPowerCycles()
        {
            // Without a receiver the reset waits for one as long as for a restart, then says it found none.
            Start(HostStartup.CreateWorkflow("ResetVehicleDynamicTiltWorkflow"));
            Session.Accept();
            // With no receiver, the wait lasts as long as for a restart. It ends with a connection
            // error and leaves the session on the reset page.
            Assert.True(Session.WaitIdle(ResetTimeout));
            Assert.Equal(SCS900Strings.Err_FailedToConnectToReceiver.ToString(), Session.Message?.Text.ToString());
            Session.AnswerMessage();
            Idle();
            Assert.Equal("ResetTiltPanelTask", Page);
            Session.Dispose();

            var restarted = new bool[1];
            IntPtr receiver = ConnectTiltReceiver(restarted);
            TurnInsOff();
            // The height is set through the driver and then overwritten with 0.5 directly on the
            // receiver, bypassing the driver.
            Assert.True(Gps.SetRoverAntennaHeight(1.8, MEASUREMODE.MEASURED_ARP));
            // The receiver lost the height (set from its own panel): the workflow restores it.
            var other = new GpsAPIWrapper.RTK_ANTENNAINFO { dMeasured = 0.5 };
            GpsAPIWrapper.rtkSetRoverAntenna(receiver, ref other);

            Start(HostStartup.CreateWorkflow("ResetVehicleDynamicTiltWorkflow"));
            Session.Accept();
            Assert.True(Session.WaitIdle(ResetTimeout));

            Assert.Equal(WorkflowResult.Accepted, Session.Result);
            Assert.Equal(GPSInterface.INSstate.INSenabled, Gps.INSenabled());
            Assert.Equal(3, Gps.CurrentDynamicModel());
            var position = new GpsAPIWrapper.RTK_POSITIONOUTPUTDATA_V3();
            Assert.True(Gps.GetCurrentPosition(ref position), "a position");
            // After the workflow runs, the receiver's position must carry the 1.8 height again.
            Assert.Equal(1.8, position.RoverBaseAntenna_Ht);
            Assert.True(restarted[0], "the receiver restarted");
            TurnInsOff();
        }

        [Fact]
        public void TiltOptionsThatAreNotInstalledLeaveTheirCallsToBeMadeDirectly()
        {
            ConnectTiltReceiver();
            // InstallOption.DYNAMIC_TILT_COMPENSATION is not installed, although the receiver has dynamic tilt.
            Assert.False(Gps.HasDynamicTiltOption());
            Assert.True(Gps.DoesReceiverSupportDynamicTiltCompensation());
            // Behind SYSCOMM_ImuDynamicsStdNumSupported and 3030: the static bench test of the INS.
            Assert.Equal(1, Gps.EnableStaticBenchTestingINS(true, 90f));
        }

        private static void Feed(TiltState state, double tiltX, double tiltY, bool calibrated = true)
        {
            // Tilt is the magnitude of the two axes: 0.003 and 0.004 give 0.005. The
            // calibration-complete flag is added only when calibrated is true.
            state.NewTiltData(new GSOF_GSOFTiltInfo
            {
                TiltX = tiltX,
                TiltY = tiltY,
                Tilt = Math.Sqrt(tiltX * tiltX + tiltY * tiltY),
                AccelFlags = GnssOrientSensorStates.GPS4000_OrientSensorStateInitialised |
                             (calibrated ? GnssOrientSensorStates.GPS4000_OrientSensorStateCalCompleteOk : 0),
                EBubbleFlags = GnssEBubbleFlags.DataValid
            }, 2.0, false);
        }

        [Fact]
        public void TiltStateJudgesPlumbMovementAndTheTiltedPointLimit()
        {
            var state = new TiltState();
            // A tilt of 0.005 rad is about 0.2865°, which the static TiltAngleText shows as
            // "0.286°". The point counts as plumb for a Topo point.
            Feed(state, 0.003, 0.004);
            Assert.True(state.Plumb(TiltState.pointType.Topo));
            Assert.Equal("0.286\u00B0", TiltState.TiltAngleText.ToString());
            Assert.Equal("0.010", TiltState.TiltErrorText.ToString());
            // Records the current tilt position as the reference that Moving compares later
            // samples with.
            state.RecordTiltPos();

            // A tilt of about 0.0502 rad is not plumb for a Cont point and counts as moving from
            // the recorded position, yet it is still within the tilted-point limit.
            Feed(state, 0.05, 0.004);
            Assert.False(state.Plumb(TiltState.pointType.Cont));
            Assert.True(state.Moving());
            Assert.False(state.ExceededTiltedPointLimit());
            // At about 0.300 rad (17.2°), the limit is exceeded.
            Feed(state, 0.3, 0.004);
            Assert.True(state.ExceededTiltedPointLimit());

            // A sensor that is not calibrated gives no tilt: never plumb, always over the limit.
            Feed(state, 0.003, 0.004, calibrated: false);
            Assert.Null(state.LastTilt);
            Assert.False(state.Plumb(TiltState.pointType.Topo));
            Assert.True(state.ExceededTiltedPointLimit());
        }

        [Fact]
        public void EmulatedTiltFollowsTheBubbleClickAndTheToleranceWarning()
        {
            // Enables the tolerance warning with a tolerance of 0.05 before the emulator starts.
            var settings = WorkflowManager.Instance.CreateWorkflowArgsQuickModifier(typeof(eBubbleSettingsArgs));
            settings.SetBoolValue(eBubbleSettingsArgs.EnableTiltToleranceWarning, true);
            settings.SetDoubleValue(eBubbleSettingsArgs.eBubbleTiltTolerance, 0.05);
            // Option.Gps is not installed: the emulator of the tilt receiver is started behind that check.
            Gps.ConnectToMouseAsGps(false, false, true, null);
            // The height and a clicked place give the emulator a position to report.
            Assert.True(Gps.SetRoverAntennaHeight(2.0, MEASUREMODE.MEASURED_ARP));
            Gps.UpdateMouseClickedPosition(new NLLocation(4933100.0, 477700.0, 50.0));

            Start(HostStartup.CreateWorkflow("GnssEbubbleSettingsWorkflow"));
            var bubble = Control<GCTiltBubbleControl>();
            // Post runs the click through the session. At 0.1 and -0.05, the tilt is about 0.112,
            // which is over the 0.05 tolerance.
            Session.Post(() => Assert.True(bubble.UserClick(0.1, -0.05, false)));
            WaitFor(() => Math.Abs(Gps.TiltState.LastTiltX.GetValueOrDefault() - 0.1) < 0.01 &&
                          Math.Abs(bubble.TiltY.GetValueOrDefault() + 0.05) < 0.01, "the tilt the bubble was clicked at");
            Assert.False(Gps.IsTiltValueInTolerance());

            Session.Post(() => bubble.UserClick(0.0, 0.0, false));
            // GetValueOrDefault(1) keeps a missing tilt from passing the wait. Below 0.015, the
            // tilt is inside the tolerance.
            WaitFor(() => Math.Abs(Gps.TiltState.LastTilt.GetValueOrDefault(1)) < 0.015, "a tilt near plumb");
            Assert.True(Gps.IsTiltValueInTolerance());
        }
    }
}
