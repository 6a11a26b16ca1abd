/*
 * Forwards tilt data from a tilt state to a bubble drawer and routes the drawer's clicks. The
 * constructor subscribes to the state's NewTilt event and the drawer's Clicked event, and Dispose
 * removes both handlers, so Dispose must be called to detach them. Tilt is blanked while the
 * e-bubble calibration is expired.
 */
using System;
using Brimeto.TELMELIX.Driver;
using Brimeto.TELMELIX.UI;
using Brimeto.TELMELIX.Driver.GPS;

namespace Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt
{
	/// <summary>
	/// Use this class to connect an IGCTiltBubbleDrawer of choice to a GnssSensorTiltState
	/// </summary>
	public class GnssTiltUIPassthrough : IDisposable
	{
		#region Variables
		private GnssSensorTiltState mTiltState;
		private IGCTiltBubbleDrawer mBubbleDrawer;
		public delegate void MouseUpCallBack();
		#endregion

		#region Properties
		private MouseUpCallBack _OnMouseUpCallBack;
		public MouseUpCallBack OnMouseUpCallBack
		{
			get { return _OnMouseUpCallBack; }
			set { _OnMouseUpCallBack = value; }
		}
		#endregion
		
		#region Constructors
		public GnssTiltUIPassthrough(GnssSensorTiltState tiltState, IGCTiltBubbleDrawer bubbleDrawer)
		{
			// Set Data vars
			mTiltState = tiltState;
			mBubbleDrawer = bubbleDrawer;

			// attach events
			AttachEvents();
		}
		#endregion

		#region IDisposable Functions
		public void Dispose()
		{
			// Remove events
			RemoveEvents();
		}
		#endregion

		#region Events
		private void AttachEvents()
		{
			mTiltState.NewTilt += new Action<GnssSensorTiltState.TiltEventData>(mTiltState_NewTilt);
			mBubbleDrawer.Clicked += new EventHandler<BubbleClickedEventArgs>(mBubbleDrawer_Clicked);
		}
		/// <summary>
		/// With fake GPS, a click outside the text area moves the emulated tilt and a click inside
		/// it goes to the callback. With a real receiver, only clicks outside the text area reach
		/// the callback.
		/// </summary>
		private void mBubbleDrawer_Clicked(object sender, BubbleClickedEventArgs e)
		{
			bool bInvokeCallback = false;
			if (GPSInterface.TheReceivers.IsFakeGPS)
			{
				bool bNotInText = !mBubbleDrawer.IsTextAreaClicked();
				if (bNotInText)
				{
					mTiltState.SetEmulatedTiltFocal(e.ClickedTiltX, e.ClickedTiltY);

					// Override the on screen keyboard, by stating we handled the event
					e.Handled = true;
				}
				else
				{
					bInvokeCallback = true;
				}
			}
			else
			{
				if (!mBubbleDrawer.IsTextAreaClicked())
					bInvokeCallback = true;
			}

			if (bInvokeCallback)
			{
				// With no callback set, the click is left unhandled and the on-screen keyboard is
				// not suppressed.
				if (OnMouseUpCallBack != null)
				{
					OnMouseUpCallBack();

					// Override the on screen keyboard, by stating we handled the event
					e.Handled = true;
				}
			}
		}
		/// <summary>
		/// Removes the same two handlers that AttachEvents adds.
		/// </summary>
		private void RemoveEvents()
		{
			mBubbleDrawer.Clicked -= new EventHandler<BubbleClickedEventArgs>(mBubbleDrawer_Clicked);
			mTiltState.NewTilt -= new Action<GnssSensorTiltState.TiltEventData>(mTiltState_NewTilt);
		}
		private void mTiltState_NewTilt(GnssSensorTiltState.TiltEventData tiltData)
		{
			// The expiry flag is static, so it applies to every tilt state. Null tilt values blank
			// the bubble while the antenna height is still updated.
			if (GnssSensorTiltState.eBubbleCalibrationExpired)
			{
				mBubbleDrawer.SetTilt(null, null);
			}
			else
			{
				mBubbleDrawer.SetTilt(tiltData.NewTiltX, tiltData.NewTiltY);
			}
			mBubbleDrawer.SetAntennaHeight(tiltData.AntennaHeight);
		}
		#endregion
	}
}
