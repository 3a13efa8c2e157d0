/*
 * Wraps an IButtonModel in a configurable view model and creates the model in the constructor, so
 * Model is set before CreateControls runs. CreateControls fills the model's Controls from the
 * configuration's UiControls and returns success.
 */
using UI.Core.Interfaces;
using Jalterex.Functional;
using UI.Core.Factory.Controls;
using UI.Core.Config;

namespace FMB.Configurator.IButton
{
    public class IButtonViewModel : ConfigurableViewModelAbstract<IbuttonConfiguration, IButtonModel>
    {
        public IButtonViewModel()
        {
            Model = new IButtonModel();
        }

        public override sealed IButtonModel Model
        {
            get { return _model; }
            set { SetProperty(ref _model, value); }
        }

        public Result CreateControls(IbuttonConfiguration configuration)
        {
            // Replaces any existing controls rather than merging with them.
            Model.Controls = UI.Core.Factory.Generators.GenerateControls(configuration.UiControls);

            return Result.Ok();
        }

        private IButtonModel _model;
    }
}
