/*
 * Works out a new base station position by shifting the current one by the rover's offset, and
 * stores the result for the rest of the workflow. It starts from the base position the receiver
 * reported, or from the stored last-known location if there is one. That position is projected to
 * plane coordinates, the northing, easting and elevation deltas are added, and the result is
 * projected back to latitude, longitude and height. Both forms are written into the workflow
 * parameters, and a report panel shows the offset and the new position. The task's action records
 * whether the emulator was in use and disconnects the receiver; the workflow reads that flag
 * through IsFakeGps and IsNotFakeGps to pick the next task.
 */
using System;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources;

using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Driver.Instrument;
using Brimeto.TELMELIX.Driver.GPS;
using WorkflowArgs = Brimeto.TELMELIX.Framework.WorkflowArgs;

namespace Brimeto.TELMELIX.Driver.GPS
{
    public class UpdateBaseLocationTask : Framework.Workflow.WorkflowPanelTask
    {
        /// <summary>
        /// Created in OnCreatePanel and added to the panel there; it holds the three report groups.
        /// </summary>
        private UI.IGCReportControl reportControl;

        public override NLSmartString TaskName
        {
            get
            {
                return SCS900Strings.Workflow_UpdateBaseLocation;
            }
        }

        #region "Construction"
        public UpdateBaseLocationTask(Framework.Workflow.IWorkflowArgs args)
            : base(args)
        {        
        }
        #endregion

        #region "General Methods"
        /// <summary>
        /// The new position is computed and stored here, when the panel is built, so the final
        /// command can read NewBaseLat, NewBaseLng and NewBaseHt even though this task's own action
        /// does not touch them.
        /// </summary>
        protected override bool OnCreatePanel(UI.IGCExpandablePanel panel, UI.IGCUIFactory UIFactory)
        {
            // This group only carries its heading text; no rows are ever added to it.
            Framework.Data.ReportGroupItem currGroupItem = new Framework.Data.ReportGroupItem(0, SCS900Strings.Info_MoveWithinBtRange, null);
            Framework.Data.ReportGroupItem deltaGroupItem = new Framework.Data.ReportGroupItem(0, SCS900Strings.Info_CurrentOffset, null);
            Framework.Data.ReportGroupItem newBasePosGroupItem = new Framework.Data.ReportGroupItem(0, SCS900Strings.Info_NewBaseLocation, null);
          
            // These are the defaults. They are replaced below when a last-known location exists.
            double dBaseLat = WorkflowArgs.ConnectGPSArgs.ReceivedBaseLatitude.DoubleValue;
            double dBaseLong = WorkflowArgs.ConnectGPSArgs.ReceivedBaseLongitude.DoubleValue;
            double dBaseHt = WorkflowArgs.ConnectGPSArgs.ReceivedBaseHeight.DoubleValue;

            // The key is the store prefix followed by the enum member name. Any non-null value
            // must be an NLGeodeticLocation, or the cast below throws InvalidCastException.
            object lastKnown = Args.GetData(NLLocationStore.STORE_SPECIFIC + WorkflowArgs.WorkflowArgItem.LAST_KNOWN.ToString());
            if (lastKnown != null)
            {
                NLGeodeticLocation loc = (NLGeodeticLocation)lastKnown;
                dBaseLat = loc.m_dLatitude;
                dBaseLong = loc.m_dLongitude;
                dBaseHt = loc.m_dHeight;
            }

            // Apply the current offset in plane coordinates
            double dNorthing = 0;
            double dEasting = 0;
            double dElevation = 0;
            // The deltas are in plane units, so the position goes through plane coordinates before
            // they are added. For example, a northing of 5000000.000 with a DeltaNorthing of 0.250
            // becomes 5000000.250, and the sum is then converted back to geodetic.
            GPSInterface.TheReceivers.GetProjectionEngine().GeodeticToPlaneCoordinate(dBaseLat, dBaseLong, dBaseHt, out dNorthing, out dEasting, out dElevation);

            dNorthing = dNorthing + WorkflowArgs.BenchMyRoverArgs.DeltaNorthing.DoubleValue;
            dEasting = dEasting + WorkflowArgs.BenchMyRoverArgs.DeltaEasting.DoubleValue;
            dElevation = dElevation + WorkflowArgs.BenchMyRoverArgs.DeltaElevation.DoubleValue;

            // The outputs overwrite dBaseLat, dBaseLong and dBaseHt, so everything from here on,
            // including the report, uses the shifted position.
            GPSInterface.TheReceivers.GetProjectionEngine().PlaneToGeodeticCoordinate(dNorthing, dEasting, dElevation, out dBaseLat, out dBaseLong, out dBaseHt);

            // The geodetic values are what UpdateBaseLocationCommand later sends to the receiver.
            // The plane values are stored alongside them.
            SetDoubleParamValue(WorkflowArgs.ConnectGPSArgs.NewBaseLat, dBaseLat);
            SetDoubleParamValue(WorkflowArgs.ConnectGPSArgs.NewBaseLng, dBaseLong);
            SetDoubleParamValue(WorkflowArgs.ConnectGPSArgs.NewBaseHt, dBaseHt);
            SetDoubleParamValue(WorkflowArgs.ConnectGPSArgs.NewBaseNorthing, dNorthing);
            SetDoubleParamValue(WorkflowArgs.ConnectGPSArgs.NewBaseEasting, dEasting);
            SetDoubleParamValue(WorkflowArgs.ConnectGPSArgs.NewBaseElevation, dElevation);

            // A CoordinateOrder of 1 lists northing before easting; any other value lists easting
            // first. Elevation is added after either branch, so it is always last.
            if (WorkflowArgs.OpenWOWorkflowArgs.CoordinateOrder.IntValue == 1)
            {
                deltaGroupItem.AddItem(SCS900Strings.Lbl_DeltaNorthing, Framework.Converter.Formatters.Instance.GetDoubleFormatter(Framework.Converter.DoubleFormatTypes.Global_Northing_Meter).ToString(WorkflowArgs.BenchMyRoverArgs.DeltaNorthing.DoubleValue, false, true));
                deltaGroupItem.AddItem(SCS900Strings.Lbl_DeltaEasting, Framework.Converter.Formatters.Instance.GetDoubleFormatter(Framework.Converter.DoubleFormatTypes.Global_Easting_Meter).ToString(WorkflowArgs.BenchMyRoverArgs.DeltaEasting.DoubleValue, false, true));
            }
            else
            {
                deltaGroupItem.AddItem(SCS900Strings.Lbl_DeltaEasting, Framework.Converter.Formatters.Instance.GetDoubleFormatter(Framework.Converter.DoubleFormatTypes.Global_Easting_Meter).ToString(WorkflowArgs.BenchMyRoverArgs.DeltaEasting.DoubleValue, false, true));
                deltaGroupItem.AddItem(SCS900Strings.Lbl_DeltaNorthing, Framework.Converter.Formatters.Instance.GetDoubleFormatter(Framework.Converter.DoubleFormatTypes.Global_Northing_Meter).ToString(WorkflowArgs.BenchMyRoverArgs.DeltaNorthing.DoubleValue, false, true));
            }
            deltaGroupItem.AddItem(SCS900Strings.Lbl_DeltaElev, Framework.Converter.Formatters.Instance.GetDoubleFormatter(Framework.Converter.DoubleFormatTypes.Global_Elevation_Meter).ToString(WorkflowArgs.BenchMyRoverArgs.DeltaElevation.DoubleValue, false, true));

            // Latitude uses the Base_Latitude format, while longitude and height use the geodetic
            // formats. These rows pass false for the last formatter flag, whereas the delta rows
            // pass true.
            newBasePosGroupItem.AddItem(SCS900Strings.Lbl_Latitude, Framework.Converter.Formatters.Instance.GetDoubleFormatter(Framework.Converter.DoubleFormatTypes.Base_Latitude).ToString(dBaseLat, false, false));
            newBasePosGroupItem.AddItem(SCS900Strings.Lbl_Longitude, Framework.Converter.Formatters.Instance.GetDoubleFormatter(Framework.Converter.DoubleFormatTypes.Geodetic_Longitude).ToString(dBaseLong, false, false));
            newBasePosGroupItem.AddItem(SCS900Strings.Lbl_Height, Framework.Converter.Formatters.Instance.GetDoubleFormatter(Framework.Converter.DoubleFormatTypes.Geodetic_Height).ToString(dBaseHt, false, false));

            // The groups appear in the order they are added: instruction, current offset, new base
            // location.
            reportControl = UIFactory.CreateReportControl();
            reportControl.AddReportItem(currGroupItem);
            reportControl.AddReportItem(deltaGroupItem);
            reportControl.AddReportItem(newBasePosGroupItem);
            panel.AddControl(reportControl);

            return true;
        }

