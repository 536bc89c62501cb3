// Stand-in for AutoCAD's geographic location (Autodesk.AutoCAD.DatabaseServices): the
// GeoLocationData object of a drawing (kept in its named objects dictionary under
// ACAD_GEOGRAPHICDATA) ties a design point of the drawing to a reference point of a coordinate
// system, and coordinate systems convert to and from longitude, latitude and altitude. The
// stand-in knows two coordinate systems: WGS 84 longitude/latitude ("LL84", "EPSG:4326") and the
// spherical Web Mercator ("WGS84.PseudoMercator", "EPSG:3857").
using System;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum TypeOfCoordinates
    {
        CoordinateTypeLocal = 1,
        CoordinateTypeGrid = 2,
        CoordinateTypeGeographic = 3
    }

    public class GeoLocationData : DBObject
    {
        internal const string DictionaryKey = "ACAD_GEOGRAPHICDATA";

        public Point3d DesignPoint { get; set; }

        public Point3d ReferencePoint { get; set; }

        public double HorizontalUnitsScale { get; set; } = 1;

        public double VerticalUnitsScale { get; set; } = 1;

        // The id of the coordinate system of the reference point.
        public string CoordinateSystem { get; set; }

        public TypeOfCoordinates TypeOfCoordinates { get; set; } = TypeOfCoordinates.CoordinateTypeGrid;

        // The angle of north from the drawing's y axis, counterclockwise.
        public double NorthDirection { get; set; }

        public Vector2d NorthDirectionVector => new Vector2d(-Math.Sin(NorthDirection), Math.Cos(NorthDirection));

        // A drawing point to the coordinate system's: from the design point, scaled and turned
        // to north, then to longitude, latitude and altitude.
        public Point3d TransformToLonLatAlt(Point3d dwgPoint)
        {
            var v = dwgPoint - DesignPoint;
            var east = v.X * Math.Cos(NorthDirection) + v.Y * Math.Sin(NorthDirection);
            var north = -v.X * Math.Sin(NorthDirection) + v.Y * Math.Cos(NorthDirection);
            var grid = new Point3d(ReferencePoint.X + HorizontalUnitsScale * east, ReferencePoint.Y + HorizontalUnitsScale * north, ReferencePoint.Z + VerticalUnitsScale * v.Z);
            using (var system = GeoCoordinateSystem.Create(CoordinateSystem))
                return system.ToGeographic(grid);
        }

        public Point3d TransformFromLonLatAlt(Point3d geoPoint)
        {
            Point3d grid;
            using (var system = GeoCoordinateSystem.Create(CoordinateSystem))
                grid = system.FromGeographic(geoPoint);
            double east = (grid.X - ReferencePoint.X) / HorizontalUnitsScale, north = (grid.Y - ReferencePoint.Y) / HorizontalUnitsScale;
            return DesignPoint + new Vector3d(east * Math.Cos(NorthDirection) - north * Math.Sin(NorthDirection),
                east * Math.Sin(NorthDirection) + north * Math.Cos(NorthDirection), (grid.Z - ReferencePoint.Z) / VerticalUnitsScale);
        }
    }

    public sealed class GeoCoordinateSystem : Runtime.RXObject
    {
        private const double EarthRadius = 6378137;

        private GeoCoordinateSystem(int epsgCode, string description)
        {
            EPSGcode = epsgCode;
            Description = description;
        }

        public int EPSGcode { get; }

        public string Description { get; }

        public static GeoCoordinateSystem Create(string coordinateSystemIdOrXml)
        {
            switch ((coordinateSystemIdOrXml ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "LL84":
                case "WGS84":
                case "EPSG:4326":
                    return new GeoCoordinateSystem(4326, "WGS84 datum, Latitude-Longitude; Degrees");
                case "WGS84.PSEUDOMERCATOR":
                case "EPSG:3857":
                    return new GeoCoordinateSystem(3857, "WGS84 datum, Popular Visualisation Pseudo Mercator");
                default:
                    throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "Unknown coordinate system " + coordinateSystemIdOrXml);
            }
        }

        internal Point3d ToGeographic(Point3d point)
        {
            if (EPSGcode == 4326)
                return point;
            return new Point3d(point.X / EarthRadius * 180 / Math.PI, (2 * Math.Atan(Math.Exp(point.Y / EarthRadius)) - Math.PI / 2) * 180 / Math.PI, point.Z);
        }

        internal Point3d FromGeographic(Point3d point)
        {
            if (EPSGcode == 4326)
                return point;
            return new Point3d(point.X * Math.PI / 180 * EarthRadius, Math.Log(Math.Tan(Math.PI / 4 + point.Y * Math.PI / 360)) * EarthRadius, point.Z);
        }
    }
}
