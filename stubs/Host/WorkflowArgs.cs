// Stand-in for the host application's workflow parameter groups (Brimeto.TELMELIX.Framework.WorkflowArgs),
// written from the driver's calls; not the host's own code. Each member is a static Param whose kind
// follows how the driver reads and sets it; none is set until the driver (or a test) sets it.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Brimeto.TELMELIX.Framework.Application;
using Brimeto.TELMELIX.Framework.Converter;
using Brimeto.TELMELIX.Framework.Workflow;

namespace Brimeto.TELMELIX.Framework.WorkflowArgs
{
    /// <summary>The receiver connection and setup (rover and base), kept for the next setup.</summary>
    public static class ConnectGPSArgs
    {
        /// <summary>Values of LastSetupMode (0 is base).</summary>
        public enum SetupModes
        {
            REMOTE = 1
        }

        public static readonly Param AutoBaseFlag = new Param(ParamKind.Int);
        public static readonly Param BaseIndex = new Param(ParamKind.Int);
        public static readonly Param BaseInternetOption = new Param(ParamKind.Int);
        public static readonly Param BaseStationIndex = new Param(ParamKind.Int);
        public static readonly BoolParam ChangeBaseInfo = new BoolParam();
        public static readonly BoolParam DataLoggingEnabled = new BoolParam();
        public static readonly StringParam DataLoggingPointName = new StringParam();
        public static readonly BoolParam HasBaseDeviceInfo = new BoolParam();
        public static readonly BoolParam HasBaseInfo = new BoolParam();
        public static readonly BoolParam HasDeviceInfo = new BoolParam();
        public static readonly BoolParam HasLastBaseSetup = new BoolParam();
        public static readonly BoolParam HasLastRoverSetup = new BoolParam();
        public static readonly Param LastAntennaHeight = new Param(ParamKind.Double, "m");
        public static readonly Param LastAntennaType = new Param(ParamKind.Int);
        public static readonly Param LastBaseAntennaAPCHeight = new Param(ParamKind.Double, "m");
        public static readonly Param LastBaseAntennaHeight = new Param(ParamKind.Double, "m");
        public static readonly StringParam LastBaseAntennaMeasureMethod = new StringParam();
        public static readonly Param LastBaseAntennaType = new Param(ParamKind.Int);
        public static readonly StringParam LastBaseBtDeviceAddress = new StringParam();
        public static readonly BoolParam LastBaseBtDeviceIsConnected = new BoolParam();
        public static readonly StringParam LastBaseBtDeviceName = new StringParam();
        public static readonly StringParam LastBaseBtRadioAddress = new StringParam();
        public static readonly StringParam LastBaseBtRadioName = new StringParam();
        public static readonly Param LastBaseConnectionType = new Param(ParamKind.Int);
        public static readonly Param LastBaseCorrectionMethod = new Param(ParamKind.Int);
        public static readonly StringParam LastBaseDeviceId = new StringParam();
        public static readonly Param LastBaseEasting = new Param(ParamKind.Double, "m");
        public static readonly Param LastBaseElevation = new Param(ParamKind.Double, "m");
        public static readonly BoolParam LastBaseHasRTCMOption = new BoolParam();
        public static readonly Param LastBaseHeight = new Param(ParamKind.Double, "m");
        public static readonly BoolParam LastBaseIsExternalAntenna = new BoolParam();
        public static readonly Param LastBaseLatitude = new Param(ParamKind.Double);
        public static readonly Param LastBaseLocationOption = new Param(ParamKind.Int);
        public static readonly Param LastBaseLongitude = new Param(ParamKind.Double);
        public static readonly StringParam LastBaseName = new StringParam();
        public static readonly Param LastBaseNorthing = new Param(ParamKind.Double, "m");
        public static readonly StringParam LastBaseOverAirBaudRate = new StringParam();
        public static readonly StringParam LastBasePointCode = new StringParam();
        public static readonly StringParam LastBasePointName = new StringParam();
        public static readonly BoolParam LastBaseRadio900IP = new BoolParam();
        public static readonly BoolParam LastBaseRadio900Mhz = new BoolParam();
        public static readonly Param LastBaseRadioBaudRate = new Param(ParamKind.Int);
        public static readonly Param LastBaseRadioChannel = new Param(ParamKind.Int);
        public static readonly StringParam LastBaseRadioFrequency = new StringParam();
        public static readonly Param LastBaseRadioNetwork = new Param(ParamKind.Int);
        public static readonly BoolParam LastBaseRadioPacCrest = new BoolParam();
        public static readonly Param LastBaseRadioPort = new Param(ParamKind.Int);
        public static readonly Param LastBaseReceiverModel = new Param(ParamKind.Int);
        public static readonly StringParam LastBaseReceiverName = new StringParam();
        public static readonly StringParam LastBtDeviceAddress = new StringParam();
        public static readonly BoolParam LastBtDeviceIsConnected = new BoolParam();
        public static readonly StringParam LastBtDeviceName = new StringParam();
        public static readonly StringParam LastBtRadioAddress = new StringParam();
        public static readonly StringParam LastBtRadioName = new StringParam();
        public static readonly Param LastConnectedWifiBaseIndex = new Param(ParamKind.Int);
        public static readonly StringParam LastConnectedWifiNetwork = new StringParam();
        public static readonly BoolParam LastConnectionGps = new BoolParam();
        public static readonly Param LastConnectionType = new Param(ParamKind.Int);
        public static readonly Param LastControllerRadioNetwork = new Param(ParamKind.Int);
        public static readonly Param LastCorrectionMethod = new Param(ParamKind.Int);
        public static readonly StringParam LastCorrectionStream = new StringParam();
        public static readonly Param LastCorrectionType = new Param(ParamKind.Int);
        public static readonly StringParam LastDeviceId = new StringParam();
        public static readonly Param LastGCSBladeType = new Param(ParamKind.Int);
        public static readonly Param LastGpsHorzPrecision = new Param(ParamKind.Double, "m");
        public static readonly Param LastGpsVertPrecision = new Param(ParamKind.Double, "m");
        public static readonly StringParam LastIbssBaseName = new StringParam();
        public static readonly BoolParam LastIsDirectConnectStream = new BoolParam();
        public static readonly BoolParam LastIsExternalAntenna = new BoolParam();
        public static readonly StringParam LastKnownPoint = new StringParam();
        public static readonly StringParam LastLogFile = new StringParam();
        public static readonly Param LastMoveBaseHeight = new Param(ParamKind.Double, "m");
        public static readonly Param LastMoveBaseLatitude = new Param(ParamKind.Double);
        public static readonly Param LastMoveBaseLongitude = new Param(ParamKind.Double);
        public static readonly StringParam LastMoveBasePointName = new StringParam();
        public static readonly Param LastOmnistarInitOption = new Param(ParamKind.Int);
        public static readonly StringParam LastOverAirBaudRate = new StringParam();
        public static readonly Param LastPortNumber = new Param(ParamKind.Int);
        public static readonly BoolParam LastRadio900IP = new BoolParam();
        public static readonly BoolParam LastRadio900Mhz = new BoolParam();
        public static readonly Param LastRadioBaudRate = new Param(ParamKind.Int);
        public static readonly Param LastRadioChannel = new Param(ParamKind.Int);
        public static readonly StringParam LastRadioFrequency = new StringParam();
        public static readonly Param LastRadioNetwork = new Param(ParamKind.Int);
        public static readonly BoolParam LastRadioPacCrest = new BoolParam();
        public static readonly Param LastRadioPort = new Param(ParamKind.Int);
        public static readonly StringParam LastReceiverName = new StringParam();
        public static readonly StringParam LastReceiverType = new StringParam();
        public static readonly Param LastRtxInitOption = new Param(ParamKind.Int);
        public static readonly Param LastSeedingHeight = new Param(ParamKind.Double, "m");
        public static readonly Param LastSeedingLatitude = new Param(ParamKind.Double);
        public static readonly Param LastSeedingLongitude = new Param(ParamKind.Double);
        public static readonly Param LastSeedingSigmaEast = new Param(ParamKind.Double, "m");
        public static readonly Param LastSeedingSigmaNorth = new Param(ParamKind.Double, "m");
        public static readonly Param LastSeedingSigmaUp = new Param(ParamKind.Double, "m");
        public static readonly StringParam LastServerAddress = new StringParam();
        public static readonly BoolParam LastServerIsConfirmed = new BoolParam();
        public static readonly StringParam LastServerPassword = new StringParam();
        public static readonly StringParam LastServerUsername = new StringParam();
        public static readonly Param LastSetupMode = new Param(ParamKind.Int);
        public static readonly StringParam LastSNM910Apn = new StringParam();
        public static readonly Param LastSNM910Cid = new Param(ParamKind.Int);
        public static readonly StringParam LastSNM910Password = new StringParam();
        public static readonly StringParam LastSNM910Username = new StringParam();
        public static readonly Param LastStaticAntennaHeight = new Param(ParamKind.Double, "m");
        public static readonly Param LastStaticAntMethod = new Param(ParamKind.Int);
        public static readonly BoolParam LastStaticIsSlopeHt = new BoolParam();
        public static readonly Param LastStaticSlopeHeight = new Param(ParamKind.Double, "m");
        public static readonly StringParam LastStreamDescription = new StringParam();
        public static readonly BoolParam LastStreamFee = new BoolParam();
        public static readonly Param LastStreamIndex = new Param(ParamKind.Int);
        public static readonly BoolParam LastStreamVrs = new BoolParam();
        public static readonly Param LastUsedComPort = new Param(ParamKind.Int);
        public static readonly BoolParam LastUsePoleMount = new BoolParam();
        public static readonly BoolParam LastUseQuickRelease = new BoolParam();
        public static readonly BoolParam MultipleBasesFound = new BoolParam();
        public static readonly Param NewBaseEasting = new Param(ParamKind.Double, "m");
        public static readonly Param NewBaseElevation = new Param(ParamKind.Double, "m");
        public static readonly Param NewBaseHt = new Param(ParamKind.Double, "m");
        public static readonly Param NewBaseLat = new Param(ParamKind.Double);
        public static readonly Param NewBaseLng = new Param(ParamKind.Double);
        public static readonly Param NewBaseNorthing = new Param(ParamKind.Double, "m");
        public static readonly Param NumOfBases = new Param(ParamKind.Int);
        public static readonly Param NumOfRepeaters = new Param(ParamKind.Int);
        public static readonly Param PacCrestRadioLinkSpeed = new Param(ParamKind.Int);
        public static readonly Param PacCrestRadioProtocol = new Param(ParamKind.Int);
        public static readonly Param ReceivedBaseHeight = new Param(ParamKind.Double, "m");
        public static readonly Param ReceivedBaseLatitude = new Param(ParamKind.Double);
        public static readonly Param ReceivedBaseLongitude = new Param(ParamKind.Double);
        public static readonly StringParam ReceivedBaseName = new StringParam();
        public static readonly BoolParam ReceiverHasInternalRadio = new BoolParam();
        public static readonly Param RecordingInterval = new Param(ParamKind.Int);
        public static readonly BoolParam ReinitRtkEngine = new BoolParam();
        public static readonly Param RoverInternetOption = new Param(ParamKind.Int);
        public static readonly Param SelectedBaseId = new Param(ParamKind.Int);
        public static readonly Param StaticModeTime = new Param(ParamKind.Int);
        public static readonly StringParam TempBtRadioDeviceName = new StringParam();
        public static readonly StringParam TempBtRadioId = new StringParam();
        public static readonly Param TempBtRadioPort = new Param(ParamKind.Int);
        public static readonly BoolParam TempConnectedToBtRadio = new BoolParam();
        public static readonly BoolParam TransmitByRadio = new BoolParam();
        public static readonly BoolParam UseCMRx = new BoolParam();
        public static readonly StringParam UsedBaseBtDevices = new StringParam();
        public static readonly StringParam UsedRoverBtDevices = new StringParam();
        public static readonly BoolParam UseRTCM = new BoolParam();
        public static readonly BoolParam WasUsingFakeGps = new BoolParam();
        public static readonly StringParam WlanEncryptionKey = new StringParam();

