/*
 * Shows whether WAAS corrections are in use and which healthy WAAS satellites are locked, and
 * updates the display while the panel is open. OnCreatePanel builds two label/value rows,
 * subscribes to the receivers' NewSatInfo event and seeds the display from the current satellite
 * info. OnDestroyPanel removes that subscription. Each event runs UpdateInfo, which recomputes the
 * status and satellite text and compares it with the strings last shown. It rewrites controls and
 * refreshes the panel only when something changed.
 */
using System.Collections.Generic;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;

namespace Brimeto.TELMELIX.Driver.GPS
{
    public class GpsWaasStatusTask : WorkflowPanelTask
    {
        
        protected IGCStaticTextControl m_StatusLabel;

        
        protected IGCStaticTextControl m_Status;

        
        protected IGCStaticTextControl m_SatelliteLabel;

        
        protected IGCStaticTextControl m_Satellite;

        
        protected gpsRtkStatusData m_lastGpsStatus;

        
        
        public override NLSmartString TaskName
        {
            get
            {
                return SCS900Strings.Task_WaasStatus;
            }
        }

        

        /// <summary>
        /// m_sStatus and m_sSatellite hold the newly computed text, while the m_sLast fields hold
        /// what the controls currently show. Comparing each pair decides whether a control is
        /// rewritten.
        /// </summary>
        protected NLSmartString m_sStatus = NLSmartString.Empty;

        
        protected NLSmartString m_sSatellite = NLSmartString.Empty;

        
        protected NLSmartString m_sLastStatus = NLSmartString.Empty;

        
        protected NLSmartString m_sLastSatellite = NLSmartString.Empty;

        
        public GpsWaasStatusTask(IWorkflowArgs args) : base(args)
        {
            // The action button reads Close because OnAction and OnValidateData only return
            // success.
            base.SetActionButtonText(SCS900Strings.Btn_Close);
        }

        

        protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
        {
            gpsSvOutputData svData = default(gpsSvOutputData);
            this.m_StatusLabel = UIFactory.CreateStaticTextControl();
            this.m_StatusLabel.StaticText = SCS900Strings.ValueLabelFormat(SCS900Strings.Lbl_Status);
            this.m_StatusLabel.HasBorder = false;
            this.m_StatusLabel.AutoWidth = 40;
            panel.AddControl(this.m_StatusLabel);
            this.m_Status = UIFactory.CreateStaticTextControl();
            this.m_Status.StaticText = this.m_sStatus;
            // Syncing m_sLastStatus with the text just shown lets UpdateInfo detect the first real
            // change.
            this.m_sLastStatus = this.m_sStatus;
            this.m_Status.HasBorder = false;
            this.m_Status.AutoWidth = 60;
            panel.AddControl(this.m_Status);
            this.m_SatelliteLabel = UIFactory.CreateStaticTextControl();
            this.m_SatelliteLabel.StaticText = SCS900Strings.ValueLabelFormat(SCS900Strings.Lbl_SatelliteNumber);
            this.m_SatelliteLabel.HasBorder = false;
            this.m_SatelliteLabel.AutoWidth = 40;
            panel.AddControl(this.m_SatelliteLabel);
            this.m_Satellite = UIFactory.CreateStaticTextControl();
            this.m_Satellite.StaticText = this.m_sSatellite;
            this.m_Satellite.HasBorder = false;
            this.m_Satellite.IsMultiLine = true;
            this.m_Satellite.AutoWidth = 60;
            panel.AddControl(this.m_Satellite);
            // Must be matched by the removal in OnDestroyPanel. While subscribed, the receivers
            // object holds a reference to this task and keeps calling UpdateInfo.
            GPSInterface.TheReceivers.NewSatInfo += new GPSInterface.NewSatInfoDelegate(this.GPSManager_NewSatInfo);
            svData = new gpsSvOutputData();
            if (GPSInterface.TheReceivers.GetCurrentSVInfo(ref svData))
            {
                // Passes false because the panel is still being built, so no refresh is requested.
                this.UpdateInfo(svData, false);
            }
            return true;
        }

        

        
        
