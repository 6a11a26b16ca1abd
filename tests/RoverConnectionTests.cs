/*
 * Runs each rover connection of the receiver setup and checks that the driver connects and then
 * delivers position, status and satellite data. The constructor subscribes three driver events
 * whose handlers keep the last position and count status and satellite updates, and
 * WaitForReceiverData clears these and waits until all three arrive again. Page-driven tests go
 * through StartRover and AssertPage, while the emulator, log replay, blade and internet tests call
 * the driver directly. SerialDeviceStandIn provides serial devices that repeat a text, and Dispose
 * unsubscribes and restores the log file and platform name that tests change.
 */
using System;
using System.Diagnostics;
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
    /// The rover connections of the receiver setup workflow: Bluetooth, cable and internal GPS through its
    /// pages; the emulators, log replay, GCS blade and internet receiver behind their options.
    /// </summary>
    public class RoverConnectionTests : DriverTest
    {
        /// <summary>
        /// Written by the driver event handlers and read by WaitForReceiverData and by the
        /// assertions that follow it.
        /// </summary>
        private PositionUpdateEventArg m_lastPosition;
        private int m_statusCount, m_satCount;

        /// <summary>
        /// xUnit creates a new instance for each test, so each test subscribes once and Dispose
        /// removes the handlers before the next test.
        /// </summary>
        public RoverConnectionTests()
        {
            Gps.NewPositionData += OnPosition;
            Gps.NewStatusData += OnStatus;
            Gps.NewSatInfo += OnSatInfo;
        }

        public override void Dispose()
        {
            Gps.NewPositionData -= OnPosition;
            Gps.NewStatusData -= OnStatus;
            Gps.NewSatInfo -= OnSatInfo;
            // Clears any replay file and restores the platform name that
            // InternalGpsIsFoundOnTheSerialPortThatSpeaksNmea sets to FREE, so later tests start
            // on the desktop platform again.
            Gps.SetGpsLogFile(string.Empty);
            HostStartup.Application.PlatformInternalName = "DesktopPC";
            base.Dispose();
        }

        private void OnPosition(object sender, PositionUpdateEventArg e) => m_lastPosition = e;
        private void OnStatus(object sender, StatusUpdateEventArg e) => m_statusCount++;
        private void OnSatInfo(object sender, SatInfoUpdateEventArg e) => m_satCount++;

        /// <summary>
        /// Item texts in list order; tests compare them with whole expected arrays, so both the
        /// entries and their order are checked.
        /// </summary>
        private string[] Items(NLSmartString label) => Combo(label).Items.Select(i => i.ToSmartString().ToString()).ToArray();

        /// <summary>Starts the receiver setup, chooses a rover and the connection type, and goes on.</summary>
        private void StartRover(NLSmartString connectionType)
        {
            Start(HostStartup.CreateWorkflow("ReceiverSetupWorkflow"));
            Set(SCS900Strings.Lbl_GpsSetupMode, SCS900Strings.Value_Rover.ToString());
            Next();
            Set(SCS900Strings.Lbl_ConnectionType, connectionType.ToString());
            Next();
        }

        /// <summary>
        /// Compares only the class name of the current task, without its namespace.
        /// </summary>
        private void AssertPage(string taskClass) => Assert.Equal(taskClass, Session.CurrentTask.GetType().Name);

        private void WaitForReceiverData()
        {
            // Resetting first means only data arriving after the call counts; without it, an
            // earlier position or count could end the wait at once.
            m_lastPosition = null;
            m_statusCount = m_satCount = 0;
            WaitFor(() => m_lastPosition?.NewLoc?.IsValid() == true && m_statusCount > 0 && m_satCount > 0,
                    "position, status and satellites");
        }

        /// <summary>
        /// Takes the raw GPS record from the event's device data; the cast fails if the data is of
        /// another type. Its latitude and longitude are in radians, as the replay test converts
        /// them.
        /// </summary>
        private static gpsData Raw(PositionUpdateEventArg e) => ((GpsDeviceData)e.Data.GetDeviceData(DeviceDataType.GPS)).GPSData;

        [Fact]
        public void BluetoothRoverIsScannedConnectedAndOfferedAgainWithoutAScan()
        {
            StartRover(SCS900Strings.Item_Bluetooth);
            AssertPage("GPSSelectBtDevicesTask");
            // Before any receiver is remembered, the list holds the scan entry followed by every
            // device the scan found.
            Assert.Equal(new[] { SCS900Strings.Item_ScanForDevice.ToString(), "R8-BT1 5432A10004", "GM-SPS986 5432A10003", "R8-BT2 5432A10006", "NS-501N 8001", "GS-52N 8002" },
                         Items(SCS900Strings.Lbl_BluetoothDevice));
            Set(SCS900Strings.Lbl_BluetoothDevice, "R8-BT1 5432A10004");
            Next();

            AssertPage("GpsCorrectionMethodTask");
            Assert.True(Gps.IsReceiverConnected());
            // Only the last word of the stored receiver type is compared.
            Assert.Equal("R10", ConnectGPSArgs.LastReceiverType.StringValue.Split(' ').Last());
            WaitForReceiverData();
            // Cancelling, idling and disposing the session ends the first run completely, so the
            // second StartRover begins a fresh session.
            Session.Cancel();
            Idle();
            Session.Dispose();

            // The second run lists the remembered receiver (not the scan results) and connects it.
            StartRover(SCS900Strings.Item_Bluetooth);
            AssertPage("GPSSelectBtDevicesTask");
            Assert.Equal(new[] { SCS900Strings.Item_ScanForDevice.ToString(), "R8-BT1 5432A10004" }, Items(SCS900Strings.Lbl_BluetoothDevice));
            // The remembered device is also preselected, which is why Next is pressed here without
            // a Set.
            Assert.Equal("R8-BT1 5432A10004", Combo(SCS900Strings.Lbl_BluetoothDevice).DisplayValue);
            Next();
            AssertPage("GpsCorrectionMethodTask");
            Assert.True(Gps.IsReceiverConnected());
        }

        [Fact]
        public void BluetoothRoverScanWithNoReceiverInRangeShowsTheDriversMessage()
        {
            // The variable is set only while the workflow starts and is cleared in finally even if
            // StartRover throws, so no other test sees an empty scan; the message it caused stays
            // on the session for the assertion.
            Environment.SetEnvironmentVariable("CONSTGPS_BT_NONE", "1");
            try
            {
                StartRover(SCS900Strings.Item_Bluetooth);
            }
            finally
            {
                Environment.SetEnvironmentVariable("CONSTGPS_BT_NONE", null);
            }
            Assert.Equal(SCS900Strings.Err_NoBluetoothDevicesFound.ToString(), Session.Message.Text.ToString());
        }

        [Fact]
        public void CableRoverOnComOneIsConnectedAndCheckedAsARover()
        {
            StartRover(SCS900Strings.Item_Cable);
            AssertPage("ComPortSelectPanelTask");
            // Four ports are listed; COM4 is used by the next test as a port with no receiver
            // behind it.
            Assert.Equal(new[] { "COM1", "COM2", "COM3", "COM4" }, Items(SCS900Strings.Lbl_COMPort));
            Set(SCS900Strings.Lbl_COMPort, "COM1");
            Next();

            AssertPage("GpsCorrectionMethodTask");
            Assert.True(Gps.IsReceiverConnected());
            // Besides being connected, the receiver must be recognised as an SPS985 and be in
            // rover mode.
            Assert.True(ConnectGPSArgs.LastReceiverIsSPS985());
            Assert.Equal(GpsAPIWrapper.rtkReceiverMode.modeRover, Gps.GetReceiverMode());
            WaitForReceiverData();
        }

        [Fact]
        public void CableRoverOnAPortWithoutReceiverShowsTheConnectionErrorAndStays()
        {
            StartRover(SCS900Strings.Item_Cable);
            Set(SCS900Strings.Lbl_COMPort, "COM4");
            // Session.Next is called directly, and the error is then waited for rather than
            // expected at once.
            Session.Next();
            WaitFor(() => Session.Message != null, "the error message");

            Assert.Contains(SCS900Strings.Err_FailedToConnectToReceiver.ToString(), Session.Message.ToString());
            // Answering the message returns the workflow to the connection page instead of moving
            // on, and no receiver is left connected.
            Session.AnswerMessage();
            Idle();
            AssertPage("ConnectToReceiverTask");
            Assert.False(Gps.IsReceiverConnected());
        }

        [Fact]
        public void InternalGpsIsFoundOnTheSerialPortThatSpeaksNmea()
        {
            // The platforms where the driver offers the internal GPS; the emulated desktop probes serial ports for it.
            HostStartup.Application.PlatformInternalName = "FREE";
            // The device repeats one NMEA line at the given path while StartRover runs, which is
            // when the driver probes the serial ports for the internal GPS.
            using (new SerialDeviceStandIn("/dev/ttyUSBCOM57", "$GPGGA,183000.00,4433.000,N,12316.200,W,1,08,1.0,50.0,M,,M,,*5C\r\n"))
            {
                StartRover(SCS900Strings.Item_Internal);
            }

            // With the internal GPS the workflow goes from the connection pages straight to
            // antenna height.
            AssertPage("AntennaHeightPanelTask");
            Assert.True(Gps.IsReceiverConnected());
            Assert.True(Gps.IsUsingNmea());
            WaitForReceiverData();
        }

        [Fact]
        public void EmulatorsBehindTheGpsOptionActAsTheirReceivers()
        {
            // Option.Gps is not installed: each emulator is started as the connection task starts it.
            foreach (var (rocky, tennisball, chinstrap) in new[] { (false, false, false), (true, false, false), (false, true, false), (false, false, true) })
            {
                Gps.ConnectToMouseAsGps(rocky, tennisball, chinstrap, null);
                Assert.True(Gps.IsFakeGPS);
                Assert.Equal(rocky || chinstrap, Gps.IsCurrentReceiverRocky());
                Assert.Equal(tennisball, Gps.IsCurrentReceiverTennisball());
                Assert.Equal(chinstrap, Gps.IsCurrentReceiverChinstrap());
                // The emulator reports the clicked point, so an x equal to the clicked x to two
                // decimals shows that the position came from the click.
                Gps.UpdateMouseClickedPosition(new NLLocation(478500.0, 4933000.0, 50.0));
                WaitForReceiverData();
                Assert.Equal(478500.0, m_lastPosition.NewLoc.x, 2);
                // Disconnecting before the next tuple lets each emulator start on its own.
                Gps.DisconnectGps();
            }
        }

        [Fact]
        public void LogFileReplayGivesThePositionsTheFileHolds()
        {
            // Latitude, longitude (degrees.minutes seconds, packed) and height, one position a line.
            string file = Path.Combine(Path.GetTempPath(), "rover-" + Guid.NewGuid().ToString("N") + ".nmm");
            // Worked through the packing: 44.3300 is 44°33'00" = 44.55 and 44.3306 is 44°33'06" ≈
            // 44.5516667, matching the expected tuples below; the longitudes follow the same rule.
            File.WriteAllText(file, "44.3300,-123.1612,50.0\n44.3306,-123.1618,52.5\n");
            try
            {
                // The replay runs on the plain emulator, and the log file is set after connecting.
                Gps.ConnectToMouseAsGps(false, false, false, null);
                Gps.SetGpsLogFile(file);
                foreach (var (lat, lng, height) in new[] { (44.55, -123.27, 50.0), (44.5516667, -123.2716667, 52.5) })
                {
                    // The two lines have different heights, so waiting for each height picks out
                    // that line's position however often positions repeat.
                    WaitFor(() => m_lastPosition != null && Math.Abs(Raw(m_lastPosition).m_dHt - height) < 1e-9, "the position at height " + height);
                    gpsData raw = Raw(m_lastPosition);
                    // The raw record is in radians; converting back and comparing to six decimals
                    // checks the unpacking of degrees, minutes and seconds.
                    Assert.Equal(lat, NLMath.RAD2DEG(raw.m_dLat), 6);
                    Assert.Equal(lng, NLMath.RAD2DEG(raw.m_dLng), 6);
                    Assert.True(m_lastPosition.NewLoc.IsValid());
                }
            }
            finally
            {
                // Disconnects first, then clears the log file setting, then deletes the file;
                // finally runs these steps even when an assertion fails.
                Gps.DisconnectGps();
                Gps.SetGpsLogFile(string.Empty);
                File.Delete(file);
            }
        }

        [Fact]
        public void GcsBladeLinesFromTheComPortBecomePositions()
        {
            // Option.GscsCards is not installed: the blade feed is started as its task starts it, on the
            // last used COM port; the port name is a path, so the serial device stands in the working folder.
            WorkflowManager.Instance.CreateWorkflowArgsQuickModifier(typeof(ConnectGPSArgs)).SetValue(ConnectGPSArgs.LastUsedComPort, NLSmartString.From(58));
            // Time, then north, east, height of the center, left and right blade edges.
            string line = "2024/05/01_12:00:00.000 4933001.10 478501.20 51.30 0 4933002.10 478502.20 52.30 0 4933003.10 478503.20 53.30\n";
            NLLocation position;
            using (new SerialDeviceStandIn(Path.Combine(Directory.GetCurrentDirectory(), "COM58"), line))
            {
                // Left selects the second north, east, height triple of the line.
                Gps.ConnectToMouseAsGps(false, false, false, GCSBladeTypes.Left);
                WaitFor(() => m_lastPosition?.NewLoc?.IsValid() == true, "a blade position");
                position = m_lastPosition.NewLoc;
                Gps.DisconnectGps();
            }

            // East becomes x and north becomes y: the left triple 4933002.10, 478502.20, 52.30
            // gives x 478502.20, y 4933002.10, z 52.30.
            Assert.Equal(478502.20, position.x, 6);
            Assert.Equal(4933002.10, position.y, 6);
            Assert.Equal(52.30, position.z, 6);
        }

        [Fact]
        public void InternetReceiverConnectsToTheGivenAddressAndPort()
        {
            // Option.InternetReceiver is not installed: the receiver is connected as its task connects it.
            var error = GpsAPIWrapper.rtkReceiverError.rtkError;
            // Port 0 yields no receiver handle (IntPtr.Zero), while port 5017 yields one.
            Assert.Equal(IntPtr.Zero, Gps.ConnectToInternetReceiver("192.0.2.17", 0, new NLManualResetEvent(false), ref error));
            IntPtr receiver = Gps.ConnectToInternetReceiver("192.0.2.17", 5017, new NLManualResetEvent(false), ref error);
            Assert.NotEqual(IntPtr.Zero, receiver);
            // Making it the active receiver points the info query and the data events that follow
            // at this receiver.
            Gps.SetActiveReceiver(receiver);

            var info = new GpsAPIWrapper.RTK_RECEIVERINFO();
            Gps.GetReceiverInfo(ref info);
            Assert.Equal("5432A10005", info.strSerialNumber);
            WaitForReceiverData();
        }

        /// <summary>A serial device (a socat pseudo-terminal linked at a path) that sends a text again and again.</summary>
        private sealed class SerialDeviceStandIn : IDisposable
        {
            private readonly Process m_socat;
            private readonly string m_link, m_folder;

            /// <summary>
            /// Writes the text and a shell loop into a fresh temp folder. It then starts socat with
            /// a raw, non-echoing pseudo-terminal linked at the path and the loop on its other end.
            /// Finally it waits, with 5000 as the timeout, for the link to appear, so a reader of
            /// the path receives the text over and over.
            /// </summary>
            public SerialDeviceStandIn(string link, string text)
            {
                m_link = link;
                m_folder = Path.Combine(Path.GetTempPath(), "serial-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(m_folder);
                File.WriteAllText(Path.Combine(m_folder, "text"), text);
                // The loop prints the file every 0.2 seconds and ends when cat fails; cat's error
                // output is discarded.
                File.WriteAllText(Path.Combine(m_folder, "send.sh"), "while cat " + m_folder + "/text 2>/dev/null; do sleep 0.2; done\n");
                m_socat = Process.Start(new ProcessStartInfo("socat", "pty,link=" + link + ",raw,echo=0 EXEC:'/bin/sh " + m_folder + "/send.sh'")
                    { UseShellExecute = false });
                WaitFor(() => File.Exists(link), "the serial device " + link, 5000);
            }

            public void Dispose()
            {
                // Kills socat only if it is still running, then waits for it so it is gone before
                // the link and folder are deleted; File.Delete does nothing if the link has
                // already been removed.
                if (!m_socat.HasExited)
                    m_socat.Kill();
                m_socat.WaitForExit();
                File.Delete(m_link);
                Directory.Delete(m_folder, true);
            }
        }
    }
}
