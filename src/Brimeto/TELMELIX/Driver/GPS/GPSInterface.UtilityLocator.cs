/*
 * Groups the cellular service-plan records (country, then provider, then plan), a base-station
 * summary and an INS state enum with the receiver helpers for tilt tolerance, dynamic tilt,
 * antenna measure methods, base location and the utility locator link. The utility locator path
 * runs in order: ConnectToUtilityLocator opens a Bluetooth link, gets a locator handle, stores it
 * in m_activeUtilityLocator and registers HandleUtilityLocatorData as the native data callback.
 * Each reading then goes through OnNewRadioDetectionData to the subscribers of
 * NewRadioDetectionData as a RadioDetectionEventArg. DisconnectUtilityLocator releases the handle
 * and clears it, which IsConnectedToUtilityLocator reads.
 */
using System;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Utilities;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using System.Windows.Forms;

using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.Framework.Converter;
using Brimeto.TELMELIX.Framework.Settings;
using Brimeto.TELMELIX.Driver.GPS.Workflows.Tilt;
using Brimeto.TELMELIX.Driver.Instrument;

namespace Brimeto.TELMELIX.Driver.GPS
{
    public partial class GPSInterface : IComponentObject, IPositionInterface
    {
        #region Local variables

        public struct SERVICEPLANINFO
        {
            #region Public Variables
            public string sPlanname;
            public string sAPN;
            public string sDialString;
            public string sUsername;
            public string sPassword;
            public bool isTypical;
            #endregion
            /// <summary>
            /// The constructor always sets isTypical to false, so a caller that wants a plan marked
            /// as typical must set the field afterwards.
            /// </summary>
            public SERVICEPLANINFO(string plan, string apn, string dialstring, string username, string password)
            {
                sPlanname = plan;
                sAPN = apn;
                sDialString = dialstring;
                sUsername = username;
                sPassword = password;
                isTypical = false;
            }
        }

        /// <summary>
        /// The constructor starts with an empty plan list, but a default instance of this struct
        /// leaves planList null. Copies of the struct share the same list object.
        /// </summary>
        public struct SERVICEPROVIDERINFO
        {
            #region Public Variables
            public string sProvider;
            public List<SERVICEPLANINFO> planList;
            #endregion
            public SERVICEPROVIDERINFO(string sName)
            {
                sProvider = sName;
                planList = new List<SERVICEPLANINFO>();
            }
        }

        /// <summary>
        /// As with the provider struct, only the constructor creates providerList, and a default
        /// instance leaves it null.
        /// </summary>
        public struct SERVICECOUNTRYSINFO
        {
            #region Public Variables
            public string sCountry;
            public List<SERVICEPROVIDERINFO> providerList;
            #endregion
            public SERVICECOUNTRYSINFO(string sName)
            {
                sCountry = sName;
                providerList = new List<SERVICEPROVIDERINFO>();
            }
        }

        public struct MultiBaseInfo
        {
            #region Public Variables
            public string baseName;
            public int iReception;
            public int iStationIndex;
            #endregion
            public MultiBaseInfo(string name, int reception, int index)
            {
                baseName = name;
                iReception = reception;
                iStationIndex = index;
            }
        }

        /// <summary>
        /// INSinvalid at -1 keeps an unknown or failed state apart from a plain disabled state at
        /// 0.
        /// </summary>
        public enum INSstate
        {
            INSinvalid = -1,
            INSdisabled = 0,
            INSenabled = 1
        }

        #endregion

        #region Methods - Public

        #region Utility Locator methods

