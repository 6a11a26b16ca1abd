/*
 * Shows a panel with the GPS radio's model and channel, the base station's name, and the reception
 * latency, and lets the user open the radio channel workflow. A thread-pool worker polls the
 * receivers for radio and base info about once a second and stores the results in shared fields
 * under a lock on m_ThreadDoneEvent. The receivers' NewStatusData event computes reception from
 * the signal latency, copies any changed worker values into the text controls, and refreshes the
 * panel. StartStatusUpdate and StopStatusUpdate must be called in pairs, and StopStatusUpdate
 * blocks until the worker has exited. A one-task workflow hosts the panel.
 */
using System;
using System.Threading;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Settings;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;

using GpsCore = Brimeto.TELMELIX.Driver.GPS.GPSInterface;

namespace Brimeto.TELMELIX.Driver.GPS
{
    /// <summary>
    /// Panel task whose value controls are fed by the polling worker and by the status event
    /// handler.
    /// </summary>
    public class GpsRadioStatusTask : WorkflowPanelTask
    {
        protected IGCStaticTextControl m_RadioModelLabel;
        protected IGCStaticTextControl m_RadioModel;
        protected IGCStaticTextControl m_RadioChannelLabel;
        protected IGCStaticTextControl m_RadioChannel;
        protected IGCStaticTextControl m_BaseInfoLine;
        protected IGCStaticTextControl m_BaseNameLabel;
        protected IGCStaticTextControl m_BaseName;
        protected IGCStaticTextControl m_BaseReceptionLabel;
        protected IGCStaticTextControl m_BaseReception;
        protected IGCButtonGroupControl m_ChangeChannelButtonGroup;

        /// <summary>
        /// Latest status object from NewStatusData; it is replaced on every event, including with
        /// null.
        /// </summary>
        protected gpsRtkStatusData m_lastGpsStatus = null;

        /// <summary>
        /// Set by the worker when it leaves its loop. It is also the lock object that guards the
        /// three m_sStatus fields shared with the worker.
        /// </summary>
        protected NLManualResetEvent m_ThreadDoneEvent = new NLManualResetEvent(false);
        /// <summary>
        /// Set to ask the worker to stop, and checked between its receiver queries.
        /// </summary>
        protected NLManualResetEvent m_ThreadStopEvent = new NLManualResetEvent(false);

        /// <summary>
        /// Written by the worker and by the UI code, and read only through the locked getters
        /// below.
        /// </summary>
        protected NLSmartString m_sStatusModel;
        protected NLSmartString m_sStatusChannel;
        protected NLSmartString m_sStatusBaseName;

        /// <summary>
        /// Copies of what each value control currently shows. They are compared with the worker's
        /// values so a control is only rewritten when its text changes.
        /// </summary>
        protected NLSmartString m_sLastModel;
        protected NLSmartString m_sLastChannel;
        protected NLSmartString m_sLastBaseName;
        protected NLSmartString m_sReception;

        public override NLSmartString TaskName
        {
            get { return SCS900Strings.Task_RadioInfo; }
        }

        public GpsRadioStatusTask(IWorkflowArgs args)
            : base(args)
        {
            SetActionButtonText(SCS900Strings.Btn_Close);
        }

        /// <summary>
        /// Reads the worker's model string under the shared lock. GetChannel and GetBaseName follow
        /// the same pattern.
        /// </summary>
        protected NLSmartString GetModel()
        {
            lock (m_ThreadDoneEvent)
            {
                return m_sStatusModel;
            }           
        }

        protected NLSmartString GetChannel()
        {
            lock (m_ThreadDoneEvent)
            {
                return m_sStatusChannel;
            }
        }

        protected NLSmartString GetBaseName()
        {
            lock (m_ThreadDoneEvent)
            {
                return m_sStatusBaseName;
            }
        }