        public static bool LastReceiverIsSPS985() => LastReceiverTypeContains("SPS985");

        public static bool LastReceiverIsSPS585() => LastReceiverTypeContains("SPS585");

        /// <summary>True when a precision exceeds its set tolerance; an NMEA receiver reports no precisions.</summary>
        public static bool IsGpsPositionOutOfAccuracy(bool isNmea, double hRms, double vRms) =>
            !isNmea && ((LastGpsHorzPrecision.IsValid && hRms > LastGpsHorzPrecision.DoubleValue) ||
                        (LastGpsVertPrecision.IsValid && vRms > LastGpsVertPrecision.DoubleValue));

        private static bool LastReceiverTypeContains(string model) =>
            LastReceiverType.StringValue.IndexOf(model, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>The mobile network plan picked from the APN database.</summary>
    public static class ApnDatabaseArgs
    {
        public static readonly StringParam LastAPN = new StringParam();
        public static readonly StringParam LastCountryName = new StringParam();
        public static readonly StringParam LastDialString = new StringParam();
        public static readonly BoolParam LastIsTypical = new BoolParam();
        public static readonly StringParam LastPassword = new StringParam();
        public static readonly StringParam LastPlanName = new StringParam();
        public static readonly StringParam LastProviderName = new StringParam();
        public static readonly Param LastSelectedCountry = new Param(ParamKind.Int);
        public static readonly Param LastSelectedPlan = new Param(ParamKind.Int);
        public static readonly Param LastSelectedProvider = new Param(ParamKind.Int);
        public static readonly StringParam LastUsername = new StringParam();
    }

    public static class WirelessModeArgs
    {
        public static readonly BoolParam HasSetMode = new BoolParam();
        public static readonly Param LastBaseRadioWirelessMode = new Param(ParamKind.Int);
        public static readonly Param LastRadioWirelessMode = new Param(ParamKind.Int);
    }

    /// <summary>The login to the correction service (TCC).</summary>
    public static class TccArgs
    {
        public static readonly StringParam Org = new StringParam();
        public static readonly StringParam Password = new StringParam();

        /// <summary>The controller's device id for the service: the machine's name.</summary>
        public static string GetDeviceId(IApplication application) => Environment.MachineName;
    }

    /// <summary>The offsets measured by benching the rover, applied when the base is moved.</summary>
    public static class BenchMyRoverArgs
    {
        public static readonly Param DeltaEasting = new Param(ParamKind.Double, "m");
        public static readonly Param DeltaElevation = new Param(ParamKind.Double, "m");
        public static readonly Param DeltaNorthing = new Param(ParamKind.Double, "m");

        public static bool HasValidDeltas() => DeltaEasting.IsValid && DeltaNorthing.IsValid && DeltaElevation.IsValid;
    }

    public static class eBubbleSettingsArgs
    {
        public static readonly Param eBubbleResponse = new Param(ParamKind.Int);
        public static readonly Param eBubbleSensitivity = new Param(ParamKind.Int);
        public static readonly Param eBubbleTiltTolerance = new Param(ParamKind.Double);
        public static readonly BoolParam EnableTiltCompensation = new BoolParam();
        public static readonly BoolParam EnableTiltToleranceWarning = new BoolParam();
        public static readonly IDoubleFormatter formatterTolerance = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.BriefType);
    }

