/*
 * Declares text constants only, with no state or behaviour. Because they are const, their values
 * are compiled into each assembly that uses them, so a changed value reaches those assemblies only
 * when they are rebuilt.
 */
namespace Brimeto.TELMELIX.Driver.GPS
{
    /// <summary>
    /// Names of the receivers' integrated antennas and of their measure-to points, as the antenna
    /// definitions (AntennaDefinitions.ini) name them.
    /// </summary>
    public static class GPS
    {
        /// <summary>
        /// Each antenna name is a receiver model followed by " Internal".
        /// </summary>
        public const string rtkGPS985AntennaName = "SPS985 Internal";
        public const string rtkGPS986AntennaName = "SPS986 Internal";
        public const string rtkGPS585AntennaName = "SPS585 Internal";
        public const string rtkGPSR6AntennaName = "R6 Internal";
        public const string rtkGPSR8AntennaName = "R8 Internal";
        public const string rtkGPSR4AntennaName = "R4 Internal";
        public const string rtkGPSR10AntennaName = "R10 Internal";
        public const string rtkGPSR8sAntennaName = "R8s Internal";
        public const string rtkGPS5800AntennaName = "5800 Internal";
        public const string rtkGPSR8GNSSAntennaName = "R8 GNSS Internal";

        /// <summary>
        /// Each measure-to text names the bottom of one kind of mount.
        /// </summary>
        public const string rtkGPSStandardAntennaMeasureToText = "Bottom of antenna mount";
        public const string rtkGPSQuickReleaseMeasureToText = "Bottom of quick release";
        public const string rtkGPSPoleMountAntennaMeasureToText = "Bottom of pole mount";
        public const string rtkGPSROPMountAntennaMeasureToText = "Bottom of range pole mount";
    }
}
