/*
 * Hosts one GpsWifiStatusTask as both the initial and final task, hides OK and relabels Cancel as
 * Close so the user can only dismiss the panel, and always accepts.
 */
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;

namespace Brimeto.TELMELIX.Driver.GPS
{
	public class GpsWifiStatusWorkflow : GPSBasePanelWorkflow
	{
		protected GpsWifiStatusTask m_WifiStatusTask;

		public override NLSmartString WorkflowName
		{
			get
			{
				return SCS900Strings.Workflow_ReceiverWlanInfo;
			}
		}

		public GpsWifiStatusWorkflow(IWorkflowArgs args) : base(args)
		{
			m_WifiStatusTask = new GpsWifiStatusTask(args);
			AddInitialTask(m_WifiStatusTask);
			SetFinalTask(m_WifiStatusTask);
			ShowOkButton(false);
			SetCancelButtonText(SCS900Strings.Btn_Close);
		}

		protected override bool OnWorkflowAccept()
		{
			return true;
		}
	}
}
