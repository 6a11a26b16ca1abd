using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using static Brimeto.TELMELIX.Driver.GPS.GpsAPIWrapper;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using WorkflowArgs = Brimeto.TELMELIX.Framework.WorkflowArgs;

internal class CorrectionStreamTask : WorkflowPanelTask
{
    private IGCComboBoxControl mControlCorrectionStreamList;
    private IGCStaticTextControl mControlStreamOwner;
    private IGCStaticTextControl mControlStreamVRSInfo;
    private IGCStaticTextControl mControlStreamDetails;
    private List<RTK_STREAMINFO> mCorrectionStreamInfo = new List<RTK_STREAMINFO>();

    public CorrectionStreamTask(IWorkflowArgs args) : 
            base(args)
    {
        base.SetPreCommand(new FetchNtripSourcesCommand(this), new Action(this.PopulateCorrectionStreamList));
        base.SetPostCommand(new VrsStreamCommand(this));
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        // controls needed
        this.mControlCorrectionStreamList = UIFactory.CreateComboBoxControl();
        this.mControlStreamOwner = UIFactory.CreateStaticTextControl();
        this.mControlStreamVRSInfo = UIFactory.CreateStaticTextControl();
        this.mControlStreamDetails = UIFactory.CreateStaticTextControl();
        
        //
        // Control mControlCorrectionStreamList properties
        //
        this.mControlCorrectionStreamList.LabelText = SCS900Strings.Lbl_DataStream;
        this.mControlCorrectionStreamList.WidthType = UIControlWidthType.Wide;
        this.mControlCorrectionStreamList.AutoPopupInTask = true;
        panel.AddControl(this.mControlCorrectionStreamList);
        //
        // Control mControlStreamOwner properties
        //
        panel.AddControl(this.mControlStreamOwner);
        //
        // Control mControlStreamVRSInfo properties
        //
        panel.AddControl(this.mControlStreamVRSInfo);
        //
        // Control mControlStreamDetails properties
        //
        this.mControlStreamDetails.IsMultiLine = true;
        panel.AddControl(this.mControlStreamDetails);

        // anything based on current correction stream before we get more information
        if ((mCorrectionStreamInfo.Count == 0) && 
             WorkflowArgs.ConnectGPSArgs.LastCorrectionStream.IsValid)
        {
            this.mControlCorrectionStreamList.AddItem(WorkflowArgs.ConnectGPSArgs.LastCorrectionStream.Value);

            // show the details saved with the last stream
            this.mControlStreamOwner.StaticText = SCS900Strings.ValueLabelWithValueFormat(
                SCS900Strings.Lbl_Vrs, WorkflowArgs.ConnectGPSArgs.LastStreamVrs.Value);
            this.mControlStreamVRSInfo.StaticText = SCS900Strings.ValueLabelWithValueFormat(
                SCS900Strings.Lbl_VrsFee, WorkflowArgs.ConnectGPSArgs.LastStreamFee.Value);
            this.mControlStreamDetails.StaticText = SCS900Strings.ValueLabelWithValueFormat(
                SCS900Strings.Lbl_Description, WorkflowArgs.ConnectGPSArgs.LastStreamDescription.Value);
        }

        // need this here, otherwise new streams dont get updated in list
        this.mControlCorrectionStreamList.OnSelectedItemChanged += this.OnCorrectionStreamChanged;
        return true;
    }

    /// <summary>
    /// Fill the stream list with the streams read from the receiver and 
    /// select the last chosen one
    /// </summary>
    private void PopulateCorrectionStreamList()
    {
        // keep the last stream shown when no streams were read
        if ((mCorrectionStreamInfo.Count == 0) && 
             WorkflowArgs.ConnectGPSArgs.LastCorrectionStream.IsValid)
            return;

        this.mControlCorrectionStreamList.RemoveAll();
        for (int i = 0; i < mCorrectionStreamInfo.Count; i++)
            this.mControlCorrectionStreamList.AddItem(NLSmartString.FromFixedText(mCorrectionStreamInfo[i].sName));

        if (mCorrectionStreamInfo.Count > 0)
        {
            if (WorkflowArgs.ConnectGPSArgs.LastStreamIndex.IntValue >= mCorrectionStreamInfo.Count)
                this.mControlCorrectionStreamList.SelectedIndex = 0;
            else
                this.mControlCorrectionStreamList.SelectedIndex = WorkflowArgs.ConnectGPSArgs.LastStreamIndex.IntValue;

            int index = this.mControlCorrectionStreamList.SelectedIndex;
            NLSmartString isVrsStr = mCorrectionStreamInfo[index].bIsVrs == 1 ? SCS900Strings.Value_Yes : SCS900Strings.Value_No;
            NLSmartString vrsFeeStr = mCorrectionStreamInfo[index].bFeeBased == 1 ? SCS900Strings.Value_Yes : SCS900Strings.Value_No;
            NLSmartString descStr = NLSmartString.FromFixedText(mCorrectionStreamInfo[index].sDescription);

            this.mControlStreamOwner.StaticText = SCS900Strings.ValueLabelWithValueFormat(
                SCS900Strings.Lbl_Vrs, isVrsStr);
            this.mControlStreamVRSInfo.StaticText = SCS900Strings.ValueLabelWithValueFormat(
                SCS900Strings.Lbl_VrsFee, vrsFeeStr);
            this.mControlStreamDetails.StaticText = SCS900Strings.ValueLabelWithValueFormat(
                SCS900Strings.Lbl_Description, descStr);
        }
    }

