using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.UI;
using HostApp;
using Xunit;

// The driver and the host's Params are process-wide singletons: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DriverTests
{
    /// <summary>
    /// Starts the driver as the host example does, with the host's Params at their initial state, and
    /// leaves no receiver, emulator or workflow session behind.
    /// </summary>
    public abstract class DriverTest : IDisposable
    {
        protected const int Timeout = 30000;

        protected WorkflowSession Session { get; private set; }

        protected GPSInterface Gps => GPSInterface.TheReceivers;

        protected DriverTest()
        {
            HostStartup.Initialize();
            Param.ResetAll();
        }

        public virtual void Dispose()
        {
            Session?.Dispose();
            if (Gps.IsFakeGPS)
                Gps.DisconnectGps();
            else if (Gps.IsReceiverConnected())
                Gps.DisconnectGps(false);
        }

        /// <summary>Starts a workflow in a session (printed as the host example prints it) and waits for the user's turn.</summary>
        protected WorkflowSession Start(PanelBasedWorkflow workflow)
        {
            Session = new WorkflowSession(workflow);
            HostStartup.PrintSession(Session);
            Session.Start();
            Idle();
            return Session;
        }

        /// <summary>
        /// Connects the simulated receiver on a COM port through the driver's own calls (as the cable
        /// connection task does) and makes it the active receiver.
        /// </summary>
        protected IntPtr ConnectOnCom(int port)
        {
            var error = GpsAPIWrapper.rtkReceiverError.rtkError;
            IntPtr receiver = Gps.ConnectViaCable(port, new NLManualResetEvent(false), ref error);
            Assert.NotEqual(IntPtr.Zero, receiver);
            Gps.SetActiveReceiver(receiver);
            return receiver;
        }

        /// <summary>
        /// ConnectOnCom, then waits for the receiver's own first position, status and satellites (the driver
        /// keeps the last ones of an earlier receiver or emulator until then).
        /// </summary>
        protected IntPtr ConnectAndWaitForData(int port)
        {
            bool position = false, status = false, satellites = false;
            GPSInterface.NewPositionDataDelegate onPosition = (s, e) => position |= e.NewLoc.IsValid();
            GPSInterface.NewStatusDataDelegate onStatus = (s, e) => status |= e.Data.m_bValidData;
            GPSInterface.NewSatInfoDelegate onSatellites = (s, e) => satellites |= e.Data.m_bValidData;
            Gps.NewPositionData += onPosition;
            Gps.NewStatusData += onStatus;
            Gps.NewSatInfo += onSatellites;
            try
            {
                IntPtr receiver = ConnectOnCom(port);
                WaitFor(() => position && status && satellites, "the receiver's position, status and satellites");
                return receiver;
            }
            finally
            {
                Gps.NewPositionData -= onPosition;
                Gps.NewStatusData -= onStatus;
                Gps.NewSatInfo -= onSatellites;
            }
        }

        /// <summary>Waits until the session waits for the user; rethrows the errors it reported.</summary>
        protected void Idle(int timeout = Timeout) => Assert.True(Session.WaitIdle(timeout), "the workflow did not wait for the user");

        /// <summary>The class of the current task (page), or null.</summary>
        protected string Page => Session.CurrentTask?.GetType().Name;

        /// <summary>Types into the text field, or picks the list item, with this label; then the user's turn.</summary>
        protected void Set(NLSmartString label, string value)
        {
            Session.SetValue(label.ToString(), value);
            Idle();
        }

        /// <summary>Next, then the user's turn (a command on the way may take up to the timeout).</summary>
        protected void Next(int timeout = Timeout)
        {
            Session.Next();
            Idle(timeout);
        }

        protected GCComboBoxControl Combo(NLSmartString label) =>
            Session.CurrentPanel.AllControls().OfType<GCComboBoxControl>().Single(c => c.DisplayLabel == label.ToString());

        protected T Control<T>() => Session.CurrentPanel.AllControls().OfType<T>().Single();

        protected static void WaitFor(Func<bool> condition, string what, int timeout = Timeout)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < timeout, "timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }
    }
}
