/*
 * Drives the receiver setup workflow to the rover connection page and checks which connection
 * types that page offers. ChooseRover starts the workflow, sets rover mode through the session,
 * moves on and lets pending work finish, so the test can then read the current task, the stored
 * setup mode and the connection-type list.
 */
using System.Linq;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using HostApp;
using Xunit;

namespace DriverTests
{
    /// <summary>The receiver setup workflow, started as the host example starts it.</summary>
    public class ReceiverSetupTests : DriverTest
    {
        private void ChooseRover()
        {
            Start(HostStartup.CreateWorkflow("ReceiverSetupWorkflow"));
            Session.SetValue(SCS900Strings.Lbl_GpsSetupMode.ToString(), SCS900Strings.Value_Rover.ToString());
            Session.Next();
            Idle();
        }

        [Fact]
        public void RoverConnectionPageOffersWhatTheDesktopAllows()
        {
            ChooseRover();

            Assert.Equal("ConnectGpsTask", Session.CurrentTask.GetType().Name);
            // The chosen mode is stored in the workflow args as the enum's integer value, so it is
            // compared as an int.
            Assert.Equal((int)Brimeto.TELMELIX.Driver.GPS.GpsSetupMode.Rover, ConnectGPSArgs.LastSetupMode.IntValue);
            // The emulators stay behind Option.Gps, which the desktop stand-in has not installed.
            Assert.Equal(new[] { SCS900Strings.Item_Bluetooth.ToString(), SCS900Strings.Item_Cable.ToString() },
                         Combo(SCS900Strings.Lbl_ConnectionType).Items.Select(i => i.ToSmartString().ToString()));
        }
    }
}
