/*
 * Runs the receiver status and display workflows against a simulated rover and checks what their
 * panels show. RoverWorkflowTest adds helpers that start a workflow by name through
 * HostStartup.CreateWorkflow, collect the display values of every control on the current panel,
 * and poll until a given text appears. Each test connects a rover through RoverSetup, configures
 * one correction source, and starts a workflow. Because panels fill in as receiver data arrives,
 * the tests wait for values rather than asserting at once. Every button press is followed by Idle,
 * so the session has handled it before the next check. One test instead launches the host example
 * as a separate process, driven by an actions file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using HostApp;
using Xunit;

namespace DriverTests
{
    /// <summary>
    /// A workflow run on a rover that is connected and set up (as the host example's --rover does);
    /// the workflow is closed at the end, so that no poller of its panel outlives the receiver.
    /// </summary>
    public abstract class RoverWorkflowTest : DriverTest
    {
        /// <summary>
        /// Builds the workflow by its registered name and hands it to the base Start, which creates
        /// the session and waits for the user's turn.
        /// </summary>
        protected void Start(string workflow, IWorkflowArgs args = null) => Start(HostStartup.CreateWorkflow(workflow, args));

        /// <summary>The texts the current panel shows (values of its controls).</summary>
        protected string[] Shown() => Session.CurrentPanel?.AllControls().Select(c => c.DisplayValue).ToArray() ?? new string[0];

        /// <summary>
        /// Polls Shown every 50 ms until one control's value equals the text exactly. A value that
        /// only contains the text does not match.
        /// </summary>
        protected void WaitShown(string text) => WaitFor(() => Shown().Contains(text), "the panel to show " + text);

        /// <summary>
        /// Panel values are plain strings, so expected smart strings are converted before they are
        /// compared.
        /// </summary>
        protected static string Text(NLSmartString text) => text.ToString();

        /// <summary>
        /// Walks the session to its end before the base class disposes it and disconnects the
        /// receiver. If the session does not become idle within Timeout, the walk is skipped.
        /// </summary>
        public override void Dispose()
        {
            if (Session != null && !Session.HasEnded && Session.WaitIdle(Timeout))
            {
                // Each open message is answered with its first choice, or with null when it has
                // none, until no message is left.
                while (Session.Message != null)
                    Session.AnswerMessage(Session.Message.Choices.FirstOrDefault()?.ToString());
                // Cancels at most three times, waiting after each, because a single Cancel may
                // leave the session running.
                for (int i = 0; i < 3 && !Session.HasEnded; i++)
                {
                    Session.Cancel();
                    Session.WaitIdle(Timeout);
                }
            }
            // Disposes the session and disconnects the rover.
            base.Dispose();
        }
    }

    /// <summary>The status and display workflows show what the rover's receiver reports.</summary>
    public class StatusWorkflowTests : RoverWorkflowTest
    {
        [Fact]
        public void RadioStatusShowsTheRadioTheBaseAndTheLatencyAndOpensTheChannelChoice()
        {
            RoverSetup.Connect(1);
            RoverSetup.UseInternalRadio();

            Start("GpsRadioStatusWorkflow");
            WaitShown("FIELD BASE");
            // The latency value must equal the latency format filled with 1.
            WaitShown(Text(SCS900Strings.Value_RadioLatencyFormat(NLSmartString.From(1))));
            Assert.Contains("JCS!Internal", Shown());
            Assert.Contains("464.55Mhz", Shown());

            // Buttons are pressed by their label text.
            Session.Press(Text(SCS900Strings.Btn_ChangeChannel));
            Idle();
            // Change Channel opens the channel workflow. Its combo must show the channel format
            // built from channel 4 and the frequency shown on the status panel.
            Assert.IsType<GpsRadioSetChannelWorkflow>(Session.CurrentWorkflow);
            Assert.Equal(Text(SCS900Strings.Value_RadioChannelFormat(NLSmartString.From(4), NLSmartString.From(464.55, FormatControl.FLOAT))),
                         Control<GCComboBoxControl>().DisplayValue);
        }

        [Fact]
        public void RadioStatusOpenedBeforeAnyReceiverDataWaitsForIt()
        {
            // The host example from its start: no receiver has sent a status or position yet.
            string actions = Path.GetTempFileName();
            // The host waits 2500 ms with no rover connected and then cancels. The workflow must
            // end as Cancelled instead of hanging while it waits for data.
            File.WriteAllText(actions, "wait 2500\ncancel\n");
            var start = new ProcessStartInfo("mono", "HostApp.exe GpsRadioStatusWorkflow " + actions)
                { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory };
            using (Process host = Process.Start(start))
            {
                // Standard output is read to its end before WaitForExit, so the child cannot block
                // on a full output pipe.
                string output = host.StandardOutput.ReadToEnd();
                Assert.True(host.WaitForExit(Timeout));
                File.Delete(actions);
                // The host prints this line when the workflow ends. The exit code must also be 0.
                Assert.Contains("WORKFLOW END Workflow_RadioInfo (GpsRadioStatusWorkflow): Cancelled", output);
                Assert.Equal(0, host.ExitCode);
            }
        }

        [Fact]
        public void StreamStatusFollowsPauseResumeDisconnectAndConnect()
        {
            RoverSetup.Connect(1);
            RoverSetup.UseCorrectionStream("FIELD_CMRP");

            Start("GpsSreamStatusWorkflow");
            Assert.Contains("FIELD_CMRP", Shown());
            WaitShown(Text(SCS900Strings.Value_VrsConnectionOpen));
            WaitShown("FIELD BASE");
            // Each button is paired with the connection state it must lead to. The order matters:
            // Resume follows Pause and Connect follows Disconnect, so the stream ends up connected
            // again, which the last assertion checks.
            foreach (var (button, state) in new[]
                     {
                         (SCS900Strings.Btn_Pause, SCS900Strings.Value_VrsConnectionPaused),
                         (SCS900Strings.Btn_Resume, SCS900Strings.Value_VrsConnectionOpen),
                         (SCS900Strings.Btn_Disconnect, SCS900Strings.Value_VrsConnectionClosed),
                         (SCS900Strings.Btn_Connect, SCS900Strings.Value_VrsConnectionOpen),
                     })
            {
                Session.Press(Text(button));
                Idle();
                WaitShown(Text(state));
            }
            Assert.True(Gps.IsCorrectionStreamConnected());
        }

        [Fact]
        public void WaasStatusShowsTheTrackedSbasSatellites()
        {
            RoverSetup.Connect(1);
            RoverSetup.UseSbas();

            Start("GpsWaasStatusWorkflow");
            // The tracked satellites appear as one comma-separated value.
            WaitShown("131,135");
            Assert.Contains(Text(SCS900Strings.Value_SettingOn), Shown());
        }

        [Fact]
        public void OmnistarStatusIsRefreshedByItsTimer()
        {
            RoverSetup.Connect(1);
            RoverSetup.UseOmnistar();

            Start("GpsOmniSTARStatusWorkflow");
            Assert.Contains(Text(SCS900Strings.Value_OmniSTAR_Mode_Tracking), Shown());
            Assert.Contains("0.100 m", Shown());
            // A later setup with another correction method switches OmniSTAR off in the receiver.
            Gps.TurnOffUnusedDevices(GPSCorrectionTypes.None, true);
            WaitShown(Text(SCS900Strings.Value_Off));
        }

        [Fact]
        public void WifiStatusShowsTheWlanClientConnection()
        {
            RoverSetup.Connect(2);
            RoverSetup.UseWlan();

            Start("GpsWifiStatusWorkflow");
            WaitShown("BRIMETO_BASE_FIELD");
            Assert.Contains("192.168.142.23", Shown());
            // Some value must be a signal percentage other than "0%".
            Assert.Contains(Shown(), t => t.EndsWith("%") && t != "0%");
        }

        [Fact]
        public void SoftPanelShowsTheReceiverPanelAndSendsKeyPresses()
        {
            RoverSetup.Connect(1);

            Start("GpsBrimetoSoftPanelWorkflow");
            // The soft panel's image is text. It must start with the receiver's own panel title
            // before any key is sent.
            WaitFor(() => Control<GCSoftPanelControl>().Image.StartsWith("Brimeto SPS985"), "the receiver's panel");
            Session.Press("7");
            Idle();
            // The key shows up in the image text after its first 80 characters.
            WaitFor(() => Control<GCSoftPanelControl>().Image.Substring(80).StartsWith("Key: 7"), "the key on the receiver's panel");
        }

        [Fact]
        public void AntennaPictureIsTheConnectedModels()
        {
            RoverSetup.Connect(1);

            Start("ShowAntennaBitmapWorkfow");
            Assert.Equal(SCS900Bitmaps.SPS985Extension, Control<GCBitmapControl>().Bitmap);
            // The task's name must be the antenna-name label.
            Assert.Equal(Text(SCS900Strings.Lbl_AntennaName), Text(Session.CurrentTask.TaskName));
        }

        [Fact]
        public void AntennaHeightPictureOfAnSps585FollowsTheHostsArguments()
        {
            RoverSetup.Connect(2);
            var args = new BasicWorkflowArgs();
            // With AntennaType set to true, the rover connected by Connect(2) must show the
            // standing-antenna picture.
            args.SetData(WorkflowActionParameters.AntennaType, true);

            Start("ShowAntHeightBitmapWorkfow", args);
            Assert.Equal(SCS900Bitmaps.SPS585_Standing_Antenna, Control<GCBitmapControl>().Bitmap);
        }
    }
}
