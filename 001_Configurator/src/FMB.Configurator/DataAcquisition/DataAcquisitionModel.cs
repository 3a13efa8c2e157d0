/*
 * Holds the state behind a data acquisition settings page: 28 editable controls and 16 text
 * labels. Each is exposed as a property whose setter passes its backing field by reference to the
 * base class's SetProperty. The editable controls cover three cases, Home, Roaming and Unknown,
 * each with three on-stop and six moving settings. One further MinSpeedSource control is not split
 * by case. Only the labels are created here, in the constructor; the editable controls stay null
 * until other code assigns them through their setters.
 */
using UI.Core.Factory.Controls;
using UI.Core.Interfaces;

namespace FMB.Configurator.DataAcquisition
{
    /// <summary>
    /// Derives from ConfigurableModelAbstract, which supplies the SetProperty method that every
    /// property setter below calls. The class adds no logic beyond building its labels.
    /// </summary>
    public class DataAcquisitionModel : ConfigurableModelAbstract
    {
        #region Fields

        /// <summary>
        /// The single speed-source control shared by all three cases. Unlike the other settings it
        /// has no Home, Roaming or Unknown variant, though it gets its own row label in the moving
        /// section.
        /// </summary>
        private ControlBase _minSpeedSource;

        /// <summary>
        /// Home case: the first three fields are the on-stop settings and the next six are the
        /// moving settings. Roaming and Unknown repeat this order, giving 3 + 6 = 9 fields per case
        /// and 27 in all.
        /// </summary>
        private ControlBase _homeMinPeriodOnStop;
        private ControlBase _homeMinSavedRecordsOnStop;
        private ControlBase _homeSendPeriodOnStop;
        private ControlBase _homeMinPeriodMoving;
        private ControlBase _homeMinDistanceMoving;
        private ControlBase _homeMinAngleMoving;
        private ControlBase _homeMinSpeedDeltaMoving;
        private ControlBase _homeMinSavedRecordsMoving;
        private ControlBase _homeSendPeriodMoving;

        /// <summary>
        /// Roaming case, with the same nine settings in the same order as Home. Keep the three
        /// groups in step when adding or removing a setting, since each one needs a field, a
        /// property and possibly a row label.
        /// </summary>
        private ControlBase _roamingMinPeriodOnStop;
        private ControlBase _roamingMinSavedRecordsOnStop;
        private ControlBase _roamingSendPeriodOnStop;
        private ControlBase _roamingMinPeriodMoving;
        private ControlBase _roamingMinDistanceMoving;
        private ControlBase _roamingMinAngleMoving;
        private ControlBase _roamingMinSpeedDeltaMoving;
        private ControlBase _roamingMinSavedRecordsMoving;
        private ControlBase _roamingSendPeriodMoving;

        /// <summary>
        /// Unknown case, the third copy of the nine-setting layout.
        /// </summary>
        private ControlBase _unknownMinPeriodOnStop;
        private ControlBase _unknownMinSavedRecordsOnStop;
        private ControlBase _unknownSendPeriodOnStop;
        private ControlBase _unknownMinPeriodMoving;
        private ControlBase _unknownMinDistanceMoving;
        private ControlBase _unknownMinAngleMoving;
        private ControlBase _unknownMinSpeedDeltaMoving;
        private ControlBase _unknownMinSavedRecordsMoving;
        private ControlBase _unknownSendPeriodMoving;

        /// <summary>
        /// Six header labels, one per case for each of the on-stop and moving sections. Both
        /// sections reuse the same three display texts, but they are separate objects with distinct
        /// keys.
        /// </summary>
        private LabelControl _onStopHomeLabelControl;
        private LabelControl _onStopRoamingLabelControl;
        private LabelControl _onStopUnknownLabelControl;
        private LabelControl _movingHomeLabelControl;
        private LabelControl _movingRoamingLabelControl;
        private LabelControl _movingUnknownLabelControl;

