/*
 * Wraps a SUPPORTEDANTENNAS value for the enum formatting base class and supplies its display name
 * from TheReceivers.GetAntennaName.
 */
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using static Brimeto.TELMELIX.Driver.GPS.GPSInterface;
using Brimeto.TELMELIX.Framework.Position;

internal class AntennaNameFormatter : NLEnumFormatWrapper<SUPPORTEDANTENNAS>
{
    public AntennaNameFormatter(SUPPORTEDANTENNAS antenna) : base(antenna)
    {
    }

    protected override NLSmartString GetName(SUPPORTEDANTENNAS value)
    {
        return TheReceivers.GetAntennaName(value);
    }
}
