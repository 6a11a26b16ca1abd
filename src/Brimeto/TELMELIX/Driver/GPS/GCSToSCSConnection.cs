/*
 * Drives a serial link to a GPS source and turns the text lines it receives into position events.
 * Start only checks the port name and configures the port: 38400 baud, no parity, one stop bit, no
 * handshake and a 50 ms read timeout. ProcessAvailablePositions must be called repeatedly
 * afterwards. It opens the port lazily, waiting five seconds after a failed open, drains the
 * buffered lines and passes each to ParseLine. ParseLine picks the latitude, longitude and height
 * triple for the configured blade type and raises NewLine. The workflow classes copy the
 * receiver's last valid raw position into workflow parameters.
 */
namespace Brimeto.TELMELIX.Driver.GPS
{
    using System;
    using System.Globalization;
    using System.IO.Ports;
    using System.Linq;
    using Brimeto.Notelib;
    using Brimeto.TELMELIX.Framework.Application;
    using Brimeto.TELMELIX.Framework.Data;
    using Brimeto.TELMELIX.Framework.Position;

    /// <summary>
    /// This class manages the server connection to the brimeto GCS900 bubble server
    /// </summary>
    public class GCSToSCSConnection : System.IDisposable
    {
        /// <summary>
        /// Created in Start and opened later by ProcessAvailablePositions. It is also the lock
        /// shared by Stop and the read pass, so Close and Dispose cannot interleave with a read.
        /// </summary>
        private System.IO.Ports.SerialPort serialPort = null;
        /// <summary>
        /// Chooses which of the three position triples in each line ParseLine reports.
        /// </summary>
        private GCSBladeTypes bladeType;
        private IApplicationLogger logger;
        /// <summary>
        /// Backing delegate for NewLine, invoked from ParseLine on whichever thread calls
        /// ProcessAvailablePositions.
        /// </summary>
        private event System.Action<LineInfo> newLineHandler;
        /// <summary>
        /// Tick of the last failed Open. Zero means no failure is recorded, so the first attempt is
        /// never delayed.
        /// </summary>
        private int lastOpenFailureTick;
        /// <summary>
        /// Makes only the first failure in a streak of failed opens get logged; it is cleared after
        /// a successful open.
        /// </summary>
        private bool openFailureLogged;
        private bool running = false;

        /// <summary>
        /// Indicates that the server is connected to the bubble server
        /// </summary>
        public bool Running
        {
            get
            {
                return this.running;
            }

            private set
            {
                this.running = value;
            }
        }

        /// <summary>
        /// Event fired when new GCS gps data is acquired
        /// </summary>
        public event System.Action<LineInfo> NewLine
        {
            // Synchronized locks on this instance, so concurrent subscribe and unsubscribe calls
            // are serialized.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.newLineHandler += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.newLineHandler -= value;
            }
        }

        /// <summary>
        /// Disposes of all resources used by the server
        /// </summary>
        public void Dispose()
        {
            // Disposing is the same as stopping: the port is closed if open and then disposed.
            this.Stop();
        }

        /// <summary>
        /// Connects to the bubble server in preparation for use. Connection is automatically recovered on failures
        /// </summary>
        /// <returns>Returns true if the server started correctly</returns>
        public bool Start(IApplication application, string comPort, GCSBladeTypes bladeType)
        {
            // The blade type and logger are stored before validation, so a rejected port name is
            // still logged under the "Gcs" logger.
            this.bladeType = bladeType;
            this.logger = application.GetApplicationLogger("Gcs");
            if (string.IsNullOrEmpty(comPort))
            {
                this.logger.Log(LoggingLevels.ERROR, "COM Port was not valid, GCS connection failed to start");
                return false;
            }

            // Only names beginning with "COM" in any case are accepted: "com3" passes,
            // "/dev/ttyS0" is rejected. A rejected name creates no port object.
            if (!comPort.StartsWith("COM", StringComparison.InvariantCultureIgnoreCase))
            {
                this.logger.LogFormatted(LoggingLevels.ERROR, "COM Port ({0}) was not valid, GCS connection failed to start", comPort);
                return false;
            }

            // The port is only configured here, not opened. ProcessAvailablePositions opens it on
            // first use, so Start succeeds even when the device is absent.
            this.serialPort = new System.IO.Ports.SerialPort();
            this.serialPort.BaudRate = 38400;
            this.serialPort.Handshake = System.IO.Ports.Handshake.None;
            this.Running = true;
            // The 50 ms timeout stops a ReadLine waiting on a partial line from blocking the
            // caller for long; the timeout exception ends that read pass.
            this.serialPort.ReadTimeout = 50;
            this.serialPort.Parity = System.IO.Ports.Parity.None;
            this.serialPort.PortName = comPort;
            this.serialPort.StopBits = System.IO.Ports.StopBits.One;
            return true;
        }

