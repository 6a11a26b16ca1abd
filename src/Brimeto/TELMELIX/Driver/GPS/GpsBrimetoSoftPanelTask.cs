/*
 * Shows a GPS receiver's controller screen in a workflow panel and forwards the panel's soft keys
 * to that receiver. OnCreatePanel creates the control, hooks its key event and starts a 750 ms
 * timer; each tick fills ImageBuffer and a cursor position and hands both to the control. When the
 * receivers report a fake GPS, key presses instead update LastKeyPressed and a simulated cursor,
 * and BuildFakeDisplayImage redraws a four-row text image locally. OnDestroyPanel stops and
 * disposes the timer before the base teardown, and a small workflow runs the task as its only
 * step.
 */
using System;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.Notelib;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Framework.Utilities;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Driver;
using Brimeto.TELMELIX.Resources;

namespace Brimeto.TELMELIX.Driver.GPS
{
    public class GpsBrimetoSoftPanelTask : WorkflowPanelTask
    {
        /// <summary>
        /// Created in OnCreatePanel and set to null in OnDestroyPanel, so it is only valid while
        /// the panel exists.
        /// </summary>
        protected System.Windows.Forms.Timer UpdateTimer;
        protected IGCGpsBrimetoSoftPanelControl SoftPanelControl;
        /// <summary>
        /// Linear index into the four rows of 40 columns, computed as row * 40 + col; the arrow
        /// handling keeps it within 0..159. It is only moved in fake-GPS mode.
        /// </summary>
        protected uint FakeGpsCursorPos = 0;
        /// <summary>
        /// 160 characters, which is exactly four rows of 40 in the fake layout; filled either by
        /// BuildFakeDisplayImage or by the receiver, and passed to the control on each tick.
        /// </summary>
        protected char[] ImageBuffer = new char[32 * 5];
        /// <summary>
        /// Text label of the last handled key, shown on the third row of the fake image.
        /// </summary>
        protected string LastKeyPressed = "";

        public GpsBrimetoSoftPanelTask(IWorkflowArgs args)
            : base (args)
        {
            SetCancelButtonText(SCS900Strings.Btn_Close);
        }

        public override NLSmartString TaskName { get { return NLSmartString.FromFixedText("GPS Controller Display and Keys"); } }
        protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
        {
            // The control must exist before the timer starts, because UpdateTimer_Tick calls
            // SetSoftPanelImage on it.
            SoftPanelControl = UIFactory.CreateGpsBrimetoSoftPanelControl();

            SoftPanelControl.SoftPanelKeyPressed += new SoftPanelKeyPressedEvent(SoftPanelControl_SoftPanelKeyPressed);

            panel.AddControl(SoftPanelControl);

            // Fills the buffer before the first tick so that fake mode has something to show; in
            // real mode the receiver overwrites it.
            BuildFakeDisplayImage();

            UpdateTimer = TimerManager.CreateTimer(TimerType.EnsureNotified250);
            // The interval is replaced with 750 ms after the timer is created.
            UpdateTimer.Interval = 750;
            UpdateTimer.Tick += new EventHandler(UpdateTimer_Tick);

            // Enabled only after the Tick handler is attached, so no tick is missed or handled
            // early.
            UpdateTimer.Enabled = true;
            return true;
        }