        /// <summary>
        /// Worker loop: wait up to 1000 ms, query radio info, then base info, and check for a stop
        /// between each step. A query that returns false leaves the previous string in place, so
        /// "please wait" stays until the first successful read.
        /// </summary>
        protected void ProcessGpsStatusThread(object ignored)
        {
            while (true)
            {
                // A true result means the stop event was signalled during the wait. This ends the
                // loop without starting a new query.
                if (m_ThreadStopEvent.WaitOne(1000))
                    break;

                string sModel = "";
                string sChannel = "";

                if (GpsCore.TheReceivers.GetRadioInfo(ref sModel, ref sChannel))
                    lock (m_ThreadDoneEvent)
                    {
                        m_sStatusModel = NLSmartString.FromFixedText(sModel);
                        m_sStatusChannel = NLSmartString.FromFixedText(sChannel);
                    }

                // A zero-timeout check, so a stop request does not have to wait for the base info
                // query as well.
                if (m_ThreadStopEvent.WaitOne(0))
                    break;

                string sBaseName = "";

                if (GpsCore.TheReceivers.GetBaseInfo(ref sBaseName))
                    lock (m_ThreadDoneEvent)
                    {
                        m_sStatusBaseName = NLSmartString.FromFixedText(sBaseName);
                    }

                if (m_ThreadStopEvent.WaitOne(0))
                    break;
            }

            // Always reached after the loop breaks. StopStatusUpdate blocks until this is set.
            m_ThreadDoneEvent.Set();
        }

        /// <summary>
        /// Creates the label and value controls in pairs with widths of 40 and 60, and full-width
        /// rows with 100. It starts the updates only after every control exists, because the event
        /// handler writes to them.
        /// </summary>
        protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
        {
            // Seeding the shared and last-shown strings with the same value means the handler sees
            // no change until the worker reads something new.
            m_sStatusModel = SCS900Strings.Wait_PleaseWait;
            m_sStatusChannel = SCS900Strings.Wait_PleaseWait;
            m_sStatusBaseName = SCS900Strings.Wait_PleaseWait;

            m_RadioModelLabel = UIFactory.CreateStaticTextControl();
            m_RadioModelLabel.StaticTextLabel = SCS900Strings.Lbl_Model;
            m_RadioModelLabel.HasBorder = false;
            m_RadioModelLabel.AutoWidth = 40;
            panel.AddControl(m_RadioModelLabel);

            m_RadioModel = UIFactory.CreateStaticTextControl();
            m_RadioModel.StaticText = m_sStatusModel;
            m_sLastModel = m_sStatusModel;
            m_RadioModel.HasBorder = false;
            m_RadioModel.AutoWidth = 60;
            panel.AddControl(m_RadioModel);

            m_RadioChannelLabel = UIFactory.CreateStaticTextControl();
            m_RadioChannelLabel.StaticTextLabel = SCS900Strings.Lbl_RadioChannel;
            m_RadioChannelLabel.HasBorder = false;
            m_RadioChannelLabel.AutoWidth = 40;
            panel.AddControl(m_RadioChannelLabel);

            m_RadioChannel = UIFactory.CreateStaticTextControl();
            m_RadioChannel.StaticText = m_sStatusChannel;
            m_sLastChannel = m_sStatusChannel;
            m_RadioChannel.HasBorder = false;
            m_RadioChannel.AutoWidth = 60;
            panel.AddControl(m_RadioChannel);

            m_BaseInfoLine = UIFactory.CreateStaticTextControl();
            m_BaseInfoLine.StaticText = SCS900Strings.Info_BaseInfo;
            m_BaseInfoLine.HasBorder = false;
            m_BaseInfoLine.AutoWidth = 100;
            panel.AddControl(m_BaseInfoLine);

            m_BaseNameLabel = UIFactory.CreateStaticTextControl();
            m_BaseNameLabel.StaticText = SCS900Strings.ValueLabelFormat(SCS900Strings.Lbl_BaseName);
            m_BaseNameLabel.HasBorder = false;
            m_BaseNameLabel.AutoWidth = 40;
            panel.AddControl(m_BaseNameLabel);

            m_BaseName = UIFactory.CreateStaticTextControl();
            m_BaseName.StaticText = m_sStatusBaseName;
            m_sLastBaseName = m_sStatusBaseName;
            m_BaseName.HasBorder = false;
            m_BaseName.AutoWidth = 60;
            panel.AddControl(m_BaseName);

            m_BaseReceptionLabel = UIFactory.CreateStaticTextControl();
            m_BaseReceptionLabel.StaticText = SCS900Strings.ValueLabelFormat(SCS900Strings.Lbl_Reception);
            m_BaseReceptionLabel.HasBorder = false;
            m_BaseReceptionLabel.AutoWidth = 40;
            panel.AddControl(m_BaseReceptionLabel);

            m_BaseReception = UIFactory.CreateStaticTextControl();
            // Reception starts as N/A. The handler only updates this control when its computed
            // text differs.
            m_BaseReception.StaticText = SCS900Strings.Value_N_A;
            m_sReception = SCS900Strings.Value_N_A;
            m_BaseReception.HasBorder = false;
            m_BaseReception.AutoWidth = 60;
            panel.AddControl(m_BaseReception);

            m_ChangeChannelButtonGroup = UIFactory.CreateButtonGroupControl();
            m_ChangeChannelButtonGroup.AutoWidth = 100;

            bool isIpRadio = false;

            // IsUsing900MhzRadio fills isIpRadio through ref, and the && only reads it after that
            // call has run. The button is enabled only for the setups listed in this condition.
            if ((CorrectionTypeChecks.IsUsing900MhzRadio(ref isIpRadio) && !isIpRadio)
                || CorrectionTypeChecks.IsPacCrestCorrection()
                || CorrectionTypeChecks.IsNotPacCrestRadio())
                m_ChangeChannelButtonGroup.Enabled = true;
            else
                m_ChangeChannelButtonGroup.Enabled = false;

            // The button is added even when it is disabled. The click handler checks the same
            // condition again before it acts.
            m_ChangeChannelButtonGroup.AddButton(SCS900Strings.Btn_ChangeChannel, new EventHandler(
                                                                                            delegate(object sender, EventArgs e)
                                                                                            {
                                                                                                ClickChangeChannelButton();
                                                                                            }));

            panel.AddControl(m_ChangeChannelButtonGroup);

            StartStatusUpdate();

            return true;
        }

