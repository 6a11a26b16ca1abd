/*
 * Lets the user pick how to connect to a GPS base receiver and then acts on that choice. The
 * constructor builds the offered connection types from the application's emulation state, cable
 * support and installed options. If the stored LastBaseConnectionType is not among those types,
 * the constructor resets it. OnCreatePanel fills a combo box from that list and preselects the
 * stored type, and OnValidateData writes the user's choice back to the args. OnAction reads that
 * stored value: it disconnects any connected receiver, then connects directly for codes 3, 4 and
 * 5, or scans for Bluetooth devices for code 0 when none are known.
 */
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework.Application;
using Brimeto.TELMELIX.Framework.Workflow;
using Brimeto.TELMELIX.Framework.WorkflowArgs;
using Brimeto.TELMELIX.Resources;
using Brimeto.TELMELIX.UI;

internal class GpsConnectionTask : WorkflowPanelTask
{
    #region Local Variables

    // Controls
    private IGCComboBoxControl connectionTypeCombobox;

    // Fields
    private List<ConnectionTypeNameFormatter> connectionTypes;
    private NLManualResetEvent comboBoxChanged;

    #endregion

    #region Properties

    public override NLSmartString TaskName
    {
        get
        {
            // With a valid stored type the title shows the connection type label and that type's
            // name; otherwise it shows a prompt to select one.
            if (ConnectGPSArgs.LastBaseConnectionType.IsValid)
            {
                return SCS900Strings.ValueLabelWithValueFormat(SCS900Strings.Lbl_ConnectionType,
                    GetConnectionTypeName((GPSConnectionTypes)ConnectGPSArgs.LastBaseConnectionType.IntValue));
            }

            return SCS900Strings.Task_SelectXFormat(SCS900Strings.Lbl_ConnectionTypeLC);
        }
    }

    #endregion

    #region Constructor

    public GpsConnectionTask(IWorkflowArgs args) :
        base(args)
    {
        SetActionButtonText(SCS900Strings.Btn_Select);

        connectionTypes = new List<ConnectionTypeNameFormatter>();

        IApplication theApp = GPSInterface.TheReceivers.Application;

        // Bluetooth and Cable are offered on real hardware, or on an emulated application that has
        // the "fake" option; Cable additionally needs HasCableSupport.
        if (!theApp.Emulated || GPSInterface.TheReceivers.Application.IsOptionInstalled("fake"))
        {
            connectionTypes.Add(new ConnectionTypeNameFormatter(GPSConnectionTypes.Bluetooth));
            if (theApp.HasCableSupport)
            {
                connectionTypes.Add(new ConnectionTypeNameFormatter(GPSConnectionTypes.Cable));
            }
        }

        // The three emulator types are added only with the "emulation" option. An emulated
        // application with neither option ends up with an empty list, so any stored type is reset
        // below.
        if (GPSInterface.TheReceivers.Application.IsOptionInstalled("emulation"))
        {
            connectionTypes.Add(new ConnectionTypeNameFormatter(GPSConnectionTypes.Emulator));
            connectionTypes.Add(new ConnectionTypeNameFormatter(GPSConnectionTypes.RockyEmulator));
            connectionTypes.Add(new ConnectionTypeNameFormatter(GPSConnectionTypes.TennisballEmulator));
        }

        comboBoxChanged = new NLManualResetEvent(false);

        // Check to be sure ConnectionType has a valid connection type.
        bool isConnectionTypeValidForSetupMode = false;

        // Compares the stored integer with each offered type's integer value. For example, a
        // stored Cable value on a device without cable support finds no match.
        for (int i = 0; i < connectionTypes.Count; i++)
        {
            if (ConnectGPSArgs.LastBaseConnectionType.IntValue == (int)connectionTypes[i].Value)
            {
                isConnectionTypeValidForSetupMode = true;
                break;
            }
        }

        if (!isConnectionTypeValidForSetupMode)
        {
            // Reset connectiontype, so the user does not start setup with an invalid value, that we
            // could not handle.
            ResetParamValue(ConnectGPSArgs.LastBaseConnectionType);
        }
    }

    #endregion

    #region Static Methods

    public static NLSmartString GetConnectionTypeName(GPSConnectionTypes connectionType)
    {
        // Types without a localized resource get fixed text; any type not listed here falls back
        // to the not-available label.
        switch (connectionType)
        {
            case GPSConnectionTypes.RockyEmulator: return NLSmartString.FromFixedText("Rocky Emulator");
            case GPSConnectionTypes.TennisballEmulator: return NLSmartString.FromFixedText("Tennisball Emulator");
            case GPSConnectionTypes.ChinstrapEmulator: return NLSmartString.FromFixedText("Chinstrap Emulator");
            case GPSConnectionTypes.GSCStoSCS: return NLSmartString.FromFixedText("GSCStoSCS");
            case GPSConnectionTypes.InternetReceiver: return NLSmartString.FromFixedText("Internet Receiver");
            case GPSConnectionTypes.Bluetooth: return SCS900Strings.Item_Bluetooth;
            case GPSConnectionTypes.Cable: return SCS900Strings.Item_Cable;
            case GPSConnectionTypes.Internal: return SCS900Strings.Item_Internal;
            case GPSConnectionTypes.Emulator: return SCS900Strings.Item_Emulator;
            default: return SCS900Strings.Value_N_A;
        }
    }

    #endregion

    #region Overrides

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        connectionTypeCombobox = UIFactory.CreateComboBoxControl();
        connectionTypeCombobox.WidthType = UIControlWidthType.FULL;
        panel.AddControl(connectionTypeCombobox);
        connectionTypeCombobox.AutoPopupInTask = true;
        connectionTypeCombobox.LabelText = SCS900Strings.Lbl_ConnectionType;

