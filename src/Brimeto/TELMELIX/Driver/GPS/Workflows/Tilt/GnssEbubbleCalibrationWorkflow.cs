/*
 * Runs an eBubble tilt calibration on the receiver as a one-task workflow whose panel shows
 * instructions and a Start button. Unless the GPS is fake, validation requires a connected
 * receiver with enough satellites. Two post commands follow: the first re-checks those conditions,
 * starts calibration and waits about five seconds, and the second polls progress, reports movement
 * or cancellation and records success only at 255. The static TaskLogger is read from task data
 * when the panel is built and is shared with the monitor command, which logs the outcome to it in
 * OnFinish if it is present.
 */
using System;
using System.Threading;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Driver.GPS;

namespace Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt
{
    public class GnssEbubbleCalibrationWorkflow : PanelBasedWorkflow
    {
        public override NLSmartString WorkflowName
        {
            get { return SCS900Strings.Title_CalibrateEbubble; }
        }

        //this workflow overrides the right key so that it does nothing
        protected override void OnRightfunctionKey(object sender, EventArgs args)
        {
        }

        public GnssEbubbleCalibrationWorkflow(IWorkflowArgs args)
            : base(args)
        {
            SetActionButtonText(SCS900Strings.Btn_Start);
            EbubbleCalibrationTask calibrationTask = new EbubbleCalibrationTask(args);

            AddInitialTask(calibrationTask);
            SetFinalTask(calibrationTask);
        }
    }

    class EbubbleCalibrationTask : WorkflowPanelTask
    {
        public override NLSmartString TaskName
        {
            get { return SCS900Strings.Title_CalibrateEbubble; }
        }

        #region Members

        /// <summary>
        /// Static so that CalibrationMonitorCommand.OnFinish can reach it. It is overwritten each
        /// time a panel is created, and it is null when the task data holds no IGCTaskLogger, since
        /// the lookup uses as.
        /// </summary>
        public static IGCTaskLogger TaskLogger;
        private IGCStaticTextControl g_labelStatic;

        #endregion

        #region Constructors

        public EbubbleCalibrationTask(IWorkflowArgs args)
            : base(args)
        {
            // The start command, which calls CalibrateTiltEbubble, is passed ahead of the monitor
            // command, which only polls and never starts calibration itself.
            base.SetPostCommands(new CalibrationStartCommand(this), new CalibrationMonitorCommand(this));
        }

        #endregion

        #region WorkflowPanelTask overrides

        protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
        {
            TaskLogger = GetData(StaticStrings.C_TaskLogger) as IGCTaskLogger;
            g_labelStatic = UIFactory.CreateStaticTextControl();
            g_labelStatic.AutoWidth = 100;
            panel.AddControl(g_labelStatic);
            g_labelStatic.StaticText = SCS900Strings.Info_eBubbleCalibInstructions;
            g_labelStatic.HasBorder = false;

            return true;
        }

        protected override bool OnValidateData(out NLSmartString errorMsg)
        {
            errorMsg = NLSmartString.Empty;
            // With a fake GPS both checks are skipped here, but CalibrationStartCommand.OnExecute
            // repeats them without that exception.
            if (!GPSInterface.TheReceivers.IsFakeGPS)
            {
                // ensure the rover is connected to receiver
                if (GPSInterface.TheReceivers.IsConnectedToReceiver() == false)
                {
                    errorMsg = SCS900Strings.Err_RoverConnectionRequired;
                    return false;
                }

                if (GPSInterface.TheReceivers.HasEnoughSattiltes() == false)
                {
                    errorMsg = SCS900Strings.Msg_NotEnoughSVs;
                    return false;
                }
            }
            return true;
        }

        protected override bool OnAction()
        {
            return true;
        }
        #endregion
    }


    class CalibrationStartCommand : AsynchronousCommand
    {
        public override bool IsCancelEnabled
        {
            get { return false; }
        }

