/*
 * Holds the geofencing state as bindable properties: the zone list, the map shapes, the selected
 * zone and an output control. Each setter hands its field, new value and property name to
 * SetProperty.
 */
using System.Collections.ObjectModel;

using Jalterex.MapControl.Shapes;

using UI.Core.Factory.Controls;
using UI.Core.Interfaces;

namespace FMB.Configurator.Geofencing
{
	public class GeofencingModel : ConfigurableModelAbstract
	{
		StateSwitchControl _outputControl;

		ObservableCollection<Geozone> _zones;

		ObservableCollection<MapGeometryItem> _mapShapes;

		Geozone _selectedZone;

		public GeofencingModel()
			: base()
		{
			// Both collections start empty here, so they are not null until a setter replaces
			// them.
			Zones = new ObservableCollection<Geozone>();
			MapShapes = new ObservableCollection<MapGeometryItem>();
		}

		public StateSwitchControl OutputControl
		{
			get { return _outputControl; }
			set { SetProperty(ref _outputControl, value, "OutputControl"); }
		}

		public ObservableCollection<Geozone> Zones
		{
			get { return _zones; }
			set { SetProperty(ref _zones, value, "Zones"); }
		}

		public ObservableCollection<MapGeometryItem> MapShapes
		{
			get { return _mapShapes; }
			set { SetProperty(ref _mapShapes, value, "MapShapes"); }
		}

		public Geozone SelectedZone
		{
			get { return _selectedZone; }
			set { SetProperty(ref _selectedZone, value, "SelectedZone"); }
		}

		public void RefreshMapShapes()
		{
			// Raises a change notice for MapShapes without replacing the collection. Edits made
			// inside a shape raise no notice from the collection itself.
			OnPropertyChanged("MapShapes");
		}
	}
}