        /// <summary>
        /// Fake-GPS key handling. The first switch records a label and returns without redrawing
        /// for unlisted keys; the second moves the simulated cursor for the four arrow-style keys;
        /// the image is then rebuilt.
        /// </summary>
        private void AddKeyPressFromArrow(SoftPanelButtonPressedArgs.SoftPanelKeys key)
        {
            switch (key)
            {
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_M:
                    LastKeyPressed = "M";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_EREASE:
                    LastKeyPressed = "backspace";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_Enter:
                    LastKeyPressed = "<enter>";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_L:
                    LastKeyPressed = "L";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_O:
                    LastKeyPressed = "O";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_J:
                    LastKeyPressed = "J";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_K:
                    LastKeyPressed = "K";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_P:
                    LastKeyPressed = "P";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_1:
                    LastKeyPressed = "1";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_2:
                    LastKeyPressed = "2";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_3:
                    LastKeyPressed = "3";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_4:
                    LastKeyPressed = "4";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_5:
                    LastKeyPressed = "5";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_6:
                    LastKeyPressed = "6";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_7:
                    LastKeyPressed = "7";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_8:
                    LastKeyPressed = "8";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_9:
                    LastKeyPressed = "9";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_0:
                    LastKeyPressed = "0";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_Up:
                    LastKeyPressed = "Up";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_EqualSign:
                    // The EqualSign key acts as the down arrow here and in the real-receiver
                    // mapping.
                    LastKeyPressed = "<down>";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_LeftParen:
                    LastKeyPressed = "<left>";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_RightParen:
                    LastKeyPressed = "<right>";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_A:
                    LastKeyPressed = "A";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_B:
                    LastKeyPressed = "B";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_C:
                    LastKeyPressed = "C";
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_D:
                    LastKeyPressed = "D";
                    break;
                // Unlisted keys leave the label, the cursor and the image unchanged.
                default:
                    return;
            }

            // Example from 85 (row 2, col 5): Up gives 45, down gives 125, left gives 84, right
            // gives 86. At 125 another down fails 125 < 120 and stays; at 80 left fails 80 % 40 >
            // 0; at 119 right fails 39 < 39.
            switch (key)
            {
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_Up:
                    if (FakeGpsCursorPos >= 40)
                        FakeGpsCursorPos -= 40;
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_EqualSign:
                    // Rows start at 0, 40, 80 and 120, so moving down is only allowed from the
                    // first three rows.
                    if (FakeGpsCursorPos < (40 * 3))
                        FakeGpsCursorPos += 40;
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_LeftParen:
                    if ((FakeGpsCursorPos % 40) > 0)
                        FakeGpsCursorPos--;
                    break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_RightParen:
                    if ((FakeGpsCursorPos % 40) < (40 - 1))
                        FakeGpsCursorPos++;
                    break;
                default:
                    break;
            }
            // Redrawn here; the control only receives the new image on the next timer tick.
            BuildFakeDisplayImage();
        }

        /// <summary>
        /// Blanks all 160 characters, then writes four rows starting at offsets 0, 40, 80 and 120.
        /// The cursor is printed as the single linear value, not split into row and column. Each
        /// string stays under 40 characters ("Key=backspace" is 13, the cursor row at most 22), so
        /// no row spills into the next.
        /// </summary>
        private void BuildFakeDisplayImage()
        {
            for (int i = 0; i < ImageBuffer.Length; i++)
                ImageBuffer[i] = ' ';

            //                                            111111111122222222223333333333
            //                                  1234567890123456789012345678901234567890
            "Controller".ToCharArray().CopyTo(ImageBuffer, 0);
            "Display".ToCharArray().CopyTo(ImageBuffer, 40 * 1);
            ("Key=" + LastKeyPressed).ToCharArray().CopyTo(ImageBuffer, 40 * 2);
            ("CursorPos(row,col)=" + FakeGpsCursorPos.ToString()).ToCharArray().CopyTo(ImageBuffer, 40 * 3);
        }
        /// <summary>
        /// In fake-GPS mode, keys go to AddKeyPressFromArrow and nothing is sent. Otherwise each
        /// key is mapped to one byte and sent to the receiver, and unmapped keys are dropped.
        /// </summary>
        private void SoftPanelControl_SoftPanelKeyPressed(object sender, SoftPanelButtonPressedArgs args)
        {
            if (GPSInterface.TheReceivers.IsFakeGPS)
            {
                AddKeyPressFromArrow(args.Key);
                return;
            }

            byte bKey;

            switch (args.Key)
            {
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_M: bKey = (byte)'M'; break;
                // Erase sends the ASCII DEL byte and Enter sends a carriage return; letters and
                // digits send their own ASCII codes.
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_EREASE: bKey = (byte)'\x7F'; break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_Enter: bKey = (byte)'\r'; break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_L: bKey = (byte)'L'; break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_O: bKey = (byte)'O'; break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_J: bKey = (byte)'J'; break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_K: bKey = (byte)'K'; break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_P: bKey = (byte)'P'; break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_1: bKey = (byte)'1'; break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_2: bKey = (byte)'2'; break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_3: bKey = (byte)'3'; break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_4: bKey = (byte)'4'; break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_5: bKey = (byte)'5'; break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_6: bKey = (byte)'6'; break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_7: bKey = (byte)'7'; break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_8: bKey = (byte)'8'; break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_9: bKey = (byte)'9'; break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_0: bKey = (byte)'0'; break;
                // The four arrow-style keys send fixed byte codes, in the same order as the fake
                // cursor moves: up, down, left, right.
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_Up: bKey = (byte)'\xFD'; break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_EqualSign: bKey = (byte)'\xFE'; break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_LeftParen: bKey = (byte)'\x1D'; break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_RightParen: bKey = (byte)'\x1C'; break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_A: bKey = (byte)'A'; break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_B: bKey = (byte)'B'; break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_C: bKey = (byte)'C'; break;
                case SoftPanelButtonPressedArgs.SoftPanelKeys.SoftPanelKey_D: bKey = (byte)'D'; break;
                default:
                    return;
            }

            // Sent straight away; the effect shows on screen only when a later tick fetches the
            // receiver's image.
            GPSInterface.TheReceivers.SendBrimetoSoftPanelButtonPress(bKey);
        }