        public override bool HideCancelButton
        {
            get { return true; }
        }

        public CalibrationStartCommand(WorkflowPanelTask task) : base(task)
        {
        }

        protected override bool OnStart()
        {   
            return true;
        }
        
        void WaitSeconds(int seconds)
        {
            System.Threading.Thread.Sleep(1000 * seconds);
        }

        protected override bool OnExecute()
        {
            int counter = 0;
            // Repeats the checks in OnValidateData, but a failure shows an error message box and
            // makes the command fail instead of returning an error string.
            if (GPSInterface.TheReceivers.IsConnectedToReceiver() == false)
            {
                ShowMessageBox(SCS900Strings.Err_RoverConnectionRequired, MessageBoxType.Error);
                return false;
            }
            if (GPSInterface.TheReceivers.HasEnoughSattiltes() == false)
            {
                ShowMessageBox(SCS900Strings.Msg_NotEnoughSVs, MessageBoxType.Error);
                return false;
            }
            UpdateWaitMessageBox(SCS900Strings.Info_StartingEbubbleCalibration);

            // Initialize
            GPSInterface.TheReceivers.CalibrateTiltEbubble();
            // Waits about five seconds for calibration to begin. With a fake chinstrap, counter
            // rises by two per pass, so passes run at 0, 2 and 4 and the wait is about three
            // seconds.
            while (counter < 5)
            {
                WaitSeconds(1);
                if (GPSInterface.TheReceivers.IsFakeChinstrap)
                {
                    counter++; // shorter wait for fake test
                }
                counter++;
            }
            return true;
        }

        protected override bool OnFinish()
        {
            return true;
        }

        protected override bool OnCancel()
        {
            return true;
        }
    }


    class CalibrationMonitorCommand : AsynchronousCommand
    {

        /// <summary>
        /// Set only when progress is exactly 255 after the loop, and read by OnFinish to choose the
        /// log status, the message and the return value.
        /// </summary>
        private bool g_CalibrationSuccess;

        public override bool IsCancelEnabled
        {
            get { return true; }
        }

        public override bool HideCancelButton
        {
            get { return false; }
        }


        public CalibrationMonitorCommand(WorkflowPanelTask task)
            : base(task)
        {
        }
        protected override bool OnStart()
        {

            return true;
        }

        void WaitSeconds( int seconds)
        {
            System.Threading.Thread.Sleep(1000 * seconds);
        }