        protected override void OnDestroyPanel()
        {
            base.OnDestroyPanel();
            // Removing a newly created delegate works because delegates for the same method and
            // target compare equal.
            GPSInterface.TheReceivers.NewSatInfo -= new GPSInterface.NewSatInfoDelegate(this.GPSManager_NewSatInfo);
        }

        

        
        
        protected override bool OnValidateData(out NLSmartString errorMsg)
        {
            errorMsg = null;
            return true;
        }

        

        
        
        protected override bool OnAction()
        {
            return true;
        }

        

        protected void UpdateInfo(gpsSvOutputData svData, bool RefreshDisplay)
        {
            bool displayChanged = false;
            List<string> waasPrns = new List<string>();
            if (GPSInterface.TheReceivers.IsWAASEnabled())
            {
                if (svData.m_bValidData)
                {
                    // Only the first m_iNumSatsLocked entries of m_svList are scanned. A satellite
                    // counts when the receiver reports its PRN as WAAS and it is flagged healthy.
                    for (int i = 0; i < svData.m_iNumSatsLocked; i++)
                    {
                        if (GPSInterface.TheReceivers.IsWAASSatellite(svData.m_svList[i].m_iPrn) && svData.m_svList[i].m_bHealthy)
                        {
                            waasPrns.Add(svData.m_svList[i].m_iPrn.ToString());
                        }
                    }
                }
                GpsAPIWrapper.RTK_POSITIONOUTPUTDATA_V3 position = default(GpsAPIWrapper.RTK_POSITIONOUTPUTDATA_V3);
                // Status is On when any healthy WAAS satellite was found. Failing that, it is On
                // when the current position reports a WAAS-fixed solution; because ||
                // short-circuits, the position is queried only when the list is empty. Otherwise
                // the status is No Correction, and it is Off when WAAS is disabled.
                if (waasPrns.Count() > 0 || (GPSInterface.TheReceivers.GetCurrentPosition(ref position) && position.eSolutionType == GpsAPIWrapper.rtkSolutionType.rtkSolutionWAASFixed))
                {
                    this.m_sStatus = SCS900Strings.Value_SettingOn;
                }
                else
                {
                    this.m_sStatus = SCS900Strings.Value_NoCorrection;
                }
            }
            else
            {
                this.m_sStatus = SCS900Strings.Value_SettingOff;
            }
            if (this.m_sLastStatus != this.m_sStatus)
            {
                this.m_sLastStatus = this.m_sStatus;
                this.m_Status.StaticText = this.m_sLastStatus;
                displayChanged = true;
            }
            string prnText = string.Empty;
            // Joins the PRNs with commas, so PRNs 133 and 138 give "133,138". An empty list leaves
            // prnText empty, and N/A is shown instead.
            for (int index = 0; index < waasPrns.Count<string>(); index++)
            {
                if (!string.IsNullOrEmpty(prnText))
                {
                    prnText = prnText + "," + waasPrns[index];
                }
                else
                {
                    prnText = waasPrns[index];
                }
            }
            if (string.IsNullOrEmpty(prnText))
            {
                this.m_sSatellite = SCS900Strings.Value_N_A;
            }
            else
            {
                this.m_sSatellite = NLSmartString.FromFixedText(prnText);
            }
            if (this.m_sLastSatellite != this.m_sSatellite)
            {
                this.m_sLastSatellite = this.m_sSatellite;
                this.m_Satellite.StaticText = this.m_sLastSatellite;
                displayChanged = true;
            }
            // Controls are updated on any change, but the panel is redrawn only when the caller
            // asks. Event calls ask for a redraw; the initial call from OnCreatePanel does not.
            if (displayChanged && RefreshDisplay)
            {
                base.RefreshPanelDisplay();
            }
        }

        

        /// <summary>
        /// Handler for NewSatInfo. It always passes true, so any visible change redraws the panel.
        /// </summary>
        public void GPSManager_NewSatInfo(object sender, SatInfoUpdateEventArg NewSatInfoArgs)
        {
            this.UpdateInfo(NewSatInfoArgs.Data, true);
        }
    }
}
