/*
 * Builds one Geozone per configured slot from a GeofencingConfiguration and keeps a matching list
 * of map items in Model.MapShapes, so zones and drawn shapes stay in step in both directions.
 * Drawing a shape on the map writes its coordinates, shape type and radius back into the zone's
 * controls. A change to a zone's properties rebuilds that zone's map shape through
 * ShapeConstructor. OnChangedInit must run before the loaded, shape-added and selection commands,
 * because it creates MapShapes and subscribes to zone changes; OnChangeCleanup undoes both. Zones
 * and MapShapes are indexed by zone Id, which relies on each zone's Id equalling its position.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Jalterex.Functional;
using Jalterex.MapControl.Shapes;
using Jalterex.WPF.Base;
using UI.Core.Config;
using UI.Core.Factory;
using UI.Core.Factory.Controls;
using UI.Core.EventMessenger;
using UI.Core.Interfaces;
using UI.Core.Communication.Events; 
using DevExpress.Xpf.Map;
using DevExpress.Map;
using ShapeType=Jalterex.MapControl.Shapes.ShapeType;

namespace FMB.Configurator.Geofencing
{
    public class GeofencingViewModel : ConfigurableViewModelAbstract<GeofencingConfiguration, GeofencingModel>
    {
        private GeofencingModel _model;
        /// <summary>
        /// One ShapeConstructor is reused for every conversion between zone values and map shapes.
        /// </summary>
        private readonly ShapeConstructor _shapeConstructor = new ShapeConstructor();

        /// <summary>
        /// Only creates an empty model and wires the commands; zones are added later by
        /// CreateControls.
        /// </summary>
        public GeofencingViewModel()
        {
            Model = new GeofencingModel();
            DeleteZoneCommand = new RelayCommand<int>(OnDeleteZone);
            ZoomToItem = new RelayCommand(OnZoomToItem);

            ///map items
            ShapeAddedCommand = new RelayCommand<MapGeometryItem>(OnShapeAddedCommand);
            LoadedCommand = new RelayCommand(OnLoaded);
            SelectedGeometryCommand = new RelayCommand<MapGeometryItem>(OnSelectedGeometryCommand);
        }

        /// <summary>
        /// Needs a selected zone and a populated MapShapes: First throws if no item has the
        /// selected zone's Id. Setting Zoom and refreshing lets the view react.
        /// </summary>
        private void OnZoomToItem()
        {
            var item = Model.MapShapes.First(x => x.Id == Model.SelectedZone.Id);
            item.Zoom = true;
            Model.RefreshMapShapes();
        }

        /// <summary>
        /// An unknown id is ignored. The zone is not removed from Zones; confirming the yes/no
        /// prompt calls its Reset, and declining does nothing.
        /// </summary>
        private void OnDeleteZone(int zoneId)
        {
            Geozone zone = Model.Zones.FirstOrDefault(x => x.Id == zoneId);
            if (zone == null)
                return;

            Messenger.Instance.Send(CallbackNotificationEventArgs.YesNo(
                "Do you really want to delete this geozone",
                "Delete geozone",
                s => zone.Reset(), () => { }));
        }

        public sealed override GeofencingModel Model
        {
            get { return _model; }
            set { SetProperty(ref _model, value); }
        }

        public RelayCommand ZoomToItem { get; private set; }

        public RelayCommand<int> DeleteZoneCommand { get; private set; }

        public RelayCommand<MapGeometryItem> ShapeAddedCommand { get; private set; }
        public RelayCommand LoadedCommand { get; private set; }
        public RelayCommand<MapGeometryItem> SelectedGeometryCommand { get; private set; }

        /// <summary>
        /// For each slot i, uiParamId = i * Offset + StartId. Each setting sits at a fixed step
        /// from that id: +0 priority, +1 event, +2 eventual records, +3 frame border, +4 shape
        /// type, +5 radius, +6 to +9 the two coordinate pairs, +10 overspeeding, +11 maximum speed.
        /// For example, StartId 100 and Offset 12 give zone 2 the ids 124 to 135.
        /// </summary>
        public Result CreateControls(GeofencingConfiguration configuration)
        {
            for (int i = 0; i < configuration.GeozoneCollection.Count; i++)
            {
                int uiParamId = (i * configuration.GeozoneCollection.Offset) + configuration.GeozoneCollection.StartId;
                // The SMS ids ignore StartId and Offset. Zones 0 to 4 take consecutive ids from
                // the fixed bases, and later zones skip 41 more. For example, i = 4 gives
                // 7029/8029, and i = 5 gives 7025 + 5 + 41 = 7071 and 8071.
                int sendSmsToParamId = 7025;
                int smsTextParamId = 8025;
                if (i < 5)
                {
                    sendSmsToParamId = sendSmsToParamId + i;
                    smsTextParamId = smsTextParamId + i;
                }
                else
                {
                    sendSmsToParamId = sendSmsToParamId + i + 41;
                    smsTextParamId = smsTextParamId + i + 41;
                }

                var newZone = new Geozone(Convert.ToUInt16(i));

                // Each setting is optional, and a null entry leaves that control unset on every
                // zone. A missing ParameterType is written into the shared configuration object,
                // so the default is applied once and seen by all later iterations.
                if (configuration.GeozoneCollection.Priority != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.Priority.ParameterType))
                        configuration.GeozoneCollection.Priority.ParameterType = "Byte";
                    newZone.Priority = StateSwitchControl.Create(uiParamId, configuration.GeozoneCollection.Priority, 0);
                }

                if (configuration.GeozoneCollection.GenerateEvent != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.GenerateEvent.ParameterType))
                        configuration.GeozoneCollection.GenerateEvent.ParameterType = "Byte";

                    newZone.EventType = StateSwitchControl.Create(uiParamId + 1, configuration.GeozoneCollection.GenerateEvent, 0);
                }

                if (configuration.GeozoneCollection.EventualRecords != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.EventualRecords.ParameterType))
                        configuration.GeozoneCollection.EventualRecords.ParameterType = "Byte";

                    newZone.EventOnly = StateSwitchControl.Create(uiParamId + 2, configuration.GeozoneCollection.EventualRecords, 0);
                }

                // ShapeType, Radius and the four coordinates are dereferenced without null checks
                // by the map handlers and by ShapeConstructor. Those settings must be configured
                // before any map feature is used.
                if (configuration.GeozoneCollection.ShapeType != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.ShapeType.ParameterType))
                        configuration.GeozoneCollection.ShapeType.ParameterType = "Byte";

                    newZone.ShapeType = StateSwitchControl.Create(uiParamId + 4, configuration.GeozoneCollection.ShapeType, 1);
                }

                if (configuration.GeozoneCollection.FrameBorder != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.FrameBorder.ParameterType))
                        configuration.GeozoneCollection.FrameBorder.ParameterType = "UInt16";

                    newZone.FrameBorder = IntegerUpDownControl.Create(uiParamId + 3, configuration.GeozoneCollection.FrameBorder, 1);
                }

                if (configuration.GeozoneCollection.Radius != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.Radius.ParameterType))
                        configuration.GeozoneCollection.Radius.ParameterType = "UInt16";

                    newZone.Radius = IntegerUpDownControl.Create(uiParamId + 5, configuration.GeozoneCollection.Radius, 5);
                }

                if (configuration.GeozoneCollection.LongitudeX1 != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.LongitudeX1.ParameterType))
                        configuration.GeozoneCollection.LongitudeX1.ParameterType = "Double";

                    newZone.X1 = DoubleUpDownControl.Create(uiParamId + 6, configuration.GeozoneCollection.LongitudeX1, 0);
                }

                if (configuration.GeozoneCollection.LatitudeY1 != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.LatitudeY1.ParameterType))
                        configuration.GeozoneCollection.LatitudeY1.ParameterType = "Double";

                    newZone.Y1 = DoubleUpDownControl.Create(uiParamId + 7, configuration.GeozoneCollection.LatitudeY1, 0);
                }

                if (configuration.GeozoneCollection.LongitudeX2 != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.LongitudeX2.ParameterType))
                        configuration.GeozoneCollection.LongitudeX2.ParameterType = "Double";

                    newZone.X2 = DoubleUpDownControl.Create(uiParamId + 8, configuration.GeozoneCollection.LongitudeX2, 0);
                }

                if (configuration.GeozoneCollection.LatitudeY2 != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.LatitudeY2.ParameterType))
                        configuration.GeozoneCollection.LatitudeY2.ParameterType = "Double";

                    newZone.Y2 = DoubleUpDownControl.Create(uiParamId + 9, configuration.GeozoneCollection.LatitudeY2, 0);
                }

                if (configuration.GeozoneCollection.Overspeeding != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.Overspeeding.ParameterType))
                        configuration.GeozoneCollection.Overspeeding.ParameterType = "Byte";

                    newZone.Overspeeding = StateSwitchControl.Create(uiParamId + 10, configuration.GeozoneCollection.Overspeeding, 0);
                }

                if (configuration.GeozoneCollection.MaxSpeed != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.MaxSpeed.ParameterType))
                        configuration.GeozoneCollection.MaxSpeed.ParameterType = "Byte";

                    newZone.MaxAllowedSpeed = IntegerUpDownControl.Create(uiParamId + 11, configuration.GeozoneCollection.MaxSpeed, 90);
                }

                // Besides the type, an empty list source and an empty label also get defaults
                // written into the configuration.
                if (configuration.GeozoneCollection.SendSmsTo != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.SendSmsTo.ParameterType))
                        configuration.GeozoneCollection.SendSmsTo.ParameterType = "Byte";

                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.SendSmsTo.SourceBindToList))
                        configuration.GeozoneCollection.SendSmsTo.SourceBindToList = "SMS Events Numbers";

                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.SendSmsTo.Label))
                        configuration.GeozoneCollection.SendSmsTo.Label = "Send SMS to";

                    newZone.SendSmsTo = ComboBoxControl.Create(sendSmsToParamId, configuration.GeozoneCollection.SendSmsTo, 0);
                }

                if (configuration.GeozoneCollection.SmsText != null)
                {
                    if (string.IsNullOrEmpty(configuration.GeozoneCollection.SmsText.ParameterType))
                        configuration.GeozoneCollection.SmsText.ParameterType = "String";

                    // The default SMS text uses the 1-based zone number, so zone 0 gets "Geozone
                    // Zone 1".
                    newZone.SmsText = TextBoxControl.Create(smsTextParamId, configuration.GeozoneCollection.SmsText,
                        $"Geozone Zone {i + 1}");
                }

                Model.Zones.Add(newZone);
            }

            if (configuration.OutputControl != null)
            {
                // The output control uses its own ParameterId instead of an offset from the zones.
                Model.OutputControl = StateSwitchControl.Create(configuration.OutputControl.ParameterId, configuration.OutputControl, 0);
            }

            // Selects the first zone, or null when Count is zero.
            Model.SelectedZone = Model.Zones.FirstOrDefault();

            return Result.Ok();
        }

        /// <summary>
        /// Creates one map item per zone, in Zones order, carrying only Id and selection. MapShape
        /// stays null until OnLoaded builds it. Each call adds one handler per zone, so it must be
        /// paired with OnChangeCleanup.
        /// </summary>
        public override void OnChangedInit()
        {
            Model.MapShapes = new ObservableCollection<MapGeometryItem>();
            foreach (Geozone geozone in Model.Zones)
            {
                var item = new MapGeometryItem
                {
                    Id = geozone.Id,
                    IsSelected = geozone.IsSelected
                };
                Model.MapShapes.Add(item);
            }

            foreach (Geozone geozone in Model.Zones)
            {
                geozone.PropertyChanged += selectedZone_PropertyChanged;
            }
        }

        public override void OnChangeCleanup()
        {
            // Detaches the handlers before MapShapes is cleared, since the handler writes into
            // MapShapes.
            foreach (Geozone geozone in Model.Zones)
            {
                geozone.PropertyChanged -= selectedZone_PropertyChanged;
            }

            Model.MapShapes = null;
        }

        /// <summary>
        /// Builds the geometry for every item from its zone. First throws if an item has no zone
        /// with that Id. A zone with all-zero coordinates or an unknown shape type gets a null
        /// MapShape.
        /// </summary>
        private void OnLoaded()
        {
            foreach (MapGeometryItem geo in Model.MapShapes)
            {
                geo.MapShape = _shapeConstructor.CreateMapGeometry(Model.Zones.First(x => x.Id == geo.Id));
            }
            Model.RefreshMapShapes();
        }

        private void OnShapeAddedCommand(MapGeometryItem mapGeometry)
        {
            // Zones is indexed by Id here, which relies on Id matching the list position.
            Geozone geozone = Model.Zones[mapGeometry.Id];
            // IsSelected is set while the handler is still attached, so the handler also mirrors
            // selection into MapShapes. The handler is detached only for the coordinate writes
            // that follow.
            geozone.IsSelected = mapGeometry.IsSelected;
            geozone.PropertyChanged -= selectedZone_PropertyChanged;

            try
            {
                if (mapGeometry.MapShape is MapEllipse)
                {
                    var mapEllipse = mapGeometry.MapShape as MapEllipse;
                    geozone.X1.UpdateValue(mapEllipse.GetCenter().GetX());
                    geozone.Y1.UpdateValue(mapEllipse.GetCenter().GetY());
                    geozone.X2.UpdateValue(0);
                    geozone.Y2.UpdateValue(0);
                    geozone.ShapeType.UpdateValue((byte) ShapeType.Circle);
                    // Radius is half the width times 1000, which mirrors the division by 1000 in
                    // ShapeConstructor.CreateEllipse. For example, a width of 0.5 gives 250. The
                    // product is clamped to uint.MaxValue before the cast.
                    uint radExt = mapEllipse.Width * 1000 / 2 < uint.MaxValue
                        ? (uint) (mapEllipse.Width * 1000 / 2)
                        : uint.MaxValue;
                    geozone.Radius.UpdateValue(radExt);
                }
                else if (mapGeometry.MapShape is MapRectangle)
                {
                    var mapRect = mapGeometry.MapShape as MapRectangle;
                    CoordPoint coordPoint = mapRect.GetCenter();
                    // x and y are the offsets from Location to the centre, so doubling them
                    // reaches the opposite corner. For example, Location (10, 50) and centre (12,
                    // 49) give x = 2 and y = -1, which store X1 = 10, Y1 = 48, X2 = 14 and Y2 =
                    // 50.
                    double x = coordPoint.GetX() - mapRect.Location.GetX();
                    double y = coordPoint.GetY() - mapRect.Location.GetY();

                    geozone.X1.UpdateValue(mapRect.Location.GetX());
                    geozone.Y1.UpdateValue(mapRect.Location.GetY() + (y * 2));
                    geozone.X2.UpdateValue(mapRect.Location.GetX() + (x * 2));
                    geozone.Y2.UpdateValue(mapRect.Location.GetY());
                    geozone.ShapeType.UpdateValue((byte) ShapeType.Rectangle);
                    geozone.Radius.UpdateValue(0);
                }
            }
            finally
            {
                // Runs even if a write throws. The shape is rebuilt from the stored zone values,
                // so the map shows what was saved, and the handler is always reattached.
                Model.MapShapes[geozone.Id].MapShape = _shapeConstructor.CreateMapGeometry(geozone);
                Model.RefreshMapShapes();
                geozone.PropertyChanged += selectedZone_PropertyChanged;
            }
        }

        /// <summary>
        /// A null item is ignored. Exactly the zone whose Id matches becomes selected, and all
        /// others are cleared. Handlers are detached per zone so the map refreshes only once, at
        /// the end.
        /// </summary>
        private void OnSelectedGeometryCommand(MapGeometryItem mapGeometry)
        {
            if (mapGeometry == null)
                return;
            foreach (Geozone geozone in Model.Zones)
            {
                geozone.PropertyChanged -= selectedZone_PropertyChanged;
                geozone.IsSelected = geozone.Id == mapGeometry.Id;
                Model.MapShapes[geozone.Id].IsSelected = geozone.IsSelected;
                geozone.PropertyChanged += selectedZone_PropertyChanged;
            }

            Model.RefreshMapShapes();
        }

        /// <summary>
        /// Mirrors zone changes onto its map item; non-Geozone senders are ignored. IsSelected is
        /// copied and then, like any property other than ShapeType, falls into the rebuild branch.
        /// </summary>
        private void selectedZone_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var geo = sender as Geozone;
            if (geo == null) return;

            if (string.Equals(e.PropertyName, "IsSelected", StringComparison.Ordinal))
            {
                Model.MapShapes[geo.Id].IsSelected = geo.IsSelected;
            }
            // On a shape type change, the current map geometry is converted into the new shape.
            // The converted shape's coordinates are written back into the zone, and the shape is
            // rebuilt from those values. The handler is detached because UpdateGeozone sets
            // ShapeType again, which would otherwise re-enter this branch.
            if (string.Equals(e.PropertyName, "ShapeType", StringComparison.Ordinal))
            {
                geo.PropertyChanged -= selectedZone_PropertyChanged;
                MapShape shape = _shapeConstructor.CreateMapGeometry(geo, Model.MapShapes[geo.Id]);
                UpdateGeozone(geo, shape);
                Model.MapShapes[geo.Id].MapShape = _shapeConstructor.CreateMapGeometry(geo);
                geo.PropertyChanged += selectedZone_PropertyChanged;
            }
            else
            {
                Model.MapShapes[geo.Id].MapShape = _shapeConstructor.CreateMapGeometry(geo);
            }
            Model.RefreshMapShapes();
        }

        /// <summary>
        /// Applies the same conversion as OnShapeAddedCommand. A circle stores its centre in X1/Y1
        /// and zeroes X2/Y2; a rectangle stores two corners and a zero radius. A null or other
        /// shape leaves the zone unchanged.
        /// </summary>
        private void UpdateGeozone(Geozone geozone, MapShape mapShape)
        {
            if (mapShape is MapEllipse)
            {
                var mapEllipse = mapShape as MapEllipse;
                geozone.X1.UpdateValue(mapEllipse.GetCenter().GetX());
                geozone.Y1.UpdateValue(mapEllipse.GetCenter().GetY());
                geozone.X2.UpdateValue(0);
                geozone.Y2.UpdateValue(0);
                geozone.ShapeType.UpdateValue((byte) ShapeType.Circle);
                // Same half-width times 1000 radius as in OnShapeAddedCommand, clamped to
                // uint.MaxValue.
                uint radExt = mapEllipse.Width*1000/2 < uint.MaxValue
                    ? (uint) (mapEllipse.Width*1000/2)
                    : uint.MaxValue;
                geozone.Radius.UpdateValue(radExt);
            }
            else if (mapShape is MapRectangle)
            {
                var mapRect = mapShape as MapRectangle;
                CoordPoint coordPoint = mapRect.GetCenter();
                double x = coordPoint.GetX() - mapRect.Location.GetX();
                double y = coordPoint.GetY() - mapRect.Location.GetY();

                geozone.X1.UpdateValue(mapRect.Location.GetX());
                // Y1 takes the corner opposite Location in Y, and X2 the corner opposite it in X,
                // using the doubled centre offsets.
                geozone.Y1.UpdateValue(mapRect.Location.GetY() + (y*2));
                geozone.X2.UpdateValue(mapRect.Location.GetX() + (x*2));
                geozone.Y2.UpdateValue(mapRect.Location.GetY());
                geozone.ShapeType.UpdateValue((byte) ShapeType.Rectangle);
                geozone.Radius.UpdateValue(0);
            }
        }
    }

    /// <summary>
    /// Turns zone values into map shapes. Every shape carries an "Id" attribute set to the zone Id,
    /// and latitude (Y) is passed before longitude (X) to the factory.
    /// </summary>
    class ShapeConstructor
    {
        /// <summary>
        /// Chooses the shape from the zone's ShapeType value. Any value other than Circle or
        /// Rectangle yields null.
        /// </summary>
        public MapShape CreateMapGeometry(Geozone geozone)
        {
            byte shapeType = (byte)geozone.ShapeType.GetModelValue();
            switch (shapeType)
            {
                case (byte)ShapeType.Circle:
                    return CreateEllipse(geozone);
                case (byte)ShapeType.Rectangle:
                    return CreateRectangle(geozone);
                default:
                    return null;
            }
        }

        /// <summary>
        /// When the stored type no longer matches the current geometry, it converts between circle
        /// and rectangle from the zone's existing values. Otherwise it builds normally from the
        /// stored type.
        /// </summary>
        public MapShape CreateMapGeometry(Geozone geozone, MapGeometryItem mapShape)
        {
            byte shapeType = (byte)geozone.ShapeType.GetModelValue();
            if (shapeType == (byte) ShapeType.Circle && mapShape.MapShape is MapRectangle)
            {
                return CreateEllipseFromRectangle(geozone);
            }
            else if (shapeType == (byte) ShapeType.Rectangle && mapShape.MapShape is MapEllipse)
            {
                return CreateRectangleFromEllipse(geozone);
            }
            return CreateMapGeometry(geozone);
        }

        private MapRectangle CreateRectangle(Geozone geozone)
        {
            var x1 = (double) geozone.X1.GetModelValue();
            var y1 = (double) geozone.Y1.GetModelValue();
            var x2 = (double) geozone.X2.GetModelValue();
            var y2 = (double) geozone.Y2.GetModelValue();

            // All four coordinates at zero count as no rectangle, and null is returned.
            if (x1 == 0 && y1 == 0 && x2 == 0 && y2 == 0)
            {
                return null;
            }

            MapRectangle mapRectangle = Jalterex.MapControl.MapControlWpf.MapItemsFactory.GetMapRectangle(y1, x1, y2, x2);

            mapRectangle.Attributes.Add(new MapItemAttribute
            {
                Name = "Id",
                Type = typeof (int),
                Value = geozone.Id
            });
            return mapRectangle;
        }

        /// <summary>
        /// The stored radius is divided by 1000 to get r. The side length is sqrt(2r²) = r√2, the
        /// side of a square inscribed in a circle of radius r. For example, Radius 2000 gives r = 2
        /// and a side of about 2.83. There is no zero-coordinate check here.
        /// </summary>
        private MapRectangle CreateRectangleFromEllipse(Geozone geozone)
        {
            var x = (double) geozone.X1.GetModelValue();
            var y = (double) geozone.Y1.GetModelValue();
            var r = Convert.ToDouble(geozone.Radius.GetModelValue())/1000;

            double desiredLength = Math.Sqrt(r*r*2);
            MapRectangle mapRectangle = Jalterex.MapControl.MapControlWpf.MapItemsFactory.GetMapRectangle(y, x, desiredLength);

            mapRectangle.Attributes.Add(new MapItemAttribute
            {
                Name = "Id",
                Type = typeof(int),
                Value = geozone.Id
            });
            return mapRectangle;
        }

        /// <summary>
        /// Radius is divided by 1000 to get the map radius. A centre at (0, 0) counts as no circle,
        /// and null is returned.
        /// </summary>
        private MapEllipse CreateEllipse(Geozone geozone)
        {
            var x = (double) geozone.X1.GetModelValue();
            var y = (double) geozone.Y1.GetModelValue();
            var r = Convert.ToDouble(geozone.Radius.GetModelValue())/1000;

            if (x == 0 && y == 0)
            {
                return null;
            }
            MapEllipse mapEllipse = Jalterex.MapControl.MapControlWpf.MapItemsFactory.GetMapEllipse(y, x, r);

            mapEllipse.Attributes.Add(new MapItemAttribute
            {
                Name = "Id",
                Type = typeof (int),
                Value = geozone.Id
            });

            return mapEllipse;
        }

        /// <summary>
        /// The centre is the midpoint of the two stored corners. A rectangle is built only to read
        /// its Width and Height, and r is half its diagonal, so the circle passes through the
        /// corners. For example, width 3 and height 4 give r = 2.5.
        /// </summary>
        private MapEllipse CreateEllipseFromRectangle(Geozone geozone)
        {
            var x1 = (double)geozone.X1.GetModelValue();
            var y1 = (double)geozone.Y1.GetModelValue();
            var x2 = (double)geozone.X2.GetModelValue();
            var y2 = (double)geozone.Y2.GetModelValue();

            double centerX = x1 + (x2 - x1)/2d;
            double centerY = y1 + (y2 - y1)/2d;

            MapRectangle mapRectangle = Jalterex.MapControl.MapControlWpf.MapItemsFactory.GetMapRectangle(y1, x1, y2, x2);
            double r = Math.Sqrt(mapRectangle.Width*mapRectangle.Width + mapRectangle.Height*mapRectangle.Height)/2;

            MapEllipse mapEllipse = Jalterex.MapControl.MapControlWpf.MapItemsFactory.GetMapEllipse(centerY, centerX, r);

            mapEllipse.Attributes.Add(new MapItemAttribute
            {
                Name = "Id",
                Type = typeof(int),
                Value = geozone.Id
            });

            return mapEllipse;
        }
    }
}