        /// <summary>
        /// Ten row labels: three for on-stop settings and seven for moving ones. The seventh is the
        /// speed-source row, which pairs with the single MinSpeedSource control rather than a
        /// per-case one.
        /// </summary>
        private LabelControl _onStopMinPeriodLabelControl;
        private LabelControl _movingMinPeriodLabelControl;
        private LabelControl _onStopMinSavedRecordsLabelControl;
        private LabelControl _movingMinSavedRecordsLabelControl;
        private LabelControl _onStopSendPeriodLabelControl;
        private LabelControl _movingSendPeriodLabelControl;
        private LabelControl _movingMinDistanceLabelControl;
        private LabelControl _movingMinAngleLabelControl;
        private LabelControl _movingMinSpeedDeltaLabelControl;
        private LabelControl _movingMinSpeedSourceLabelControl;

        #endregion

        /// <summary>
        /// Builds all 16 labels and nothing else, so a freshly created model has every label
        /// property assigned and every ControlBase property null.
        /// </summary>
        public DataAcquisitionModel()
        {
            // Header labels use the "daheader" group string. The second argument is unique per
            // label (onstop_home vs moving_home) even where the third, "Home", is the same.
            // Assignment goes through the properties, so each label passes through SetProperty
            // just as a later change would.
            OnStopHomeLabelControl = LabelControl.Create("daheader", "onstop_home", "Home");
            OnStopRoamingLabelControl = LabelControl.Create("daheader", "onstop_roaming", "Roaming");
            OnStopUnknownLabelControl = LabelControl.Create("daheader", "onstop_unknown", "Unknown");
            MovingHomeLabelControl = LabelControl.Create("daheader", "moving_home", "Home");
            MovingRoamingLabelControl = LabelControl.Create("daheader", "moving_roaming", "Roaming");
            MovingUnknownLabelControl = LabelControl.Create("daheader", "moving_unknown", "Unknown");

            // Row labels use the "dalabel" group string. Their keys are prefixed onstop_ or
            // moving_ to match the section they belong to.
            OnStopMinPeriodLabelControl = LabelControl.Create("dalabel", "onstop_min_period", "Min. period");
            OnStopMinSavedRecordsLabelControl = LabelControl.Create("dalabel", "onstop_min_saved_records", "Min. saved records");
            OnStopSendPeriodLabelControl = LabelControl.Create("dalabel", "onstop_send_period", "Send period");
            MovingMinPeriodLabelControl = LabelControl.Create("dalabel", "moving_min_period", "Min. period");
            MovingMinDistanceLabelControl = LabelControl.Create("dalabel", "moving_min_distance", "Min. distance");
            MovingMinAngleLabelControl = LabelControl.Create("dalabel", "moving_min_angle", "Min. angle");
            MovingMinSpeedDeltaLabelControl = LabelControl.Create("dalabel", "moving_min_speed_delta", "Min. speed delta");
            // The speed-source row label sits among the moving labels but describes
            // MinSpeedSource, the one control not repeated per case.
            MovingMinSpeedSourceLabelControl = LabelControl.Create("dalabel", "moving_min_speed_source", "Min. speed source");
            MovingMinSavedRecordsLabelControl = LabelControl.Create("dalabel", "moving_min_saved_records", "Min. saved records");
            MovingSendPeriodLabelControl = LabelControl.Create("dalabel", "moving_send_period", "Send period");
        }

        /// <summary>
        /// Every property follows this shape: the getter returns the field directly, and the setter
        /// hands the field by reference, together with the new value, to SetProperty. The field is
        /// therefore written inside the base class rather than here. Replacing a control means
        /// assigning a new ControlBase; nothing in this class watches changes made inside an
        /// existing one.
        /// </summary>
        public ControlBase MinSpeedSource { get { return _minSpeedSource; } set { SetProperty(ref _minSpeedSource, value); } }

