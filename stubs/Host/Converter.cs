// Stand-in for the host application's number formatting and parsing (Brimeto.TELMELIX.Framework.Converter).
// Written from the driver's calls; not the host's own code. Lengths are metres; latitudes and longitudes
// are radians, shown as degrees, minutes and seconds; text is in the invariant culture.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Brimeto.Notelib;
using Brimeto.Notelib.Units;
using Brimeto.TELMELIX.Framework.Workflow;

namespace Brimeto.TELMELIX.Framework.Converter
{
    public enum DoubleFormatTypes
    {
        // lengths in metres
        ANT_HEIGHT,
        DefaultMeasurementFormat,
        DefaultStandardFormat,
        Distance,
        Distance_L,
        DynamicMeasurementWithPositiveUnit,
        EASTING,
        ELEVATION,
        Geodetic_Height,
        Global_Easting_Meter,
        Global_Elevation_Meter,
        Global_Northing_Meter,
        HEIGHT,
        Height,
        HorizontalPrecision,
        LENGTH_M,
        LENGTH_V,
        Navigation,
        NORTHING,
        V_HEIGHT_B_M,
        VerticalPrecision,
        // plain numbers
        BriefType,
        Float2,
        // latitudes (N/S) and longitudes (E/W)
        Base_Latitude,
        LATITUDE,
        Geodetic_Longitude,
        LONGITUDE,
        // signed angles: DDD°MM'SS.SSSSS" and packed DDD.MMSSSSSSS
        LAT_LON_DDD_MM_SSSSS,
        LAT_LON_DDDMMSSSSS
    }

    public enum IntFormatTypes
    {
        Hex
    }

    public interface IDoubleFormatter
    {
        /// <param name="fullPrecision">Two more decimals than the format's own (for editing).</param>
        /// <param name="showUnit">Append the unit of a length.</param>
        /// <param name="decimals">Decimals (of the seconds, for angles) instead of the format's own; -1 keeps them.</param>
        NLSmartString ToString(double value, bool fullPrecision = false, bool showUnit = true, int decimals = -1);

        /// <summary>Parses what ToString writes (and plainer forms); throws FormatException if the text is not a valid value.</summary>
        double FromString(string text);
    }

    public interface IIntFormatter
    {
        int FromString(string text);
    }

    public sealed class Formatters
    {
        public static Formatters Instance { get; } = new Formatters();

        public static class FormatX
        {
            public static AngleUnits DefaultAngleDisplayUnit => AngleUnits.DegDotDecimal;
        }

        public IDoubleFormatter GetDoubleFormatter(DoubleFormatTypes type, MinValidator<double> validator = null)
        {
            switch (type)
            {
                case DoubleFormatTypes.BriefType:
                    return new NumberFormatter(3, null, validator);
                case DoubleFormatTypes.Float2:
                    return new NumberFormatter(2, null, validator);
                case DoubleFormatTypes.Base_Latitude:
                case DoubleFormatTypes.LATITUDE:
                    return new AngleFormatter(AngleStyle.Latitude, validator);
                case DoubleFormatTypes.Geodetic_Longitude:
                case DoubleFormatTypes.LONGITUDE:
                    return new AngleFormatter(AngleStyle.Longitude, validator);
                case DoubleFormatTypes.LAT_LON_DDD_MM_SSSSS:
                    return new AngleFormatter(AngleStyle.Signed, validator);
                case DoubleFormatTypes.LAT_LON_DDDMMSSSSS:
                    return new AngleFormatter(AngleStyle.Packed, validator);
                default:
                    return new NumberFormatter(3, "m", validator);
            }
        }

        public IIntFormatter GetIntFormatter(IntFormatTypes type, MinValidator<int> validator) => new HexFormatter(validator);

        /// <summary>Azimuths on this site's grid are north azimuths already.</summary>
        public double AdjustForGridDirection(double azimuth) => azimuth;

        internal static void Validate<T>(T value, MinValidator<T> validator) where T : IComparable<T>
        {
            if (validator == null || validator.IsValid(value))
                return;
            throw new FormatException(validator is MinMaxValidator<T> range
                ? $"The value must be between {range.Min} and {range.Max}."
                : $"The value must be at least {validator.Min}.");
        }

        internal static bool IsMissing(double value) => double.IsNaN(value) || Math.Abs(value) >= 1e27;

        internal static FormatException NotAValue(string text) => new FormatException($"'{text}' is not a valid value.");
    }

    /// <summary>A number with fixed decimals and an optional unit.</summary>
    internal sealed class NumberFormatter : IDoubleFormatter
    {
        private readonly int m_decimals;
        private readonly string m_unit;
        private readonly MinValidator<double> m_validator;

        public NumberFormatter(int decimals, string unit, MinValidator<double> validator)
        {
            m_decimals = decimals;
            m_unit = unit;
            m_validator = validator;
        }

        public NLSmartString ToString(double value, bool fullPrecision = false, bool showUnit = true, int decimals = -1)
        {
            if (Formatters.IsMissing(value))
                return NLConstants.NL_MISSING_SMARTSTRING;
            int digits = decimals >= 0 ? decimals : m_decimals + (fullPrecision ? 2 : 0);
            string text = value.ToString("F" + digits, CultureInfo.InvariantCulture);
            return NLSmartString.FromFixedText(showUnit && m_unit != null ? text + " " + m_unit : text);
        }

