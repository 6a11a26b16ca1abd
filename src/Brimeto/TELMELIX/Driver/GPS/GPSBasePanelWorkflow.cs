using System;
using Brimeto.TELMELIX.Framework.Workflow;

namespace Brimeto.TELMELIX.Driver.GPS
{
    /// <summary>
    /// Base class for all panel based GPS workflows
    /// </summary>
    public abstract class GPSBasePanelWorkflow : PanelBasedWorkflow
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="args">WorkflowArgs to use for the called Tasks</param>
        public GPSBasePanelWorkflow(IWorkflowArgs args) : base(args)
        {
        }

        /// <summary>
        /// Don't do anything on the right function key.
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="args">event args</param>
        protected override void OnRightfunctionKey(object sender, EventArgs args)
        {
        }

    }
}