    /// <summary>Settings of the open work order: coordinate order and grid.</summary>
    public static class OpenWOWorkflowArgs
    {
        public static readonly Param CoordinateOrder = new Param(ParamKind.Int);
        public static readonly Param GridCoord = new Param(ParamKind.Int);
    }

    public static class UtilityLocatorSetupArgs
    {
        public static readonly StringParam UsedBtUtiltiyLocatorDevices = new StringParam();
    }

    public static class ConnectUtilityLocatorArgs
    {
        public static readonly StringParam SelectedBtUtilityLocator = new StringParam();
        public static readonly StringParam SelectedDeviceBtAddress = new StringParam();
    }

    /// <summary>Items the host keeps in a workflow's data store.</summary>
    public enum WorkflowArgItem
    {
        LAST_KNOWN
    }

    /// <summary>
    /// The saved Bluetooth devices, written and read as the XML of a typed DataSet
    /// (BluetoothDeviceList / BtDeviceDataTable / DeviceName, BluetoothAddress).
    /// </summary>
    public class BluetoothDeviceList
    {
        public BtDeviceDataTableDataTable BtDeviceDataTable { get; } = new BtDeviceDataTableDataTable();

        /// <summary>
        /// Reads only the BtDeviceDataTable elements directly under the root and ignores any inline
        /// schema, unlike DataSet.ReadXml, which also reads an inline schema when one is present.
        /// </summary>
        public void ReadXml(TextReader reader)
        {
            foreach (XElement row in XDocument.Load(reader).Root.Elements(nameof(BtDeviceDataTable)))
                BtDeviceDataTable.AddBtDeviceDataTableRow((string)row.Element("DeviceName"), (string)row.Element("BluetoothAddress"));
        }