        /// <summary>
        /// Home properties, in the same on-stop then moving order as their fields.
        /// </summary>
        public ControlBase HomeMinPeriodOnStop { get { return _homeMinPeriodOnStop; } set { SetProperty(ref _homeMinPeriodOnStop, value); } }
        public ControlBase HomeMinSavedRecordsOnStop { get { return _homeMinSavedRecordsOnStop; } set { SetProperty(ref _homeMinSavedRecordsOnStop, value); } }
        public ControlBase HomeSendPeriodOnStop { get { return _homeSendPeriodOnStop; } set { SetProperty(ref _homeSendPeriodOnStop, value); } }
        public ControlBase HomeMinPeriodMoving { get { return _homeMinPeriodMoving; } set { SetProperty(ref _homeMinPeriodMoving, value); } }
        public ControlBase HomeMinDistanceMoving { get { return _homeMinDistanceMoving; } set { SetProperty(ref _homeMinDistanceMoving, value); } }
        public ControlBase HomeMinAngleMoving { get { return _homeMinAngleMoving; } set { SetProperty(ref _homeMinAngleMoving, value); } }
        public ControlBase HomeMinSpeedDeltaMoving { get { return _homeMinSpeedDeltaMoving; } set { SetProperty(ref _homeMinSpeedDeltaMoving, value); } }
        public ControlBase HomeMinSavedRecordsMoving { get { return _homeMinSavedRecordsMoving; } set { SetProperty(ref _homeMinSavedRecordsMoving, value); } }
        public ControlBase HomeSendPeriodMoving { get { return _homeSendPeriodMoving; } set { SetProperty(ref _homeSendPeriodMoving, value); } }

        /// <summary>
        /// Roaming properties; their names differ from the Home ones only in the prefix.
        /// </summary>
        public ControlBase RoamingMinPeriodOnStop { get { return _roamingMinPeriodOnStop; } set { SetProperty(ref _roamingMinPeriodOnStop, value); } }
        public ControlBase RoamingMinSavedRecordsOnStop { get { return _roamingMinSavedRecordsOnStop; } set { SetProperty(ref _roamingMinSavedRecordsOnStop, value); } }
        public ControlBase RoamingSendPeriodOnStop { get { return _roamingSendPeriodOnStop; } set { SetProperty(ref _roamingSendPeriodOnStop, value); } }
        public ControlBase RoamingMinPeriodMoving { get { return _roamingMinPeriodMoving; } set { SetProperty(ref _roamingMinPeriodMoving, value); } }
        public ControlBase RoamingMinDistanceMoving { get { return _roamingMinDistanceMoving; } set { SetProperty(ref _roamingMinDistanceMoving, value); } }
        public ControlBase RoamingMinAngleMoving { get { return _roamingMinAngleMoving; } set { SetProperty(ref _roamingMinAngleMoving, value); } }
        public ControlBase RoamingMinSpeedDeltaMoving { get { return _roamingMinSpeedDeltaMoving; } set { SetProperty(ref _roamingMinSpeedDeltaMoving, value); } }
        public ControlBase RoamingMinSavedRecordsMoving { get { return _roamingMinSavedRecordsMoving; } set { SetProperty(ref _roamingMinSavedRecordsMoving, value); } }
        public ControlBase RoamingSendPeriodMoving { get { return _roamingSendPeriodMoving; } set { SetProperty(ref _roamingSendPeriodMoving, value); } }

        /// <summary>
        /// Unknown properties, completing the 27 per-case controls.
        /// </summary>
        public ControlBase UnknownMinPeriodOnStop { get { return _unknownMinPeriodOnStop; } set { SetProperty(ref _unknownMinPeriodOnStop, value); } }
        public ControlBase UnknownMinSavedRecordsOnStop { get { return _unknownMinSavedRecordsOnStop; } set { SetProperty(ref _unknownMinSavedRecordsOnStop, value); } }
        public ControlBase UnknownSendPeriodOnStop { get { return _unknownSendPeriodOnStop; } set { SetProperty(ref _unknownSendPeriodOnStop, value); } }
        public ControlBase UnknownMinPeriodMoving { get { return _unknownMinPeriodMoving; } set { SetProperty(ref _unknownMinPeriodMoving, value); } }
        public ControlBase UnknownMinDistanceMoving { get { return _unknownMinDistanceMoving; } set { SetProperty(ref _unknownMinDistanceMoving, value); } }
        public ControlBase UnknownMinAngleMoving { get { return _unknownMinAngleMoving; } set { SetProperty(ref _unknownMinAngleMoving, value); } }
        public ControlBase UnknownMinSpeedDeltaMoving { get { return _unknownMinSpeedDeltaMoving; } set { SetProperty(ref _unknownMinSpeedDeltaMoving, value); } }
        public ControlBase UnknownMinSavedRecordsMoving { get { return _unknownMinSavedRecordsMoving; } set { SetProperty(ref _unknownMinSavedRecordsMoving, value); } }
        public ControlBase UnknownSendPeriodMoving { get { return _unknownSendPeriodMoving; } set { SetProperty(ref _unknownSendPeriodMoving, value); } }

