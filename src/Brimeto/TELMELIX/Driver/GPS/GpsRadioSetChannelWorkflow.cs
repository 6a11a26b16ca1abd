/*
 * Builds a one-step workflow for choosing a radio channel or network by creating exactly one task
 * from the correction type checks. The chosen task serves as both initial and final task, so the
 * workflow ends once that task completes. Acceptance adds no checks of its own.
 */
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.Framework;

namespace Brimeto.TELMELIX.Driver.GPS
{
    public class GpsRadioSetChannelWorkflow : GPSBasePanelWorkflow
    {
        protected RadioChannelsSetChannelTask m_RadioChannelsSetChannelTask;

        protected RadioNetworksSetChannelTask m_RadioNetworksSetChannelTask;

        protected PacCrestRadioSetChannelTask m_PacCrestSetChannelTask;

        public override Brimeto.Notelib.NLSmartString WorkflowName { get { return SCS900Strings.Workflow_SelectRadioChannelOrNetwrk; } }

        public GpsRadioSetChannelWorkflow(IWorkflowArgs args): base(args)
        {
            // The checks run in order and the first match wins. IsPacCrestCorrection is consulted
            // only when IsNotPacCrestRadio is false. RadioNetworksSetChannelTask is the fallback
            // when neither holds.
            if (CorrectionTypeChecks.IsNotPacCrestRadio())
            {
                m_RadioChannelsSetChannelTask = new RadioChannelsSetChannelTask(args);
                AddInitialTask(m_RadioChannelsSetChannelTask);
                SetFinalTask(m_RadioChannelsSetChannelTask);
            }
            else if (CorrectionTypeChecks.IsPacCrestCorrection())
            {
                m_PacCrestSetChannelTask = new PacCrestRadioSetChannelTask(args);
                AddInitialTask(m_PacCrestSetChannelTask);
                SetFinalTask(m_PacCrestSetChannelTask);
            }
            else
            {
            m_RadioNetworksSetChannelTask = new RadioNetworksSetChannelTask(args);
            AddInitialTask(m_RadioNetworksSetChannelTask);
            SetFinalTask(m_RadioNetworksSetChannelTask);
            }
            
        }
        protected override bool OnWorkflowAccept()
        {
            return true;
        }
    }
}
