// Stand-in for the DevExpress WPF map items (DevExpress.Xpf.Map): MapItem with its attributes, the shapes
// MapShape / MapEllipse / MapRectangle and MapPushpin. There is no renderer: the items only keep their
// geometry (Location = the north-west corner, Width/Height in kilometres, as the DevExpress geo items do).
// Plain classes (no WPF base) so the view models that hold them load under Mono.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using DevExpress.Map;

namespace DevExpress.Xpf.Map
{
    public class MapItemAttribute
    {
        public string Name { get; set; }

        public Type Type { get; set; }

        public object Value { get; set; }
    }

    public abstract class MapItem
    {
        public ObservableCollection<MapItemAttribute> Attributes { get; } = new ObservableCollection<MapItemAttribute>();
    }

    public abstract class MapShape : MapItem
    {
        /// <summary>Kilometres per degree of latitude (and of longitude on the equator).</summary>
        internal const double KmPerDegree = 111.32;

        public CoordPoint Location { get; set; }

        /// <summary>Width in kilometres.</summary>
        public double Width { get; set; }

        /// <summary>Height in kilometres.</summary>
        public double Height { get; set; }

        public CoordPoint GetCenter()
        {
            double latitude = Location.GetY() - (Height / 2) / KmPerDegree;
            double longitude = Location.GetX() + (Width / 2) / KmPerLongitudeDegree(latitude);
            return new GeoPoint(latitude, longitude);
        }

        internal static double KmPerLongitudeDegree(double latitude)
        {
            double km = KmPerDegree * Math.Cos(latitude * Math.PI / 180);
            return km < 1e-9 ? 1e-9 : km;
        }
    }

    public class MapEllipse : MapShape
    {
    }

    public class MapRectangle : MapShape
    {
    }

    public class MapPushpin : MapItem
    {
        // Kept as object: a DataTemplate field would keep the class from loading where PresentationFramework is missing (Mono).
        private object _markerTemplate;

        public CoordPoint Location { get; set; }

        public DataTemplate MarkerTemplate
        {
            get { return (DataTemplate)_markerTemplate; }
            set { _markerTemplate = value; }
        }
    }
}
