using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;

namespace Brimeto.TELMELIX.Driver.GPS
{
	/// <summary>
	/// This workflow is for viewing the sate of the current OmniSTAR and RTK positioning.
	/// </summary>
	public class GpsOmniSTARStatusWorkflow : GPSBasePanelWorkflow
	{
		#region variables

		protected GpsOmniSTARStatusTask m_StatusTask;

		#endregion

		#region Public methods
		/// <summary>
		/// Simple constructor
		/// </summary>
		/// <param name="args">the arguments used by this workflow</param>
		public GpsOmniSTARStatusWorkflow(IWorkflowArgs args)
			: base(args)
		{
			// The same task is both the initial and the final task, so this workflow shows a
			// single panel.
			m_StatusTask = new GpsOmniSTARStatusTask(args);
			AddInitialTask(m_StatusTask);

            SetFinalTask(m_StatusTask);
			// Only Cancel, relabelled Close, is offered, and OK is hidden. OnWorkflowAccept
			// accepts without doing anything, since there is nothing to save.
			SetCancelButtonText(SCS900Strings.Btn_Close);
			ShowOkButton(false);
		}
		#endregion

		#region overrides
		/// <summary>
		/// This overrides the accept call. Nothing needs to be carried over.
		/// </summary>
		override protected bool OnWorkflowAccept()
		{
			return true;
		}

		/// <summary>
		/// The Name of this workflow
		/// </summary>
		public override NLSmartString WorkflowName { get { return SCS900Strings.Workflow_OmniSTAR_Status; } }
		#endregion
	}
}
