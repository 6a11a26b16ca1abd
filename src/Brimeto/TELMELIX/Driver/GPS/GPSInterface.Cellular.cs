/*
 * Loads cellular service provider, plan and access settings from an XML file, and drives the
 * cellular modem link and NTRIP streaming on the receiver returned by
 * ReceiverManager.GetActiveReceiver. Each device method fetches that handle on every call and
 * returns fallbackResult when it is zero, without touching the device. CheckIfSNM910Connected
 * restarts the link once through StopPPPConnection followed by SetPPPConnection, then polls the
 * module status until the link is up. StartNtripServer sends the server settings and then waits in
 * CheckNtripStatus; the status that wait reports can be turned into a user message with
 * GetNtripErrorMessage. CheckBtRadioFirmware is a separate check on a radio handle passed in by
 * the caller.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Xml;

using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.Utilities;
using Brimeto.TELMELIX.Resources;
using System.Globalization;
using System.Linq;
#endregion

namespace Brimeto.TELMELIX.Driver.GPS
{
    /// <summary>
    /// This class implements the IPositionInterface for getting access to the GPS services.
    /// </summary>
    public partial class GPSInterface : IComponentObject, IPositionInterface
    {
        #region Constructors

        #endregion

        #region Properties

        #endregion

        #region Methods

        #region IPositionInterface Members
        /// <summary>
        /// Read in from file the list of cell providers for various countries.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="locationList"></param>
        /// <returns></returns>
        public bool LoadServiceProvidersXmlFile(string filename, ref List<SERVICECOUNTRYSINFO> locationList)
        {
            // Parsing problems are not turned into a false result: Load throws on a missing file
            // or malformed XML, and a missing ServiceCenter root element, Country name or Plan
            // name throws a NullReferenceException further down. Entries are appended to
            // locationList without clearing it, so loading twice gives duplicate countries.
            XmlDocument xmldoc = new XmlDocument();
            // With no resolver, external DTDs and entities named in the file are not fetched while
            // loading.
            xmldoc.XmlResolver = null;
            xmldoc.Load(filename);

            // Called on the document, this finds the top-level element only if it is named exactly
            // ServiceCenter; if there is none, the result is null.
            XmlNode root = xmldoc.SelectSingleNode("ServiceCenter");

            if (root.HasChildNodes)
            {
                XmlNodeList countryL = root.ChildNodes;
                for (int i = 0; i < countryL.Count; ++i)
                {
                    XmlNode countryN = countryL[i];

                    // Only elements named Country are read; comments, whitespace nodes and other
                    // elements among the children are skipped.
                    if (countryN.Name == "Country")
                    {
                        XmlAttributeCollection countryAC = countryN.Attributes;

                        XmlNode countryNameN = countryAC.GetNamedItem("name");

                        string countryName = countryNameN.Value;

                        // A country is added even when it has no ServiceProvider children, and a
                        // provider is added even when it has no Plan children.
                        SERVICECOUNTRYSINFO scinfo = new SERVICECOUNTRYSINFO(countryName);

                        XmlNodeList sProviderL = countryN.ChildNodes;

                        int j = 0;
                        while (j < sProviderL.Count)
                        {
                            XmlNode sProviderN = sProviderL[j];
                            if (sProviderN.Name == "ServiceProvider")
                            {
                                XmlAttributeCollection sProviderAC = sProviderN.Attributes;

                                XmlNode sPNameN = sProviderAC.GetNamedItem("name");

                                string sPName = sPNameN.Value;

                                SERVICEPROVIDERINFO spinfo = new SERVICEPROVIDERINFO(sPName);

                                if (j < sProviderL.Count)
                                {
                                    XmlNodeList planL = sProviderN.ChildNodes;

                                    for (int k = 0; k < planL.Count; ++k)
                                    {
                                        XmlNode planN = planL[k];
                                        if (planN.Name == "Plan")
                                        {
                                            // Every optional attribute falls back to an empty
                                            // string, so later code never sees null in the APN,
                                            // dial string, user name or password. Only the name
                                            // attribute is required.
                                            SERVICEPLANINFO splaninfo = new SERVICEPLANINFO("", "", "", "", "");

                                            XmlAttributeCollection planAC = planN.Attributes;
                                            splaninfo.sPlanname = planAC.GetNamedItem("name").Value;

                                            if (planAC.GetNamedItem("apn") == null)
                                                splaninfo.sAPN = "";
                                            else
                                                splaninfo.sAPN = planAC.GetNamedItem("apn").Value;

                                            if (planAC.GetNamedItem("dialstring") == null)
                                                splaninfo.sDialString = "";
                                            else
                                                splaninfo.sDialString = planAC.GetNamedItem("dialstring").Value;

                                            if (planAC.GetNamedItem("username") == null)
                                                splaninfo.sUsername = "";
                                            else
                                                splaninfo.sUsername = planAC.GetNamedItem("username").Value;

                                            if (planAC.GetNamedItem("password") == null)
                                                splaninfo.sPassword = "";
                                            else
                                                splaninfo.sPassword = planAC.GetNamedItem("password").Value;

                                            if (planAC.GetNamedItem("automatic") == null)
                                                splaninfo.isTypical = false;
                                            else
                                            {
                                                string sType = planAC.GetNamedItem("automatic").Value;

                                                // The comparison is exact and case-sensitive:
                                                // automatic="true" marks the plan as typical, while
                                                // "True", "1" or a missing attribute all leave it
                                                // false.
                                                if (sType == "true")
                                                    splaninfo.isTypical = true;
                                                else
                                                    splaninfo.isTypical = false;
                                            }

                                            spinfo.planList.Add(splaninfo);
                                        }

                                    }

                                    scinfo.providerList.Add(spinfo);
                                }

                            }

                            ++j;
                        }

                        locationList.Add(scinfo);
                    }

                }
            }

            return true;
        }

        /// <summary>
        /// Returns true only when a single status read shows the module present, powered, SIM PIN
        /// entered and PPP link up. On the first poll where that is not the case, it stops the
        /// link, starts it with the given settings and waits 5 seconds. Later polls wait 2 seconds
        /// each, so a link that never comes up gets about 28 status checks before the 60-second
        /// limit returns false.
        /// </summary>
        public bool CheckIfSNM910Connected(GpsAPIWrapper.RTK_PPP_SETTINGS settings)
        {
            bool bConnected = false;
            bool bSetPPP = false;
            uint startTicks = 0;
            IntPtr hWirelessModule = ReceiverManager.GetActiveReceiver();

            if (hWirelessModule == IntPtr.Zero)
            {
                return fallbackResult;
            }

            // The argument 0 is passed to the device before any status check; the shown code does
            // not say what it selects.
            GpsAPIWrapper.rtkSetKnexGPRSConnectivity(hWirelessModule, 0);

            startTicks = NLHelpers.SafeGetTickCount();

            //The GPRS settings are sent to the device only once.  After that we only wait for the
            //connection to come up, for a maximum of 1 minute inside this function.
            while (!bConnected && (NLHelpers.SafeGetTickCount() - startTicks) < 60000)
            {
                GpsAPIWrapper.RTK_KNEX_STATUS status = new GpsAPIWrapper.RTK_KNEX_STATUS();

                // A failed status read is not counted as disconnected; the loop simply tries again
                // until the time limit.
                if (!GpsAPIWrapper.rtkGetKnexStatus(hWirelessModule, ref status))
                    continue;

                if ((status.bPresent == 1) && (status.bPower == 1) &&
                    (status.sim == GpsAPIWrapper.SIM_STATUS.ssCPIN_Entered) &&
                    (status.ppp == GpsAPIWrapper.PPP_STATUS.PPP_LINK_IS_UP))
                {
                    bConnected = true;
                    break;
                }

                // bSetPPP makes the stop-and-restart happen at most once per call, so later passes
                // only wait for the link.
                if (bSetPPP)
                {
                    System.Threading.Thread.Sleep(2000);
                }
                else
                {
                    //stop the gprs connection
                    StopPPPConnection();

                    //set new settings for GPRS
                    SetPPPConnection(settings);
                    bSetPPP = true;
                    System.Threading.Thread.Sleep(5000);
                }
            }

            return bConnected;
        }

        /// <summary>
        /// This function disconnects the PPP connection.
        /// </summary>
        public bool StopPPPConnection()
        {
            uint startTicks = 0;
            bool bPPPDown = false;
            GpsAPIWrapper.RTK_KNEX_STATUS stat = new GpsAPIWrapper.RTK_KNEX_STATUS();

            IntPtr hWirelessModule = ReceiverManager.GetActiveReceiver();

            if (hWirelessModule == IntPtr.Zero)
            {
                return fallbackResult;
            }

            // After asking the module to stop PPP, the loop keeps reading status until PPP reports
            // not running or 10 seconds pass. The method returns true in both cases, so callers
            // cannot learn from the result whether the link actually went down.
            GpsAPIWrapper.rtkStopPPP(hWirelessModule);

            startTicks = NLHelpers.SafeGetTickCount();

            //Wait for a maximum of 10 seconds for the PPP connection to go down
            while (!bPPPDown && (NLHelpers.SafeGetTickCount() - startTicks) < 10000)
            {
                //initialize the structure
                stat = new GpsAPIWrapper.RTK_KNEX_STATUS();
                GpsAPIWrapper.rtkGetKnexStatus(hWirelessModule, ref stat);

                //Make sure that the ppp connection is gone!
                if (stat.ppp == GpsAPIWrapper.PPP_STATUS.PPP_NOT_RUNNING)
                {
                    bPPPDown = true;
                }
            }

            return true;
        }


        /// <summary>
        /// This API sets up the PPP settings on the board which is used to startup
        /// the PPP connection.METHOD1
        /// </summary>
        /// <param name="settings"></param>
        public bool SetPPPConnection(GpsAPIWrapper.RTK_PPP_SETTINGS settings)
        {
            IntPtr hWirelessModule = ReceiverManager.GetActiveReceiver();

            if (hWirelessModule == IntPtr.Zero)
            {
                return fallbackResult;
            }

            // The settings are passed by reference to the device call; the result is whatever that
            // call reports, and no wait for the link follows.
            return GpsAPIWrapper.rtkStartPPP(hWirelessModule, ref settings);
        }

        #region NTRIP
        /// <summary>
        /// This function checks for the current ntrip status
        /// </summary>
        /// <param name="bServer"></param>
        /// <param name="stat"></param>
        public bool CheckNtripStatus(bool bServer, ref GpsAPIWrapper.NTRIP_STATUS stat)
        {
            // Both the returned flag and the stat output start as not running, so a caller whose
            // status reads all fail sees not running rather than a stale value.
            GpsAPIWrapper.NTRIP_STATUS ntripState = new GpsAPIWrapper.NTRIP_STATUS();
            uint startTicks = 0;
            bool bNtripRunning = false;
            GpsAPIWrapper.RTK_NTRIP_STATUS ntripStatus = new GpsAPIWrapper.RTK_NTRIP_STATUS();

            IntPtr hWirelessModule = ReceiverManager.GetActiveReceiver();

            if (hWirelessModule == IntPtr.Zero)
            {
                return fallbackResult;
            }

            ntripStatus.ppp = GpsAPIWrapper.PPP_STATUS.PPP_NOT_RUNNING;
            ntripStatus.client = GpsAPIWrapper.NTRIP_STATUS.NTRIP_NOT_RUNNING;
            ntripStatus.server = GpsAPIWrapper.NTRIP_STATUS.NTRIP_NOT_RUNNING;

            ntripState = GpsAPIWrapper.NTRIP_STATUS.NTRIP_NOT_RUNNING;
            startTicks = NLHelpers.SafeGetTickCount();

            //stop waiting once NTRIP is running.  Otherwise keep on waiting for a max of 10 seconds;
            //the wait starts over as long as the connection is in progress.
            while (!bNtripRunning && (NLHelpers.SafeGetTickCount() - startTicks) < 10000)
            {
                // The 2-second sleep comes before each read, so at most about five reads fit into
                // the 10-second window when nothing changes.
                System.Threading.Thread.Sleep(2000);

                if (!GpsAPIWrapper.rtkReturnNtripStatus(hWirelessModule, ref ntripStatus))
                    continue;

                // A single status query reports both roles; bServer picks the server field,
                // otherwise the client field is used.
                if (bServer)
                    ntripState = ntripStatus.server;
                else
                    ntripState = ntripStatus.client;

                if (ntripState == GpsAPIWrapper.NTRIP_STATUS.NTRIP_RUNNING)
                {
                    bNtripRunning = true;
                }
                else if (ntripState == GpsAPIWrapper.NTRIP_STATUS.NTRIP_CONNECTION_IN_PROGRESS)
                {
                    // Resetting the start time restarts the full 10-second window, so a stream
                    // that stays in progress keeps this loop waiting with no upper bound. For
                    // example, in progress at 8 seconds and running at 12 seconds still returns
                    // true.
                    startTicks = NLHelpers.SafeGetTickCount();
                }
            }

            // stat gets the last status read even on timeout, so a caller can pass a false result
            // on to GetNtripErrorMessage.
            stat = ntripState;

            return bNtripRunning;
        }

        /// <summary>
        /// get the NTRIP error message from the NTRIP status.
        /// </summary>
        /// <param name="status"></param>
        /// <param name="bServer"></param>
        /// <returns></returns>
        public NLSmartString GetNtripErrorMessage(GpsAPIWrapper.NTRIP_STATUS status, bool bServer)
        {
            // An empty string is returned only for a running stream. The same status can map to
            // different messages depending on bServer.
            switch (status)
            {
                case GpsAPIWrapper.NTRIP_STATUS.NTRIP_RUNNING: return NLSmartString.Empty;
                case GpsAPIWrapper.NTRIP_STATUS.NTRIP_UNAUTHORIZED:
                    {
                        if (bServer == false)
                            return SCS900Strings.Err_BaseNoPermission;
                        else
                            return SCS900Strings.Err_IBSS_InvalidLogin;
                    }
                case GpsAPIWrapper.NTRIP_STATUS.NTRIP_ALREADY_CONNECTED:
                    {
                        if (bServer == true)
                            return SCS900Strings.Err_IBSS_BaseInUse;

                        // For a client that is already connected, there is no specific message;
                        // the break drops to the generic message with the numeric code.
                        break;
                    }
                case GpsAPIWrapper.NTRIP_STATUS.NTRIP_STREAM_UNAVAILABLE:
                    return SCS900Strings.Err_BaseNotAvailable;

                case GpsAPIWrapper.NTRIP_STATUS.NTRIP_UNKNOWN_STREAM:
                    return SCS900Strings.Err_InvalidBaseName;

                case GpsAPIWrapper.NTRIP_STATUS.NTRIP_BAD_GATEWAY:
                    return SCS900Strings.Err_ServerError;

                case GpsAPIWrapper.NTRIP_STATUS.NTRIP_SERVER_ERROR:
                    return SCS900Strings.Err_ServerError;
            }

            // Any status without its own case, including an already-connected client, is shown as
            // a message containing the integer value of the status.
            return SCS900Strings.Err_IBSS_ErrorWithCodeFormat(
                NLSmartString.From((int)status));
        }

        /// <summary>
        /// This function starts the ntrip server
        /// </summary>
        /// <param name="server"></param>
        /// <param name="bSetInfoOnly"></param>
        /// <param name="retStat"></param>
        public bool StartNtripServer(GpsAPIWrapper.RTK_NTRIPSERVER_SETTINGS server, bool bSetInfoOnly, ref GpsAPIWrapper.NTRIP_STATUS retStat)
        {
            IntPtr hWirelessModule = ReceiverManager.GetActiveReceiver();

            if (hWirelessModule == IntPtr.Zero)
            {
                return fallbackResult;
            }

            // The result of the start call is not checked; success is decided only by the status
            // polling that follows. The server flag true tells CheckNtripStatus to watch the
            // server status, not the client status.
            GpsAPIWrapper.rtkStartNtripServer(hWirelessModule, ref server, bSetInfoOnly);

            //Check if the NTRIP correction is running and return its result.
            return CheckNtripStatus(true, ref retStat);
        }
        #endregion  //NTRIP
        #endregion

        #region Helper functions for RTK
        /// <summary>
        /// This function checks if the firmware version of the BT radio
        /// is new enough to handle RTCM v2.3 corrections
        /// </summary>
        /// <param name="bRover"></param>
        /// <param name="hRadio"></param>
        /// <returns></returns>
        public bool CheckBtRadioFirmware(bool bRover, IntPtr hRadio)
        {
            // Returns false only for a non-rover whose radio reports a firmware version from 1.00
            // up to but not including 1.01. A rover, a radio that IsPacCrestRadio accepts, or a
            // failed version read all return true.
            if (bRover)
                return true;

            if (IsPacCrestRadio(hRadio))
                return true;

            StringBuilder fwVersion = new StringBuilder();
            if (!GpsAPIWrapper.rtkGetBrimetoRadioVersion(hRadio, fwVersion))
                return true;

            // The invariant culture makes "1.00" parse with a dot on any device locale. A version
            // string that is not a number throws a FormatException here.
            double version = Convert.ToDouble(fwVersion.ToString(), System.Globalization.CultureInfo.InvariantCulture);

            // Worked cases: "1.00" and "1.005" fall in the range and return false, while "1.01"
            // and "0.99" return true.
            if (version >= 1.00 && version < 1.01)
                return false;

            return true;

        }
        #endregion

        #endregion
    }
}
