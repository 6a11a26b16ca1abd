/*
 * Shows the live state of the GPS correction data stream on a workflow panel: its status, stream
 * name, bytes received, base name and reception latency, with Pause/Resume and Disconnect/Connect
 * buttons. OnCreatePanel builds the controls, subscribes to receiver status events and queues a
 * thread-pool worker that polls the receivers for base info every five seconds. Each status event
 * runs GPSManager_NewStatusData, which recomputes the texts and captions and calls
 * RefreshPanelDisplay only when a change sets its redraw flag. The worker and the UI code share
 * m_sStatusBaseName under a lock on m_ThreadDoneEvent. OnDestroyPanel unsubscribes, signals the
 * worker to stop and blocks until it has finished.
 */
using System;
using System.Threading;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;

namespace Brimeto.TELMELIX.Driver.GPS
{
    /// <summary>
    /// This class implements the GPS Stream Status task handler.
    /// </summary>
    public class GpsSreamStatusTask : WorkflowPanelTask
    {
        /// <summary>
        /// The name of this task.
        /// </summary>
        /// <remarks>The displayed name of this task in the user interface.</remarks>
        public override NLSmartString TaskName
        {
            get { return SCS900Strings.Task_RadioInfo; }
        }

        /// <summary>
        /// Controls come in label/value pairs; the label captions are fixed at creation and only
        /// the value controls and button captions change afterwards, from GPSManager_NewStatusData
        /// and the button handlers.
        /// </summary>
        protected IGCStaticTextControl m_StreamStatusLabel;
        protected IGCStaticTextControl m_StreamStatus;
        protected IGCStaticTextControl m_StreamNameLabel;
        protected IGCStaticTextControl m_StreamName;
        protected IGCStaticTextControl m_StreamBytesLabel;
        protected IGCStaticTextControl m_StreamBytes;
        protected IGCStaticTextControl m_BaseInfoLine;
        protected IGCStaticTextControl m_BaseNameLabel;
        protected IGCStaticTextControl m_BaseName;
        protected IGCStaticTextControl m_BaseReceptionLabel;
        protected IGCStaticTextControl m_BaseReception;
        protected IGCButtonGroupControl m_ButtonGroup;
        /// <summary>
        /// Most recent status data from the receivers' event; it may be null, which the handler
        /// treats the same as invalid data.
        /// </summary>
        protected gpsRtkStatusData m_lastGpsStatus;

        /// <summary>
        /// Freshly computed display values; m_sStatusBaseName is written by the worker thread and
        /// must only be read or written while holding the lock on m_ThreadDoneEvent, which
        /// GetBaseName does.
        /// </summary>
        protected NLSmartString m_sStatusStreamStatus;
        protected NLSmartString m_sStreamName;
        protected NLSmartString m_sStatusStreamBytes;
        protected NLSmartString m_sStatusBaseName;

        /// <summary>
        /// Values last pushed into the controls; comparing them with the fresh values lets the
        /// handler touch a control only on change and decide whether a full redraw is needed.
        /// </summary>
        protected NLSmartString m_sLastStreamStatus;
        protected NLSmartString m_sLastStreamBytes;
        protected NLSmartString m_sLastBaseName;
        protected NLSmartString m_sReception;
        /// <summary>
        /// Current captions of button 0 (pause/resume) and button 1 (disconnect/connect), kept so
        /// ChangeButtonText is only called when a caption really changes.
        /// </summary>
        protected NLSmartString m_strButtonGroupPauseText;
        protected NLSmartString m_strButtonGroupDisconnectText;
        
        /// <summary>
        /// The worker sets m_ThreadDoneEvent as it exits, and the same object is the lock for
        /// m_sStatusBaseName; m_ThreadStopEvent asks the worker to exit.
        /// </summary>
        protected NLManualResetEvent m_ThreadDoneEvent = new NLManualResetEvent(false);
        protected NLManualResetEvent m_ThreadStopEvent = new NLManualResetEvent(false);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="args">Workflow arguments.</param>
        public GpsSreamStatusTask(IWorkflowArgs args) :
            base(args)
        {
            // OnValidateData and OnAction always return true, so this button has nothing to check
            // or save.
            this.SetActionButtonText(SCS900Strings.Btn_Close);
        }

        /// <summary>
        /// Returns a snapshot taken under the shared lock, so the caller never reads the reference
        /// while the worker is assigning it.
        /// </summary>
        protected NLSmartString GetBaseName()
        {
            NLSmartString sCopy;

            lock (m_ThreadDoneEvent)
            {
                sCopy = m_sStatusBaseName;
            }

            return sCopy;
        }

