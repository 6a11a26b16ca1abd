/*
 * Wraps receiver and radio handles from ReceiverManager around GpsAPIWrapper calls for base and
 * rover setup, WiFi status, position and satellite queries, and classifying RTK solution types.
 * Most methods first fetch the active receiver handle and, when it is IntPtr.Zero, return
 * fallbackResult without touching the native layer, sometimes after filling outputs with test
 * values. Coordinate helpers go through the projection engine of ReceiverManager's shape object
 * database. CheckIfRadioChannelClear is the longest path: it configures the radio and correction
 * stream, then polls with timeouts and a cancel event for incoming corrections and base
 * information.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Utilities;
using Brimeto.TELMELIX.Framework.WorkflowArgs;

namespace Brimeto.TELMELIX.Driver.GPS
{
    public partial class GPSInterface : IComponentObject, IPositionInterface
    {
        /// <summary>
        /// With no active receiver, iRssi is set to 93 and fallbackResult is returned. Otherwise
        /// the native call fills iRssi and the caller's ipAddress builder and supplies the result.
        /// </summary>
        public bool GetWiFilClientConnectionStatus(ref Int32 iRssi, StringBuilder ipAddress)
        {
            IntPtr rtkGPS = ReceiverManager.GetActiveReceiver();

            if (rtkGPS == IntPtr.Zero)
            {
                iRssi = 93;
                ipAddress = new StringBuilder("");
                return fallbackResult;
            }

            return GpsAPIWrapper.rtkGetWiFilClientConnectionStatus(rtkGPS, ref iRssi, ipAddress);
        }

        /// <summary>
        /// The native call writes the SSID into the caller's builder; with no receiver,
        /// fallbackResult is returned instead.
        /// </summary>
        public bool GetWiFiClientConfiguration(StringBuilder ssid)
        {
            IntPtr rtkGPS = ReceiverManager.GetActiveReceiver();

            if (rtkGPS == IntPtr.Zero)
            {
                ssid = new StringBuilder("test");
                return fallbackResult;
            }

            return GpsAPIWrapper.rtkGetWiFiClientConfiguration(rtkGPS, ssid);
        }

        /// <summary>
        /// Once a receiver is present, this returns true whatever the native setters do. A rover is
        /// given port 2101 twice with an empty host string, and a base is given port 2101.
        /// </summary>
        public bool ConfigureReceiverTcpIpPort(bool bRover)
        {
            IntPtr rtkGPS = ReceiverManager.GetActiveReceiver();

            if (rtkGPS == IntPtr.Zero)
            {
                return fallbackResult;
            }

            if (bRover)
            {
                GpsAPIWrapper.rtkSetTcpIpRover(rtkGPS, 2101, "", 2101);
            }
            else
            {
                GpsAPIWrapper.rtkSetTcpIpBase(rtkGPS, 2101);
            }

            return (true);
        }

        /// <summary>
        /// Unlike most members here, this checks ReceiverManager and its shape object database for
        /// null and returns null rather than throwing.
        /// </summary>
        public IProjectionEngine GetProjectionEngine()
        {
            if (ReceiverManager == null || ReceiverManager.GetShapeObjectDB() == null)
                return null;
            return ReceiverManager.GetShapeObjectDB().GetProjectionEngine();
        }

        /// <summary>
        /// The plane location is passed to the projection engine as y, x, z in that order. The
        /// geodetic result is sent as a seed with a default-constructed CVariance.
        /// </summary>
        public bool SendLastKnownPointAsSeed(NLLocation loc)
        {
            double dLat;
            double dLng;
            double dHt;

            ReceiverManager.GetShapeObjectDB().GetProjectionEngine().PlaneToGeodeticCoordinate(loc.y, loc.x, loc.z, out dLat, out dLng, out dHt);

            GeodeticLocation geodLoc = new GeodeticLocation(dLat, dLng, dHt);
            CVariance variance = new CVariance();
            return SendSeedingPosition(geodLoc, variance);
        }

        /// <summary>
        /// Scans the control points in order and stops at the first whose Name attribute equals
        /// pointname. If nothing matches, the loop leaves i equal to Count and an invalid location
        /// is returned. For example, with 3 points and no match, i ends at 3.
        /// </summary>
        public NLLocation GetLocOfCtrlPt(string pointname)
        {
            int i;
            List<IGCPoint> control = GetControlPoints(false);

            for (i = 0; i < control.Count; i++)
            {
                if (control[i][PointAttributes.Name].Equals(pointname))
                    break;
            }

            if (i >= control.Count)
                return NLLocation.GetInvalidLoc();

            return control[i].Location;
        }

        /// <summary>
        /// Delegates to the projection engine with the same argument order. There is no null check,
        /// so ReceiverManager and its database must already exist.
        /// </summary>
        public double CalculateDistanceBetweenTwoLLHs(double dLat1, double dLng1, double dHt1, double dLat2, double dLng2, double dHt2)
        {
            return ReceiverManager.GetShapeObjectDB().GetProjectionEngine().CalculateDistanceBetweenTwoLLHs(dLat1, dLng1, dHt1, dLat2, dLng2, dHt2);
        }
        public bool StartOmnistarGSOF()
        {
            IntPtr rtkGPS = ReceiverManager.GetActiveReceiver();

            if (rtkGPS == IntPtr.Zero)
                return fallbackResult;

            return GpsAPIWrapper.rtkStartOmnistarGSOF(rtkGPS);
        }

        /// <summary>
        /// dataIn is passed by ref to the native call, so it is a local copy of the caller's
        /// struct.
        /// </summary>
        public bool ReceiverSetBaseMode(GpsAPIWrapper.RTK_BASEINPUTDATA_NEW dataIn)
        {
            IntPtr rtkGPS = ReceiverManager.GetActiveReceiver();

            if (rtkGPS == IntPtr.Zero)
                return fallbackResult;

            return GpsAPIWrapper.rtkReceiverSetBaseModeNew(rtkGPS, ref dataIn);
        }

        /// <summary>
        /// With no receiver, basePos gets the TESTLAT, TESTLNG and TESTHT values before
        /// fallbackResult is returned. Otherwise the native call also receives the baseAntennaInfo
        /// field by reference.
        /// </summary>
        public bool ReceiverGetAutoPosForBase(ref GpsAPIWrapper.RTK_POSITIONOUTPUTDATA_V3 basePos)
        {
            IntPtr rtkGPS = ReceiverManager.GetActiveReceiver();

            if (rtkGPS == IntPtr.Zero)
            {
                basePos.dLat = TESTLAT();
                basePos.dLng = TESTLNG();
                basePos.dHt = TESTHT();

                return fallbackResult;
            }

            return GpsAPIWrapper.rtkReceiverGetAutoPosForBaseV3(rtkGPS, 3, ref baseAntennaInfo, ref basePos);
        }

        /// <summary>
        /// Needs both handles. A missing receiver yields fallbackResult, but a missing radio yields
        /// false. The radio's device connection is what the base correction stream is sent out on.
        /// </summary>
        public bool SetBaseOutgoingCorrectionStream(GpsAPIWrapper.rtkStreamTypes streamType)
        {
            IntPtr rtkGPS = ReceiverManager.GetActiveReceiver();
            if (rtkGPS == IntPtr.Zero)
                return fallbackResult;

            IntPtr rtkRadio = ReceiverManager.GetActiveRadio();
            IntPtr radioConnection;
            if (rtkRadio == IntPtr.Zero)
            {
                radioConnection = IntPtr.Zero;
                return false;
            }
            else
            {
                radioConnection = GpsAPIWrapper.rtkGetDeviceConnection(rtkRadio);
                return GpsAPIWrapper.rtkSetBaseOutgoingCorrectionStream(rtkGPS, radioConnection, streamType);
            }
        }

        /// <summary>
        /// Returns the native call's success and leaves rtkPosData to be filled by it.
        /// </summary>
        public bool GetCurrentPosition(ref GpsAPIWrapper.RTK_POSITIONOUTPUTDATA_V3 rtkPosData)
        {
            IntPtr rtkGPS = ReceiverManager.GetActiveReceiver();

            if (rtkGPS == IntPtr.Zero)
                return fallbackResult;

            if (GpsAPIWrapper.rtkReturnGpsPositionV3(rtkGPS, ref rtkPosData))
                return true;

            return false;
        }

        /// <summary>
        /// Always returns true. svData is replaced only when a last satellite snapshot exists and
        /// is otherwise left as the caller passed it.
        /// </summary>
        public bool GetCurrentSVInfo(ref gpsSvOutputData svData)
        {
            if (ReceiverManager.LastSatInfoData != null)
                svData = ReceiverManager.LastSatInfoData;
            return true;
        }

        /// <summary>
        /// Returns false only when the radio is missing or a base's information was read through
        /// the rover, with that base's name then in baseName. Every other outcome returns true: a
        /// receiver without CMR input support, a failed radio mode on a 900 MHz radio,
        /// cancellation, no correction stream within the wait, or no base info within 30000 ticks.
        /// </summary>
        public bool CheckIfRadioChannelClear(bool bPacCrestRadio, bool bIs900mhzRadio, bool bCmrx, NLManualResetEvent cancelEvent, ref string baseName)
        {
            IntPtr rtkGPS = ReceiverManager.GetActiveReceiver();

            if (rtkGPS == IntPtr.Zero)
                return fallbackResult;

            IntPtr rtkRadio = ReceiverManager.GetActiveRadio();
            if (rtkRadio == IntPtr.Zero)
                return false;

            bool bSupportsCMR = GpsAPIWrapper.rtkDoesReceiverSupportOption(rtkGPS, GpsAPIWrapper.rtkReceiverOption.rtkReceiverSupportsCMRInput);
            if (bSupportsCMR == false)
            {
                return true;
            }

            // Setup the radio.
            bool showError = false;
            // A failed radio mode ends the check only for 900 MHz radios; other radios continue
            // with the stream setup.
            if (bPacCrestRadio == true)
                GpsAPIWrapper.rtkSetPacCrestSensitivity(rtkRadio, 0, showError);
            else if (GpsAPIWrapper.rtkSetRadioMode(rtkRadio, true, -1) == false)
                if (bIs900mhzRadio == true)
                    return true;

            IntPtr radioConnection = GpsAPIWrapper.rtkGetDeviceConnection(rtkRadio);

            // The radio connection is set to expect CMRx when bCmrx is true and CMR+ otherwise,
            // then routed into the rover as its incoming correction stream.
            if (bCmrx == false)
                GpsAPIWrapper.rtkSetCorrectionsType(radioConnection, GpsAPIWrapper.rtkStreamTypes.rtkCMRPlus);
            else
                GpsAPIWrapper.rtkSetCorrectionsType(radioConnection, GpsAPIWrapper.rtkStreamTypes.rtkCMRx);


            GpsAPIWrapper.rtkSetRoverIncomingCorrectionStream(rtkGPS, radioConnection);

            // The stream wait is 15000 ticks, doubled to 30000 for 900 MHz radios.
            uint delay = 15000;
            if (bIs900mhzRadio == true)
                delay = 30000;

            bool bStream = false;

            uint begintick = NLHelpers.SafeGetTickCount();
            // Polls without sleeping. The cancel event is tested with a zero timeout on each pass,
            // so cancellation is seen immediately, and the loop breaks as soon as streaming is
            // reported.
            while (NLHelpers.SafeGetTickCount() - begintick < delay)
            {
                if (cancelEvent.WaitOne(0) == true)
                    return true;
                GpsAPIWrapper.rtkIsStreamingCorrections(radioConnection, ref bStream, cancelEvent.Handle);
                if (bStream == true)
                    break;
            }

            if (bStream == false)
                return true;

            // The timer restarts so the base-info phase gets its own 30000-tick window.
            begintick = NLHelpers.SafeGetTickCount();

            GpsAPIWrapper.RTK_BASEINFO baseInfo = new GpsAPIWrapper.RTK_BASEINFO();
            // Keeps polling until the call succeeds and reports bBaseInfoReceived equal to 1.
            while (GpsAPIWrapper.rtkBrimetoGetBaseInfoFromRover(rtkGPS, ref baseInfo) == false || baseInfo.bBaseInfoReceived != 1)
            {
                if (cancelEvent.WaitOne(0) == true)
                    return true;
                if (NLHelpers.SafeGetTickCount() - begintick > 30000)
                    break;
            }

            if (baseInfo.bBaseInfoReceived == 1)
                baseName = baseInfo.strBaseName;
            else if (baseInfo.bBaseInfoReceived != 1)
                return true;

            return false;
        }

        /// <summary>
        /// A fake GPS skips radio setup and reports success. Both branches put the radio in base
        /// mode by passing false; Pacific Crest radios also take the protocol and link speed from
        /// ConnectGPSArgs.
        /// </summary>
        public bool SetUpBaseRadio(bool bPacCrest, bool bIs900mhzRadio)
        {
            if (IsFakeGPS)
                return true;

            IntPtr rtkRadio = ReceiverManager.GetActiveRadio();

            if (rtkRadio == IntPtr.Zero)
                return false;

            if (bPacCrest == true)
                return GpsAPIWrapper.rtkSetPacCrestRadioMode(rtkRadio, false, ConnectGPSArgs.PacCrestRadioProtocol.IntValue, ConnectGPSArgs.PacCrestRadioLinkSpeed.IntValue);
            else
                return GpsAPIWrapper.rtkSetRadioMode(rtkRadio, false, -1);
        }
        /// <summary>
        /// True when the receiver supports either forced float or location RTK mode 1, so every RTK
        /// mode 1 receiver also counts here.
        /// </summary>
        public bool IsRTKFloatReceiver(GpsAPIWrapper.BrimetoModel eModel)
        {
            IntPtr rtkGPS = ReceiverManager.GetActiveReceiver();

            if (rtkGPS == IntPtr.Zero)
                return fallbackResult;

            if (GpsAPIWrapper.rtkDoesReceiverSupportOption(rtkGPS, GpsAPIWrapper.rtkReceiverOption.rtkReceiverSupportsForceFloat) == true ||
                GpsAPIWrapper.rtkDoesReceiverSupportOption(rtkGPS, GpsAPIWrapper.rtkReceiverOption.rtkReceiverSupportsLocationRTKMode1) == true)
                return true;

            return false;
        }

        /// <summary>
        /// True only for receivers reporting location RTK mode 1 support.
        /// </summary>
        public bool IsRTKMode1Receiver(GpsAPIWrapper.BrimetoModel eModel)
        {
            IntPtr rtkGPS = ReceiverManager.GetActiveReceiver();

            if (rtkGPS == IntPtr.Zero)
                return fallbackResult;

            if (GpsAPIWrapper.rtkDoesReceiverSupportOption(rtkGPS, GpsAPIWrapper.rtkReceiverOption.rtkReceiverSupportsLocationRTKMode1) == true)
                return true;

            return false;
        }

        /// <summary>
        /// The four listed fixed types give true. The listed float and other network types, and any
        /// value not listed, fall through to false.
        /// </summary>
        public bool IsFixedSolution(rtkSolutionType eSolutionType)
        {
            switch (eSolutionType)
            {
                case rtkSolutionType.FixedSolution:
                case rtkSolutionType.NetRTKfixed:
                case rtkSolutionType.NetRTKDoubleDifFixed:
                case rtkSolutionType.NetRTKIfOrLocalDiff:
                    return true;

                case rtkSolutionType.FloatSolution:
                case rtkSolutionType.NetRTKfloat:
                case rtkSolutionType.NetRTKWideLaneFloat:
                case rtkSolutionType.NetRTKIonoFree:
                case rtkSolutionType.NetRTKDgps:
                case rtkSolutionType.NetRTKicon:
                case rtkSolutionType.NetRTKMinConstraint:
                    return false;
            }
            return false;
        }

        public bool PosDataIsFixedSolution(GpsDeviceData data)
        {
            return IsFixedSolution(data.GPSData.SolutionType);
        }

        /// <summary>
        /// Narrower than PosDataIsFixedSolution: only FixedSolution and NetRTKfixed count, so for
        /// example NetRTKDoubleDifFixed is fixed there but not here.
        /// </summary>
        public bool PosDataIsRtkFixed(GpsDeviceData data)
        {
            if (data.GPSData.SolutionType == rtkSolutionType.FixedSolution)
                return true;
            if (data.GPSData.SolutionType == rtkSolutionType.NetRTKfixed)
                return true;
            return false;
        }

        /// <summary>
        /// Only FloatSolution and NetRTKfloat count. Other float-like network types such as
        /// NetRTKWideLaneFloat give false.
        /// </summary>
        public bool PosDataIsRtkFloat(GpsDeviceData data)
        {
            if (data.GPSData.SolutionType == rtkSolutionType.FloatSolution)
                return true;
            if (data.GPSData.SolutionType == rtkSolutionType.NetRTKfloat)
                return true;
            return false;
        }
    }
}
