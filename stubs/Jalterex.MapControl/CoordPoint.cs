// Stand-in for the DevExpress map coordinates (DevExpress.Map.CoordPoint, DevExpress.Xpf.Map.GeoPoint):
// a point is a longitude (X) and a latitude (Y) in degrees. Only the members the configurator calls.
using System;
using System.Globalization;

namespace DevExpress.Map
{
    public abstract class CoordPoint
    {
        public abstract double GetX();

        public abstract double GetY();
    }
}

namespace DevExpress.Xpf.Map
{
    using DevExpress.Map;

    public class GeoPoint : CoordPoint
    {
        public GeoPoint()
        {
        }

        public GeoPoint(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public override double GetX() => Longitude;

        public override double GetY() => Latitude;

        /// <summary>Reads "latitude, longitude" (invariant culture), the form ToString writes.</summary>
        public static GeoPoint Parse(string source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            string[] parts = source.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
                throw new FormatException($"'{source}' is not a geo point (latitude, longitude).");
            return new GeoPoint(double.Parse(parts[0].Trim(), CultureInfo.InvariantCulture),
                double.Parse(parts[1].Trim(), CultureInfo.InvariantCulture));
        }

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "{0}, {1}", Latitude, Longitude);
    }
}