    /// <summary>
    /// Called when leaving a task.  Validate the new parameter and put it 
    /// into arg list
    /// </summary>
    /// <param name="errorMsg">if returns false then this message should be displayed to user</param>
    /// <returns>true if data valid</returns>
    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;
        //
        // Save Correction Stream
        // 
        if (this.mControlCorrectionStreamList.SelectedItem != null)
        {
            this.SetParamValue(WorkflowArgs.ConnectGPSArgs.LastCorrectionStream, this.mControlCorrectionStreamList.SelectedItem.ToSmartString());
            //
            // save the index of chosen correction stream
            //
            if (mCorrectionStreamInfo.Count > 0) 
            {
                int index = this.mControlCorrectionStreamList.SelectedIndex;
                if (index >= 0)
                    this.SetIntParamValue(WorkflowArgs.ConnectGPSArgs.LastStreamIndex, this.mControlCorrectionStreamList.SelectedIndex);
                else
                    return false;
                this.SetBoolParamValue(WorkflowArgs.ConnectGPSArgs.LastStreamVrs, mCorrectionStreamInfo[index].bIsVrs != 0);
                this.SetBoolParamValue(WorkflowArgs.ConnectGPSArgs.LastStreamFee, mCorrectionStreamInfo[index].bFeeBased != 0);
                this.SetParamValue(WorkflowArgs.ConnectGPSArgs.LastStreamDescription, NLSmartString.FromFixedText(mCorrectionStreamInfo[index].sDescription));
            }
        }

        return true;
    }

    /// <summary>
    /// Called when user presses the Next and we are going straight to the action
    /// </summary>
    /// <returns></returns>
    protected override bool OnAction()
    {
        ReportGroupItem myReport = new ReportGroupItem(0u,
                                                       null, // value
                                                       null); // suffix

        myReport.AddItem(SCS900Strings.Lbl_InternetServerAddress, WorkflowArgs.ConnectGPSArgs.LastServerAddress.Value);
        myReport.AddItem(SCS900Strings.Lbl_InternetPort, WorkflowArgs.ConnectGPSArgs.LastPortNumber.Value);
        myReport.AddItem(SCS900Strings.Lbl_Stream, WorkflowArgs.ConnectGPSArgs.LastCorrectionStream.Value);
        this.Args.SetData("StreamSelReport", myReport);
        return true;
    }

    /// <summary>
    /// Event handler for when user chooses a different CS
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnCorrectionStreamChanged(object sender, EventArgs e)
    {
        int index = this.mControlCorrectionStreamList.SelectedIndex;
        
        // update
        if ((index >= 0) && (index < mCorrectionStreamInfo.Count))
        {
            // check to see if selected CS is VRS
            bool isVrs = (mCorrectionStreamInfo[index].bIsVrs == 1 ? true : false);
            NLSmartString isVrsStr = SCS900Strings.Value_No;
            NLSmartString descStr = null;
            NLSmartString vrsFeeStr = SCS900Strings.Value_No;

            if (isVrs)
                isVrsStr = SCS900Strings.Value_Yes;

            if (mCorrectionStreamInfo[index].bFeeBased == 1)
                vrsFeeStr = SCS900Strings.Value_Yes;
            else
                vrsFeeStr = SCS900Strings.Value_No;

            descStr = NLSmartString.FromFixedText(mCorrectionStreamInfo[index].sDescription);

            // update display of details about CS
            this.mControlStreamVRSInfo.StaticText = SCS900Strings.ValueLabelWithValueFormat(
                SCS900Strings.Lbl_VrsFee, vrsFeeStr);
            this.mControlStreamDetails.StaticText = SCS900Strings.ValueLabelWithValueFormat(
                SCS900Strings.Lbl_VrsDescription, descStr);
            this.mControlStreamOwner.StaticText = SCS900Strings.ValueLabelWithValueFormat(
                SCS900Strings.Lbl_Vrs, isVrsStr);

            // update the panel display to make user aware of selected CS
            this.RefreshPanelDisplay();
        }
    }

    /// <summary>
    /// On Destroy Panel
    /// </summary>
    protected override void OnDestroyPanel()
    {
        this.mControlCorrectionStreamList.OnSelectedItemChanged -= this.OnCorrectionStreamChanged;
    }

    /// <summary>
    /// Override the get task name so we can display the last selected correction stream 
    /// and allow the user to know easily what is currently selected 
    /// </summary>
    public override NLSmartString TaskName
    {
        get
        {
            if (WorkflowArgs.ConnectGPSArgs.LastCorrectionStream.IsValid)
            {
                if (!WorkflowArgs.ConnectGPSArgs.LastCorrectionStream.Value.IsEmpty())
                    return SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_DataStream, 
                        WorkflowArgs.ConnectGPSArgs.LastCorrectionStream.Value);
            }
            return SCS900Strings.Task_SelectDataStream;
        } // get
    } // public TaskName

    private class FetchNtripSourcesCommand : AsynchronousCommand
    {
        private CorrectionStreamTask parent;

        public FetchNtripSourcesCommand(CorrectionStreamTask parent)
            : base(parent)
        {
            this.parent = parent;
        }

        public override bool IsCancelEnabled { get { return true; } }
        /// <summary>
        /// Called by framework to begin executing command
        /// </summary>
        /// <returns>true if command OK</returns>
        protected override bool OnStart()
        {
            UpdateWaitMessageBox(SCS900Strings.Wait_GettingNtripSources);
            return true;
        }
    
        /// <summary>
        /// Called by framework to execute command
        /// </summary>
        /// <returns></returns>
        protected override bool OnExecute()
        {
            RTK_NTRIPSETTINGS ntripSettings = new RTK_NTRIPSETTINGS();

            // user name
            ntripSettings.sUserName = WorkflowArgs.ConnectGPSArgs.LastServerUsername.Value.ToString(); 
            // password
            ntripSettings.sPassword = WorkflowArgs.ConnectGPSArgs.LastServerPassword.Value.ToString(); 
            // host
            ntripSettings.sServerName = WorkflowArgs.ConnectGPSArgs.LastServerAddress.Value.ToString(); 
            // port number
            ntripSettings.iPort = (UInt32)WorkflowArgs.ConnectGPSArgs.LastPortNumber.IntValue;
            
            if (!GPSInterface.TheReceivers.GetVrsSourceTable(ref ntripSettings, 
                ref parent.mCorrectionStreamInfo, false))
            {
                return false;
            }
            return true;
        } // OnExecute 
        
        /// <summary>
        /// Called when process finishes. Show an error message if it failed
        /// </summary>
        /// <returns></returns>
        protected override bool OnFinish()
        {
            if (!IsSuccess)
                ShowErrorMessage(SCS900Strings.Err_FailedGettingNtripSources);
            return true;
        }

        /// <summary>
        /// Called if user cancels the operation. Stop operation
        /// </summary>
        /// <returns></returns>
        protected override bool OnCancel()
        {
            return true;
        }
    }// private class FetchNtripSourcesCommand : AsynchronousCommand
} // internal class CorrectionStreamTask : WorkflowPanelTask

