/*
 * Runs the host's GPS disconnect workflow against a GPS driver connected through
 * ConnectToMouseAsGps, then checks the accepted result, the disconnected receiver and that an
 * invalid position was raised.
 */
using Brimeto.TELMELIX.Framework.Workflow;
using HostApp;
using Xunit;

namespace DriverTests
{
    /// <summary>The driver's workflows run through the host's workflow engine.</summary>
    public class WorkflowTests : DriverTest
    {
        [Fact]
        public void DisconnectWorkflowDisconnectsTheEmulator()
        {
            bool invalidPositionSent = false;
            // Each event overwrites the flag, so it holds the validity of the last position
            // raised, not whether any was invalid.
            Gps.NewPositionData += (s, e) => invalidPositionSent = !e.NewLoc.IsValid();
            Gps.ConnectToMouseAsGps(false, false, false, null);

            Start(HostStartup.CreateWorkflow("GpsDisconnectConnectionWorkflow"));
            WaitFor(() => Session.HasEnded, "the workflow's end");

            Assert.Equal(WorkflowResult.Accepted, Session.Result);
            Assert.False(Gps.IsFakeGPS);
            Assert.False(Gps.IsReceiverConnected());
            Assert.True(invalidPositionSent);
        }
    }
}
