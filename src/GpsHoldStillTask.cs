/*
 * Shows a multi-line hold-still message on a workflow panel, then runs an asynchronous receiver
 * startup command attached to the task through SetPostCommand. The command picks its path from the
 * stored last correction method. For RTX it only waits for a narrow-lane fixed solution. For any
 * other method it waits for a float solution, then sets precision thresholds, initializes
 * OmniSTAR, sends a seed position if one is chosen and starts OmniSTAR GSOF output. OnCancel sets
 * a manual-reset event, and both wait loops poll that event after each sleep.
 */
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.Notelib;
using WorkflowArgs = Brimeto.TELMELIX.Framework.WorkflowArgs;


class GpsHoldStillTask : WorkflowPanelTask
{
  
  #region Members

  IGCStaticTextControl m_txt;
  NLManualResetEvent m_cancelEvent;
  #endregion    

  public GpsHoldStillTask(IWorkflowArgs args)
    : base(args)
  {
    // The nested command is given this task as its owner; the panel methods below do no receiver
    // work themselves.
    SetPostCommand(new ReceiverStartupCommand(this));
  }


  #region Overrides

  public override Brimeto.Notelib.NLSmartString TaskName
  {
    get { return SCS900Strings.Task_OmniSTARInit; }
  }

  protected override bool OnCreatePanel(IGCExpandablePanel panel,
                                        IGCUIFactory UIFactory)
  {
    m_txt = UIFactory.CreateStaticTextControl();
    panel.AddControl(m_txt);

    m_txt.StaticText = SCS900Strings.Info_Gps_HoldStillBeforeStart;
    m_txt.IsMultiLine = true;

    return true;
  }

  /// <summary>
  /// There is no user input to check, so validation always succeeds.
  /// </summary>
  protected override bool OnValidateData(out Brimeto.Notelib.NLSmartString errorMsg)
  {
    errorMsg = null;
    return true;
  }

  protected override bool OnAction()
  {
    return true;
  }
  #endregion

  private class ReceiverStartupCommand : AsynchronousCommand
  {
    #region Constructor/Destructor

    public ReceiverStartupCommand(WorkflowPanelTask task)
      : base(task)
    {
      // The event starts non-signalled so that the wait loops do not stop on their first pass.
      m_cancelEvent = new NLManualResetEvent(false);
    }
    #endregion

    #region Members

    NLManualResetEvent m_cancelEvent;

    #endregion

    #region Overrides

    /// <summary>
    /// Wait message : display 'Omnistar system initializing'.
    /// </summary>
    protected override bool OnStart()
    {
      // Any stored value other than RTX, including one that is not set, shows the OmniSTAR
      // message.
      if (WorkflowArgs.ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)GPSCorrectionTypes.RTX)
      {
        UpdateWaitMessageBox(SCS900Strings.Wait_InitializingRtx);

      }
      else
      {
        UpdateWaitMessageBox(SCS900Strings.Wait_InitializingOmniSTAR);
      }
      return true;
    }