        foreach (ConnectionTypeNameFormatter connectionType in connectionTypes)
        {
            connectionTypeCombobox.AddItem(connectionType);
        }

        // Preselects by building a new formatter from the stored integer instead of picking an
        // entry from connectionTypes.
        connectionTypeCombobox.SelectedItem = new ConnectionTypeNameFormatter((GPSConnectionTypes)ConnectGPSArgs.LastBaseConnectionType.IntValue);

        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;

        ConnectionTypeNameFormatter selectedConnectionType = (ConnectionTypeNameFormatter)connectionTypeCombobox.SelectedItem;
        // The choice is persisted as its integer value. Validation always succeeds, so errorMsg
        // stays null.
        SetIntParamValue(ConnectGPSArgs.LastBaseConnectionType, (int)selectedConnectionType.Value);

        return true;
    }

    protected override bool OnAction()
    {
        // Any current receiver is disconnected first, so every path below starts with no
        // connection.
        if (GPSInterface.TheReceivers.IsReceiverConnected())
        {
            GPSInterface.TheReceivers.DisconnectGps();
        }

        if (ShouldScanBluetooth())
        {
            // The two flags come from the same stored value. Code 4 sets the first flag, code 5
            // sets the second, and code 3 leaves both false.
            GPSInterface.TheReceivers.ConnectToMouseAsGps(IsInternetReceiverSelected(), IsGscsToScsSelected(), false, null);
            GPSInterface.TheReceivers.SetElevationMask(false, false);

            // The base receiver name and model are recorded from whichever fake receiver the
            // connection reports. When neither Rocky nor Tennisball is reported, the Chinstrap
            // name and model 15 are used.
            if (GPSInterface.TheReceivers.IsFakeRocky)
            {
                SetParamValue(ConnectGPSArgs.LastBaseReceiverName, NLSmartString.FromFixedText("Rocky Emulator"));
                SetIntParamValue(ConnectGPSArgs.LastBaseReceiverModel, 27);
            }
            else
            {
                if (GPSInterface.TheReceivers.IsFakeTennisball)
                {
                    SetParamValue(ConnectGPSArgs.LastBaseReceiverName, NLSmartString.FromFixedText("Tennisball Emulator"));
                    SetIntParamValue(ConnectGPSArgs.LastBaseReceiverModel, 42);
                }
                else
                {
                    SetParamValue(ConnectGPSArgs.LastBaseReceiverName,
                        NLSmartString.FromFixedText(IReceivers.TypeNameFakeChinstrap));
                    SetIntParamValue(ConnectGPSArgs.LastBaseReceiverModel, 15);
                }
            }

            return true;
        }

        // Only code 0 goes on to the Bluetooth check; every other type completes the action
        // without scanning.
        if (!IsFirstConnectionTypeSelected())
        {
            return true;
        }

        List<BtDevice> bluetoothDevices = new List<BtDevice>();
        GPSInterface.TheReceivers.LoadBtDeviceList(false, ref bluetoothDevices);
        // A scan is skipped when at least one device is already loaded or a device name is already
        // stored.
        if (bluetoothDevices.Count != 0 || ConnectGPSArgs.LastBaseBtDeviceName.IsValid)
        {
            return true;
        }

        GPSBaseScanForBtDevicesCommand cmd = new GPSBaseScanForBtDevicesCommand(this);
        RunCommandUntilFinish(cmd);

        // A cancelled or failed scan makes the action return false; only a successful scan returns
        // true.
        if (cmd.IsCancelled)
        {
            return false;
        }

        if (!cmd.IsSuccess)
        {
            return false;
        }

        return true;
    }

    #endregion

    #region Internal Methods

    /// <summary>
    /// Each of these predicates returns false unless setup mode is Base and the stored type is
    /// valid, and only then compares the stored integer code.
    /// </summary>
    public bool IsFirstConnectionTypeSelected()
    {
        if (ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base)
        {
            if (ConnectGPSArgs.LastBaseConnectionType.IsValid)
            {
                return ConnectGPSArgs.LastBaseConnectionType.IntValue == 0;
            }
        }

        return false;
    }

    public bool IsSecondConnectionTypeSelected()
    {
        if (ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base)
        {
            if (ConnectGPSArgs.LastBaseConnectionType.IsValid)
            {
                return ConnectGPSArgs.LastBaseConnectionType.IntValue == 1;
            }
        }

        return false;
    }

    public bool ShouldScanBluetooth()
    {
        if (ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base)
        {
            if (ConnectGPSArgs.LastBaseConnectionType.IsValid)
            {
                // For example, a stored 3 returns true here, while IsInternetReceiverSelected and
                // IsGscsToScsSelected both return false for it.
                return ConnectGPSArgs.LastBaseConnectionType.IntValue == 4
                       || ConnectGPSArgs.LastBaseConnectionType.IntValue == 3
                       || ConnectGPSArgs.LastBaseConnectionType.IntValue == 5;
            }
        }

        return false;
    }

    public bool IsInternetReceiverSelected()
    {
        if (ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base)
        {
            if (ConnectGPSArgs.LastBaseConnectionType.IsValid)
            {
                return ConnectGPSArgs.LastBaseConnectionType.IntValue == 4;
            }
        }

        return false;
    }

    public bool IsGscsToScsSelected()
    {
        if (ConnectGPSArgs.LastSetupMode.IntValue == (int)GpsSetupMode.Base)
        {
            if (ConnectGPSArgs.LastBaseConnectionType.IsValid)
            {
                return ConnectGPSArgs.LastBaseConnectionType.IntValue == 5;
            }
        }

        return false;
    }

    #endregion
}
