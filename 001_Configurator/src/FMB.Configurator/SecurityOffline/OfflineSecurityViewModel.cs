using System;
using System.Linq;
using FMB.Configurator.Generated;
using Jalterex.Functional;
using UI.Core.Config;
using UI.Core.Factory;
using UI.Core.Factory.Controls;
using UI.Core.Interfaces;

namespace FMB.Configurator.SecurityOffline
{
    /// <summary>
    /// One page of off-site movement protection, by mode: 1 sending an SMS, 2 sending over the cellular network,
    /// 3 the geofence. A page shows the controls of the spec's ViewConfiguration named after it (OffSiteSmsSend,
    /// OffSiteCelularSend, OffSiteGeofence); these sections are left out of the generated page.
    /// </summary>
    public class OfflineSecurityViewModel : ConfigurableViewModelAbstract<ViewConfiguration, GeneratedModel>
    {
        /// <summary>
        /// Order matters: the section for mode N is at index N - 1, so 1 is the SMS section and 3
        /// the geofence.
        /// </summary>
        private static readonly string[] SectionNames = { "OffSiteSmsSend", "OffSiteCelularSend", "OffSiteGeofence" };

        private GeneratedModel _model;

        public OfflineSecurityViewModel(int mode)
        {
            Mode = mode;
            // The model starts with no controls; only CreateControls fills it.
            Model = new GeneratedModel();
        }

        public int Mode { get; private set; }

        public sealed override GeneratedModel Model
        {
            get { return _model; }
            set { SetProperty(ref _model, value); }
        }

        /// <summary>
        /// Hides the base's static check. The page is offered when any of the three sections is
        /// present, whatever this page's mode.
        /// </summary>
        public new static Result IsAvailableIn(Configuration configuration)
        {
            return configuration.ViewConfigurations.Any(IsOffSiteSection)
                ? Result.Ok()
                : Result.Fail("The configuration has no off-site movement protection");
        }

        public static bool IsOffSiteSection(ViewConfigurationBase section)
        {
            // Names match ignoring case, so "offsitesmssend" counts as an off-site section.
            return SectionNames.Contains(section.Name, StringComparer.OrdinalIgnoreCase);
        }

        public Result CreateControls(ViewConfiguration configuration)
        {
            // A mode outside 1..3, or a section of another mode, adds nothing yet still returns
            // Ok, so every section can be fed to every page.
            if (Mode >= 1 && Mode <= SectionNames.Length && string.Equals(configuration.Name, SectionNames[Mode - 1], StringComparison.OrdinalIgnoreCase))
            {
                foreach (ControlBase control in Generators.GenerateControls(configuration.UiControls))
                {
                    Model.Controls.Add(control);
                }
            }
            return Result.Ok();
        }
    }
}
