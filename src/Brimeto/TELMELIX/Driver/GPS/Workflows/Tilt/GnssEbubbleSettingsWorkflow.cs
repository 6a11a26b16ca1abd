/*
 * Runs an eBubble settings panel as the workflow's only task. The action button is labelled Close,
 * OK is shown and Cancel is hidden. OnRightfunctionKey is overridden with an empty body, so the
 * right function key does nothing here.
 */
using System;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
namespace Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt
{
    public class GnssEbubbleSettingsWorkflow : PanelBasedWorkflow
    {
        public override NLSmartString WorkflowName
        {
            get { return SCS900Strings.Menu_eBubbleSettings; }
        }
        protected override void OnRightfunctionKey(object sender, EventArgs args)
        {

        }

        public GnssEbubbleSettingsWorkflow(IWorkflowArgs args)
            : base(args)
        {

            SetActionButtonText(SCS900Strings.Btn_Close);
            ShowOkButton(true);
            ShowCancelButton(false);
            // The panel is both the initial and the final task.
            EBubbleSettingsPanel task = new EBubbleSettingsPanel(args);
            AddInitialTask(task);
            SetFinalTask(task);
        }
    }
}