    /// <summary>
    /// Wait for an RTX solution, or initialize OmniSTAR with a seeding position and start the omnistar GSOF event
    /// </summary>
    protected override bool OnExecute()
    {
      // Clears a cancel signal left by an earlier run, since the event is manual-reset and stays
      // set after OnCancel.
      m_cancelEvent.Reset();
      if (WorkflowArgs.ConnectGPSArgs.LastCorrectionMethod.IntValue == (int)GPSCorrectionTypes.RTX)
      {
        // retry runs from 0 to 100 inclusive, which gives 101 passes of about 100 ms each, or
        // roughly 10 seconds at most. The loop ends silently on a fix, on timeout or on cancel.
        for (int retry = 0; retry <= 100; retry++)
        {
          IDeviceData lastPosition;
          if (GPSInterface.TheReceivers.GetLastRawPosition(out lastPosition))
          {
            // A failed read, a null value or data that is not GPS data just falls through to the
            // sleep and the next pass.
            if ((lastPosition != null) && (lastPosition.GetDataType() == DeviceDataType.GPS_DEVICE_DATA_TYPE))
            {
              GpsDeviceData gpsPosition = (GpsDeviceData)lastPosition;
              if (gpsPosition.GPSData.SolutionType == rtkSolutionType.rtk_solution_type_Narrow_Lane_Fixed)
              {
                break;
              }
            }
          }

          System.Threading.Thread.Sleep(100);
          // WaitOne(0) checks the event without blocking, so a cancel is seen at most one sleep,
          // about 100 ms, after OnCancel.
          if (m_cancelEvent.WaitOne(0))
          {
            break;
          }
        }
        // Returns true whether or not a fixed solution was reached.
        return true;
      }

      for (int retry = 0; retry <= 100; retry++)
      {
        IDeviceData lastPosition;
        if (GPSInterface.TheReceivers.GetLastRawPosition(out lastPosition))
        {
          if ((lastPosition != null) && (lastPosition.GetDataType() == DeviceDataType.GPS_DEVICE_DATA_TYPE))
          {
            GpsDeviceData gpsPosition = (GpsDeviceData)lastPosition;
            // Either an L1 float or a narrow-lane float solution ends the wait. The timeout is the
            // same 101 passes as the RTX loop.
            if ((gpsPosition.GPSData.SolutionType == rtkSolutionType.rtk_solution_type_L1_Float) || (gpsPosition.GPSData.SolutionType == rtkSolutionType.rtk_solution_type_Narrow_Lane_Float))
            {
              break;
            }
          }
        }

        System.Threading.Thread.Sleep(100);
        if (m_cancelEvent.WaitOne(0))
        {
          // A cancel only ends this wait; the thresholds, initialization, seeding and GSOF start
          // below still run.
          break;
        }
      }
      GPSInterface.TheReceivers.SetReceiverPrecisionThresholds(WorkflowArgs.ConnectGPSArgs.LastGpsHorzPrecision.DoubleValue, WorkflowArgs.ConnectGPSArgs.LastGpsVertPrecision.DoubleValue);

      // reset is true only when no init option has been stored.
      bool reset = false;
      if (WorkflowArgs.ConnectGPSArgs.LastOmnistarInitOption.IntValue == (int)OmnistarInitType.NOT_SET)
      {
        reset = true;
      }

      GPSInterface.TheReceivers.InitializeOmnistar(reset);

      //Send seeding position
      if (WorkflowArgs.ConnectGPSArgs.LastOmnistarInitOption.IntValue != (int)OmnistarInitType.NOT_SET)
      {
        // Only the known-point and last-location options send a seed; any other stored value goes
        // straight to the GSOF start.
        switch (WorkflowArgs.ConnectGPSArgs.LastOmnistarInitOption.IntValue)
        {
          case (int)OmnistarInitType.UseKnownPoint:
            
            // The control point is looked up by the name stored as LastKnownPoint.
            NLLocation seeding = GPSInterface.TheReceivers.GetLocOfCtrlPt(WorkflowArgs.ConnectGPSArgs.LastKnownPoint.StringValue);

            GPSInterface.TheReceivers.SendLastKnownPointAsSeed(seeding);

            break;

          case (int)OmnistarInitType.UseLastLocation:
            GeodeticLocation location = new GeodeticLocation();
            CVariance variance = new CVariance();

            // The seed is built from the stored latitude, longitude and height, with stored sigmas
            // for north, east and up.
            location.SetGeoLocation(WorkflowArgs.ConnectGPSArgs.LastSeedingLatitude.DoubleValue, 
              WorkflowArgs.ConnectGPSArgs.LastSeedingLongitude.DoubleValue, 
              WorkflowArgs.ConnectGPSArgs.LastSeedingHeight.DoubleValue);

            variance.SetVariances(
              WorkflowArgs.ConnectGPSArgs.LastSeedingSigmaNorth.DoubleValue,
              WorkflowArgs.ConnectGPSArgs.LastSeedingSigmaEast.DoubleValue,
              WorkflowArgs.ConnectGPSArgs.LastSeedingSigmaUp.DoubleValue);

            GPSInterface.TheReceivers.SendSeedingPosition(location, variance);
            break;
            
        }
      }
      GPSInterface.TheReceivers.StartOmnistarGSOF();
      return true;
    }

    protected override bool OnFinish()
    {
      return true;
    }

    protected override bool OnCancel()
    {
      UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
      // The wait message changes first, then the event is set. The event stays signalled until the
      // next OnExecute resets it.
      m_cancelEvent.Set();
      return true;
    }

    public override bool IsCancelEnabled
    {
      get
      {
        return true;
      }
    }

    #endregion
  }
}
