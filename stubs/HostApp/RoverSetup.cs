// The host example's shortcut to a rover that is connected and set up: connects a simulated receiver on
// a COM port and sets up its correction link through the driver's own calls, in the order the receiver
// setup workflow makes them, and keeps in the host's Params what that workflow keeps. The status and
// settings workflows then run on this rover (mono HostApp.exe --rover COM1:radio GpsRadioStatusWorkflow).
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;

namespace HostApp
{
    public static class RoverSetup
    {
        /// <summary>The simulated base's UHF channel index and 900 MHz network (sim.h).</summary>
        public const uint BaseChannel = 4, BaseNetwork = 12;

        private static GPSInterface Gps => GPSInterface.TheReceivers;

        /// <summary>
        /// Sets up a rover from a description "COM&lt;n&gt;[:&lt;link&gt;]"; the link is radio (the receiver's
        /// internal radio), wired-radio (a radio cabled to the receiver), bt-radio=&lt;name&gt; (a Bluetooth
        /// radio the receiver finds), ntrip=&lt;stream&gt; (a stream of the caster), sbas, omnistar or wlan;
        /// without a link the receiver has none.
        /// </summary>
        public static void Run(string description)
        {
            string[] parts = description.Split(new[] { ':' }, 2);
            string link = parts.Length > 1 ? parts[1] : string.Empty;
            string value = link.Contains("=") ? link.Substring(link.IndexOf('=') + 1) : null;
            Connect(int.Parse(parts[0].ToUpperInvariant().Replace("COM", string.Empty)));
            switch (link.Split('=')[0].ToLowerInvariant())
            {
                case "": break;
                case "radio": UseInternalRadio(); break;
                case "wired-radio": UseWiredRadio(); break;
                case "bt-radio": UseBluetoothRadio(value); break;
                case "ntrip": UseCorrectionStream(value); break;
                case "sbas": UseSbas(); break;
                case "omnistar": UseOmnistar(); break;
                case "wlan": UseWlan(); break;
                default: throw new ArgumentException("unknown correction link: " + link);
            }
            Console.WriteLine("ROVER {0}: {1}", description, HostStartup.DescribeDriverData());
        }

        /// <summary>Connects the receiver on the COM port as the cable connection does, as a rover; returns its handle.</summary>
        public static IntPtr Connect(int port)
        {
            var error = GpsAPIWrapper.rtkReceiverError.rtkError;
            IntPtr receiver = Gps.ConnectViaCable(port, new NLManualResetEvent(false), ref error);
            Require(receiver != IntPtr.Zero, "a receiver on COM" + port + " (" + error + ")");
            Gps.SetActiveReceiver(receiver);
            Gps.ReceiverSetRoverMode(false, -1);
            Gps.SetElevationMask(true, false);
            ConnectGPSArgs.LastUsedComPort.Set(port);
            ConnectGPSArgs.LastSetupMode.Set((int)GpsSetupMode.Rover);
            WaitForReceiver();
            return receiver;
        }

        /// <summary>The receiver's internal radio as a rover radio, on the base's channel (UHF) or network (900 MHz).</summary>
        public static void UseInternalRadio()
        {
            Require(Gps.ConnectToInternalRadio() && Gps.HasActiveRadio(), "the receiver's internal radio");
            Gps.SetRadioMode(true, -1);
            TuneToBase(GPSCorrectionTypes.Internal);
        }

        /// <summary>The first radio cabled to one of the receiver's ports, as a rover radio.</summary>
        public static void UseWiredRadio()
        {
            Require(Gps.ConnectToWiredRadio(new NLManualResetEvent(false)), "radio cabled to the receiver");
            Gps.SetRadioMode(true, -1);
            TuneToBase(GPSCorrectionTypes.Wired);
        }

        /// <summary>A Bluetooth radio found by the receiver's scan, by name, as a rover radio.</summary>
        public static void UseBluetoothRadio(string name)
        {
            Gps.ReceiverScanForBtDevices(new NLManualResetEvent(false));
            Gps.GetFoundBtRadios(out List<BtDevice> radios);
            BtDevice radio = radios.FirstOrDefault(r => r.Name == name);
            Require(radio != null, "the Bluetooth radio " + name);
            ulong address = radio.Address;
            string radioId = string.Empty;
            Require(Gps.ReceiverConnectToBtDevice(true, ref address, string.Empty, ref radioId, false), "a link to " + name);
            Gps.SetRadioMode(true, 0);
            TuneToBase(GPSCorrectionTypes.Bluetooth);
        }

        /// <summary>A stream of the NTRIP caster, with the receiver's own connection to it.</summary>
        public static void UseCorrectionStream(string stream)
        {
            var settings = new GpsAPIWrapper.RTK_NTRIPSETTINGS
            {
                sServerName = "caster.example.com", iPort = 2101, sUserName = "surveyor", sPassword = "secret", sStream = stream
            };
            var error = GpsAPIWrapper.rtkConnectionError.rtkNoConnErr;
            Require(Gps.ConnectVRS(ref settings, ref error), "the stream " + stream + " (" + error + ")");
            ConnectGPSArgs.LastCorrectionStream.Set(stream);
            Finish(GPSCorrectionTypes.Vrs);
        }

        /// <summary>SBAS (WAAS) corrections.</summary>
        public static void UseSbas()
        {
            Require(Gps.ConnectWAAS(), "SBAS satellite");
            Finish(GPSCorrectionTypes.Sbas);
        }

