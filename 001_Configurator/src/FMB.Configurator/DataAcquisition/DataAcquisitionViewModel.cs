/*
 * Turns a DataAcquisitionConfiguration into the editable controls held by a DataAcquisitionModel.
 * The constructor creates the model once, and CreateControls later fills that same instance. It
 * first builds the generic control list from UiControls, then creates one dedicated control for
 * each optional setting the configuration supplies. Those settings come in Home, Roaming and
 * Unknown variants, for an on-stop group and a moving group. Each variant is checked on its own,
 * so a configuration may supply any subset of them.
 */
using FMB.Configurator.Common.Annotations;

using Jalterex.Functional;

using UI.Core.Config;
using UI.Core.Factory;
using UI.Core.Factory.Controls;
using UI.Core.Interfaces;
using UI.Core.Models;

namespace FMB.Configurator.DataAcquisition
{
    /// <summary>
    /// Closes the generic base over the configuration type that CreateControls reads and the model
    /// type it fills, with Model as the member tying the two together.
    /// </summary>
    public class DataAcquisitionViewModel : ConfigurableViewModelAbstract<DataAcquisitionConfiguration, DataAcquisitionModel>
    {
        /// <summary>
        /// Backing store for Model, written only through the property, so every assignment goes
        /// through SetProperty.
        /// </summary>
        private DataAcquisitionModel _model;
        public DataAcquisitionViewModel()
        {
            // Assigned through the property rather than the field, so the first model also passes
            // through SetProperty; because Model is sealed, no subclass can change what this
            // constructor call does.
            Model = new DataAcquisitionModel();
        }
        
