// Stand-in for the host application's site data: control points, projection, reports and the map.
// Written from the driver's calls; not the host's own code. Control points come from a CSV file the
// user names; the projection is ProjNET's WGS84 UTM.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Data;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace Brimeto.TELMELIX.Framework.Data
{
    public enum PointAttributes
    {
        Name,
        Description
    }

    /// <summary>A point of the site: its plane location (x = easting, y = northing, z = elevation) and attributes.</summary>
    public interface IGCPoint : INLPointLocation
    {
        string Name { get; }

        object this[PointAttributes attribute] { get; }
    }

    public sealed class GCPoint : IGCPoint
    {
        public GCPoint(string name, NLLocation location, string description)
        {
            Name = name;
            Location = location;
            Description = description;
        }

        public string Name { get; }
        public string Description { get; }
        public NLLocation Location { get; }

        public object this[PointAttributes attribute] => attribute == PointAttributes.Name ? Name : Description;

        public override string ToString() => Name + " (" + Location + ")";
    }

    public interface IProjectionEngine
    {
        bool RtxDatumShiftIsValid { get; }

        bool IsCalibrated();

        /// <summary>Latitude and longitude in radians to northing, easting; heights pass unchanged.</summary>
        bool GeodeticToPlaneCoordinate(double latitude, double longitude, double height, out double northing, out double easting, out double elevation);

        bool PlaneToGeodeticCoordinate(double northing, double easting, double elevation, out double latitude, out double longitude, out double height);

        /// <summary>Slope distance in metres between two latitude/longitude (radians)/height points.</summary>
        double CalculateDistanceBetweenTwoLLHs(double latitude1, double longitude1, double height1, double latitude2, double longitude2, double height2);

        bool GetRtxDatumShift(out double eastShift, out double northShift, out double heightShift, out double eastSigma, out double northSigma, out double heightSigma);
    }

    /// <summary>
    /// A WGS84 UTM projection (ProjNET), or none: without one the site is not calibrated and conversions
    /// give missing values. Heights are ellipsoidal (no geoid). There is no RTX datum shift.
    /// </summary>
    public sealed class ProjectionEngine : IProjectionEngine
    {
        private const double SemiMajorAxis = 6378137.0;
        private const double Flattening = 1 / 298.257223563;

        private readonly object m_lock = new object();
        private readonly MathTransform m_toPlane;
        private readonly MathTransform m_toGeodetic;

        /// <summary>No projection: an uncalibrated site.</summary>
        public ProjectionEngine()
        {
        }

        /// <summary>UTM zone <paramref name="utmZone"/> (1-60) of the northern or southern hemisphere.</summary>
        public ProjectionEngine(int utmZone, bool northernHemisphere)
        {
            ICoordinateTransformation transformation = new CoordinateTransformationFactory().CreateFromCoordinateSystems(
                GeographicCoordinateSystem.WGS84, ProjectedCoordinateSystem.WGS84_UTM(utmZone, northernHemisphere));
            m_toPlane = transformation.MathTransform;
            m_toGeodetic = transformation.MathTransform.Inverse();
        }

        public bool RtxDatumShiftIsValid => false;

        public bool IsCalibrated() => m_toPlane != null;

        public bool GeodeticToPlaneCoordinate(double latitude, double longitude, double height, out double northing, out double easting, out double elevation)
        {
            double x = NLMath.RAD2DEG(longitude), y = NLMath.RAD2DEG(latitude);
            bool done = Transform(m_toPlane, ref x, ref y);
            easting = x;
            northing = y;
            elevation = done ? height : NLConstants.NL_MISSING_VALUE;
            return done;
        }

        public bool PlaneToGeodeticCoordinate(double northing, double easting, double elevation, out double latitude, out double longitude, out double height)
        {
            double x = easting, y = northing;
            bool done = Transform(m_toGeodetic, ref x, ref y);
            longitude = done ? NLMath.DEG2RAD(x) : x;
            latitude = done ? NLMath.DEG2RAD(y) : y;
            height = done ? elevation : NLConstants.NL_MISSING_VALUE;
            return done;
        }

        /// <summary>The WGS84 geodesic (Vincenty's inverse formula) combined with the height difference.</summary>
        public double CalculateDistanceBetweenTwoLLHs(double latitude1, double longitude1, double height1, double latitude2, double longitude2, double height2)
        {
            double horizontal = GeodesicDistance(latitude1, longitude1, latitude2, longitude2);
            double dh = height2 - height1;
            return Math.Sqrt(horizontal * horizontal + dh * dh);
        }

        public bool GetRtxDatumShift(out double eastShift, out double northShift, out double heightShift, out double eastSigma, out double northSigma, out double heightSigma)
        {
            eastShift = northShift = heightShift = eastSigma = northSigma = heightSigma = 0;
            return false;
        }

        private bool Transform(MathTransform transform, ref double x, ref double y)
        {
            if (transform == null || !NLConstants.IsValuePresent(x) || !NLConstants.IsValuePresent(y) || Math.Abs(x) >= 1e27 || Math.Abs(y) >= 1e27)
            {
                x = y = NLConstants.NL_MISSING_VALUE;
                return false;
            }
            lock (m_lock)
                transform.Transform(ref x, ref y);
            return true;
        }

        private static double GeodesicDistance(double lat1, double lon1, double lat2, double lon2)
        {
            double b = SemiMajorAxis * (1 - Flattening);
            double u1 = Math.Atan((1 - Flattening) * Math.Tan(lat1)), u2 = Math.Atan((1 - Flattening) * Math.Tan(lat2));
            double sinU1 = Math.Sin(u1), cosU1 = Math.Cos(u1), sinU2 = Math.Sin(u2), cosU2 = Math.Cos(u2);
            double l = lon2 - lon1, lambda = l;
            for (int i = 0; i < 200; i++)
            {
                double sinLambda = Math.Sin(lambda), cosLambda = Math.Cos(lambda);
                double sinSigma = Math.Sqrt(Math.Pow(cosU2 * sinLambda, 2) + Math.Pow(cosU1 * sinU2 - sinU1 * cosU2 * cosLambda, 2));
                if (sinSigma == 0)
                    return 0;
                double cosSigma = sinU1 * sinU2 + cosU1 * cosU2 * cosLambda;
                double sigma = Math.Atan2(sinSigma, cosSigma);
                double sinAlpha = cosU1 * cosU2 * sinLambda / sinSigma;
                double cos2Alpha = 1 - sinAlpha * sinAlpha;
                double cos2SigmaM = cos2Alpha != 0 ? cosSigma - 2 * sinU1 * sinU2 / cos2Alpha : 0;
                double c = Flattening / 16 * cos2Alpha * (4 + Flattening * (4 - 3 * cos2Alpha));
                double previous = lambda;
                lambda = l + (1 - c) * Flattening * sinAlpha * (sigma + c * sinSigma * (cos2SigmaM + c * cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)));
                if (Math.Abs(lambda - previous) > 1e-12)
                    continue;
                double uu = cos2Alpha * (SemiMajorAxis * SemiMajorAxis - b * b) / (b * b);
                double aa = 1 + uu / 16384 * (4096 + uu * (-768 + uu * (320 - 175 * uu)));
                double bb = uu / 1024 * (256 + uu * (-128 + uu * (74 - 47 * uu)));
                double deltaSigma = bb * sinSigma * (cos2SigmaM + bb / 4 * (cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)
                    - bb / 6 * cos2SigmaM * (-3 + 4 * sinSigma * sinSigma) * (-3 + 4 * cos2SigmaM * cos2SigmaM)));
                return b * aa * (sigma - deltaSigma);
            }
            // Nearly antipodal points, where the iteration does not settle: the great circle on the mean radius.
            double h = Math.Pow(Math.Sin((lat2 - lat1) / 2), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(l / 2), 2);
            return 2 * (2 * SemiMajorAxis + b) / 3 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }
    }

    public interface IShapeObjectDB
    {
        IProjectionEngine GetProjectionEngine();

        IEnumerable<IGCPoint> GetControlPoints(NLExtents extents);

        IEnumerable<IGCPoint> GetAllPoints(NLExtents extents, uint queryFlags);

        /// <summary>The points within <paramref name="distance"/> of the plane position (x = easting, y = northing), nearest first.</summary>
        IEnumerable<IGCPoint> SelectPoints(double x, double y, double distance, uint queryFlags);
    }

    /// <summary>
    /// The site's points: control points loaded from CSV files, nothing else, so every query flag selects
    /// them. A point without a plane position (elevation only) lies in every extent.
    /// </summary>
    public sealed class ShapeObjectDB : IShapeObjectDB
    {
        private readonly IProjectionEngine m_projectionEngine;
        private readonly List<IGCPoint> m_points = new List<IGCPoint>();

        public ShapeObjectDB(IProjectionEngine projectionEngine)
        {
            m_projectionEngine = projectionEngine;
        }

        /// <summary>
        /// Adds the control points of a CSV file, one a line: name,northing,easting,elevation[,description]
        /// (metres, invariant culture; an empty coordinate is missing). Blank lines and lines starting with
        /// '#' are skipped. Returns the number of points read.
        /// </summary>
        public int LoadControlPoints(string path)
        {
            var points = new List<IGCPoint>();
            int lineNumber = 0;
            foreach (string line in File.ReadLines(path))
            {
                lineNumber++;
                string text = line.Trim();
                if (text.Length == 0 || text[0] == '#')
                    continue;
                string[] fields = text.Split(',');
                if (fields.Length < 4 || fields[0].Trim().Length == 0)
                    throw new FormatException($"{path}:{lineNumber}: expected name,northing,easting,elevation[,description]");
                double Coordinate(int i) => ParseCoordinate(fields[i], path, lineNumber);
                string description = fields.Length > 4 ? string.Join(",", fields.Skip(4)).Trim() : string.Empty;
                points.Add(new GCPoint(fields[0].Trim(), new NLLocation(Coordinate(2), Coordinate(1), Coordinate(3)), description));
            }
            lock (m_points)
                m_points.AddRange(points);
            return points.Count;
        }

        public IProjectionEngine GetProjectionEngine() => m_projectionEngine;

        public IEnumerable<IGCPoint> GetControlPoints(NLExtents extents) => Points().Where(p => InExtents(p, extents));

        public IEnumerable<IGCPoint> GetAllPoints(NLExtents extents, uint queryFlags) => GetControlPoints(extents);

        public IEnumerable<IGCPoint> SelectPoints(double x, double y, double distance, uint queryFlags)
        {
            var centre = new NLLocation(x, y);
            return Points().Where(p => p.Location.IsValid())
                           .Select(p => (Point: p, Distance: centre.Inverse(p.Location)))
                           .Where(p => p.Distance <= distance)
                           .OrderBy(p => p.Distance)
                           .Select(p => p.Point);
        }

        private IGCPoint[] Points()
        {
            lock (m_points)
                return m_points.ToArray();
        }

        private static bool InExtents(IGCPoint point, NLExtents extents) => !point.Location.IsValid() || extents.Contains(point.Location);

        private static double ParseCoordinate(string field, string path, int lineNumber)
        {
            string text = field.Trim();
            if (text.Length == 0)
                return NLConstants.NL_MISSING_VALUE;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                throw new FormatException($"{path}:{lineNumber}: '{text}' is not a number");
            return value;
        }
    }

    /// <summary>A group of label/value lines in a report.</summary>
    public sealed class ReportGroupItem
    {
        private readonly List<KeyValuePair<NLSmartString, NLSmartString>> m_items = new List<KeyValuePair<NLSmartString, NLSmartString>>();

        public ReportGroupItem(uint id, NLSmartString title, NLSmartString suffix)
        {
            Id = id;
            Title = title;
            Suffix = suffix;
        }

        public uint Id { get; }
        public NLSmartString Title { get; }
        public NLSmartString Suffix { get; }
        public IReadOnlyList<KeyValuePair<NLSmartString, NLSmartString>> Items => m_items;

        public void AddItem(NLSmartString label, NLSmartString value) =>
            m_items.Add(new KeyValuePair<NLSmartString, NLSmartString>(label, value));

        public override string ToString() =>
            string.Join(Environment.NewLine, new[] { string.Join(" ", Title, Suffix).Trim() }.Where(t => t.Length > 0)
                .Concat(m_items.Select(i => i.Key + ": " + i.Value)));
    }

    /// <summary>How a section of the task log is written.</summary>
    [Flags]
    public enum LoggerFlags
    {
        CheckRoverTime = 1,
        LogRoverAntennaHeight = 2,
        NoNormalSections = 4,
        Subsection = 8
    }
}

