/*
 * Drives the utility locator scan workflow and then the driver's own locator calls. ChooseLocator
 * runs the scan, records the list it offered, picks a device by name and waits for the workflow to
 * end accepted, which stores the device's name and address in ConnectUtilityLocatorArgs. The
 * reading test takes that stored address, connects through the driver, collects readings from the
 * NewRadioDetectionData event, saves the device to the host's list and disconnects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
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
    /// <summary>The utility locator: the scan workflow, then the host's connection and the locator's readings.</summary>
    public class UtilityLocatorTests : DriverTest
    {
        /// <summary>
        /// Single throws unless the current page holds exactly one combo box.
        /// </summary>
        private GCComboBoxControl Devices() => Session.CurrentPanel.AllControls().OfType<GCComboBoxControl>().Single();

        private List<string> Listed() => Devices().Items.Select(i => i.ToSmartString().ToString()).ToList();

        /// <summary>Runs the scan workflow, chooses the locator; returns what the scan listed.</summary>
        private List<string> ChooseLocator(string name)
        {
            // The scan runs while the workflow starts, so the list can be read right after Start.
            Start(HostStartup.CreateWorkflow("UtilityLocatorConnectWorkflow"));
            List<string> listed = Listed();
            // The locator is chosen by its display name; Accept ends the workflow, and the end is
            // polled because it comes on the workflow's thread.
            Session.SetValue(SCS900Strings.Lbl_BluetoothDevice.ToString(), name);
            Session.Accept();
            WaitFor(() => Session.HasEnded, "the workflow's end");
            Assert.Equal(WorkflowResult.Accepted, Session.Result);
            return listed;
        }

        [Fact]
        public void ScanListsTheLocatorsAndStoresTheChosenOne()
        {
            // The scan entry is always listed first, ahead of the locators the scan found, in the
            // order shown.
            Assert.Equal(new[] { SCS900Strings.Item_ScanForDevice.ToString(), "SPPM-A 6001", "SPPM-B 6002" },
                         ChooseLocator("SPPM-B 6002"));
            Assert.Equal("SPPM-B 6002", ConnectUtilityLocatorArgs.SelectedBtUtilityLocator.StringValue);
            Assert.Equal("00:17:E9:B0:60:02", ConnectUtilityLocatorArgs.SelectedDeviceBtAddress.StringValue);
        }

        [Fact]
        public void ScanWithoutLocatorsShowsTheDriversMessage()
        {
            // The variable is set only around Start, because the scan runs then; the finally
            // clears it even if Start throws, so later tests scan normally.
            Environment.SetEnvironmentVariable("CONSTGPS_BT_NONE", "1");
            try
            {
                Start(HostStartup.CreateWorkflow("UtilityLocatorConnectWorkflow"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("CONSTGPS_BT_NONE", null);
            }
            // The no-devices message is already showing when Start returns.
            Assert.Equal(SCS900Strings.Err_NoBluetoothDevicesFound.ToString(), Session.Message.Text.ToString());
            Session.AnswerMessage();
            Idle();
            // After the message only the scan entry is left to choose.
            Assert.Equal(new[] { SCS900Strings.Item_ScanForDevice.ToString() }, Listed());
        }

        [Fact]
        public void ChosenLocatorSendsItsReadingsUntilDisconnected()
        {
            ChooseLocator("SPPM-A 6001");
            string addressText = ConnectUtilityLocatorArgs.SelectedDeviceBtAddress.StringValue;
            ulong address = 0;
            // The stored address text is turned into the numeric form that the connect call and
            // the saved list use.
            Assert.True(GpsAPIWrapper.rtkStringToBTDevice(ref address, addressText));
            var readings = new List<string>();
            // The handler and the test's checks both lock the list, so readings added by the event
            // never race with the count checks.
            GPSInterface.NewRadioDetectionDataDelegate handler = (s, e) => { lock (readings) readings.Add(e.RadioData); };
            Gps.NewRadioDetectionData += handler;
            try
            {
                Assert.True(Gps.ConnectToUtilityLocator(address, new NLManualResetEvent(false)));
                Assert.True(Gps.IsConnectedToUtilityLocator());
                WaitFor(() => { lock (readings) return readings.Count >= 2; }, "two readings");
                // Each reading starts with the name of the locator that sent it.
                Assert.StartsWith("SPPM-A 6001 depth=", readings[0]);

                // The host remembers the locator it connected to.
                Gps.SaveUtilityLocatorToList("SPPM-A 6001", addressText);
                var remembered = new List<BtDevice>();
                Assert.True(Gps.LoadBtUtilityLocatorList(ref remembered));
                Assert.Equal(new[] { "SPPM-A 6001" }, remembered.Select(d => d.Name));
                // The saved entry holds the same numeric address that was parsed from the text.
                Assert.Equal(address, remembered[0].Address);

                Assert.True(Gps.DisconnectUtilityLocator());
                Assert.False(Gps.IsConnectedToUtilityLocator());
                // The count is taken at disconnect; after 1.2 s it must not have grown, so no
                // reading arrives once the locator is disconnected.
                int count;
                lock (readings) count = readings.Count;
                Thread.Sleep(1200);
                lock (readings) Assert.Equal(count, readings.Count);
            }
            finally
            {
                // Unsubscribing and disconnecting in the finally keep the process-wide driver
                // clean even when an assertion fails.
                Gps.NewRadioDetectionData -= handler;
                Gps.DisconnectUtilityLocator();
            }
        }
    }
}