        /// <summary>
        /// Closes the Bubble server connection
        /// </summary>
        public void Stop()
        {
            // set to false to end the session
            this.Running = false;
            if (this.serialPort != null)
            {
                // Taking the same lock as ProcessAvailablePositions makes Stop wait for any read
                // pass in progress before closing.
                lock (this.serialPort)
                {
                    if (this.serialPort.IsOpen)
                    {
                        serialPort.Close();
                    }

                    this.serialPort.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads all availble packets and fires the appropriate event for each one
        /// </summary>
        public void ProcessAvailablePositions()
        {
            // Each call after Start either tries to connect or drains the lines already buffered.
            lock (this.serialPort)
            {
                if (!this.serialPort.IsOpen) // not connected
                {
                    int tick = Environment.TickCount;
                    // Example: an Open failure at tick 10000 makes every call before tick 15000
                    // return at once, so retries happen at most every five seconds.
                    if (this.lastOpenFailureTick != 0 && tick < this.lastOpenFailureTick + 5000)
                    {
                        // have to wait for certain amount of time since port is closed without actually connecting to it. Otherwise, 100% cpu since
                        // it happens in the receiver monitor loop.
                        return;
                    }
                    
                    try
                    {
                        this.serialPort.Open();
                    }
                    catch (Exception e)
                    {
                        this.lastOpenFailureTick = System.Environment.TickCount;
                        if (!this.openFailureLogged)
                        {
                            this.openFailureLogged = true;
                            this.logger.LogFormatted(LoggingLevels.ERROR, "Failed to open COM port {0}, Error: {1}", serialPort.PortName, e.Message);
                        }

                        // The exception is swallowed; the first call after the back-off retries
                        // the open.
                        return; // throw them away
                    }

                    // A successful open re-arms failure logging, so the next streak of failures is
                    // reported again.
                    this.openFailureLogged = false;
                    this.logger.LogFormatted(LoggingLevels.TRACE, "Connected to COM port {0}", this.serialPort.PortName);
                }
                
                try
                {
                    // Reads only while bytes are already buffered, so a call returns once the
                    // buffer is drained instead of waiting for more data.
                    while (this.serialPort.BytesToRead > 0)
                    {
                        string line = this.serialPort.ReadLine();
                        this.ParseLine(line);
                    }
                }
                catch (Exception e)
                {
                    // Any exception from reading or parsing ends only this pass, including a read
                    // timeout or the blade type exception from ParseLine. The port stays open and
                    // the next call carries on reading.
                    this.logger.LogFormatted(LoggingLevels.ERROR, "Read loop exited due to Exception: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Splits a line into whitespace-separated tokens. Token 0 is the timestamp; tokens 1-3,
        /// 5-7 and 9-11 are latitude, longitude and height triples; tokens 4, 8 and 12 are skipped.
        /// Returns true once the selected triple is reported, false on a parse error or a line too
        /// short to reach it.
        /// </summary>
        private bool ParseLine(string text)
        {
            this.logger.LogFormatted(LoggingLevels.DEBUG, "GCS Line: {0}", text);
            int column = 0;
            int start = 0;
            double lat, lon, hgt = lon = lat = 0d;
            DateTime time = DateTime.MinValue;
            string trimmedText = text.Trim();
            int lastColumn;
            // Center reports the first triple, Left the second and Right the third. Any other
            // value throws before a token is read.
            switch (this.bladeType)
            {
                case GCSBladeTypes.Left:
                    lastColumn = 7;
                    break;

                case GCSBladeTypes.Center:
                    lastColumn = 3;
                    break;

                case GCSBladeTypes.Right:
                    lastColumn = 11;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("bladeType");
            }

            // The manual scan treats any run of whitespace as one separator, so tabs and repeated
            // spaces produce no empty tokens.
            while (start < trimmedText.Length)
            {
                if (char.IsWhiteSpace(trimmedText[start]))
                {
                    start++;
                    continue;
                }

                int end = start;
                while (end < trimmedText.Length && !char.IsWhiteSpace(trimmedText[end]))
                {
                    end++;
                }

                string element = trimmedText.Substring(start, end - start);

                try
                {
                    switch (column)
                    {
                        case 0:
                            // AssumeUniversal reads the timestamp as UTC; without
                            // AdjustToUniversal, .NET returns the parsed value converted to local
                            // time.
                            time = DateTime.ParseExact(element, "yyyy/MM/dd_HH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
                            break;

                        case 1:
                        case 5:
                        case 9:
                            // Each triple overwrites lat, lon and hgt. For Right, tokens 1-3 and
                            // 5-7 are parsed but replaced by tokens 9-11 before reporting.
                            lat = double.Parse(element, CultureInfo.InvariantCulture);
                            break;

                        case 2:
                        case 6:
                        case 10:
                            lon = double.Parse(element, CultureInfo.InvariantCulture);
                            break;

                        case 3:
                        case 7:
                        case 11:
                            hgt = double.Parse(element, CultureInfo.InvariantCulture);
                            // Reaching the selected height column completes the position. For
                            // Center the event fires after token 3, and later tokens are never
                            // parsed. A line with fewer tokens falls out of the loop and returns
                            // false with no event.
                            if (column == lastColumn)
                            {
                                LineInfo line = new LineInfo();
                                line.Time = time;
                                // NLLocation takes longitude first, then latitude, then height.
                                line.Location = new NLLocation(lon, lat, hgt);

                                // The event is raised synchronously while
                                // ProcessAvailablePositions still holds the serial port lock.
                                if (this.newLineHandler != null)
                                {
                                    this.newLineHandler(line);
                                }

                                return true;
                            }

                            break;

                        case 4:
                        case 8:
                        case 12:
                            break;

                        default:
                            return true;
                    }
                }
                catch (Exception e)
                {
                    // A malformed token abandons the whole line, and values parsed earlier in it
                    // are discarded.
                    this.logger.LogFormatted(LoggingLevels.ERROR, "{0} Exception parsing line from GCS: {1}", element, e.Message);
                    return false;
                }

                column++;
                // The next scan starts at the whitespace that ended this token.
                start = end;
            }

            return false;
        }

        /// <summary>
        /// A struct that encapsulates a line that was received from the GCS server
        /// </summary>
        public struct LineInfo
        {
            /// <summary>
            /// Timestamp taken from the line's first token.
            /// </summary>
            public DateTime Time;
            public NLLocation Location;
        }
    }

    /// <summary>
    /// UI panel and task to save power down location of the GPS receiver
    /// </summary>
    public class SavePowerDownLocationTask : Brimeto.TELMELIX.Framework.Workflow.WorkflowPanelTask
    {
        public override NLSmartString TaskName
        {
            get
            {
                return Brimeto.TELMELIX.Resources.SCS900Strings.Task_ConnectToReceiver;
            }
        }

        public SavePowerDownLocationTask(Brimeto.TELMELIX.Framework.Workflow.IWorkflowArgs args) : base(args)
        {
        }

        protected override bool OnCreatePanel(Brimeto.TELMELIX.UI.IGCExpandablePanel panel, Brimeto.TELMELIX.UI.IGCUIFactory UIFactory)
        {
            return true;
        }

        protected override bool OnValidateData(out NLSmartString errorMsg)
        {
            errorMsg = null;
            return true;
        }

        /// <summary>
        /// Copies the last raw position into the workflow's last-seeding parameters only if one
        /// exists, is GPS data and is flagged valid. Otherwise the parameters keep their previous
        /// values. It returns true in every case, so this step never holds up the workflow.
        /// </summary>
        protected override bool OnAction()
        {
            Brimeto.TELMELIX.Framework.Position.IDeviceData device;
            if (GPSInterface.TheReceivers.GetLastRawPosition(out device))
            {
                if (device != null)
                {
                    if (device.GetDataType() == Brimeto.TELMELIX.Framework.Position.DeviceDataType.DDT_GPSDATA)
                    {
                        Brimeto.TELMELIX.Framework.Position.GpsDeviceData gpsData = (Brimeto.TELMELIX.Framework.Position.GpsDeviceData)device;
                        if (gpsData.GPSData.m_bValidData)
                        {
                            this.SetDoubleParamValue(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.LastSeedingLatitude, gpsData.GPSData.m_dLat);
                            this.SetDoubleParamValue(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.LastSeedingLongitude, gpsData.GPSData.m_dLng);
                            this.SetDoubleParamValue(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.LastSeedingSigmaEast, gpsData.GPSData.m_fSigmaE);
                            this.SetDoubleParamValue(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.LastSeedingSigmaNorth, gpsData.GPSData.m_fSigmaN);
                            this.SetDoubleParamValue(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.LastSeedingSigmaUp, gpsData.GPSData.m_fSigmaU);
                            this.SetDoubleParamValue(Brimeto.TELMELIX.Framework.WorkflowArgs.ConnectGPSArgs.LastSeedingHeight, gpsData.GPSData.m_dHt);
                        }
                    }
                }
            }

            return true;
        }
    }

    /// <summary>
    /// GPS Workflow for power down the GPS receiver
    /// </summary>
    public class SavePowerDownLocationWorkflow : GPSBasePanelWorkflow
    {
        public override NLSmartString WorkflowName
        {
            get
            {
                return Brimeto.TELMELIX.Resources.SCS900Strings.Task_StaticModeSettings;
            }
        }

        /// <summary>
        /// The single task is both the initial and the final task, so the workflow runs only that
        /// step.
        /// </summary>
        public SavePowerDownLocationWorkflow(Brimeto.TELMELIX.Framework.Workflow.IWorkflowArgs args) : base(args)
        {
            SavePowerDownLocationTask powerDownLocationTask = new SavePowerDownLocationTask(this.Args);
            this.AddInitialTask(powerDownLocationTask);
            this.SetFinalTask(powerDownLocationTask);
        }

        protected override bool OnWorkflowCancel()
        {
            return base.OnWorkflowCancel();
        }

        /// <summary>
        /// Accept succeeds with no further checks.
        /// </summary>
        protected override bool OnWorkflowAccept()
        {
            return true;
        }
    }
}
