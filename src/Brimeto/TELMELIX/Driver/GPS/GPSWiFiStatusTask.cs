/*
 * Shows the receiver's Wi-Fi client status (base SSID, signal strength and IP address) in a
 * workflow panel. OnCreatePanel builds three label/value pairs that start with a wait text,
 * subscribes to the receiver's NewStatusData event and queues a thread-pool loop. About once a
 * second that loop queries the receiver and stores formatted strings under a lock on
 * m_ThreadDoneEvent. The status-data handler compares those strings with the ones last shown,
 * updates only the controls that changed and refreshes the panel once. OnDestroyPanel
 * unsubscribes, signals the stop event and blocks until the loop sets the done event.
 */
using System;
using System.Text;
using System.Threading;

using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Driver.Instrument;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;

namespace Brimeto.TELMELIX.Driver.GPS
{
	public class GpsWifiStatusTask : WorkflowPanelTask
	{
		protected IGCStaticTextControl m_ConnectedBaseLabel;
		protected IGCStaticTextControl m_ConnectedBase;
		protected IGCStaticTextControl m_WifiStrengthLabel;
		protected IGCStaticTextControl m_WifiStrength;
		protected IGCStaticTextControl m_IpLabel;
		protected IGCStaticTextControl m_IpAddress;

		public override NLSmartString TaskName
		{
			get
			{
				return SCS900Strings.Task_WlanInfo;
			}
		}

		/// <summary>
		/// Each m_s string is written by the polling thread, and its m_sLast partner holds what the
		/// matching control currently shows.
		/// </summary>
		protected NLSmartString m_sConnectedBase;
		protected NLSmartString m_sLastConnectedBase;
		protected NLSmartString m_sWifiStength;
		protected NLSmartString m_sLastWifiStrength;
		protected NLSmartString m_sIpAddress;
		protected NLSmartString m_sLastIpAddress;

		/// <summary>
		/// Also used as the lock object for the three shared strings, and set when the polling loop
		/// exits.
		/// </summary>
		protected NLManualResetEvent m_ThreadDoneEvent = new NLManualResetEvent(false);
		protected NLManualResetEvent m_ThreadStopEvent = new NLManualResetEvent(false);

		public GpsWifiStatusTask(IWorkflowArgs args) : base(args)
		{
			SetActionButtonText(SCS900Strings.Btn_Close);
		}

		/// <summary>
		/// Reads under the same lock the polling thread holds while writing, as do the two getters
		/// below.
		/// </summary>
		protected NLSmartString GetBaseSSID()
		{
			lock (m_ThreadDoneEvent)
			{
				return m_sConnectedBase;
			}
		}

		protected NLSmartString GetWifiStength()
		{
			lock (m_ThreadDoneEvent)
			{
				return m_sWifiStength;
			}
		}

		protected NLSmartString GetIpAddress()
		{
			lock (m_ThreadDoneEvent)
			{
				return m_sIpAddress;
			}
		}

		/// <summary>
		/// A value is published only when both the configuration read and the connection-status
		/// read succeed, so a failed read leaves the previous strings on screen.
		/// </summary>
		protected void ProcessGpsStatusThread(object ignored)
		{
			do
			{
				// WaitOne returns true as soon as the stop event is set, so shutdown does not wait
				// out the full second.
				if (m_ThreadStopEvent.WaitOne(1000)) // sleep but can be woken up
					break;

				int  iStrength = 0;
				bool fBaseSSID;
				StringBuilder IPaddrSB = new StringBuilder(20);
				StringBuilder SSIDSB = new StringBuilder(40);

				fBaseSSID = GPSInterface.TheReceivers.GetWiFiClientConfiguration(SSIDSB);
				if (fBaseSSID)
				{
					if (GPSInterface.TheReceivers.GetWiFilClientConnectionStatus(ref iStrength, IPaddrSB))
					{
						lock (m_ThreadDoneEvent)
						{
							// Scales the raw 0–255 strength to a truncated percentage, for example
							// 128 gives 128/255*100 = 50.19, shown as "50%".
							int signalPercent = (int) (((double) iStrength) / 255 * 100);
							m_sIpAddress = NLSmartString.FromFixedText(IPaddrSB.ToString());
							m_sConnectedBase = NLSmartString.FromFixedText(SSIDSB.ToString());
							m_sWifiStength = NLSmartString.FromFixedText(signalPercent.ToString() + "%");
						}
					}
				}
			} while (!m_ThreadStopEvent.WaitOne(0));

			// OnDestroyPanel blocks on this event, so it must be set on every exit path of the
			// loop.
			m_ThreadDoneEvent.Set();
		}