internal class InternetOptionTask : WorkflowPanelTask
{
    private IGCComboBoxControl mControlInternetOption;

    /// <summary>
    /// Override the get task name
    /// </summary>
    public override NLSmartString TaskName { get { return SCS900Strings.Task_InternetOption; } }
    
    public InternetOptionTask(IWorkflowArgs args) : base(args)
    {
        this.SetActionButtonText(SCS900Strings.Btn_Select);
    }

    /// <summary>
    /// Populate the panel
    /// </summary>
    /// <param name="panel"></param>
    /// <returns></returns>
    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        // controls needed
        mControlInternetOption = UIFactory.CreateComboBoxControl();

        // 
        // Control mInternetOptionCombo properties
        // 
        mControlInternetOption.LabelText = SCS900Strings.Task_InternetOption;
        mControlInternetOption.AddItem(SCS900Strings.Item_SNM910);
        mControlInternetOption.AddItem(SCS900Strings.Item_Other);
        mControlInternetOption.WidthType = UIControlWidthType.Full;
        mControlInternetOption.SelectedIndex = WorkflowArgs.ConnectGPSArgs.BaseInternetOption.IntValue;
        mControlInternetOption.AutoPopupInTask = true;

        // add the control to the panel
        panel.AddControl(mControlInternetOption);

        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;
        if (mControlInternetOption.SelectedItem == SCS900Strings.Item_SNM910)
            this.SetIntParamValue(WorkflowArgs.ConnectGPSArgs.BaseInternetOption, 0);
        else
            this.SetIntParamValue(WorkflowArgs.ConnectGPSArgs.BaseInternetOption, 1);
        return true;
    }

    /// <summary>
    /// User selected next so valid and ready for action
    /// </summary>
    /// <returns></returns>
    protected override bool OnAction()
    {
        return true;
    }

    #region SkipComputation
    public bool IsSnm910Selected()
    {
        return WorkflowArgs.ConnectGPSArgs.BaseInternetOption.IntValue == 0
                        ? true : false;
    }


    public bool IsOtherInternetOption()
    {
        return !IsSnm910Selected();
    }
    #endregion  // eof 
} // internal class InternetOptionTask : WorkflowPanelTask