        public double FromString(string text)
        {
            string number = (text ?? string.Empty).Trim();
            if (m_unit != null && number.EndsWith(m_unit, StringComparison.OrdinalIgnoreCase))
                number = number.Substring(0, number.Length - m_unit.Length).TrimEnd();
            if (!double.TryParse(number.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                throw Formatters.NotAValue(text);
            Formatters.Validate(value, m_validator);
            return value;
        }
    }

    internal enum AngleStyle
    {
        Latitude,
        Longitude,
        Signed,
        Packed
    }

    /// <summary>An angle in radians as degrees, minutes and seconds (5 decimals).</summary>
    internal sealed class AngleFormatter : IDoubleFormatter
    {
        private const int SecondsDecimals = 5;
        private static readonly Regex s_hemisphere = new Regex("[NSEW]", RegexOptions.IgnoreCase);

        private readonly AngleStyle m_style;
        private readonly MinValidator<double> m_validator;

        public AngleFormatter(AngleStyle style, MinValidator<double> validator)
        {
            m_style = style;
            m_validator = validator;
        }

        private double Limit => m_style == AngleStyle.Latitude ? 90 : 180;

        public NLSmartString ToString(double value, bool fullPrecision = false, bool showUnit = true, int decimals = -1)
        {
            if (Formatters.IsMissing(value))
                return NLConstants.NL_MISSING_SMARTSTRING;
            int digits = decimals >= 0 ? decimals : SecondsDecimals + (fullPrecision ? 2 : 0);
            double degrees = Math.Abs(NLMath.RAD2DEG(value));
            // Round at the last second's digit first, so that 59.999996" does not show as 60".
            double totalSeconds = Math.Round(degrees * 3600, digits, MidpointRounding.AwayFromZero);
            int wholeDegrees = (int)(totalSeconds / 3600);
            int minutes = (int)((totalSeconds - wholeDegrees * 3600) / 60);
            double seconds = totalSeconds - wholeDegrees * 3600 - minutes * 60;
            string sign = value < 0 ? "-" : string.Empty;
            string secondsText = seconds.ToString("F" + digits, CultureInfo.InvariantCulture).PadLeft(digits > 0 ? digits + 3 : 2, '0');
            switch (m_style)
            {
                case AngleStyle.Packed:
                    return NLSmartString.FromFixedText($"{sign}{wholeDegrees}.{minutes:00}{secondsText.Replace(".", string.Empty)}");
                case AngleStyle.Signed:
                    return NLSmartString.FromFixedText($"{sign}{wholeDegrees}°{minutes:00}'{secondsText}\"");
                default:
                    string hemisphere = m_style == AngleStyle.Latitude ? (value < 0 ? "S" : "N") : (value < 0 ? "W" : "E");
                    return NLSmartString.FromFixedText($"{wholeDegrees}°{minutes:00}'{secondsText}\"{hemisphere}");
            }
        }

        /// <summary>
        /// Reads degrees [minutes [seconds]] with any separators (° ' " : or blanks), a sign or a hemisphere
        /// letter; the packed style reads DDD.MMSSsss.
        /// </summary>
        public double FromString(string text)
        {
            string input = (text ?? string.Empty).Trim();
            double degrees;
            if (m_style == AngleStyle.Packed)
            {
                if (!double.TryParse(input, NumberStyles.Float, CultureInfo.InvariantCulture, out double packed))
                    throw Formatters.NotAValue(text);
                degrees = NLMath.RAD2DEG(NLFormat.DmsToGeodRad(packed));
            }
            else
            {
                bool negative = input.StartsWith("-", StringComparison.Ordinal) || Regex.IsMatch(input, "[SW]", RegexOptions.IgnoreCase);
                string[] parts = Regex.Split(s_hemisphere.Replace(input.TrimStart('-', '+'), " "), "[^0-9.]+").Where(p => p.Length > 0).ToArray();
                if (parts.Length == 0 || parts.Length > 3)
                    throw Formatters.NotAValue(text);
                degrees = 0;
                for (int i = 0; i < parts.Length; i++)
                {
                    if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out double part) || (i > 0 && part >= 60))
                        throw Formatters.NotAValue(text);
                    degrees += part / Math.Pow(60, i);
                }
                if (negative)
                    degrees = -degrees;
            }
            if (Math.Abs(degrees) > Limit)
                throw Formatters.NotAValue(text);
            double radians = NLMath.DEG2RAD(degrees);
            Formatters.Validate(radians, m_validator);
            return radians;
        }
    }

    /// <summary>A whole number written in hexadecimal (an optional 0x in front).</summary>
    internal sealed class HexFormatter : IIntFormatter
    {
        private readonly MinValidator<int> m_validator;

        public HexFormatter(MinValidator<int> validator)
        {
            m_validator = validator;
        }

        public int FromString(string text)
        {
            string digits = (text ?? string.Empty).Trim();
            if (digits.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                digits = digits.Substring(2);
            if (!int.TryParse(digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int value))
                throw Formatters.NotAValue(text);
            Formatters.Validate(value, m_validator);
            return value;
        }
    }
}

namespace Brimeto.TELMELIX.Framework
{
    /// <summary>Settings of the host's product variant.</summary>
    public static class Variant
    {
        public enum NECoordinateOrderEnum
        {
            NE_Order
        }
    }
}