        private void UpdateTiltToleranceState(double? radX, double? radY)
        {
            // Starts as out of tolerance, so a missing X or Y reading leaves the state out of
            // tolerance.
            isOutOfTiltTolerance = true;

            if (radX != null && radY != null)
            {
                double x;
                double y;
                CalculateBubblePosition(radX.Value, radY.Value, out x, out y);

                // Both points negate their Y value, so the centre and the bubble are compared in
                // the same flipped frame.
                NLLocation centerPos = new NLLocation(bubbleDiameter / 2d, -(bubbleDiameter / 2d));
                NLLocation bubblePos = new NLLocation(x, -y);
                double distance;
                centerPos.Inverse(bubblePos, out distance);

                // Only this comparison of the sensor's tilt error with the configured tolerance
                // decides the state; the refinement below can only move an over-tolerance result
                // back to within tolerance.
                isOutOfTiltTolerance = GnssSensorTiltState.TiltErrorInMeters > eBubbleSettingsArgs.eBubbleTiltTolerance.DoubleValue;
                if (isOutOfTiltTolerance)
                {
                    // Values that look equal at the displayed precision count as within tolerance.
                    NLSmartString tolerance = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Distance).ToString(eBubbleSettingsArgs.eBubbleTiltTolerance.DoubleValue, false, true, 3);
                    NLSmartString tiltError = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Distance).ToString(GnssSensorTiltState.TiltErrorInMeters, false, true, 3);
                    isOutOfTiltTolerance = !tolerance.Equals(tiltError);
                }
            }
        }
        /// <summary>
        /// Despite the parameter names, x and y are the tilt inputs and radX and radY are the
        /// output pixel positions. Zero tilt on both axes gives bubbleDiameter / 2 for both
        /// outputs, which is the bubble's centre.
        /// </summary>
        private void CalculateBubblePosition(double x, double y, out double radX, out double radY)
        {
            // A higher sensitivity setting makes this factor larger, so the same tilt moves the
            // bubble fewer pixels.
            double oneRadIsOnePixel = eBubbleSettingsArgs.eBubbleSensitivity.IntValue * 0.0001454441043328608;
            // The scale comes from the primary screen's pixel width divided by 25.4 and then by
            // the sensitivity factor, so it changes with the screen's resolution.
            double valueInPixels = (Screen.PrimaryScreen.Bounds.Width / 25.4f) / oneRadIsOnePixel;

            // X is negated and Y is not, so on the X axis the bubble moves against the tilt.
            radX = -x * valueInPixels + bubbleDiameter / 2;
            radY = y * valueInPixels + bubbleDiameter / 2;
        }

        /// <summary>
        /// The install option is required first. After that, a fake chinstrap receiver or a
        /// receiver that reports dynamic tilt support is enough to return true.
        /// </summary>
        public bool HasDynamicTiltOption()
        {
            if (Application.IsOptionInstalled(InstallOption.DYNAMIC_TILT_COMPENSATION))
            {
                if (TheReceivers.IsFakeChinstrap)
                    return true;
                if (instance.DoesReceiverSupportDynamicTiltCompensation())
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Besides answering the question, this changes receiver state. On a chinstrap receiver it
        /// turns INS off if it is enabled and resets dynamic model 3 to 0. The two checks are
        /// independent, so both changes can happen in one call.
        /// </summary>
        public bool NeedRebootAfterTurningOffDynamicTiltMode()
        {
            bool shouldReboot = false;

            if (IsCurrentReceiverChinstrap())
            {
                if (INSenabled() == INSstate.INSenabled)
                {
                    EnableINS(false);
                    shouldReboot = true;
                }

                if (TheReceivers.CurrentDynamicModel() == 3)
                {
                    TheReceivers.SetDynamicModel(0);
                    shouldReboot = true;
                }
            }

            return (shouldReboot);
        }
        #endregion

        /// <summary>
        /// The method starts from the current antenna, puts the requested method into iMeasureTo
        /// and clears strMeasureTo. GetAntennaParameters then fills in the name for that method,
        /// and the name is translated before it is returned.
        /// </summary>
        public NLSmartString GetMeasureMethodName(int method)
        {
            GpsAPIWrapper.RTK_ANTENNAINFO eAntenna;
            TheReceivers.GetAntenna(true, out eAntenna);
            eAntenna.iMeasureTo = method;
            eAntenna.strMeasureTo = "";

            TheReceivers.GetAntennaParameters(ref eAntenna);

            return GpsAPIWrapper.GetTranslatedMeasureToMethodName(eAntenna.strMeasureTo);
        }

        /// <summary>
        /// With no active receiver the method returns true and nothing is updated, so a caller
        /// cannot tell this case from a success.
        /// </summary>
        public bool UpdateBaseLocation(double dLat, double dLng, double dHt)
        {
            IntPtr recvrPtr = ReceiverManager.GetActiveReceiver();
            if (recvrPtr != IntPtr.Zero)
            {
                return GpsAPIWrapper.rtkUpdateBaseLocation(recvrPtr, dLat, dLng, dHt);
            }
            return true;
        }

        #endregion

        /********************************************
        * Utility Locator functions
        *
        * These are used to control a utility locator
        * ******************************************/
        #region Utility Locator functions

        /// <summary>
        /// This function connects to a remote utility locator device.
        /// </summary>
        /// <param name="address">Bluetooth address of the remote device. </param>
        public bool ConnectToUtilityLocator(UInt64 address, NLManualResetEvent cancelEvent)
        {
            IntPtr btConnection = GpsAPIWrapper.rtkCreateBtConnection(ref address, true);
            if (btConnection == IntPtr.Zero)
                return false;
            // If the connect attempt fails, the new Bluetooth connection object is released so it
            // is not left in use.
            if (!GpsAPIWrapper.rtkConnectToBtDevice(btConnection))
            {
                GpsAPIWrapper.rtkUnUseObject(btConnection);
                return false;
            }

            // The locator handle is stored before the zero check, so a failed attempt leaves
            // m_activeUtilityLocator at zero. The Bluetooth connection is released in both cases
            // once the locator attempt has been made.
            IntPtr utilLocator = GpsAPIWrapper.rtkConnectToUtilityLocator(btConnection);
            m_activeUtilityLocator = utilLocator;
            GpsAPIWrapper.rtkUnUseObject(btConnection);
            if (utilLocator == IntPtr.Zero)
                return false;

            // The delegate is kept in a field so the garbage collector does not reclaim it while
            // native code still holds the callback.
            utilityLocatorCallback = new GpsAPIWrapper.UTILITY_LOCATOR_PROC(HandleUtilityLocatorData);
            GpsAPIWrapper.rtkSetUtilityLocatorDataCallback(utilLocator, utilityLocatorCallback);

            return true;
        }

        /// <summary>
        /// Checks whether or not a utility locator is connected.
        /// </summary>
        public bool IsConnectedToUtilityLocator()
        {
            // Only the stored handle is checked; the Bluetooth link itself is not probed.
            if (m_activeUtilityLocator != IntPtr.Zero)
                return true;
            return false;
        }

        /// <summary>
        /// Disconnects the currently connected utility locator.
        /// </summary>
        public bool DisconnectUtilityLocator()
        {
            // Calling this with no locator connected does nothing and still returns true, so
            // repeated calls are harmless.
            if (m_activeUtilityLocator == IntPtr.Zero)
                return true;

            GpsAPIWrapper.rtkDisconnectUtilityLocator(m_activeUtilityLocator);
            GpsAPIWrapper.rtkUnUseObject(m_activeUtilityLocator);
            // Clearing the handle makes IsConnectedToUtilityLocator return false and turns later
            // disconnect calls into no-ops.
            m_activeUtilityLocator = IntPtr.Zero;
            return true;
        }

        /// <summary>
        /// For Utility Locator: Add delegate to trap on new data to be received.
        /// </summary>
        public event NewRadioDetectionDataDelegate NewRadioDetectionData
        {
            // The add and remove accessors lock on the instance, so concurrent subscribe and
            // unsubscribe calls are serialized.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                radioDetectionCallback += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                radioDetectionCallback -= value;
            }
        }

        /// <summary>
        /// Raises the event on the calling thread; with no subscribers the reading is dropped.
        /// </summary>
        public void OnNewRadioDetectionData(string RadioData)
        {
            if (radioDetectionCallback != null)
                radioDetectionCallback(this, new RadioDetectionEventArg(RadioData));
        }

        /************************************************
        * Event handling functions, private
        * **********************************************/

        private void HandleUtilityLocatorData([In] ref GpsAPIWrapper.RTK_UTILITY_LOCATOR_DATA data)
        {
            // Only the locator's text string is passed on to subscribers; other fields of the
            // native record are not forwarded.
            OnNewRadioDetectionData(data.utilityLocatorString);
        }

        #endregion

        // Type definitions for event handlers
        public delegate void NewStatusDataDelegate(object sender, StatusUpdateEventArg e);
        public delegate void NewPositionDataDelegate(object sender, PositionUpdateEventArg e);
        public delegate void NewSatInfoDelegate(object sender, SatInfoUpdateEventArg e);
        public delegate void NewRadioDetectionDataDelegate(object sender, RadioDetectionEventArg e);
    }

    /// <summary>
    /// A reading received from the connected utility locator.
    /// </summary>
    public class RadioDetectionEventArg : EventArgs
    {
        public RadioDetectionEventArg(string radioData)
        {
            RadioData = radioData;
        }

        /// <summary>
        /// RadioData can only be set by the constructor, so a handler cannot change the reading
        /// seen by other handlers.
        /// </summary>
        public string RadioData { get; private set; }
    }
}