        protected override void OnDestroyPanel()
        {
            // First we need to remove the timer to prevent any more updates.
            UpdateTimer.Enabled = false;
            // Detached before disposal so that no tick can reach SoftPanelControl after the panel
            // is torn down.
            UpdateTimer.Tick -= new EventHandler(UpdateTimer_Tick);
            UpdateTimer.Dispose();
            UpdateTimer = null;

            // Called last, after the timer can no longer fire.
            base.OnDestroyPanel();
        }

        /// <summary>
        /// Does no work and reports success, so the task's action simply completes.
        /// </summary>
        protected override bool OnAction()
        {
            return true;
        }

        /// <summary>
        /// In fake mode the buffer already holds the image built by the key handling, and the
        /// simulated cursor is used. In real mode the receiver fills ImageBuffer and cursorPos; if
        /// it returns false, the tick ends and the control keeps its previous image.
        /// </summary>
        protected void UpdateTimer_Tick(object sender, EventArgs args)
        {
            uint cursorPos;

            if (GPSInterface.TheReceivers.IsFakeGPS)
                cursorPos = FakeGpsCursorPos;
            else if (GPSInterface.TheReceivers.GetBrimetoSoftPanelImage(ImageBuffer, out cursorPos) == false)
                return;

            // Runs on every successful tick, even when the image has not changed.
            SoftPanelControl.SetSoftPanelImage(ImageBuffer, cursorPos);
        }
    };

    /// <summary>
    /// Wraps the soft-panel task in a workflow of one task.
    /// </summary>
    public class GpsBrimetoSoftPanelWorkflow : GPSBasePanelWorkflow
    {
        /// <summary>
        /// Must be assigned before WorkflowName is read, because that property dereferences it.
        /// </summary>
        public GpsBrimetoSoftPanelTask SoftPanelTask;

        // GpsBrimetoSoftPanelWorkflow
        public override NLSmartString WorkflowName { get { return SoftPanelTask.TaskName; } }
        public GpsBrimetoSoftPanelWorkflow(IWorkflowArgs args) : base(args) 
        {
            // The same task instance is both the initial and the final task, so closing it ends
            // the workflow.
            SoftPanelTask = new GpsBrimetoSoftPanelTask(args);
            AddInitialTask(SoftPanelTask);
            SetFinalTask(SoftPanelTask);
        }
    };
};
