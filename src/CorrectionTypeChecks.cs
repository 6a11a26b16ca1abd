/*
 * Static checks that read the connected receivers' current correction type on each call and
 * compare it with one GPSCorrectionTypes value, plus radio checks that combine that type with
 * Is900MhzRadio and IsPacCrestRadio. No state is held, so each result reflects the receiver as it
 * is at the moment of the call.
 */
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Driver.GPS;


/// <summary>
/// Checks against the correction type and radio of the connected receiver.
/// </summary>
internal class CorrectionTypeChecks
{
    #region "Status Methods"

    /// <summary>
    /// The numbered checks map as follows: 0 None, 1 Beacon, 2 RTK, 3 RTKNetwork, 4 3G, 5 L1, 6
    /// L1Network, 7 Unknown, 8 SBAS.
    /// </summary>
    public static bool IsCorrectionType0()
    {
        return (GPSInterface.TheReceivers.CurrentCorrectionType == GPSCorrectionTypes.gctNone);
    }

    public static bool IsCorrectionType1()
    {
        return (GPSInterface.TheReceivers.CurrentCorrectionType == GPSCorrectionTypes.gctBeacon);
    }

    public static bool IsCorrectionType2()
    {
        return (GPSInterface.TheReceivers.CurrentCorrectionType == GPSCorrectionTypes.gctRTK);
    }

    public static bool IsCorrectionType3()
    {
        return (GPSInterface.TheReceivers.CurrentCorrectionType == GPSCorrectionTypes.gctRTKNetwork);
    }

    public static bool IsCorrectionType4()
    {
        return (GPSInterface.TheReceivers.CurrentCorrectionType == GPSCorrectionTypes.gct3G);
    }

    public static bool IsCorrectionType5()
    {
        return (GPSInterface.TheReceivers.CurrentCorrectionType == GPSCorrectionTypes.gctL1);
    }

    public static bool IsCorrectionType6()
    {
        return (GPSInterface.TheReceivers.CurrentCorrectionType == GPSCorrectionTypes.gctL1Network);
    }

    public static bool IsCorrectionType7()
    {
        return (GPSInterface.TheReceivers.CurrentCorrectionType == GPSCorrectionTypes.gctUnknown);
    }

    public static bool IsCorrectionType8()
    {
        return (GPSInterface.TheReceivers.CurrentCorrectionType == GPSCorrectionTypes.gctSBAS);
    }

    /// <summary>
    /// For the first three correction types, reports whether a 900 MHz radio is used.
    /// </summary>
    public static bool IsUsing900MhzRadio(ref bool is900)
    {
        GPSCorrectionTypes type = GPSInterface.TheReceivers.CurrentCorrectionType;
        // Only None, Beacon or RTK reach the radio query; RTKNetwork, for example, returns false
        // and leaves is900 as the caller set it.
        if (type == GPSCorrectionTypes.gctNone ||
            GPSInterface.TheReceivers.CurrentCorrectionType == GPSCorrectionTypes.gctBeacon ||
            GPSInterface.TheReceivers.CurrentCorrectionType == GPSCorrectionTypes.gctRTK)
        {
            // Both the returned flag and is900 come from Is900MhzRadio.
            return GPSInterface.TheReceivers.Is900MhzRadio(ref is900);
        }
        return false;
    }

    public static bool IsNotPacCrestRadio()
    {
        // The local only fills the ref slot of Is900MhzRadio, and its value is discarded.
        bool is900 = false;
        GPSCorrectionTypes type = GPSInterface.TheReceivers.CurrentCorrectionType;
        // Thanks to short-circuiting, the radio queries run only for None or Beacon. Unlike
        // IsUsing900MhzRadio, RTK gives false here.
        return ((type == GPSCorrectionTypes.gctNone || GPSInterface.TheReceivers.CurrentCorrectionType == GPSCorrectionTypes.gctBeacon) &&
            !GPSInterface.TheReceivers.Is900MhzRadio(ref is900) &&
            !GPSInterface.TheReceivers.IsPacCrestRadio());
    }

    public static bool IsPacCrestCorrection()
    {
        // IsPacCrestRadio is queried only when the type is Beacon.
        return (GPSInterface.TheReceivers.CurrentCorrectionType == GPSCorrectionTypes.gctBeacon && GPSInterface.TheReceivers.IsPacCrestRadio());
    }
    #endregion
}
