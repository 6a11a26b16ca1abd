// Stand-in for the host application's Notelib library (smart strings, locations, maths, events).
// Written from the driver's calls; not the host's own code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Brimeto.Notelib
{
    public interface INLFormattableSmartString
    {
        NLSmartString ToSmartString();
    }

    /// <summary>A display string. Resource strings are cached instances; equality compares the text.</summary>
    public class NLSmartString : INLFormattableSmartString
    {
        private readonly string m_text;

        public NLSmartString(string text)
        {
            m_text = text ?? string.Empty;
        }

        public static readonly NLSmartString Empty = new NLSmartString(string.Empty);

        public static NLSmartString FromFixedText(string text) => new NLSmartString(text);

        public static NLSmartString FromFixedText(NLSmartString text) => text == null ? Empty : new NLSmartString(text.ToString());

        public static NLSmartString FromFixedText(NLSmartString format, params NLSmartString[] args) =>
            new NLCompoundSmartString(format, args);

        public static NLIntSmartString From(int value) => new NLIntSmartString(value);

        public static NLIntSmartString From(uint value) => new NLIntSmartString(value);

        public static NLDoubleSmartString From(double value, FormatControl format) =>
            new NLDoubleSmartString(value, format == FormatControl.FLOAT ? "0.0##" : "0");

        public static NLDoubleSmartString From(double value, string format) => new NLDoubleSmartString(value, format);

        public static NLSmartString From(DateTime value, string format) =>
            new NLSmartString(value.ToString(format, CultureInfo.InvariantCulture));

        public static bool IsNullOrEmpty(NLSmartString text) => text == null || text.IsEmpty();

        public bool IsEmpty() => ToString().Length == 0;

        public NLSmartString ToSmartString() => this;

        public override string ToString() => m_text;

        public override bool Equals(object obj) => obj is NLSmartString other && other.ToString() == ToString();

        public override int GetHashCode() => ToString().GetHashCode();

        public static bool operator ==(NLSmartString a, NLSmartString b) =>
            ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));

        public static bool operator !=(NLSmartString a, NLSmartString b) => !(a == b);

        public static implicit operator NLSmartString(string text) => text == null ? null : new NLSmartString(text);
    }

    public class NLFixedTextSmartString : NLSmartString
    {
        public NLFixedTextSmartString(string text) : base(text) { }

        public static NLSmartString ConvertFixedText(string text) => new NLFixedTextSmartString(text);
    }

    public class NLIntSmartString : NLSmartString
    {
        public NLIntSmartString(long value) : base(value.ToString(CultureInfo.InvariantCulture)) { }
    }

    public class NLDoubleSmartString : NLSmartString
    {
        public NLDoubleSmartString(double value, string format)
            : base(value.ToString(string.IsNullOrEmpty(format) ? null : format, CultureInfo.InvariantCulture)) { }
    }

    /// <summary>A format string filled with its arguments ({0}, {1}, ...).</summary>
    public class NLCompoundSmartString : NLSmartString
    {
        public NLCompoundSmartString(NLSmartString format, params NLSmartString[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format?.ToString() ?? string.Empty,
                                 args.Select(a => (object)(a?.ToString() ?? string.Empty)).ToArray())) { }
    }

    /// <summary>Wraps an enum (or any value) so that it can be shown in a list; the subclass names the value.</summary>
    public abstract class NLEnumFormatWrapper<T> : INLFormattableSmartString
    {
        protected NLEnumFormatWrapper(T value)
        {
            Value = value;
        }

        public T Value { get; }

        protected abstract NLSmartString GetName(T value);

        public NLSmartString ToSmartString() => GetName(Value);

        public override string ToString() => ToSmartString()?.ToString() ?? string.Empty;
    }

    /// <summary>A blank picture: the host's bitmaps are not shipped.</summary>
    public class NLSmartBitmap
    {
        public NLSmartBitmap(string name, int width = 64, int height = 64)
        {
            Name = name;
            Width = width;
            Height = height;
        }

        public string Name { get; }
        public int Width { get; }
        public int Height { get; }

        public override string ToString() => Name;
    }

    public enum FormatControl
    {
        INTEGER,
        FLOAT
    }

    public class NLEventWaitHandle
    {
        protected readonly ManualResetEvent m_event;

        protected NLEventWaitHandle(bool initialState)
        {
            m_event = new ManualResetEvent(initialState);
        }

        /// <summary>Passed to the receiver library as an opaque value.</summary>
        public IntPtr Handle => m_event.SafeWaitHandle.DangerousGetHandle();

        public bool Set() => m_event.Set();

        public bool Reset() => m_event.Reset();

        public bool WaitOne() => m_event.WaitOne();

        public bool WaitOne(int milliseconds) => m_event.WaitOne(milliseconds);
    }

    public class NLManualResetEvent : NLEventWaitHandle
    {
        public NLManualResetEvent(bool initialState) : base(initialState) { }
    }

    /// <summary>A plane or geodetic location; missing coordinates are NaN.</summary>
    public class NLLocation
    {
        public double x;
        public double y;
        public double z;

        public NLLocation() : this(double.NaN, double.NaN, double.NaN) { }

        public NLLocation(double x, double y) : this(x, y, double.NaN) { }

        public NLLocation(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static NLLocation GetInvalidLoc() => new NLLocation();

        public bool IsValid() => !double.IsNaN(x) && !double.IsNaN(y);

        public bool Is1d() => double.IsNaN(x) && double.IsNaN(y) && !double.IsNaN(z);

        public bool Is3d() => IsValid() && !double.IsNaN(z);

        public double Inverse(NLLocation other) => Inverse(other, out _);

        /// <summary>Horizontal distance to another location, and the azimuth (radians from north, x = north).</summary>
        public double Inverse(NLLocation other, out double azimuth)
        {
            double dx = other.x - x;
            double dy = other.y - y;
            azimuth = NLMath.Mod2PI(Math.Atan2(dy, dx));
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0:0.###}, {1:0.###}, {2:0.###}", x, y, z);
    }

    public class NLGeodeticLocation
    {
        public double m_dLatitude;
        public double m_dLongitude;
        public double m_dHeight;

        public NLGeodeticLocation() { }

        public NLGeodeticLocation(double latitude, double longitude, double height)
        {
            m_dLatitude = latitude;
            m_dLongitude = longitude;
            m_dHeight = height;
        }
    }

    public interface INLPointLocation
    {
        NLLocation Location { get; }
    }

    /// <summary>A plane rectangle; the empty one covers everything.</summary>
    public class NLExtents
    {
        public NLExtents() { }

        public NLExtents(double minX, double minY, double maxX, double maxY)
        {
            MinX = minX; MinY = minY; MaxX = maxX; MaxY = maxY;
        }

        public double MinX { get; } = double.NegativeInfinity;
        public double MinY { get; } = double.NegativeInfinity;
        public double MaxX { get; } = double.PositiveInfinity;
        public double MaxY { get; } = double.PositiveInfinity;

        public bool Contains(NLLocation loc) => loc.x >= MinX && loc.x <= MaxX && loc.y >= MinY && loc.y <= MaxY;
    }

    public static class NLMath
    {
        public static double DEG2RAD(double degrees) => degrees * Math.PI / 180.0;

        public static double RAD2DEG(double radians) => radians * 180.0 / Math.PI;

        public static double RAD2GON(double radians) => radians * 200.0 / Math.PI;

        public static double Mod2PI(double radians)
        {
            double r = radians % (2 * Math.PI);
            return r < 0 ? r + 2 * Math.PI : r;
        }

        public static double Abs(double value) => Math.Abs(value);
    }

    public static class NLHelpers
    {
        public static uint SafeGetTickCount() => unchecked((uint)Environment.TickCount);

        /// <summary>The folder of the running program, with a trailing separator.</summary>
        public static string GetExecutableFolder()
        {
            string exe = (Assembly.GetEntryAssembly() ?? typeof(NLHelpers).Assembly).Location;
            return Path.GetDirectoryName(exe) + Path.DirectorySeparatorChar;
        }
    }

    public static class NLConstants
    {
        public const double NL_MISSING_VALUE = double.NaN;

        public static readonly NLSmartString NL_MISSING_SMARTSTRING = new NLSmartString("?");

        public static bool IsMissingValue(double value) => double.IsNaN(value);

        public static bool IsValuePresent(double value) => !double.IsNaN(value);

        public static bool AreValuesAllPresent(double[] values) => values.All(IsValuePresent);
    }

    public static class NLFormat
    {
        /// <summary>Converts a DDD.MMSSsss value (degrees, minutes, seconds packed) to radians.</summary>
        public static double DmsToGeodRad(double dms)
        {
            double sign = dms < 0 ? -1 : 1;
            dms = Math.Abs(dms);
            double degrees = Math.Floor(dms);
            double minutes = Math.Floor((dms - degrees) * 100 + 1e-9);
            double seconds = ((dms - degrees) * 100 - minutes) * 100;
            return sign * NLMath.DEG2RAD(degrees + minutes / 60 + seconds / 3600);
        }
    }

    public static class NLLocationStore
    {
        public const string STORE_SPECIFIC = "STORE_SPECIFIC_";
    }

    /// <summary>Splits a text into tokens at the current delimiters.</summary>
    public class NLTextParser
    {
        private readonly string m_text;
        private int m_position;
        private char[] m_delimiters;

        public NLTextParser(string text, char[] delimiters)
        {
            m_text = text ?? string.Empty;
            m_delimiters = delimiters;
        }

        public void SetDelimiters(char[] delimiters)
        {
            m_delimiters = delimiters;
        }

        public bool GetNextString(out string token)
        {
            token = null;
            if (m_position > m_text.Length)
                return false;
            int end = m_text.IndexOfAny(m_delimiters, m_position);
            if (end < 0)
                end = m_text.Length;
            token = m_text.Substring(m_position, end - m_position);
            m_position = end + 1;
            return true;
        }

        public bool GetDouble(ref double value)
        {
            if (!GetNextString(out string token) ||
                !double.TryParse(token.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed))
                return false;
            value = parsed;
            return true;
        }
    }

    /// <summary>Strings of the host that the driver reads by name.</summary>
    public enum StringID
    {
        strGPS900Radio,
        strIPRadioID,
        strTestGPSBase
    }

    /// <summary>Host resource strings used as plain text (antenna measure-to names and identifiers).</summary>
    public static partial class Strings
    {
        public static string GetString(StringID id) => id.ToString();
    }

    public static class InstrumentOptions
    {
        public const string InternalReceiver = "InternalReceiver";
    }
}

namespace Brimeto.Notelib.Units
{
    public enum AngleUnits
    {
        DegDotDecimal,
        Gons
    }
}
