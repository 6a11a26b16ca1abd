/*
 * Lets the user pick an IBSS base from a server-supplied list and then connects the receiver's VRS
 * link to that base. FetchBaseListCommand runs first as the pre-command: it downloads the source
 * table and fills m_IBSSBaseList, with a distance computed for each base. GetInfoForIBSSBase,
 * registered with that command, rebuilds the combo box from the list and shows the chosen base's
 * distance and description. OnValidateData stores the selected name in LastIbssBaseName.
 * ConnectBaseCommand, the post-command, reads that stored name as the stream to connect.
 */
using WorkflowArgs = Brimeto.TELMELIX.Framework.WorkflowArgs;
namespace Brimeto.TELMELIX.Driver.GPS
{
    using System;
    using System.Collections.Generic;
    using Brimeto.Notelib;
    using static Brimeto.TELMELIX.Driver.GPS.GpsAPIWrapper;
    using Brimeto.TELMELIX.Framework;
    using Brimeto.TELMELIX.Framework.Converter;
    using Brimeto.TELMELIX.Framework.Position;
    using Brimeto.TELMELIX.Framework.Workflow;
    using Brimeto.TELMELIX.Resources;
    using Brimeto.TELMELIX.UI;

    /// <summary>
    /// Holds one combo box and two text lines, all created in OnCreatePanel and referenced by every
    /// later handler.
    /// </summary>
    internal class IbssBaseSelectionTask : WorkflowPanelTask
    {
        #region Data valriables and other members

        private IGCComboBoxControl ConnectIBSSBase;
        private IGCStaticTextControl BaseDistanceInfo;
        private IGCStaticTextControl BaseDescriptionInfo;
        public override NLSmartString TaskName
        {
            get
            {
                // The task title is built from the IBSS base label and the last base name the user
                // confirmed.
                return GetDefaultSelectionTaskName(SCS900Strings.Lbl_IBSSBase, WorkflowArgs.ConnectGPSArgs.LastIbssBaseName);
            }
        }

        #endregion

        // Populate IBSS Base List
        private List<IBSS_BASE_INFO> m_IBSSBaseList = new List<IBSS_BASE_INFO>();

        #region Constructor for IbssBaseSelectionTask

        public IbssBaseSelectionTask(IWorkflowArgs workflowArgs)
            : base(workflowArgs)
        {
            // The fetch command and GetInfoForIBSSBase are paired as the pre-command, so the list
            // can be filled before the dropdown is rebuilt from it.
            SetPreCommand(new FetchBaseListCommand(this), GetInfoForIBSSBase);
            SetPostCommand(new ConnectBaseCommand(this));
        }

        #endregion

        /// <summary>
        /// Builds the panel before any list is fetched, so both text lines start as "N/A" and the
        /// dropdown holds at most the stored base name.
        /// </summary>
        protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
        {
            ConnectIBSSBase = UIFactory.CreateComboBoxControl();
            ConnectIBSSBase.WidthType = UIControlWidthType.ExpandedWidth;
            ConnectIBSSBase.LabelText = SCS900Strings.Lbl_IBSSBase;
            ConnectIBSSBase.AutoPopupInTask = true;
            panel.AddControl(ConnectIBSSBase);

            // Showing the stored name early gives a default selection; GetInfoForIBSSBase later
            // clears it and selects it again if the server still lists it.
            if (WorkflowArgs.ConnectGPSArgs.LastIbssBaseName.IsValid)
            {
                //Add the stored Base name as the first item in the Base dropdown
                ConnectIBSSBase.AddItem(WorkflowArgs.ConnectGPSArgs.LastIbssBaseName.Value);
                ConnectIBSSBase.SelectedIndex = 0;
            }

            NLSmartString distance = SCS900Strings.Value_N_A;
            BaseDistanceInfo = UIFactory.CreateStaticTextControl();

            BaseDistanceInfo.StaticText = SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_Distance, distance);
            panel.AddControl(BaseDistanceInfo);