        /// <summary>Writes the rows (the stand-in never writes a schema).</summary>
        public void WriteXml(TextWriter writer, XmlWriteMode mode) =>
            new XDocument(new XElement(nameof(BluetoothDeviceList), BtDeviceDataTable.Rows.Select(r =>
                new XElement(nameof(BtDeviceDataTable), new XElement("DeviceName", r.DeviceName), new XElement("BluetoothAddress", r.BluetoothAddress))))).Save(writer);

        public class BtDeviceDataTableDataTable
        {
            internal readonly List<BtDeviceDataTableRow> Rows = new List<BtDeviceDataTableRow>();

            public int Count => Rows.Count;

            public BtDeviceDataTableRow this[int index] => Rows[index];

            public BtDeviceDataTableRow AddBtDeviceDataTableRow(string deviceName, string bluetoothAddress)
            {
                var row = new BtDeviceDataTableRow(this, deviceName, bluetoothAddress);
                Rows.Add(row);
                return row;
            }
        }

        /// <summary>
        /// Delete removes the row from Rows at once, unlike DataRow.Delete, which keeps an
        /// unchanged row in its table marked Deleted until AcceptChanges is called.
        /// </summary>
        public class BtDeviceDataTableRow
        {
            private readonly BtDeviceDataTableDataTable m_table;

            internal BtDeviceDataTableRow(BtDeviceDataTableDataTable table, string deviceName, string bluetoothAddress)
            {
                m_table = table;
                DeviceName = deviceName;
                BluetoothAddress = bluetoothAddress;
            }

            public string DeviceName { get; }
            public string BluetoothAddress { get; }

            /// <summary>Removes the row from its table.</summary>
            public void Delete() => m_table.Rows.Remove(this);
        }
    }
}