		/// <summary>
		/// Seeding the strings before the controls are built makes each control and its Last copy
		/// start equal, so the first real value counts as a change.
		/// </summary>
		protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
		{
			m_sConnectedBase = SCS900Strings.Wait_PleaseWait;
			m_sWifiStength = SCS900Strings.Wait_PleaseWait;
			m_sIpAddress = SCS900Strings.Wait_PleaseWait;

			// Connected base STAtic TEXT Label
			m_ConnectedBaseLabel = UIFactory.CreateStaticTextControl();
			m_ConnectedBaseLabel.StaticTextLabel = SCS900Strings.Lbl_BaseSSID;
			m_ConnectedBaseLabel.HasBorder = false;
			// The label takes the full width in portrait and shares the row with its value in
			// landscape.
			m_ConnectedBaseLabel.AutoWidth = UIFactory.IsPortrait ? 100 : 40;
			panel.AddControl(m_ConnectedBaseLabel);

			// Connected base STAtic TEXT CONTROL
			m_ConnectedBase = UIFactory.CreateStaticTextControl();
			m_ConnectedBase.HasBorder = false;
			m_ConnectedBase.AutoWidth = UIFactory.IsPortrait ? 100 : 60;
			m_ConnectedBase.IsMultiLine = true;
			m_ConnectedBase.StaticText = m_sConnectedBase;
			m_sLastConnectedBase = m_sConnectedBase;
			panel.AddControl(m_ConnectedBase);

			// Wi-Fi strength STAtic TEXT LABEL
			m_WifiStrengthLabel = UIFactory.CreateStaticTextControl();
			m_WifiStrengthLabel.StaticTextLabel = SCS900Strings.Lbl_Reception;
			m_WifiStrengthLabel.HasBorder = false;
			m_WifiStrengthLabel.AutoWidth = 40;
			panel.AddControl(m_WifiStrengthLabel);

			// Wi-Fi strength STATic TEXT CONTROL
			m_WifiStrength = UIFactory.CreateStaticTextControl();
			m_WifiStrength.HasBorder = false;
			m_WifiStrength.AutoWidth = 60;
			m_WifiStrength.StaticText = m_sWifiStength;
			m_sLastWifiStrength = m_sWifiStength;
			panel.AddControl(m_WifiStrength);

			// IP address STAtic TEXT LABEL
			m_IpLabel = UIFactory.CreateStaticTextControl();
			m_IpLabel.StaticTextLabel = SCS900Strings.Lbl_IpAddress;
			m_IpLabel.HasBorder = false;
			m_IpLabel.AutoWidth = 40;
			panel.AddControl(m_IpLabel);

			// IP address STATic TEXT CONTROL
			m_IpAddress = UIFactory.CreateStaticTextControl();
			m_IpAddress.HasBorder = false;
			m_IpAddress.AutoWidth = 60;
			m_IpAddress.StaticText = m_sIpAddress;
			m_sLastIpAddress = m_sIpAddress;
			panel.AddControl(m_IpAddress);

			// Screen updates are driven by receiver status events, not by the polling loop, which
			// only stores values.
			GPSInterface.TheReceivers.NewStatusData += new GPSInterface.NewStatusDataDelegate(GPSManager_NewStatusData);

			// Both events are reset before queuing so that a panel created again after a destroy
			// starts a fresh loop instead of one that exits at once.
			m_ThreadDoneEvent.Reset();
			m_ThreadStopEvent.Reset();
			ThreadPool.QueueUserWorkItem(ProcessGpsStatusThread);
			return true;
		}

		protected override void OnDestroyPanel()
		{
			base.OnDestroyPanel();

			// Basically wait for thread to stop
			GPSInterface.TheReceivers.NewStatusData -= new GPSInterface.NewStatusDataDelegate(GPSManager_NewStatusData);
			m_ThreadStopEvent.Set();
			m_ThreadDoneEvent.WaitOne();
		}

		protected override bool OnValidateData(out NLSmartString errorMsg)
		{
			errorMsg = null;
			return true;
		}

		protected override bool OnAction()
		{
			return true; // success
		}

		#region GPSManager_NewStatusData
		/// <summary>
		/// Runs once per receiver status event, reading each shared string through its locked
		/// getter and updating only the values that differ from what is shown.
		/// </summary>
		public void GPSManager_NewStatusData(Object sender, Framework.Position.StatusUpdateEventArg NewStatusDataArgs)
		{
			bool fRefreshNeeded = false;
			do
			{
				if (m_sLastConnectedBase != GetBaseSSID())
				{
					m_sLastConnectedBase = GetBaseSSID();
					m_ConnectedBase.StaticText = m_sLastConnectedBase;
					fRefreshNeeded = true;
				}
					
				if (m_sLastWifiStrength != GetWifiStength())
				{
					m_sLastWifiStrength = GetWifiStength();
					m_WifiStrength.StaticText = m_sLastWifiStrength;
					fRefreshNeeded = true;
				}
					
				if (m_sLastIpAddress != GetIpAddress())
				{
					m_sLastIpAddress = GetIpAddress();
					m_IpAddress.StaticText = m_sLastIpAddress;
					fRefreshNeeded = true;
				}

			} while (false);
			// Redraws once, and only when at least one control was changed.
			if (fRefreshNeeded)
			{
				RefreshPanelDisplay();
			}
		}
		#endregion
	}
}