            NLSmartString description = SCS900Strings.Value_N_A;
            BaseDescriptionInfo = UIFactory.CreateStaticTextControl();

            BaseDescriptionInfo.StaticText = SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_Description, description);
            panel.AddControl(BaseDescriptionInfo);

            // Change IBSS base details when user changes it in the drop down list.
            ConnectIBSSBase.OnSelectedItemChanged += ConnectIBSSBase_OnSelectedItemChanged;
            return true;
        }

        private void GetInfoForIBSSBase()
        {
            // An empty list means the fetch failed or returned no bases, and the controls keep
            // whatever OnCreatePanel put in them.
            if (m_IBSSBaseList.Count <= 0)
                return;
            ConnectIBSSBase.RemoveAll();

            NLSmartString distance = SCS900Strings.Value_N_A;
            NLSmartString description = SCS900Strings.Value_N_A;

            // Items are added in list order after RemoveAll, so combo index i always refers to
            // m_IBSSBaseList[i]; the change handler relies on this.
            for (int index = 0; index < m_IBSSBaseList.Count; ++index)
                ConnectIBSSBase.AddItem(NLSmartString.FromFixedText(m_IBSSBaseList[index].streamInfo.sName));

            ConnectIBSSBase.SelectedItem = WorkflowArgs.ConnectGPSArgs.LastIbssBaseName.Value;
            // The details shown are those of the selected base (the first when none is).
            int selectedIndex = Math.Max(ConnectIBSSBase.SelectedIndex, 0);

            // Example: with three bases and a stored name that matches none of them, SelectedIndex
            // is -1 and Math.Max turns it into 0, so the first base's distance and description are
            // shown.
            distance = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DefaultStandardFormat).ToString(m_IBSSBaseList[selectedIndex].dDistance, false, true);
            description = NLSmartString.FromFixedText(m_IBSSBaseList[selectedIndex].streamInfo.sDescription);

            BaseDistanceInfo.StaticText = SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_Distance, distance);
            BaseDescriptionInfo.StaticText = SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_Description, description);
        }

        /// <summary>
        /// Blocks the step until a base is chosen; on success it saves the choice that
        /// ConnectBaseCommand later uses as the stream name.
        /// </summary>
        protected override bool OnValidateData(out NLSmartString errorMsg)
        {
            errorMsg = null;
            {
                INLFormattableSmartString InputIBSSBase;

                InputIBSSBase = ConnectIBSSBase.SelectedItem;
                if (null == InputIBSSBase)
                {
                    errorMsg = SCS900Strings.Err_SelectAnItem;
                    return false;
                }
                // Saving here rather than in the change handler means only a validated choice
                // reaches LastIbssBaseName.
                SetParamValue(WorkflowArgs.ConnectGPSArgs.LastIbssBaseName, ConnectIBSSBase.SelectedItem.ToSmartString());

            }
            return true;
        }

        /// <summary>
        /// No work of its own; the fetch and connect commands do the receiver work.
        /// </summary>
        protected override bool OnAction()
        {
            return true;
        }

        /// <summary>
        /// Removes the handler added in OnCreatePanel so the combo box stops calling into this task
        /// after the panel is gone.
        /// </summary>
        protected override void OnDestroyPanel()
        {
            ConnectIBSSBase.OnSelectedItemChanged -= ConnectIBSSBase_OnSelectedItemChanged;
        }

        private void ConnectIBSSBase_OnSelectedItemChanged(object sender, EventArgs e)
        {
            // Uses the index directly to look up the matching base in m_IBSSBaseList, relying on
            // the index alignment set up in GetInfoForIBSSBase.
            int selectedIndex = ConnectIBSSBase.SelectedIndex;
            NLSmartString distance = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.DefaultStandardFormat).ToString(m_IBSSBaseList[selectedIndex].dDistance, false, true);
            BaseDistanceInfo.StaticText = SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_Distance, distance);

            BaseDescriptionInfo.StaticText = SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_Description, NLSmartString.FromFixedText(m_IBSSBaseList[selectedIndex].streamInfo.sDescription));
            // Redraws the panel so the new distance and description appear straight away.
            RefreshPanelDisplay();
        }

        #region Private class FetchBaseListCommand

        /// <summary>
        /// Runs asynchronously behind a wait message and can be cancelled; it writes its results
        /// into the owning task's m_IBSSBaseList.
        /// </summary>
        private class FetchBaseListCommand : AsynchronousCommand
        {
            private IbssBaseSelectionTask m_task;

            /// <summary>
            /// Determines if the command can be cancelled.
            /// </summary>
			public override bool IsCancelEnabled
			{
				get { return true; }
			}

            #region Constructor

            public FetchBaseListCommand(IbssBaseSelectionTask task): base (task)
            {
                m_task = task;
            }

            #endregion

            /// <summary>
            /// Called when the command is started
            /// </summary>
            /// <returns>true if success, false otherwise</returns>
            protected override bool OnStart()
            {
                UpdateWaitMessageBox(SCS900Strings.Wait_GettingBasesList);
                return true;
            }
            /// <summary>
            /// Called when the command is executed for the first time
            /// </summary>
            /// <returns>true if success, false otherwise</returns>
            protected override bool OnExecute()
            {
                // Clearing first keeps a repeated fetch from appending duplicate bases.
                m_task.m_IBSSBaseList.Clear();
                RTK_NTRIPSETTINGS NTRIPSettings;
                List<RTK_STREAMINFO> pStreamInfo;
                {
                    NTRIPSettings = new RTK_NTRIPSETTINGS();
                    // Port and credentials are set the same way in ConnectBaseCommand; changing
                    // one without the other would fetch and connect with different settings.
                    NTRIPSettings.iPort = 2101u;
                    NTRIPSettings.sUserName = WorkflowArgs.ConnectGPSArgs.LastDeviceId.StringValue;
                    NTRIPSettings.sPassword = WorkflowArgs.TccArgs.Password.StringValue;
                    // The server name is the organization value followed by the suffix that
                    // StringDecryptor.Decrypt returns.
                    NTRIPSettings.sServerName = WorkflowArgs.TccArgs.Org.Value + StringDecryptor.Decrypt("", 63527);
                    pStreamInfo = new List<RTK_STREAMINFO>();
                }
                // On failure the list stays empty, OnFinish reports
                // Err_FailedGettingIBSSBasesList, and GetInfoForIBSSBase leaves the controls
                // unchanged.
                if (false == GPSInterface.TheReceivers.GetVrsSourceTable(ref NTRIPSettings, ref pStreamInfo, false))
                    return false;
                {
                    for (int i = 0; i < pStreamInfo.Count; ++i)
                    {
                        IBSS_BASE_INFO ibssBaseInfo = new IBSS_BASE_INFO();
                        ibssBaseInfo.streamInfo = pStreamInfo[i];
                        {
                            // Every base starts with MISSING_VALUE as its distance and keeps it
                            // when no GPS position is available.
                            ibssBaseInfo.dDistance = GpsAPIWrapper.MISSING_VALUE;
                            IDeviceData rawDevicePosition;
                            GpsDeviceData gpsdatalocal;
                            // The last raw position is read again for each base, and it is cast
                            // only when it is non-null and reports the GPS data type.
                            if (GPSInterface.TheReceivers.GetLastRawPosition(out rawDevicePosition) && null != rawDevicePosition && DeviceDataType.GPS == rawDevicePosition.GetDataType())
                            {
                                gpsdatalocal = (GpsDeviceData)rawDevicePosition;
                                // Both points are given the receiver's own height, so a height
                                // difference between receiver and base has no effect on the
                                // distance.
                                ibssBaseInfo.dDistance = GPSInterface.TheReceivers.CalculateDistanceBetweenTwoLLHs(gpsdatalocal.GPSData.m_dLat, gpsdatalocal.GPSData.m_dLng, gpsdatalocal.GPSData.m_dHt, pStreamInfo[i].dLat, pStreamInfo[i].dLng, gpsdatalocal.GPSData.m_dHt);
                            }
                            // Bases are added whether or not a distance could be computed, so the
                            // list matches the source table one to one.
                            m_task.m_IBSSBaseList.Add(ibssBaseInfo);
                        }
                    }
                }
                return true;
            }

            /// <summary>
            /// Called when the command has finished. Shows an error message on failure
            /// </summary>
            /// <returns>true for success, false otherwise</returns>
            protected override bool OnFinish()
            {
                // Any outcome except a confirmed success shows the error and fails the command.
                if (IsSuccess != true)
                {
                    ShowErrorMessage(SCS900Strings.Err_FailedGettingIBSSBasesList);
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Called when the command gets cancelled. 
            /// </summary> 
            /// <returns>true for success, false otherwise</returns>
            protected override bool OnCancel()
            {
                // Cancelling needs no cleanup and always reports success.
                return true;
            }
        }

        #endregion

        #region Private class ConnectBaseCommand

        /// <summary>
        /// Connects to the base chosen in OnValidateData; like the fetch, it runs asynchronously
        /// and can be cancelled.
        /// </summary>
        private class ConnectBaseCommand : AsynchronousCommand
        {
            IbssBaseSelectionTask m_task;
            /// <summary>
            /// Determines if the command can be cancelled.
            /// </summary>
			public override bool IsCancelEnabled
			{
				get { return true; }
			}

            #region Constructor

            public ConnectBaseCommand(IbssBaseSelectionTask task)
                : base(task)
            {
                m_task = task;
            }

            #endregion

            /// <summary>
            /// Called when the command is started
            /// </summary>
            /// <returns>true if success, false otherwise</returns>
            protected override bool OnStart()
            {
                UpdateWaitMessageBox(SCS900Strings.Wait_ConnectingSelectedBase);
                return true;
            }
            /// <summary>
            /// Called when the command is executed for the first time
            /// </summary>
            /// <returns>true if success, false otherwise</returns>
            protected override bool OnExecute()
            {
                RTK_NTRIPSETTINGS ntripSettings;
                rtkConnectionError connectionError;
                {
                    ntripSettings = new RTK_NTRIPSETTINGS();
                    // The stream is the name saved by OnValidateData, not the combo box's current
                    // item.
                    ntripSettings.sStream = WorkflowArgs.ConnectGPSArgs.LastIbssBaseName.StringValue;
                    ntripSettings.iPort = 2101u;
                    ntripSettings.sUserName = WorkflowArgs.ConnectGPSArgs.LastDeviceId.StringValue;
                    ntripSettings.sPassword = WorkflowArgs.TccArgs.Password.StringValue;
                    ntripSettings.sServerName = WorkflowArgs.TccArgs.Org.Value + StringDecryptor.Decrypt("", 63527);
                    // The error code starts as "no error" and is passed by reference, but only
                    // ConnectVRS's boolean result decides the outcome.
                    connectionError = rtkConnectionError.rtkNoConnErr;
                }

                if (false == GPSInterface.TheReceivers.ConnectVRS(ref ntripSettings, ref connectionError))
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Called when the command has finished. Shows an error message on failure
            /// </summary>
            /// <returns>true for success, false otherwise</returns>
            protected override bool OnFinish()
            {
                // A failed connection shows Err_Base_FailedToConnect and makes the command fail.
                if (IsSuccess != true)
                {
                    ShowErrorMessage(SCS900Strings.Err_Base_FailedToConnect);
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Called when the command gets cancelled. 
            /// </summary> 
            /// <returns>true for success, false otherwise</returns>
            protected override bool OnCancel()
            {
                return true;
            }
        }

        #endregion
    }
}
