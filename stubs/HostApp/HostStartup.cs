// The host example: does the host application's part of starting the driver and running its
// workflows, and no more. The tests start the driver through the same class.
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Driver.Instrument;
using Brimeto.TELMELIX.Framework.Application;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.UI;

namespace HostApp
{
    /// <summary>Starts the driver as the host application does and keeps what its events report.</summary>
    public static class HostStartup
    {
        /// <summary>The UTM zone of the site (the simulated receivers stand near 44°33'N 123.27°W).</summary>
        public const int SiteUtmZone = 10;

        private static readonly object s_lock = new object();

        public static DesktopApplication Application { get; private set; }
        public static ShapeObjectDB ShapeDB { get; private set; }

        public static PositionUpdateEventArg LastPosition { get; private set; }
        public static StatusUpdateEventArg LastStatus { get; private set; }
        public static SatInfoUpdateEventArg LastSatInfo { get; private set; }

        /// <summary>Raised (on the driver's thread) for each position, status and satellite event.</summary>
        public static event EventHandler DriverDataChanged;

        /// <summary>
        /// Creates the application stand-in, initialises the driver, gives it the site's shape database
        /// (with the control points of the file the user names, if any), subscribes to its events and
        /// registers the driver's workflows. Runs once; later calls only load more control points.
        /// </summary>
        public static void Initialize(string controlPointsFile = null)
        {
            lock (s_lock)
            {
                if (Application == null)
                {
                    Application = new DesktopApplication { UIFactory = new GCUIFactory() };
                    InstrumentsInterface.TheInstruments.Application = Application;
                    ShapeDB = new ShapeObjectDB(new ProjectionEngine(SiteUtmZone, true));

                    GPSInterface receivers = GPSInterface.TheReceivers;
                    receivers.Initialize(Application);
                    GPSInterface.SetShapeObjectDB(ShapeDB, false);
                    receivers.NewPositionData += (s, e) => { LastPosition = e; DriverDataChanged?.Invoke(null, EventArgs.Empty); };
                    receivers.NewStatusData += (s, e) => { LastStatus = e; DriverDataChanged?.Invoke(null, EventArgs.Empty); };
                    receivers.NewSatInfo += (s, e) => { LastSatInfo = e; DriverDataChanged?.Invoke(null, EventArgs.Empty); };

                    RegisterWorkflows();
                }
                if (controlPointsFile != null)
                    ShapeDB.LoadControlPoints(controlPointsFile);
            }
        }

        /// <summary>The workflows the driver launches by id.</summary>
        private static void RegisterWorkflows()
        {
            WorkflowManager manager = WorkflowManager.Instance;
            manager.Register(WORKFLOW_TYPE.GpsRadioChannels, args => new GpsRadioSetChannelWorkflow(args));
            manager.Register(WORKFLOW_TYPE.ApnDataBaseSelection, args => new ApnDatabaseWorkflow(args));
            manager.Register(WORKFLOW_TYPE.CALIBRATE_TILT_SENSORS,
                args => new Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt.GnssEbubbleCalibrationWorkflow(args));
        }

        /// <summary>The driver's workflow classes, by class name.</summary>
        public static IReadOnlyList<Type> WorkflowTypes { get; } = typeof(GPSInterface).Assembly.GetTypes()
            .Where(t => typeof(PanelBasedWorkflow).IsAssignableFrom(t) && !t.IsAbstract && t.IsPublic &&
                        t.GetConstructor(new[] { typeof(IWorkflowArgs) }) != null)
            .OrderBy(t => t.Name).ToList();