        /// <summary>
        /// Header label properties. They are settable, so the labels built in the constructor can
        /// be replaced from outside.
        /// </summary>
        public LabelControl OnStopHomeLabelControl { get { return _onStopHomeLabelControl; } set { SetProperty(ref _onStopHomeLabelControl, value); } }
        public LabelControl OnStopRoamingLabelControl { get { return _onStopRoamingLabelControl; } set { SetProperty(ref _onStopRoamingLabelControl, value); } }
        public LabelControl OnStopUnknownLabelControl { get { return _onStopUnknownLabelControl; } set { SetProperty(ref _onStopUnknownLabelControl, value); } }
        public LabelControl MovingHomeLabelControl { get { return _movingHomeLabelControl; } set { SetProperty(ref _movingHomeLabelControl, value); } }
        public LabelControl MovingRoamingLabelControl { get { return _movingRoamingLabelControl; } set { SetProperty(ref _movingRoamingLabelControl, value); } }
        public LabelControl MovingUnknownLabelControl { get { return _movingUnknownLabelControl; } set { SetProperty(ref _movingUnknownLabelControl, value); } }

        /// <summary>
        /// Row label properties, listed in on-stop/moving pairs where a setting exists in both
        /// sections and singly for the moving-only ones.
        /// </summary>
        public LabelControl OnStopMinPeriodLabelControl { get { return _onStopMinPeriodLabelControl; } set { SetProperty(ref _onStopMinPeriodLabelControl, value); } }
        public LabelControl MovingMinPeriodLabelControl { get { return _movingMinPeriodLabelControl; } set { SetProperty(ref _movingMinPeriodLabelControl, value); } }
        public LabelControl OnStopMinSavedRecordsLabelControl { get { return _onStopMinSavedRecordsLabelControl; } set { SetProperty(ref _onStopMinSavedRecordsLabelControl, value); } }
        public LabelControl MovingMinSavedRecordsLabelControl { get { return _movingMinSavedRecordsLabelControl; } set { SetProperty(ref _movingMinSavedRecordsLabelControl, value); } }
        public LabelControl OnStopSendPeriodLabelControl { get { return _onStopSendPeriodLabelControl; } set { SetProperty(ref _onStopSendPeriodLabelControl, value); } }
        public LabelControl MovingSendPeriodLabelControl { get { return _movingSendPeriodLabelControl; } set { SetProperty(ref _movingSendPeriodLabelControl, value); } }
        public LabelControl MovingMinDistanceLabelControl { get { return _movingMinDistanceLabelControl; } set { SetProperty(ref _movingMinDistanceLabelControl, value); } }
        public LabelControl MovingMinAngleLabelControl { get { return _movingMinAngleLabelControl; } set { SetProperty(ref _movingMinAngleLabelControl, value); } }
        public LabelControl MovingMinSpeedDeltaLabelControl { get { return _movingMinSpeedDeltaLabelControl; } set { SetProperty(ref _movingMinSpeedDeltaLabelControl, value); } }
        /// <summary>
        /// Last moving row label, the counterpart of the MinSpeedSource control.
        /// </summary>
        public LabelControl MovingMinSpeedSourceLabelControl { get { return _movingMinSpeedSourceLabelControl; } set { SetProperty(ref _movingMinSpeedSourceLabelControl, value); } }
    }
}
