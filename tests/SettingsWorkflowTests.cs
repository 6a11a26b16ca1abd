/*
 * Runs the receiver settings workflows against a simulated rover receiver and checks each result
 * in two places: the values stored in the workflow args, and the values read back from the
 * receiver through the driver. Every test first connects through RoverSetup, then drives one
 * workflow page by page with Start, Set and Next, each of which waits until the workflow waits for
 * the user again. EnterTolerances and EnterStaticSettings fill the settings pages. AssertMessage
 * answers the message a page raises, and AssertEnded waits for the workflow to finish as accepted.
 * The driver and Params are process-wide, so tests that change the elevation mask or radio mode
 * set them back at the end.
 */
using System;
using System.Linq;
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
    /// <summary>The receiver settings workflows change the rover's receiver, which reads the new values back.</summary>
    public class SettingsWorkflowTests : RoverWorkflowTest
    {
        /// <summary>The receiver's precision thresholds, as its engine status reports them.</summary>
        private static GpsAPIWrapper.RTK_OMNISTARSTATUSINFO ReceiverEngineStatus(IntPtr receiver)
        {
            var status = new GpsAPIWrapper.RTK_OMNISTARSTATUSINFO();
            // The driver fills the struct through the ref argument, and its boolean result must be
            // true, or the thresholds read from it would be meaningless.
            Assert.True(GpsAPIWrapper.rtkGetOmnistarEngineStatus(receiver, ref status));
            return status;
        }

        /// <summary>
        /// Checks that a message is showing with exactly this text, answers it, then waits until
        /// the workflow waits for the user again.
        /// </summary>
        private void AssertMessage(NLSmartString text)
        {
            Assert.NotNull(Session.Message);
            Assert.Equal(Text(text), Session.Message.Text.ToString());
            Session.AnswerMessage();
            Idle();
        }

        private void AssertEnded()
        {
            // Polls every 50 ms, up to the 30 s timeout, because the workflow ends on its own
            // thread after the last Next.
            WaitFor(() => Session.HasEnded, "the workflow's end");
            Assert.Equal(WorkflowResult.Accepted, Session.Result);
        }

        /// <summary>
        /// Leaves the workflow on the settings page after Next, so the caller decides whether the
        /// page was accepted or raised a message.
        /// </summary>
        private void EnterTolerances(string horizontal, string vertical)
        {
            Start("GpsSettingsWorkflow");
            Set(SCS900Strings.Lbl_GpsHorzPrecision, horizontal);
            Set(SCS900Strings.Lbl_GpsVertPrecision, vertical);
            Next();
        }

        [Fact]
        public void PrecisionTolerancesAreSavedAndSentToAnSps585()
        {
            // The handle is kept so the engine thresholds can be read from the same receiver after
            // the workflow.
            IntPtr receiver = RoverSetup.Connect(2);

            EnterTolerances("0.05", "0.08");

            AssertEnded();
            Assert.Equal(0.05, ConnectGPSArgs.LastGpsHorzPrecision.DoubleValue);
            Assert.Equal(0.08, ConnectGPSArgs.LastGpsVertPrecision.DoubleValue);
            // Beyond being saved in the args, the tolerances must also reach the receiver's engine
            // status, with 0.05 horizontal and 0.08 vertical.
            Assert.Equal(0.05, ReceiverEngineStatus(receiver).dThresholdH);
            Assert.Equal(0.08, ReceiverEngineStatus(receiver).dThresholdV);
        }

        [Fact]
        public void PrecisionTolerancesAreOnlySavedForOtherReceivers()
        {
            IntPtr receiver = RoverSetup.Connect(1);
            // The horizontal threshold is captured before the workflow, so it can be compared
            // after it to show the receiver was not changed.
            double receiverThreshold = ReceiverEngineStatus(receiver).dThresholdH;

            EnterTolerances("0.04", "0.07");

            AssertEnded();
            Assert.Equal(0.04, ConnectGPSArgs.LastGpsHorzPrecision.DoubleValue);
            Assert.Equal(receiverThreshold, ReceiverEngineStatus(receiver).dThresholdH);
        }

        [Fact]
        public void AMissingPrecisionToleranceShowsNotAValidValue()
        {
            RoverSetup.Connect(2);

            // The horizontal field is left empty while the vertical one is valid.
            EnterTolerances("", "0.08");

            AssertMessage(SCS900Strings.Err_NotAValidValue);
            Assert.False(Session.HasEnded);
            // The valid vertical value is not stored either, so the page keeps none of its values
            // when one is missing.
            Assert.False(ConnectGPSArgs.LastGpsVertPrecision.IsValid);
        }

        /// <summary>Fills the static mode page: slope height 1.8 m, tolerances, time and logging.</summary>
        private void EnterStaticSettings(string time, string unit, bool logging)
        {
            // The page is filled but not advanced; each caller then calls Next itself.
            Start("StaticModeSettingsWorkflow");
            Set(SCS900Strings.Lbl_AntennaSlopeHeight, "1.8");
            Set(SCS900Strings.Lbl_HorizontalTolerance, "0.02");
            Set(SCS900Strings.Lbl_VerticalTolerance, "0.03");
            Set(SCS900Strings.Lbl_MinMeasuringTime, time);
            // Any unit other than "min" selects seconds, and the list item is chosen by its
            // display text.
            Set(SCS900Strings.Lbl_TimeUnit, Text(unit == "min" ? SCS900Strings.Unit_Minutes : SCS900Strings.Unit_Seconds));
            Session.SetChecked(Text(SCS900Strings.Item_LogDataInReceiver), logging);
            Set(SCS900Strings.Lbl_RecordingIntervalSecs, "5");
            // Ticking logging can itself raise a message, so the helper waits for the user's turn
            // before returning.
            Idle();
        }

        [Fact]
        public void StaticModeSettingsReachTheReceiver()
        {
            RoverSetup.Connect(1);

            EnterStaticSettings("5", "min", true);
            Next();

            AssertEnded();
            // Five minutes are stored as seconds: 5 × 60 = 300.
            Assert.Equal(300, ConnectGPSArgs.StaticModeTime.IntValue);
            Assert.True(ConnectGPSArgs.DataLoggingEnabled.BoolValue);
            // With only a slope height entered, the stored antenna method is 0.
            Assert.Equal(0, ConnectGPSArgs.LastStaticAntMethod.IntValue);
            Assert.Equal(1.8, ConnectGPSArgs.LastStaticSlopeHeight.DoubleValue);
            // The 1.8 m slope height also shows up in the receiver's position output as the
            // antenna height.
            var position = new GpsAPIWrapper.RTK_POSITIONOUTPUTDATA_V3();
            Assert.True(Gps.GetCurrentPosition(ref position));
            Assert.Equal(1.8, position.RoverBaseAntenna_Ht);
        }

        [Fact]
        public void StaticLoggingNeedsFourMinutes()
        {
            RoverSetup.Connect(1);
            Start("StaticModeSettingsWorkflow");
            // The unit is never chosen here, so the page's default unit applies to the 60.
            Set(SCS900Strings.Lbl_MinMeasuringTime, "60");

            Session.SetChecked(Text(SCS900Strings.Item_LogDataInReceiver), true);
            Idle();

            AssertMessage(SCS900Strings.Err_DataLoggingNeedsMoreTime);
            // Once the message is answered, the logging box at index 0 is unchecked again.
            Assert.False(Control<GCCheckBoxGroupControl>().IsChecked(0));
        }

        [Fact]
        public void StaticLoggingNeedsFreeMemoryForTheTime()
        {
            RoverSetup.Connect(1);
            EnterStaticSettings("10000", "min", true);   // 167 h; the receiver has 120.5 h free

            Session.Next();
            Idle();

            AssertMessage(SCS900Strings.Err_DataLoggingNotEnoughMemeory);
            // The workflow stays on the page, so the user can shorten the time or turn logging
            // off.
            Assert.False(Session.HasEnded);
        }

        [Fact]
        public void StaticLoggingNeedsMemoryInstalled()
        {
            // This receiver is connected over the network instead of through RoverSetup, and made
            // active directly, so the logging check runs against it.
            var error = GpsAPIWrapper.rtkReceiverError.rtkError;
            IntPtr receiver = Gps.ConnectToInternetReceiver("10.1.1.5", 5018, new NLManualResetEvent(false), ref error);
            Assert.NotEqual(IntPtr.Zero, receiver);
            Gps.SetActiveReceiver(receiver);
            EnterStaticSettings("5", "min", true);

            Session.Next();
            Idle();

            AssertMessage(SCS900Strings.Err_DataLoggingNoMemory);
        }

        [Fact]
        public void StaticLoggingNeedsAReceiverThatLogs()
        {
            RoverSetup.Connect(1);
            EnterStaticSettings("5", "min", true);
            Gps.DisconnectGps(false);     // the receiver is lost before Start

            Session.Next();
            Idle();

            AssertMessage(SCS900Strings.Err_DataLoggingNotSupported);
        }

        [Fact]
        public void StaticModeNeedsFourSatellites()
        {
            RoverSetup.Connect(1);
            // A 65° mask hides low satellites; the test then waits until the position actually
            // uses fewer than four.
            Assert.True(Gps.ChangeReceiverElevationMask(65));
            WaitFor(() => Gps.GetLastRawPosition(out var data) &&
                          ((Brimeto.TELMELIX.Framework.Position.GpsDeviceData)data).GPSData.m_iNumSatsUsedInPos < 4,
                    "fewer than four satellites in the position");
            // Logging is off here, so the only check left is the satellite count.
            EnterStaticSettings("5", "min", false);

            Session.Next();
            Idle();

            AssertMessage(SCS900Strings.Msg_NotEnoughSVs);
            Gps.ChangeReceiverElevationMask(10);    // the receiver's mask as it was
        }

        [Fact]
        public void UhfChannelListComesFromTheRadioAndTheChosenChannelIsApplied()
        {
            RoverSetup.Connect(1);
            RoverSetup.UseInternalRadio();
            Assert.True(Gps.SetCurrentRadioChannel(2));  // the radio has been tuned away from the base

            Start("GpsRadioSetChannelWorkflow");
            var channels = Control<GCComboBoxControl>();
            // The list holds all 20 channels the radio reports, with the current channel, 2,
            // selected.
            Assert.Equal(20, channels.Items.Count());
            Assert.Equal(2, channels.SelectedIndex);
            // The item at index 4 is chosen by its text, and the channel read back is then 4, so
            // list position and channel number line up.
            Set(SCS900Strings.Lbl_SelectRadioChannel, channels.Items.ElementAt(4).ToSmartString().ToString());
            Next();

            AssertEnded();
            uint channel = 0, frequency = 0;
            Assert.True(Gps.GetCurrentRadioChannel(ref channel, ref frequency));
            Assert.Equal(4u, channel);
            Assert.Equal(464550000u, frequency);
            // After the change the rover again receives the base, whose name is read back into the
            // args.
            Assert.Equal("FIELD BASE", ConnectGPSArgs.ReceivedBaseName.StringValue);
        }

        [Fact]
        public void PacCrestChannelIsApplied()
        {
            RoverSetup.Connect(3);
            RoverSetup.UseWiredRadio();
            Assert.True(Gps.SetCurrentRadioChannel(2));

            Start("GpsRadioSetChannelWorkflow");
            // This receiver with a wired radio opens a different task than the internal radio
            // does, and its list shows the current channel as text.
            Assert.IsType<PacCrestRadioSetChannelTask>(Session.CurrentTask);
            Assert.Equal("2", Control<GCComboBoxControl>().DisplayValue);
            Set(SCS900Strings.Lbl_SelectPacCrestRadioChannel, "4");
            Next();

            AssertEnded();
            uint channel = 0, frequency = 0;
            Assert.True(Gps.GetCurrentRadioChannel(ref channel, ref frequency));
            Assert.Equal(4u, channel);
        }

        [Fact]
        public void RadioNetworkOfA900MhzRadioIsApplied()
        {
            RoverSetup.Connect(1);
            RoverSetup.UseBluetoothRadio("Trm-928 7002");
            Assert.True(Gps.SetCurrentRadioNetwork(5));

            Start("GpsRadioSetChannelWorkflow");
            // A Bluetooth radio with this name gets the radio network task, and its list shows the
            // current network, 5.
            Assert.IsType<RadioNetworksSetChannelTask>(Session.CurrentTask);
            Assert.Equal("5", Control<GCComboBoxControl>().DisplayValue);
            Set(SCS900Strings.Lbl_SelectRadioNetwork, "12");
            Next();

            AssertEnded();
            uint network = 0;
            Assert.True(Gps.GetCurrentRadioNetwork(ref network));
            Assert.Equal(12u, network);
            Assert.Equal("FIELD BASE", ConnectGPSArgs.ReceivedBaseName.StringValue);
        }

        [Fact]
        public void RadioWirelessModeListsTheRadiosModesAndSetsTheChosenOne()
        {
            RoverSetup.Connect(1);
            // Before the radio is opened the receiver reports no mode: the error shows and no mode is stored.
            Start("ShowRadioWirelessModeWorkflow");
            AssertMessage(SCS900Strings.Err_FailedGettingChannelList);
            Assert.False(WirelessModeArgs.LastRadioWirelessMode.IsValid);
            // The first session is cancelled and disposed here, because Start replaces Session and
            // the test's Dispose only disposes the current one.
            Session.Cancel();
            Idle();
            Session.Dispose();
            // The internal radio is opened only after the first attempt, so the second workflow
            // can read its modes.
            RoverSetup.UseInternalRadio();

            Start("ShowRadioWirelessModeWorkflow");
            var modes = Control<GCComboBoxControl>();
            // The radio offers {0, 1, 2, 5}; at its 12.5 kHz channel spacing the driver lists 0, 2 and 5.
            Assert.Equal(new[] { 0, 2, 5 }.Select(m => Gps.GetBaseModeNames(m).ToString()),
                         modes.Items.Select(i => i.ToSmartString().ToString()));
            // Mode 0 is shown first as the current mode.
            Assert.Equal(Gps.GetBaseModeNames(0).ToString(), modes.DisplayValue);
            Set(SCS900Strings.Lbl_RadioMode, Gps.GetBaseModeNames(5).ToString());
            Next();

            AssertEnded();
            int mode = -1;
            Assert.True(Gps.GetRadioBaseMode(ref mode));
            Assert.Equal(5, mode);
            // The driver reports the new mode both as the radio base mode and as the wireless
            // mode.
            Assert.Equal(5, Gps.GetRadioWirelessMode(true));
            Assert.Equal(5, WirelessModeArgs.LastRadioWirelessMode.IntValue);
            Gps.SetRadioBaseMode(0);    // back to the base's mode
        }
    }
}
