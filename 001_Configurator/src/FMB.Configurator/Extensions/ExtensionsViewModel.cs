/*
 * Drives the extension-key screen. At run time it builds the model, wires the register and remove
 * commands, finds the extensions service and loads its keys. Each command calls the service, sends
 * a failure message when needed, and then rebuilds the shown list from the service. At design time
 * it only fills six sample keys.
 */
using Jalterex.WPF.Base;
using Jalterex.WPF.Base.Utils;
using UI.Core;
using UI.Core.Communication.Events;
using UI.Core.EventMessenger;
using UI.Core.Services.ExtensionsService;

namespace FMB.Configurator.Extensions
{
    [DynamicContent(typeof(ExtensionsView))]
    public class ExtensionsViewModel : ViewModel
    {
        private ExtensionsService _extensionsService;
        public ExtensionsModel ExtensionsModel { get; private set; }

        public ExtensionsViewModel()
        {
        }

        #region Overrides of ViewModel
        public override void RunTimeConstructor()
        {
            ExtensionsModel = new ExtensionsModel();
            RegisterKey = new RelayCommand(OnRegisterKey);
            RemoveKey = new RelayCommand<Key>(OnRemoveKey);

            // The service must be found before UpdateKeys runs, because UpdateKeys reads the
            // service's Keys.
            _extensionsService = ResourceLocator.Find<ExtensionsService>(nameof(ExtensionsService), true);
            UpdateKeys();
        }

        public override void DesignTimeConstructor()
        {
            ExtensionsModel = new ExtensionsModel()
            {
                NewKey = "Some key"
            };
            ExtensionsModel.Keys.Add(new Key("Key 1", "Key 1", 1, "Description 1", true));
            ExtensionsModel.Keys.Add(new Key("Key 2", "Key 2", 1, "Description 2", true));
            ExtensionsModel.Keys.Add(new Key("Key 3", "Key 3", 1, "Description 3", true));
            ExtensionsModel.Keys.Add(new Key("Key 4", "Key 4", 1, "Description 4", true));
            ExtensionsModel.Keys.Add(new Key("Key 5", "Key 5", 1, "Description 5", true));
            ExtensionsModel.Keys.Add(new Key("Key 6", "Key 6", 1, "Description 6", true));
        }
        #endregion


        private void UpdateKeys()
        {
            // Clears the list, then adds the Value of each entry in the service's Keys.
            ExtensionsModel.Keys.Clear();
            foreach (var item in _extensionsService.Keys)
            {
                ExtensionsModel.Keys.Add(item.Value);
            }

        }

        #region RegisterKey
        public RelayCommand RegisterKey { get; private set; }
        private void OnRegisterKey()
        {
            var key = Key.Create(ExtensionsModel.NewKey);
            // An invalid key stops here with a message, before the service sees it and without a
            // refresh.
            if (!key.IsValid)
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure("Invalid key"));
                return;
            }
            if (!_extensionsService.Register(key))
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure("Failed to register key"));

            // Runs whether or not registration succeeded, so the list shows whatever the service
            // now holds.
            UpdateKeys();
        }
        #endregion

        #region RemoveKey
        public RelayCommand<Key> RemoveKey { get; private set; }
        private void OnRemoveKey(Key key)
        {
            // A null or invalid key returns quietly, with no message and no refresh.
            if (key == null || !key.IsValid) 
                return;

            if (!_extensionsService.RemoveKey(key))
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure("Failed to remove key"));

            UpdateKeys();
        }
        #endregion
    }
}