        protected override bool OnExecute()
        {
            g_CalibrationSuccess = false;    
            int progress = 0;
            int lastProgress = 0;
            bool movementDetected = false;
            // Allows up to 30 passes of about a second each, but the count restarts whenever
            // movement is detected, so repeated movement can keep the loop running past 30 passes.
            for (int counter = 0; counter < 30; counter++)
            {

                // A cancel request aborts calibration on the receiver and returns false. This
                // skips the final messages and the reset of the emulated tilt focal.
                if (IsCancelled)
                {
                    UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
                    GPSInterface.TheReceivers.AbortCalibrateEbubble();
                    WaitSeconds(2);
                    GPSInterface.TheReceivers.TiltState.IsEbubbleCalibrationExpired();
                    return false;
                }

                if (GPSInterface.TheReceivers.IsFakeChinstrap)
                {
                    // counter is also advanced here, so fake progress goes 0, 20, 40, 60, 80 and
                    // then 100. The 100 is turned into 255 and ends the loop on the sixth pass.
                    progress = counter++ * 10; // for fake workflow
                    if (progress >= 100) progress = 255;
                }
                else
                {
                    progress = GPSInterface.TheReceivers.GetEbubbleCalibProgress();
                }

                // 255 or more ends the loop before any message is shown, leaving the outcome to
                // the checks after the loop.
                if (progress >= 255)
                {
                    break;
                }

                // Progress is shown only while no movement is flagged. The pass that clears the
                // flag shows nothing until the next pass.
                if (progress >= lastProgress)
                {
                    if (movementDetected == false)
                    {
                        UpdateWaitMessageBox(SCS900Strings.Info_eBubbleCalibPercentFormat(NLSmartString.From(progress)));
                        WaitSeconds(1);
                    }
                }
                // Check to see if receiver is still connected
                if (GPSInterface.TheReceivers.IsConnectedToReceiver() == false)
                {
                    // 300 is above 255, so the code after the loop reports a lost connection as a
                    // cancellation.
                    progress = 300;
                    UpdateWaitMessageBox(SCS900Strings.Err_RoverConnectionRequired);
                    WaitSeconds(2);
                    break;
                }
                GPSInterface.TheReceivers.GetEbubbleCalibStatus();

                // A reading below the last accepted one flags movement and restarts the pass count
                // while lastProgress is kept. For example, with lastProgress 60 the readings 10
                // and 30 both count as movement, and 70 clears the flag and becomes the new
                // lastProgress.
                if (progress < lastProgress)
                {
                    movementDetected = true;
                    counter = 0;
                    UpdateWaitMessageBox(SCS900Strings.Info_ReceiverMovementFormat(NLSmartString.From(progress)));
                    WaitSeconds(1);
                }
                else
                {
                    // Reached only when progress is at least lastProgress. It therefore keeps the
                    // movement message up only when lastProgress is 20 or less and progress has
                    // not passed 20.
                    if (movementDetected && progress <= 20)
                    {
                        UpdateWaitMessageBox(SCS900Strings.Info_ReceiverMovementFormat(NLSmartString.From(progress)));
                        WaitSeconds(1);
                    }
                    else
                    {
                        movementDetected = false;
                        lastProgress = progress;
                    }
                }
            }


            // If the passes run out below 255, no message is shown here and g_CalibrationSuccess
            // stays false.
            if (progress > 255)
            {
                // cancelled
                UpdateWaitMessageBox(SCS900Strings.Info_eBubbleCalibCanceled);
            }
            else if (progress == 255)
            {
                // Only a finished calibration counts: polls that run out before it end as a failure.
                g_CalibrationSuccess = true;
                UpdateWaitMessageBox(SCS900Strings.Info_CalibrationComplete);
            }
            // keep this message up so that the user has a chance to see it.
            WaitSeconds(2);
            // The emulated tilt focal is reset to 0, 0 only with a real chinstrap.
            if (!GPSInterface.TheReceivers.IsFakeChinstrap)
            {
                GPSInterface.TheReceivers.TiltState.SetEmulatedTiltFocal(0, 0);
            }
            GPSInterface.TheReceivers.TiltState.IsEbubbleCalibrationExpired();
            return true;
        }

        protected override bool OnFinish()
        {
            // Log if in a previous task we logged data (meaning this is part of an outer driver so we need to log just the eBub for intermediate history.)
            if (EbubbleCalibrationTask.TaskLogger != null)
            {
                IGCTaskSection section = EbubbleCalibrationTask.TaskLogger.StartSection(SCS900Strings.Lbl_eBubbleCalibration, LoggerFlags.Subsection | LoggerFlags.NoNormalSections);
                section.AddText(SCS900Strings.Lbl_Status, (g_CalibrationSuccess ? SCS900Strings.Lbl_Successful : SCS900Strings.Lbl_Failed));
                section.Save();
            }

            // The return value follows g_CalibrationSuccess, so a timed-out calibration or a lost
            // connection ends with false after a failure message.
            if (g_CalibrationSuccess)
            {
                ShowInfoMessage(SCS900Strings.Info_eBubbleHasBeenCalibrated);
                return true;
            }
            ShowInfoMessage(SCS900Strings.Info_FailedToCalibrateEbubble);
            return false;
        }

        protected override bool OnCancel()
        {
            // Only updates the wait message, because the abort itself is done by OnExecute when it
            // sees IsCancelled.
            UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
            return true;
        }
    }
}