        /// <summary>
        /// WaitOne(5000) returns false on timeout, so the loop polls every five seconds until the
        /// stop event is set; the first poll comes only after the first wait, so the base name
        /// shows the wait text for at least five seconds. A failed GetBaseInfo keeps the previous
        /// name. The argument is the unused work item state.
        /// </summary>
        protected void ProcessGpsStatusThread(object ignored)
        {
            while (m_ThreadStopEvent.WaitOne(5000) == false)
            {
                string sBaseInfo = "";
                if (GPSInterface.TheReceivers.GetBaseInfo(ref sBaseInfo))
                {
                    lock (m_ThreadDoneEvent)
                    {
                        m_sStatusBaseName = NLSmartString.FromFixedText(sBaseInfo);
                    }
                }
            }

            // Set only after the loop exits, so OnDestroyPanel's wait returns only once the worker
            // will no longer write the base name.
            m_ThreadDoneEvent.Set();
        }

        protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
        {
            /////////////////////////////////////////////////////////////////////
            // Create the stream status label control
            m_StreamStatusLabel = UIFactory.CreateStaticTextControl();
            m_StreamStatusLabel.StaticText = SCS900Strings.ValueLabelFormat(SCS900Strings.Lbl_Status);
            m_StreamStatusLabel.HasBorder = false;
            m_StreamStatusLabel.AutoWidth = 50;
            panel.AddControl(m_StreamStatusLabel);

            /////////////////////////////////////////////////////////////////////
            // Create the stream status control
            m_sStatusStreamStatus = SCS900Strings.Wait_PleaseWait;
            m_StreamStatus = UIFactory.CreateStaticTextControl();
            m_StreamStatus.StaticText = m_sStatusStreamStatus;
            // The last-shown copy starts equal to the wait text, so the first update that yields a
            // real status changes it and forces a redraw; the bytes and base name values below
            // start the same way.
            m_sLastStreamStatus = m_sStatusStreamStatus;
            m_StreamStatus.HasBorder = false;
            m_StreamStatus.IsMultiLine = true;
            m_StreamStatus.AutoWidth = 50;
            panel.AddControl(m_StreamStatus);

            /////////////////////////////////////////////////////////////////////
            // Create the stream name label control
            m_StreamNameLabel = UIFactory.CreateStaticTextControl();
            m_StreamNameLabel.StaticText = SCS900Strings.ValueLabelFormat(SCS900Strings.Lbl_Stream);
            m_StreamNameLabel.HasBorder = false;
            m_StreamNameLabel.AutoWidth = 50;
            panel.AddControl(m_StreamNameLabel);

            /////////////////////////////////////////////////////////////////////
            // Create the stream name control
            string sName = string.Empty;
            bool vrsState = true;
            bool bSupportsVRS = false;
            // The stream name is read once here and is not refreshed by status updates; a null or
            // empty name shows N/A, and a VRS-capable stream wraps the name in the fee format.
            GPSInterface.TheReceivers.GetCorrectionStreamSettings(ref sName, ref vrsState, ref bSupportsVRS);
            m_sStreamName = (string.IsNullOrEmpty(sName) ? SCS900Strings.Value_N_A : NLSmartString.FromFixedText(sName));

            if (bSupportsVRS)
                m_sStreamName = SCS900Strings.Value_VrsStreamNameWithFeeFormat(m_sStreamName);

            m_StreamName = UIFactory.CreateStaticTextControl();
            m_StreamName.StaticText = m_sStreamName;
            m_StreamName.HasBorder = false;
            m_StreamName.AutoWidth = 50;
            panel.AddControl(m_StreamName);

            /////////////////////////////////////////////////////////////////////
            // Create the stream bytes label control
            m_StreamBytesLabel = UIFactory.CreateStaticTextControl();
            m_StreamBytesLabel.StaticText = SCS900Strings.ValueLabelFormat(SCS900Strings.Lbl_BytesReceived);
            m_StreamBytesLabel.HasBorder = false;
            m_StreamBytesLabel.AutoWidth = 50;
            m_StreamBytesLabel.IsMultiLine = true;
            panel.AddControl(m_StreamBytesLabel);

            /////////////////////////////////////////////////////////////////////
            // Create the stream bytes control
            m_sStatusStreamBytes = SCS900Strings.Wait_PleaseWait;
            m_StreamBytes = UIFactory.CreateStaticTextControl();
            m_StreamBytes.StaticText = m_sStatusStreamBytes;
            m_sLastStreamBytes = m_sStatusStreamBytes;
            m_StreamBytes.HasBorder = false;
            m_StreamBytes.AutoWidth = 50;
            panel.AddControl(m_StreamBytes);

            /////////////////////////////////////////////////////////////////////
            // Create the base info line
            m_BaseInfoLine = UIFactory.CreateStaticTextControl();
            m_BaseInfoLine.StaticText = SCS900Strings.Info_BaseInfo;
            m_BaseInfoLine.HasBorder = false;
            m_BaseInfoLine.AutoWidth = 100;
            panel.AddControl(m_BaseInfoLine);

            /////////////////////////////////////////////////////////////////////
            // Create the base name label control
            m_BaseNameLabel = UIFactory.CreateStaticTextControl();
            m_BaseNameLabel.StaticText = SCS900Strings.ValueLabelFormat(SCS900Strings.Lbl_VrsName);
            m_BaseNameLabel.HasBorder = false;
            m_BaseNameLabel.AutoWidth = 50;
            panel.AddControl(m_BaseNameLabel);

            /////////////////////////////////////////////////////////////////////
            // Create the base name control
            m_sStatusBaseName = SCS900Strings.Wait_PleaseWait;
            m_BaseName = UIFactory.CreateStaticTextControl();
            m_BaseName.StaticText = m_sStatusBaseName;
            m_sLastBaseName = m_sStatusBaseName;
            m_BaseName.HasBorder = false;
            m_BaseName.AutoWidth = 50;
            panel.AddControl(m_BaseName);

            /////////////////////////////////////////////////////////////////////
            // Create the base reception label control
            m_BaseReceptionLabel = UIFactory.CreateStaticTextControl();
            m_BaseReceptionLabel.StaticText = SCS900Strings.ValueLabelFormat(SCS900Strings.Lbl_Reception);
            m_BaseReceptionLabel.HasBorder = false;
            m_BaseReceptionLabel.AutoWidth = 50;
            panel.AddControl(m_BaseReceptionLabel);

            /////////////////////////////////////////////////////////////////////
            // Create the base reception control
            m_BaseReception = UIFactory.CreateStaticTextControl();
            m_BaseReception.StaticText = SCS900Strings.Value_N_A;
            // Reception starts as N/A, the same text the handler produces for null or invalid
            // data, so nothing changes until valid data arrives.
            m_sReception = SCS900Strings.Value_N_A;
            m_BaseReception.HasBorder = false;
            m_BaseReception.AutoWidth = 50;
            panel.AddControl(m_BaseReception);

            /////////////////////////////////////////////////////////////////////
            // Create the button group control
            m_ButtonGroup = UIFactory.CreateButtonGroupControl();
            m_ButtonGroup.AutoWidth = 100;
            m_strButtonGroupPauseText = SCS900Strings.Btn_Pause;
            // The pause button is added first and the disconnect button second; ChangeButtonText
            // calls elsewhere rely on these indexes 0 and 1.
            m_ButtonGroup.AddButton(m_strButtonGroupPauseText, new EventHandler(OnPauseButtonClick));
            m_strButtonGroupDisconnectText = SCS900Strings.Btn_Disconnect;
            m_ButtonGroup.AddButton(m_strButtonGroupDisconnectText, new EventHandler(OnDisconnectButtonClick));
            panel.AddControl(m_ButtonGroup);

            // Status events drive every later update of the panel; the same handler is removed in
            // OnDestroyPanel, which works because delegates with the same target and method
            // compare equal.
            GPSInterface.TheReceivers.NewStatusData += new GPSInterface.NewStatusDataDelegate(GPSManager_NewStatusData);
            // Start up the getting base name thread.
            m_ThreadDoneEvent.Reset();
            // Both events are reset before the worker is queued, so a state left set by an earlier
            // panel lifetime cannot make the worker exit at once or let OnDestroyPanel skip its
            // wait.
            m_ThreadStopEvent.Reset();
            ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessGpsStatusThread));

