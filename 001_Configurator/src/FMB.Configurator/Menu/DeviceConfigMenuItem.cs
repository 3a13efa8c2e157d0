using System.Reflection;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using log4net;
using UI.Core;
using UI.Core.Communication.Events;
using UI.Core.EventMessenger;
using UI.Core.Interfaces;

namespace FMB.Configurator.Menu
{
    /// <summary>
    /// A menu item of a page built from the current configuration spec: creating it builds the page's controls.
    /// </summary>
    public class DeviceConfigMenuItem : MenuItem
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public DeviceConfigMenuItem(string defaultCaption, ViewModel viewModel)
            : base(defaultCaption, viewModel, true, DependOn.Configuration)
        {
            // A view model that is not configurable gets a plain menu item with nothing built.
            var configurable = viewModel as IConfigurableViewModel;
            if (configurable == null)
            {
                return;
            }

            // With no current configuration, its error becomes the result. Either failure is only
            // logged, and the item is still created.
            Result configured = ConfigurationProvider.Instance.GetCurrentConfiguration().Match(configurable.Configure, Result.Fail);
            if (configured.IsFailure)
            {
                Log.WarnFormat("{0}: {1}", defaultCaption, configured.Error);
            }
        }

        /// <summary>
        /// Where the menu reports errors; the notification bar by default.
        /// </summary>
        public static MenuMessageBox MessageBox { get; set; } = new MenuMessageBox();
    }

    /// <summary>
    /// Each text goes out through the messenger as a failure notification.
    /// </summary>
    public class MenuMessageBox
    {
        public void AddErrorTextMessage(string text)
        {
            Messenger.Instance.Send(MessageNotificationEventArgs.Failure(text));
        }
    }
}
