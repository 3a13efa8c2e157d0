// Stand-in for the maker's map control library (Jalterex.MapControl): the shape kinds of a geozone, the item a
// page keeps per zone, and the factory that makes DevExpress map shapes from coordinates. The map renderer
// itself is not stood in for: the items are plain objects.
using System;
using DevExpress.Xpf.Map;

namespace Jalterex.MapControl.Shapes
{
    /// <summary>Values as the configuration's ShapeType collection has them (Circle 0, Rectangle 1).</summary>
    public enum ShapeType : byte
    {
        Circle = 0,
        Rectangle = 1
    }

    /// <summary>One zone on the map: its id, whether it is selected, and its shape (null when it has none).</summary>
    public class MapGeometryItem
    {
        public int Id { get; set; }

        public bool IsSelected { get; set; }

        public MapShape MapShape { get; set; }

        /// <summary>Set when the map is to zoom to this item (the geofencing page's zoom to the selected zone).</summary>
        public bool Zoom { get; set; }
    }
}

namespace Jalterex.MapControl.MapControlWpf
{
    public static class MapItemsFactory
    {
        /// <summary>A rectangle between two corners (latitude, longitude) in degrees.</summary>
        public static MapRectangle GetMapRectangle(double latitude1, double longitude1, double latitude2, double longitude2)
        {
            double north = Math.Max(latitude1, latitude2);
            double south = Math.Min(latitude1, latitude2);
            double west = Math.Min(longitude1, longitude2);
            double east = Math.Max(longitude1, longitude2);
            double middle = (north + south) / 2;
            return new MapRectangle
            {
                Location = new GeoPoint(north, west),
                Width = (east - west) * MapShape.KmPerLongitudeDegree(middle),
                Height = (north - south) * MapShape.KmPerDegree
            };
        }

        /// <summary>A square of the given side (kilometres) around a centre (latitude, longitude).</summary>
        public static MapRectangle GetMapRectangle(double latitude, double longitude, double side)
        {
            return new MapRectangle
            {
                Location = Corner(latitude, longitude, side),
                Width = side,
                Height = side
            };
        }

        /// <summary>A circle of the given radius (kilometres) around a centre (latitude, longitude).</summary>
        public static MapEllipse GetMapEllipse(double latitude, double longitude, double radius)
        {
            return new MapEllipse
            {
                Location = Corner(latitude, longitude, radius * 2),
                Width = radius * 2,
                Height = radius * 2
            };
        }

        private static GeoPoint Corner(double latitude, double longitude, double size)
        {
            return new GeoPoint(latitude + (size / 2) / MapShape.KmPerDegree,
                longitude - (size / 2) / MapShape.KmPerLongitudeDegree(latitude));
        }
    }
}