            return true;
        }

        /// <summary>
        /// Toggles the stream between paused and running. Nothing happens if the status cannot be
        /// read or the stream is not connected; a failed pause shows an error, while a failed
        /// resume leaves through the break with no message and no refresh.
        /// </summary>
        protected void ClickPauseButton()
        {
            bool bConnected = false;
            bool bPaused = false;
            uint bytesRec = 0;

            do
            {
                if (GPSInterface.TheReceivers.GetCorrectionStreamStatus(ref bConnected, ref bPaused, ref bytesRec) == false)
                    return;
                if (bConnected == false)
                    return;
                // Example: connected and paused, so ResumeStream is called and on success button 0
                // goes back to Pause; when running, PauseStream is called and the caption becomes
                // Resume.
                if (bPaused == true)
                {
                    // have we paused it?
                    if (GPSInterface.TheReceivers.ResumeStream() == false)
                        break;
                    m_strButtonGroupPauseText = SCS900Strings.Btn_Pause;
                    m_ButtonGroup.ChangeButtonText(0, m_strButtonGroupPauseText);
                }
                else
                {
                    if (GPSInterface.TheReceivers.PauseStream() == false)
                    {
                        ShowErrorMessage(SCS900Strings.Err_Gps_UnablePauseDataStream);
                        return;
                    }
                    m_strButtonGroupPauseText = SCS900Strings.Btn_Resume;
                    m_ButtonGroup.ChangeButtonText(0, m_strButtonGroupPauseText);
                }
                RefreshPanelDisplay();
            } while (false);
        }

        protected void ClickDisconnectButton()
        {
            // When connected, a successful disconnect turns button 1 into Connect; a failed
            // disconnect breaks out and changes nothing.
            if (GPSInterface.TheReceivers.IsCorrectionStreamConnected() == true)
            {
                do
                {
                    if (GPSInterface.TheReceivers.DisconnectVRSCorrectionStream() == false)
                        break;
                    m_strButtonGroupDisconnectText = SCS900Strings.Btn_Connect;
                    m_ButtonGroup.ChangeButtonText(1, m_strButtonGroupDisconnectText);
                    RefreshPanelDisplay();
                }
                while (false);
            }
            else
            {
                // When not connected, the connect command runs to completion; if it is cancelled
                // or fails, the caption and display are left as they were.
                StreamStatusConnectCommand cmd = new StreamStatusConnectCommand(this);
                do
                {
                    RunCommandUntilFinish(cmd);
                    if (cmd.IsCancelled == true)
                        break;
                    if (cmd.IsSuccess == false)
                        break;
                    m_strButtonGroupDisconnectText = SCS900Strings.Btn_Disconnect;
                    m_ButtonGroup.ChangeButtonText(1, m_strButtonGroupDisconnectText);
                    RefreshPanelDisplay();
                }
                while (false);
            }
        }

        protected override void OnDestroyPanel()
        {
            base.OnDestroyPanel();

            // Unsubscribing stops further status callbacks; the stop event then wakes the worker
            // from its five-second wait, and the WaitOne below blocks until the worker has set the
            // done event.
            GPSInterface.TheReceivers.NewStatusData -= new GPSInterface.NewStatusDataDelegate(GPSManager_NewStatusData);

            // Signal the get base name thread to stop.
            m_ThreadStopEvent.Set();
            // Wait for the get base name thread to stop.
            m_ThreadDoneEvent.WaitOne();
        }

        /// <summary>
        /// Nothing on this panel is editable, so validation always succeeds with no error message.
        /// </summary>
        protected override bool OnValidateData(out NLSmartString errorMsg)
        {
            errorMsg = null;

            return true;
        }

        protected override bool OnAction()
        {
            return true;
        }

        /// <summary>
        /// Recomputes every live value on each status event: reception first, then stream status,
        /// bytes and button captions, then the base name. Each control is updated only when its
        /// text changes, and RefreshPanelDisplay runs at most once, at the end.
        /// </summary>
        public void GPSManager_NewStatusData(object sender, StatusUpdateEventArg NewStatusDataArgs)
        {
            bool bRedrawStatus = false;

            m_lastGpsStatus = NewStatusDataArgs.Data;

            NLSmartString sGpsReceptionCopy = SCS900Strings.Value_N_A;

            // Null or invalid data keeps N/A. No reception is shown when latency cannot be read or
            // is 9.99 or more; otherwise latency is rounded with Math.Round's default to-even
            // rule, and values between 0 and 1 are raised to 1 so a live signal never shows 0.
            // Example: 0.4 becomes 1, 2.5 becomes 2 and 3.6 becomes 4.
            do
            {
                if (m_lastGpsStatus == null)
                    break;
                if (m_lastGpsStatus.m_bValidData == false)
                    break;

                double latency;
                if ((GPSInterface.TheReceivers.GetGpsSignalLatency(out latency) == false) || (latency >= 9.99))
                    sGpsReceptionCopy = SCS900Strings.Value_NoReception;
                else
                {
                    if ((0.0 < latency) && (latency < 1.0))
                        latency = 1.0;
                    sGpsReceptionCopy = SCS900Strings.Value_RadioLatencyFormat(NLSmartString.From((int)Math.Round(latency)));
                }
            } while (false);

            // A change of the same text length updates the control without setting the redraw
            // flag; only a change in length does.
            if (m_sReception != sGpsReceptionCopy)
            {
                if (m_sReception.ToString().Length != sGpsReceptionCopy.ToString().Length)
                    bRedrawStatus = true;
                m_sReception = sGpsReceptionCopy;
                m_BaseReception.StaticText = m_sReception;
            }

            // Starting from the current captions means a failed status read leaves the captions,
            // bytes and stream status as they were.
            NLSmartString sNextPause = m_strButtonGroupPauseText;
            NLSmartString sNextDisconnect = m_strButtonGroupDisconnectText;
            uint bytesRec = 0;
            bool bConnected = false;
            bool bPaused = false;
            do
            {
                if (GPSInterface.TheReceivers.GetCorrectionStreamStatus(ref bConnected, ref bPaused, ref bytesRec) == false)
                    break;
                m_sStatusStreamBytes = SCS900Strings.Value_SmallDataCountFormat(NLSmartString.From(bytesRec));
                if (bConnected == true)
                {
                    if (bPaused == true)
                    {
                        m_sStatusStreamStatus = SCS900Strings.Value_VrsConnectionPaused;
                        sNextPause = SCS900Strings.Btn_Resume;
                    }
                    else
                    {
                        m_sStatusStreamStatus = SCS900Strings.Value_VrsConnectionOpen;
                        sNextPause = SCS900Strings.Btn_Pause;
                    }
                    sNextDisconnect = SCS900Strings.Btn_Disconnect;
                    // Since we are connected try to get the base name
                    GetBaseName();
                }
                else
                {
                    // When not connected, button 1 offers Connect and button 0 returns to Pause.
                    m_sStatusStreamStatus = SCS900Strings.Value_VrsConnectionClosed;
                    sNextDisconnect = SCS900Strings.Btn_Connect;
                    sNextPause = SCS900Strings.Btn_Pause;
                }
            } while (false);

            // Any caption change always sets the redraw flag.
            if (sNextPause != m_strButtonGroupPauseText)
            {
                m_ButtonGroup.ChangeButtonText(0, sNextPause);
                m_strButtonGroupPauseText = sNextPause;
                bRedrawStatus = true;
            }
            if (sNextDisconnect != m_strButtonGroupDisconnectText)
            {
                m_ButtonGroup.ChangeButtonText(1, sNextDisconnect);
                m_strButtonGroupDisconnectText = sNextDisconnect;
                bRedrawStatus = true;
            }

            // Only a change in text length, such as the count gaining a digit, sets the redraw
            // flag here.
            if (m_sLastStreamBytes != m_sStatusStreamBytes)
            {
                if (m_sLastStreamBytes.ToString().Length != m_sStatusStreamBytes.ToString().Length)
                    bRedrawStatus = true;
                m_sLastStreamBytes = m_sStatusStreamBytes;
                m_StreamBytes.StaticText = m_sLastStreamBytes;
            }

            // A status text change always sets the redraw flag, whatever the lengths.
            if (m_sLastStreamStatus != m_sStatusStreamStatus)
            {
                if (m_sLastStreamStatus.ToString().Length != m_sStatusStreamStatus.ToString().Length)
                    bRedrawStatus = true;
                m_sLastStreamStatus = m_sStatusStreamStatus;
                m_StreamStatus.StaticText = m_sLastStreamStatus;
                bRedrawStatus = true;
            }

            // Compares against a locked snapshot of the worker's latest base name; any change
            // updates the control and sets the redraw flag.
            if (m_sLastBaseName != GetBaseName())
            {
                m_sLastBaseName = GetBaseName();
                m_BaseName.StaticText = m_sLastBaseName;
                bRedrawStatus = true;
            }

            // Skipping the refresh when nothing affecting layout or captions changed avoids a full
            // panel redraw on every status event.
            if (bRedrawStatus == false)
                return;

            RefreshPanelDisplay();
        }

        /// <summary>
        /// Button click handlers only forward to the methods above, which do the work.
        /// </summary>
        private void OnPauseButtonClick(object sender, EventArgs e)
        {
            ClickPauseButton();
        }

        private void OnDisconnectButtonClick(object sender, EventArgs e)
        {
            ClickDisconnectButton();
        }
    }
}