        /// <summary>Creates one of the driver's workflows by its class name.</summary>
        public static PanelBasedWorkflow CreateWorkflow(string className, IWorkflowArgs args = null)
        {
            Type type = WorkflowTypes.FirstOrDefault(t => t.Name == className)
                ?? throw new ArgumentException("The driver has no workflow " + className);
            args = args ?? new BasicWorkflowArgs();
            if (type == typeof(ReceiverSetupWorkflow))
            {
                // What the host's receiver setup hands on: base setup is allowed, not started at power on.
                args.SetData("AllowBase", true);
                args.SetData(ParamNameConstants.POWER_ON_BEGIN, false);
                // The WLAN key is a host setting (no driver page asks for it); WEP64 bases need one.
                if (!ConnectGPSArgs.WlanEncryptionKey.IsValid)
                    WorkflowManager.Instance.CreateWorkflowArgsQuickModifier(typeof(ConnectGPSArgs))
                        .SetValue(ConnectGPSArgs.WlanEncryptionKey, NLSmartString.FromFixedText("0123456789"));
            }
            else if (type == typeof(Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt.ResetVehicleDynamicTiltWorkflow))
            {
                // What the host hands on when the user switches the measure mode to automatic dynamic
                // (tilt compensated on a vehicle): the new mode and the one before.
                args.SetData("ENABLE_TILT", MEASUREMODE.AutomaticDynamic);
                args.SetData("PREVIUOS_MEASURE_MODE", MEASUREMODE.MEASURED_ARP);
            }
            return (PanelBasedWorkflow)Activator.CreateInstance(type, args);
        }

        /// <summary>Prints what the user sees of a session: each panel, message, wait message and workflow end
        /// (with the driver's latest position and status).</summary>
        public static void PrintSession(WorkflowSession session)
        {
            session.WorkflowStarted += (s, e) => Console.WriteLine("WORKFLOW START {0}", Title(e.Workflow));
            session.WorkflowEnded += (s, e) => Console.WriteLine("WORKFLOW END {0}: {1}\nDRIVER {2}", Title(e.Workflow), e.Result, DescribeDriverData());
            session.PanelShown += (s, e) =>
            {
                Console.WriteLine("PANEL {0} / {1}", Title(e.Workflow), e.Task.TaskName);
                foreach (GCControl control in e.Panel.Controls)
                    Console.WriteLine("  " + control);
                foreach (GCSoftPanelControl softPanel in e.Panel.AllControls().OfType<GCSoftPanelControl>())
                    PrintSoftPanel(softPanel);
            };
            session.MessageShown += (s, e) => Console.WriteLine("MESSAGE {0}: {1}", e.Message.Type, e.Message);
            session.WaitMessageChanged += (s, e) => Console.WriteLine("WAIT {0}", e.Wait);
            session.ErrorOccurred += (s, e) => Console.WriteLine("ERROR {0}", e.GetException().Message);
        }

        private static readonly HashSet<GCSoftPanelControl> s_printedSoftPanels = new HashSet<GCSoftPanelControl>();

        /// <summary>Prints the receiver's panel text each time it changes (the driver sets it without a redraw).</summary>
        private static void PrintSoftPanel(GCSoftPanelControl softPanel)
        {
            lock (s_printedSoftPanels)
                if (!s_printedSoftPanels.Add(softPanel))
                    return;
            string printed = null;
            softPanel.Changed += (s, e) =>
            {
                string image = softPanel.Image;
                if (image == printed)
                    return;
                printed = image;
                Console.WriteLine("SOFT PANEL (cursor {0})", softPanel.CursorPosition);
                for (int row = 0; row * 40 < image.Length; row++)
                    Console.WriteLine("  |" + image.Substring(row * 40, Math.Min(40, image.Length - row * 40)) + "|");
            };
        }

        public static string Title(IWorkflow workflow) =>
            workflow is PanelBasedWorkflow flow ? flow.WorkflowName + " (" + flow.GetType().Name + ")" : workflow.ToString();

        /// <summary>The latest position and status, as one line.</summary>
        public static string DescribeDriverData()
        {
            string position = "no position";
            if (LastPosition?.NewLoc != null && LastPosition.NewLoc.IsValid())
                position = "E " + LastPosition.NewLoc.x.ToString("F3") + "  N " + LastPosition.NewLoc.y.ToString("F3") +
                           "  Z " + LastPosition.NewLoc.z.ToString("F3");
            gpsRtkStatusData status = LastStatus?.Data;
            string state = status == null || !status.m_bValidData ? "no status" :
                status.SolutionType + ", " + status.m_iNumSatLock + " SVs, H " + status.m_dHRms.ToString("F3") +
                " V " + status.m_dVRms.ToString("F3");
            gpsSvOutputData sats = LastSatInfo?.Data;
            state += sats == null || !sats.m_bValidData ? "  |  no satellites" : "  |  " + sats.m_svList.Count + " satellites listed";
            return position + "  |  " + state + (GPSInterface.TheReceivers.IsReceiverConnected() ? "  |  connected" : "");
        }
    }
}