        /// <summary>
        /// Changes the existing Model instead of replacing it, so a control property keeps whatever
        /// it already held when its configuration entry is null; on a fresh model that is the
        /// property's default. Example: a configuration with only HomeMinPeriodOnStopUiControl set
        /// fills HomeMinPeriodOnStop and leaves the other 27 named controls untouched. A null
        /// configuration throws at the first line, before any check runs.
        /// </summary>
        public  Result CreateControls(DataAcquisitionConfiguration configuration)
        {
            

            // The generic list is built from UiControls no matter which named controls follow.
            Model.Controls = Generators.GenerateControls(configuration.UiControls);

            // Each named control is created only when its configuration entry exists, so
            // IntegerUpDownControl.Create is never handed a null entry.
            if (configuration.HomeMinPeriodOnStopUiControl != null)
            {
                Model.HomeMinPeriodOnStop = IntegerUpDownControl.Create(configuration.HomeMinPeriodOnStopUiControl);
            }
            
            if (configuration.RoamingMinPeriodOnStopUiControl != null)
            {
                Model.RoamingMinPeriodOnStop = IntegerUpDownControl.Create(configuration.RoamingMinPeriodOnStopUiControl);
            }
            
            if (configuration.UnknownMinPeriodOnStopUiControl != null)
            {
                Model.UnknownMinPeriodOnStop = IntegerUpDownControl.Create(configuration.UnknownMinPeriodOnStopUiControl);
            }
            
            if (configuration.HomeMinSavedRecordsOnStopUiControl != null)
            {
                Model.HomeMinSavedRecordsOnStop = IntegerUpDownControl.Create(configuration.HomeMinSavedRecordsOnStopUiControl);
            }
            
            if (configuration.RoamingMinSavedRecordsOnStopUiControl != null)
            {
                Model.RoamingMinSavedRecordsOnStop = IntegerUpDownControl.Create(configuration.RoamingMinSavedRecordsOnStopUiControl);
            }
            
            if (configuration.UnknownMinSavedRecordsOnStopUiControl != null)
            {
                Model.UnknownMinSavedRecordsOnStop = IntegerUpDownControl.Create(configuration.UnknownMinSavedRecordsOnStopUiControl);
            }
            
            if (configuration.HomeSendPeriodOnStopUiControl != null)
            {
                Model.HomeSendPeriodOnStop = IntegerUpDownControl.Create(configuration.HomeSendPeriodOnStopUiControl);
            }
            
            if (configuration.RoamingSendPeriodOnStopUiControl != null)
            {
                Model.RoamingSendPeriodOnStop = IntegerUpDownControl.Create(configuration.RoamingSendPeriodOnStopUiControl);
            }
            
            if (configuration.UnknownSendPeriodOnStopUiControl != null)
            {
                Model.UnknownSendPeriodOnStop = IntegerUpDownControl.Create(configuration.UnknownSendPeriodOnStopUiControl);
            }
            
            // From here the settings belong to the moving group, with the same
            // one-control-per-variant pattern as the on-stop group above.
            if (configuration.HomeMinPeriodMovingControl != null)
            {
                Model.HomeMinPeriodMoving = IntegerUpDownControl.Create(configuration.HomeMinPeriodMovingControl);
            }
            
            if (configuration.RoamingMinPeriodMovingControl != null)
            {
                Model.RoamingMinPeriodMoving = IntegerUpDownControl.Create(configuration.RoamingMinPeriodMovingControl);
            }
            
            if (configuration.UnknownMinPeriodMovingControl != null)
            {
                Model.UnknownMinPeriodMoving = IntegerUpDownControl.Create(configuration.UnknownMinPeriodMovingControl);
            }
            
            if (configuration.HomeMinDistanceMovingUiControl != null)
            {
                Model.HomeMinDistanceMoving = IntegerUpDownControl.Create(configuration.HomeMinDistanceMovingUiControl);
            }
            
            if (configuration.RoamingMinDistanceMovingUiControl != null)
            {
                Model.RoamingMinDistanceMoving = IntegerUpDownControl.Create(configuration.RoamingMinDistanceMovingUiControl);
            }
            
            if (configuration.UnknownMinDistanceMovingUiControl != null)
            {
                Model.UnknownMinDistanceMoving = IntegerUpDownControl.Create(configuration.UnknownMinDistanceMovingUiControl);
            }
            
            if (configuration.HomeMinAngleMovingUiControl != null)
            {
                Model.HomeMinAngleMoving = IntegerUpDownControl.Create(configuration.HomeMinAngleMovingUiControl);
            }
            
            if (configuration.RoamingMinAngleMovingUiControl != null)
            {
                Model.RoamingMinAngleMoving = IntegerUpDownControl.Create(configuration.RoamingMinAngleMovingUiControl);
            }
            
            if (configuration.UnknownMinAngleMovingUiControl != null)
            {
                Model.UnknownMinAngleMoving = IntegerUpDownControl.Create(configuration.UnknownMinAngleMovingUiControl);
            }
            
            if (configuration.HomeMinSpeedDeltaMovingUiControl != null)
            {
                Model.HomeMinSpeedDeltaMoving = IntegerUpDownControl.Create(configuration.HomeMinSpeedDeltaMovingUiControl);
            }
            
            if (configuration.RoamingMinSpeedDeltaMovingUiControl != null)
            {
                Model.RoamingMinSpeedDeltaMoving = IntegerUpDownControl.Create(configuration.RoamingMinSpeedDeltaMovingUiControl);
            }
            
            if (configuration.UnknownMinSpeedDeltaMovingUiControl != null)
            {
                Model.UnknownMinSpeedDeltaMoving = IntegerUpDownControl.Create(configuration.UnknownMinSpeedDeltaMovingUiControl);
            }
            
            // The only setting without Home, Roaming and Unknown variants, and the only one built
            // as a StateSwitchControl rather than an IntegerUpDownControl.
            if (configuration.MinSpeedSourceUiControl != null)
            {
                Model.MinSpeedSource = StateSwitchControl.Create(configuration.MinSpeedSourceUiControl);
            }
            
            if (configuration.HomeMinSavedRecordsMovingUiControl != null)
            {
                Model.HomeMinSavedRecordsMoving = IntegerUpDownControl.Create(configuration.HomeMinSavedRecordsMovingUiControl);
            }
            
            if (configuration.RoamingMinSavedRecordsMovingUiControl != null)
            {
                Model.RoamingMinSavedRecordsMoving = IntegerUpDownControl.Create(configuration.RoamingMinSavedRecordsMovingUiControl);
            }
            
            if (configuration.UnknownMinSavedRecordsMovingUiControl != null)
            {
                Model.UnknownMinSavedRecordsMoving = IntegerUpDownControl.Create(configuration.UnknownMinSavedRecordsMovingUiControl);
            }
            
            if (configuration.HomeSendPeriodMovingUiControl != null)
            {
                Model.HomeSendPeriodMoving = IntegerUpDownControl.Create(configuration.HomeSendPeriodMovingUiControl);
            }
            
            if (configuration.RoamingSendPeriodMovingUiControl != null)
            {
                Model.RoamingSendPeriodMoving = IntegerUpDownControl.Create(configuration.RoamingSendPeriodMovingUiControl);
            }
            
            if (configuration.UnknownSendPeriodMovingUiControl != null)
            {
                Model.UnknownSendPeriodMoving = IntegerUpDownControl.Create(configuration.UnknownSendPeriodMovingUiControl);
            }
            
            Model.Controls = Generators.GenerateControls(configuration.UiControls);


            // No branch reports failure, so callers checking the Result see success unless a call
            // above throws.
            return Result.Ok();
        }

        /// <summary>
        /// Sealed override of the base model property whose setter routes through SetProperty with
        /// the backing field; the attribute marks the member as used implicitly, for example by
        /// bindings, so it is not flagged as unused.
        /// </summary>
        [UsedImplicitly]
        public sealed override DataAcquisitionModel Model
        {
            get { return _model; }
            set { SetProperty(ref _model, value); }
        }
    }
}
