/*
 * Runs the maintenance workflows built by HostStartup.CreateWorkflow and drives them through
 * Session: Start, Next, SetValue, Accept and AnswerMessage, then waits for HasEnded and checks the
 * result. Tests that need the base receiver use OnR10, which connects it over Bluetooth, makes it
 * the active receiver for the work and disconnects it afterwards. The tests check what the
 * workflows leave behind: the base's stored position, which receiver is still connected, the seed
 * position and APN parameters. The last test checks how a service-provider XML file is parsed into
 * countries, providers and plans.
 */
using System;
using System.Collections.Generic;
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
    /// <summary>The base and receiver maintenance workflows, run as the host example runs them.</summary>
    public class MaintenanceWorkflowTests : DriverTest
    {
        /// <summary>
        /// The Bluetooth address OnR10 dials. The workflow's device list shows the same receiver
        /// under the name in the comment.
        /// </summary>
        private const ulong R10Address = 0x0017E9A01004;   // "R8-BT1 5432A10004"
        /// <summary>
        /// Multiplying degrees by this gives radians, the unit the driver and the workflow
        /// parameters use for latitude and longitude.
        /// </summary>
        private const double Deg = Math.PI / 180;

        /// <summary>Runs a workflow of one page; the user accepts it where it shows one.</summary>
        private void RunToEnd(string workflow, bool accept = false)
        {
            Start(HostStartup.CreateWorkflow(workflow));
            // Accept only for workflows whose page waits for the user. Either way the workflow
            // must end as Accepted.
            if (accept)
                Session.Accept();
            WaitFor(() => Session.HasEnded, "the workflow's end");
            Assert.Equal(WorkflowResult.Accepted, Session.Result);
        }

        /// <summary>Connects the Bluetooth R10 as the active receiver, does the work, disconnects it.</summary>
        private void OnR10(Action work)
        {
            // The error starts as rtkError and the call may overwrite it through the ref. A zero
            // handle means the connection failed.
            var error = GpsAPIWrapper.rtkReceiverError.rtkError;
            IntPtr receiver = Gps.ConnectToBtReceiver(R10Address, new NLManualResetEvent(false), false, ref error);
            Assert.NotEqual(IntPtr.Zero, receiver);
            // Makes the Bluetooth receiver the one that the Gps calls inside work act on.
            Gps.SetActiveReceiver(receiver);
            work();
            Gps.DisconnectGps();
        }

        [Fact]
        public void UpdateBaseLocationSendsTheBenchedPositionToTheBase()
        {
            // The R10 was set up as a base (base setup is its own job; done here through the driver's call).
            OnR10(() => Assert.True(Gps.ReceiverSetBaseMode(new GpsAPIWrapper.RTK_BASEINPUTDATA_NEW
                { strName = "OLD BASE", dLat = 44.5510 * Deg, dLng = -123.2710 * Deg, dHt = 48.2 })));
            // The rover on COM1 is the one the workflow disconnects before it reaches the base.
            ConnectOnCom(1);
            PanelBasedWorkflow flow = HostStartup.CreateWorkflow("UpdateBaseLocationWorkflow");
            // What the rover heard of its base, and what benching the rover measured.
            flow.SetDoubleParamValue(ConnectGPSArgs.ReceivedBaseLatitude, 44.5510 * Deg);
            flow.SetDoubleParamValue(ConnectGPSArgs.ReceivedBaseLongitude, -123.2710 * Deg);
            flow.SetDoubleParamValue(ConnectGPSArgs.ReceivedBaseHeight, 48.2);
            flow.SetDoubleParamValue(BenchMyRoverArgs.DeltaNorthing, 1.0);
            flow.SetDoubleParamValue(BenchMyRoverArgs.DeltaEasting, 0.0);
            flow.SetDoubleParamValue(BenchMyRoverArgs.DeltaElevation, 0.5);
            Start(flow);
            Assert.Contains("Lbl_DeltaNorthing: 1.000 m", Session.CurrentPanel.Controls.Single().ToString());

            // Moving on disconnects the rover, then the device list is filled by choosing the scan
            // item before the base is picked by name.
            Session.Next();
            Idle();
            Assert.False(Gps.IsReceiverConnected());   // the rover
            string devices = SCS900Strings.Lbl_BluetoothDevice.ToString();
            Session.SetValue(devices, SCS900Strings.Item_ScanForDevice.ToString());
            Idle();
            Session.SetValue(devices, "R8-BT1 5432A10004");
            Session.Accept();
            Idle();
            Assert.Equal(SCS900Strings.Info_BaseLocationUpdated.ToString(), Session.Message.Text.ToString());
            Session.AnswerMessage();
            WaitFor(() => Session.HasEnded, "the workflow's end");

            // After sending, the workflow resets the benched northing to 0.
            Assert.Equal(0, BenchMyRoverArgs.DeltaNorthing.DoubleValue);
            NLGeodeticLocation stored = null;
            OnR10(() =>
            {
                Assert.True(Gps.GetBasePositionFromRover(out stored));
                Assert.True(Gps.ReceiverSetRoverMode(false, -1));   // back to the rover the world starts with
            });
            // The stored latitude moved north by the benched 1.0 m: the change in radians times
            // 6367000 gives about 1.0. Longitude is unchanged because the east offset is 0, and
            // the height is 48.2 + 0.5 = 48.7.
            Assert.Equal(1.0, (stored.m_dLatitude - 44.5510 * Deg) * 6367000, 1);
            Assert.Equal(-123.2710 * Deg, stored.m_dLongitude, 8);
            Assert.Equal(48.7, stored.m_dHeight, 3);
            // With the base disconnected there is no base position to read.
            Assert.False(Gps.GetBasePositionFromRover(out stored));
        }

        [Fact]
        public void UpdateBaseLocationWithTheEmulatorOffersTheEmulatorAsBase()
        {
            // With the emulator as GPS, the workflow's next step is the emulator's base-select
            // task. IsFakeGPS still answers false.
            Gps.ConnectToMouseAsGps(false, false, false, null);
            Start(HostStartup.CreateWorkflow("UpdateBaseLocationWorkflow"));
            Session.Next();
            Idle();
            Assert.Equal("GpsBaseSelectEmulatorTask", Session.CurrentTask.GetType().Name);
            Assert.False(Gps.IsFakeGPS);
            Session.Accept();
            Idle();
            Session.AnswerMessage();
            WaitFor(() => Session.HasEnded, "the workflow's end");
            Assert.Equal(WorkflowResult.Accepted, Session.Result);
        }

        [Theory]
        [InlineData("PowerDownReceiverWorkflow", -1)]          // a receiver that is off answers nothing
        [InlineData("GpsDisconnectConnectionWorkflow", 27)]    // disconnected, the SPS985 stays on
        public void PowerDownAndDisconnectLeaveNoReceiverConnected(string workflow, int modelTheReceiverAnswers)
        {
            ConnectOnCom(1);
            // A second cable on the receiver: what it answers, whatever the driver does.
            var error = GpsAPIWrapper.rtkReceiverError.rtkError;
            // A second connection on the same port reads the receiver model independently of the
            // driver. It reports 27 while the receiver is on, and -1 after a power-down.
            IntPtr watcher = Gps.ConnectViaCable(1, new NLManualResetEvent(false), ref error);
            Assert.Equal(27, GpsAPIWrapper.rtkGetReceiverModel(watcher));
            RunToEnd(workflow);
            Assert.False(Gps.IsReceiverConnected());
            Assert.Equal(modelTheReceiverAnswers, GpsAPIWrapper.rtkGetReceiverModel(watcher));
            // Releases the second connection's handle.
            GpsAPIWrapper.rtkUnUseObject(watcher);
        }

        [Fact]
        public void SavePowerDownLocationStoresTheLastPositionAsSeed()
        {
            ConnectOnCom(1);
            // Waits for a valid raw position first, so that the workflow has a position to save.
            WaitFor(() => Gps.GetLastRawPosition(out IDeviceData last) && ((GpsDeviceData)last).GPSData.m_bValidData, "a position");
            RunToEnd("SavePowerDownLocationWorkflow", accept: true);
            // The seed is stored in radians and compared to 5 decimals. Height and sigmas need
            // only fall in plausible ranges.
            Assert.Equal(44.55 * Deg, ConnectGPSArgs.LastSeedingLatitude.DoubleValue, 5);
            Assert.Equal(-123.27 * Deg, ConnectGPSArgs.LastSeedingLongitude.DoubleValue, 5);
            Assert.InRange(ConnectGPSArgs.LastSeedingHeight.DoubleValue, 40, 60);
            Assert.InRange(ConnectGPSArgs.LastSeedingSigmaNorth.DoubleValue, 0.001, 10);
            Assert.InRange(ConnectGPSArgs.LastSeedingSigmaUp.DoubleValue, 0.001, 10);
        }

        [Fact]
        public void ApnDatabaseGoesOnWithoutTheHiddenFile()
        {
            Start(HostStartup.CreateWorkflow("ApnDatabaseWorkflow"));
            // With no database file, every combo box starts empty. Accepting still ends the
            // workflow as Accepted and leaves LastAPN unset.
            Assert.All(Session.CurrentPanel.Controls.OfType<GCComboBoxControl>(), c => Assert.Empty(c.Items));
            Session.Accept();
            WaitFor(() => Session.HasEnded, "the workflow's end");
            Assert.Equal(WorkflowResult.Accepted, Session.Result);
            Assert.False(ApnDatabaseArgs.LastAPN.IsValid);
        }

        [Fact]
        public void ServiceProvidersFileGivesCountriesProvidersAndPlans()
        {
            // Writes a file with two countries: one provider with a full plan and an empty plan,
            // and one provider with no plans. The file is deleted right after loading, so every
            // assertion below reads the in-memory list.
            string file = Path.GetTempFileName();
            File.WriteAllText(file,
                "<ServiceCenter><Country name=\"Norway\"><ServiceProvider name=\"Fjord\">" +
                "<Plan name=\"Data\" apn=\"data.fjord\" dialstring=\"*99#\" username=\"u\" password=\"p\" automatic=\"true\"/>" +
                "<Plan name=\"Basic\"/></ServiceProvider></Country>" +
                "<Country name=\"Chile\"><ServiceProvider name=\"Andes\"/></Country></ServiceCenter>");
            var countries = new List<GPSInterface.SERVICECOUNTRYSINFO>();
            Assert.True(Gps.LoadServiceProvidersXmlFile(file, ref countries));
            File.Delete(file);

            // Countries, providers and plans keep the order they have in the file.
            Assert.Equal(new[] { "Norway", "Chile" }, countries.Select(c => c.sCountry));
            GPSInterface.SERVICEPROVIDERINFO fjord = countries[0].providerList.Single();
            Assert.Equal("Fjord", fjord.sProvider);
            Assert.Equal(new[] { "Data", "Basic" }, fjord.planList.Select(p => p.sPlanname));
            GPSInterface.SERVICEPLANINFO data = fjord.planList[0];
            Assert.Equal(new object[] { "data.fjord", "*99#", "u", "p", true },
                         new object[] { data.sAPN, data.sDialString, data.sUsername, data.sPassword, data.isTypical });
            // A plan with no attributes gets an empty APN and isTypical false.
            Assert.Equal(new object[] { "", false }, new object[] { fjord.planList[1].sAPN, fjord.planList[1].isTypical });
            // A provider with no Plan elements gets an empty plan list.
            Assert.Empty(countries[1].providerList.Single().planList);
        }
    }
}
