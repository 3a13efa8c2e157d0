using System.Reflection;
using Jalterex.WPF.Base;
using UI.Core;
using UI.Core.Device;

namespace FMB.Configurator.FloatingComponents.Components.Info
{
    /// <summary>
    /// The info panel: the program's version and the device or configuration in use.
    /// </summary>
    public class InfoViewModel : ViewModel
    {
        public string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public CurrentDevice CurrentDevice { get; } = ResourceLocator.Find<CurrentDevice>(nameof(CurrentDevice));
    }
}
