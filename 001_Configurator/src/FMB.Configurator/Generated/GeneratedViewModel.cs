/*
 * Builds a page from one configuration section and, while the page holds LLS controls, polls the
 * device for LLS fuel sensor ids. CreateControls fills the model's control list from the section's
 * UI controls. HaveInfiniteTask inspects that list, and InfiniteScan is the polling loop it
 * enables, adding newly seen ids to LlsSensors through the shared command executor.
 */
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using FMB.Configurator.AssignableSensors.CustomControl;
using FMB.Configurator.SecurityOffline;
using Jalterex.Functional;
using log4net;
using UI.Core;
using UI.Core.Config;
using UI.Core.Factory;
using UI.Core.Factory.Controls;
using UI.Core.Helpers.Enums;
using UI.Core.Interfaces;

namespace FMB.Configurator.Generated
{
    /// <summary>
    /// The page of the spec's generic views (its ViewConfiguration sections), one after the other. While a page with
    /// LLS controls is shown online, it asks the device for the ids of its LLS fuel sensors and offers them.
    /// </summary>
    public class GeneratedViewModel : ConfigurableViewModelAbstract<ViewConfiguration, GeneratedModel>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly CommandExecutor _commandExecutor = ResourceLocator.Find<CommandExecutor>("CommandExecutor");
        private GeneratedModel _model;

        public GeneratedViewModel()
        {
            Model = new GeneratedModel();
            LlsSensors = new AssignableSensorsCollection();
        }

        public sealed override GeneratedModel Model
        {
            get { return _model; }
            set { SetProperty(ref _model, value); }
        }

        /// <summary>
        /// The LLS fuel sensor ids the page's LLS controls offer.
        /// </summary>
        public AssignableSensorsCollection LlsSensors { get; private set; }

        public override bool HaveInfiniteTask
        {
            // Only LLS controls that are direct children of a top-level group box are counted; one
            // standing on the page itself is not seen.
            get { return Model.Controls.OfType<GroupBoxControl>().SelectMany(x => x.Controls).OfType<LlsControl>().Any(); }
        }

        public Result CreateControls(ViewConfiguration configuration)
        {
            // An off-site section gets no controls yet still reports success, so the result alone
            // does not show that it was skipped.
            if (!OfflineSecurityViewModel.IsOffSiteSection(configuration))
            {
                // Controls are appended to whatever the model already holds; nothing is cleared
                // first.
                foreach (ControlBase control in Generators.GenerateControls(configuration.UiControls))
                {
                    Model.Controls.Add(control);
                }
            }
            return Result.Ok();
        }

        public override async Task InfiniteScan(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                Result<byte[]> ids = await _commandExecutor.OnGetSensorsIds(SensorType.LlsFuel, cancellationToken);
                // On failure the loop logs a warning and waits 30 seconds before asking again,
                // instead of the usual 5.
                if (ids.IsFailure)
                {
                    Log.WarnFormat("LLS sensor ids: {0}", ids.Error);
                    await TaskEx.Delay(30000, cancellationToken);
                    continue;
                }

                // Each id byte becomes its decimal text, e.g. 7 gives "7". Ids already listed are
                // skipped, and ids the device stops reporting stay in the list.
                foreach (string id in ids.Value.Select(x => x.ToString()))
                {
                    if (LlsSensors.AssignableSensors.All(x => x.Id != id))
                    {
                        LlsSensors.AssignableSensors.Add(new AssignableSensor(id, true, true));
                    }
                }
                await TaskEx.Delay(5000, cancellationToken);
            }
        }
    }
}