        /// <summary>
        /// Subscribes to status events, clears both events left over from an earlier stop, and
        /// queues a new worker. Without the reset, a still-set stop event would end the new worker
        /// on its first wait.
        /// </summary>
        protected void StartStatusUpdate()
        {
            Brimeto.TELMELIX.Driver.GPS.GPSInterface.TheReceivers.NewStatusData += GPSManager_NewStatusData;
            m_ThreadDoneEvent.Reset();
            m_ThreadStopEvent.Reset();

            ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessGpsStatusThread));
        }

        /// <summary>
        /// Signals stop, then waits with no timeout for the worker to finish. This can take up to
        /// about a second plus one receiver query. Unsubscribing happens only after the worker is
        /// done.
        /// </summary>
        protected void StopStatusUpdate()
        {
            m_ThreadStopEvent.Set();

            m_ThreadDoneEvent.WaitOne();

            Brimeto.TELMELIX.Driver.GPS.GPSInterface.TheReceivers.NewStatusData -= GPSManager_NewStatusData;
        }

        /// <summary>
        /// Uses the same radio setup test as the button's enabled state.
        /// </summary>
        protected void ClickChangeChannelButton()
        {
            IWorkflow workflow = null;

            bool isIpRadio = false;

            if ((CorrectionTypeChecks.IsUsing900MhzRadio(ref isIpRadio) && !isIpRadio)
                || CorrectionTypeChecks.IsPacCrestCorrection()
                || CorrectionTypeChecks.IsNotPacCrestRadio())
            {
                // Halts polling and the event handler so neither runs while the channel workflow
                // executes.
                StopStatusUpdate();

                workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.GpsRadioChannels);

                ExecuteWorkflow(workflow);

                // After the workflow returns, the shown values are reset to "please wait" under
                // the lock. The handler then displays this text until the restarted worker reads
                // the new channel.
                lock (m_ThreadDoneEvent)
                {
                    m_sStatusModel = SCS900Strings.Wait_PleaseWait;
                    m_sStatusChannel = SCS900Strings.Wait_PleaseWait;
                    m_sStatusBaseName = SCS900Strings.Wait_PleaseWait;
                }

                StartStatusUpdate();
            }
        }

        /// <summary>
        /// Stops polling when the panel goes away. The event handler stays subscribed until the
        /// worker has exited.
        /// </summary>
        protected override void OnDestroyPanel()
        {
            base.OnDestroyPanel();

            StopStatusUpdate();
        }

        /// <summary>
        /// The panel has no input, so validation always passes.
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
        /// Builds the reception text from the receiver's signal latency. It then syncs each value
        /// control with its source and refreshes the panel once if anything changed.
        /// </summary>
        public void GPSManager_NewStatusData(object sender, StatusUpdateEventArg NewStatusDataArgs)
        {
            NLSmartString sReceptionStatus = SCS900Strings.Value_N_A;
            bool needRefresh = false;

            m_lastGpsStatus = NewStatusDataArgs.Data;

            if (m_lastGpsStatus != null)
            {
                // A null status or one without valid data leaves the reception at N/A.
                if (m_lastGpsStatus.m_bValidData)
                {
                    double dLatency;
                    if (!GpsCore.TheReceivers.GetGpsSignalLatency(out dLatency))
                        sReceptionStatus = SCS900Strings.Value_NoReception;
                    else
                    {
                        // looks like a bug somewhere is not keeping this inside 10, just force it back...
                        if (dLatency >= 9.99)
                            sReceptionStatus = SCS900Strings.Value_NoReception;
                        else
                        {
                            // A latency above 0 but below 1 is shown as 1, so it does not round to
                            // 0; for example, 0.3 shows as 1. Math.Round uses round-half-to-even,
                            // so 2.5 shows as 2 and 3.5 as 4. A latency of exactly 0 is not
                            // raised.
                            if (0.0 < dLatency && dLatency < 1.0)
                                dLatency = 1.0;
                            sReceptionStatus = SCS900Strings.Value_RadioLatencyFormat(Brimeto.Notelib.NLSmartString.From((int)Math.Round(dLatency)));                        
                        }
                    }
                }
            }

            if (m_sReception != sReceptionStatus)
            {
                m_sReception = sReceptionStatus;
                m_BaseReception.StaticText = m_sReception;
                needRefresh = true;
            }

            // The model, channel and base name are read through the locked getters, because the
            // worker may replace them at any time.
            if (m_sLastModel != GetModel())
            {
                m_sLastModel = GetModel();
                m_RadioModel.StaticText = m_sLastModel;
                needRefresh = true;
            }

            if (m_sLastChannel != GetChannel())
            {
                m_sLastChannel = GetChannel();
                m_RadioChannel.StaticText = m_sLastChannel;
                needRefresh = true;
            }

            if (m_sLastBaseName != GetBaseName())
            {
                m_sLastBaseName = GetBaseName();
                m_BaseName.StaticText = m_sLastBaseName;
                needRefresh = true;
            }


            // One refresh covers all the controls changed in this call.
            if (needRefresh)
                RefreshPanelDisplay();
        }
    }

    /// <summary>
    /// Workflow whose only task is the radio status panel, which serves as both its first and last
    /// task.
    /// </summary>
    public class GpsRadioStatusWorkflow : GPSBasePanelWorkflow
    {
        protected GpsRadioStatusTask m_RadioStatusTask;

        public override NLSmartString WorkflowName
        {
            get { return SCS900Strings.Workflow_RadioInfo; }
        }
        public GpsRadioStatusWorkflow(IWorkflowArgs args)
            : base(args)
        {
            m_RadioStatusTask = new GpsRadioStatusTask(args);
            AddInitialTask(m_RadioStatusTask);
            SetFinalTask(m_RadioStatusTask);
            // The workflow offers only a Close button in place of cancel, and no OK button.
            SetCancelButtonText(SCS900Strings.Btn_Close);
            ShowOkButton(false);
        }

        /// <summary>
        /// Nothing is saved on accept, so it always succeeds.
        /// </summary>
        protected override bool OnWorkflowAccept()
        {
            return true;
        }
    }
}