namespace Brimeto.TELMELIX.Framework.Map
{
    /// <summary>The map view: 10 device units (pixels) to the metre.</summary>
    public static class CurrentMapControl
    {
        private const double MetresPerDeviceUnit = 0.1;

        public static double DeviceDistanceToView(int deviceDistance) => deviceDistance * MetresPerDeviceUnit;
    }

    public static class GlobalData
    {
        /// <summary>The object a tap on the map picked, if any.</summary>
        public static object TapObject { get; set; }
    }

    /// <summary>A point drawn on the map.</summary>
    public sealed class MapPoint
    {
        public NLLocation Location { get; set; }
        public bool SelectFlag { get; set; }
        public int SelectedWidth { get; set; }
        public int PointWidth { get; set; }
        public Color Color { get; set; }
    }

    /// <summary>The map's temporary drawing layer.</summary>
    public interface IMapTemporaryDB
    {
        void AddTempObject(MapPoint mapObject);
    }

    public sealed class MapTemporaryDB : IMapTemporaryDB
    {
        private readonly List<MapPoint> m_objects = new List<MapPoint>();

        public IReadOnlyList<MapPoint> Objects => m_objects;

        public void AddTempObject(MapPoint mapObject) => m_objects.Add(mapObject);
    }

    /// <summary>A control point kept in the office's temporary store, wrapping the site's point.</summary>
    public sealed class OfficeTempControlPoint : IGCPoint
    {
        public OfficeTempControlPoint(IGCPoint point)
        {
            Point = point;
        }

        public IGCPoint Point { get; }
        public string Name => Point.Name;
        public NLLocation Location => Point.Location;
        public object this[PointAttributes attribute] => Point[attribute];

        /// <summary>The stand-in's points all belong to the site, so none needs wrapping.</summary>
        public static IGCPoint ConverterPointToOfficeTempPointIfNeeded(IGCPoint point) => point;
    }
}

namespace Brimeto.TELMELIX.GISFramework.Drawing
{
    public static class Graphics2D
    {
        public static Color BackgroundColor => Color.White;
    }
}