        /// <summary>OmniSTAR with the precision tolerances the setup's tolerance page keeps (0.100 m / 0.200 m).</summary>
        public static void UseOmnistar()
        {
            ConnectGPSArgs.LastGpsHorzPrecision.Set(0.1);
            ConnectGPSArgs.LastGpsVertPrecision.Set(0.2);
            GpsPrecisonToleranceTask.SendPrecisionsToSupportedReceivers();
            Require(Gps.ConnectOmnistar(), "OmniSTAR satellite");
            Finish(GPSCorrectionTypes.Omnistar);
        }

        /// <summary>The receiver as a WLAN client of the base's access point, with the base's data over TCP/IP.</summary>
        public static void UseWlan()
        {
            bool reset = false;
            if (!Gps.ConnectToWiFi(true, ref reset) && reset)
            {
                System.Threading.Thread.Sleep(2500);    // the receiver restarts in client mode
                WaitForReceiver();
            }
            Gps.ScanWiFiNetwork();
            Gps.GetWiFiNetworkScanResult(out List<GpsAPIWrapper.SSID_INFO> networks, out _);
            int index = networks.FindIndex(n => n.ssid.StartsWith("BRIMETO_BASE_", StringComparison.Ordinal));
            Require(index >= 0 && Gps.ConnectToAccessPoint(index, "12345") && Gps.ConfigureReceiverTcpIpPort(true),
                    "the base's access point");
            ConnectGPSArgs.LastConnectedWifiBaseIndex.Set(index);
            ConnectGPSArgs.LastConnectedWifiNetwork.Set(networks[index].ssid);
            Require(Gps.HaveReceivedBaseName(new NLManualResetEvent(false), false, out GpsAPIWrapper.RTK_BASEINFO baseInfo),
                    "the base's name");
            ConnectGPSArgs.ReceivedBaseName.Set(baseInfo.strBaseName);
            Finish(GPSCorrectionTypes.WLAN);
        }

        /// <summary>Tunes the active radio to the base and waits for its corrections and name (as the setup's wait does).</summary>
        private static void TuneToBase(GPSCorrectionTypes method)
        {
            bool isIpRadio = false;
            bool is900 = Gps.Is900MhzRadio(ref isIpRadio);
            ConnectGPSArgs.LastRadio900Mhz.Set(is900);
            ConnectGPSArgs.LastRadioPacCrest.Set(Gps.IsPacCrestRadio());
            if (is900)
            {
                Require(Gps.SetCurrentRadioNetwork(BaseNetwork), "network " + BaseNetwork);
                ConnectGPSArgs.LastRadioNetwork.Set((int)BaseNetwork);
            }
            else
            {
                Require(Gps.SetCurrentRadioChannel(BaseChannel), "channel " + BaseChannel);
                uint channel = 0, frequency = 0;
                Gps.GetCurrentRadioChannel(ref channel, ref frequency);
                ConnectGPSArgs.LastRadioChannel.Set((int)channel);
                ConnectGPSArgs.LastRadioFrequency.Set(
                    SCS900Strings.Value_RadioChannelFormat(NLSmartString.From((int)channel),
                        NLSmartString.From(frequency / 1e6, FormatControl.FLOAT)).ToString());
            }
            bool multipleBases = false;
            var cancel = new NLManualResetEvent(false);
            Require(Gps.HaveReceivedCorrections(cancel, is900, false, ref multipleBases, false, false), "corrections");
            Require(Gps.HaveReceivedBaseName(cancel, is900, out GpsAPIWrapper.RTK_BASEINFO baseInfo), "the base's name");
            ConnectGPSArgs.ReceivedBaseName.Set(baseInfo.strBaseName);
            ConnectGPSArgs.LastBaseName.Set(baseInfo.strBaseName);
            Finish(method);
        }

        /// <summary>What the receiver setup does last for a rover (antenna height: the last one, else 2 m).</summary>
        private static void Finish(GPSCorrectionTypes method)
        {
            ConnectGPSArgs.LastCorrectionMethod.Set((int)method);
            Gps.SetRoverAntennaHeight(ConnectGPSArgs.LastAntennaHeight.IsValid ? ConnectGPSArgs.LastAntennaHeight.DoubleValue : 2.0,
                                      MEASUREMODE.MeasuredToAPC);
            Gps.SetCurrentCorrectionType(method);
            Gps.SetFinishedRoverSetup();
            ConnectGPSArgs.HasLastRoverSetup.Set(true);
        }

        /// <summary>Waits (up to 10 s) for the receiver's next valid status and satellites, as a user waits for them.</summary>
        private static void WaitForReceiver()
        {
            using (var status = new System.Threading.ManualResetEvent(false))
            using (var satellites = new System.Threading.ManualResetEvent(false))
            {
                GPSInterface.NewStatusDataDelegate onStatus = (s, e) => { if (e.Data != null && e.Data.m_bValidData) status.Set(); };
                GPSInterface.NewSatInfoDelegate onSatellites = (s, e) => { if (e.Data != null && e.Data.m_bValidData) satellites.Set(); };
                Gps.NewStatusData += onStatus;
                Gps.NewSatInfo += onSatellites;
                if (status.WaitOne(10000))
                    satellites.WaitOne(10000);
                Gps.NewStatusData -= onStatus;
                Gps.NewSatInfo -= onSatellites;
            }
        }

        private static void Require(bool condition, string what)
        {
            if (!condition)
                throw new InvalidOperationException("rover setup: no " + what);
        }
    }
}