        protected override void OnDestroyPanel()
        {
            base.OnDestroyPanel();
        }

        /// <summary>
        /// There are no checks; the task always validates successfully with no error message.
        /// </summary>
        protected override bool OnValidateData(out NLSmartString errorMsg)
        {
            errorMsg = null;
            
            return true;
        }

        protected override bool OnAction()
        {
            // The mode is read before DisconnectGps runs and is saved in the shared args, where
            // the workflow's link conditions read it.
            bool bWasUsingFakeGps = GPSInterface.TheReceivers.IsFakeGPS;
            this.SetBoolParamValue(WorkflowArgs.ConnectGPSArgs.WasUsingFakeGps, bWasUsingFakeGps);

            // Disconnect Gps, do not reset!
            GPSInterface.TheReceivers.DisconnectGps();

            // These keys are built from literal strings, so anything that reads these values must
            // use exactly the same spelling.
            this.SetData(NLLocationStore.STORE_SPECIFIC + "OPEN_WO_STORE_IS_STARTPOINT", 0);
            this.SetData(NLLocationStore.STORE_SPECIFIC + "USE_THE_EXIST_WO_LOC", true);
            return true;
        }
        /// <summary>
        /// This is a link condition in UpdateBaseLocationWorkflow. It reflects the flag only after
        /// OnAction has stored it.
        /// </summary>
        public bool IsFakeGps()
        {
            return WorkflowArgs.ConnectGPSArgs.WasUsingFakeGps.BoolValue;
        }

        /// <summary>
        /// This is the complement of IsFakeGps, so for a given flag value exactly one of the two
        /// workflow links is taken.
        /// </summary>
        public bool IsNotFakeGps()
        {
            return !WorkflowArgs.ConnectGPSArgs.WasUsingFakeGps.BoolValue;
        }
        #endregion
    }
}
