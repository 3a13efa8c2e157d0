using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FMB.Configurator.Events;
using FMB.Configurator.Extensions;
using FMB.Configurator.FloatingComponents;
using FMB.Configurator.FloatingComponents.Components.Help;
using FMB.Configurator.FloatingComponents.Components.Language;
using FMB.Configurator.Notification;
using FMB.Configurator.ReadRecords;
using FMB.Configurator.Reboot;
using FMB.Configurator.Tooltip.CustomControl;
using Jalterex.Wpf.Localization;
using SerialPortWrapper;
using UI.Core;
using UI.Core.Communication.Events;
using UI.Core.EventMessenger;
using UI.Core.Events;
using UI.Core.Localization;
using Xunit;

namespace FMB.Configurator.Tests
{
    /// <summary>
    /// With DisableParallelization, xUnit runs this collection apart from the other collections, so
    /// the shared Messenger, culture and settings are not touched concurrently.
    /// </summary>
    [CollectionDefinition(nameof(ShellTests), DisableParallelization = true)]
    public class ShellCollection
    {
    }

    /// <summary>
    /// The shell around the pages: notifications, the floating panels (language, help), the read-records and reboot pages,
    /// extension keys. Alone in its collection: it uses the program's shared CommandExecutor and Messenger subscribers,
    /// the current culture and the saved locale.
    /// </summary>
    [Collection(nameof(ShellTests))]
    public class ShellTests
    {
        private static readonly CancellationToken None = CancellationToken.None;

        [Fact]
        public void AYesNoQuestionRunsItsYesOrItsNoCallback()
        {
            // Filled by the callbacks but asserted only after MessengerThread.Run returns. The
            // order "yes" then "no" shows that each question ran its own callback.
            var answers = new List<string>();
            MessengerThread.Run(() =>
            {
                var notifications = new NotificationViewModel();
                try
                {
                    // Arguments are the message, the header, the yes callback and the no callback,
                    // as the tuple assertion below confirms ("Reboot" is the header).
                    Messenger.Instance.Send(CallbackNotificationEventArgs.YesNo("Reboot now?", "Reboot", s => answers.Add("yes"), () => answers.Add("no")));
                    var model = notifications.NotificationModel;
                    Assert.Equal((true, NotificationType.YesNo, "Reboot", "Reboot now?"), (model.Visible, model.NotificationType, model.Header, model.YesNoMessage));
                    // Yes hides the notification and runs the yes callback, which adds "yes".
                    notifications.YesCommand.Execute(null);
                    Assert.False(model.Visible);

                    Messenger.Instance.Send(CallbackNotificationEventArgs.YesNo("Reset?", "Reset", s => answers.Add("yes"), () => answers.Add("no")));
                    notifications.NoCommand.Execute(null);
                    // model is the object read before the second question, so this check assumes
                    // the view model reuses the same NotificationModel.
                    Assert.False(model.Visible);
                }
                finally
                {
                    // Removes everything NotificationViewModel subscribed, so it does not react to
                    // later tests' notifications.
                    Unsubscribe(typeof(NotificationViewModel));
                }
            });

            Assert.Equal(new[] { "yes", "no" }, answers);
        }

        [Fact]
        public async Task ReadingRecordsShowsThePageFromStartToEndWithTheCount()
        {
            using (var device = new StandInDevice())
            {
                MessengerThread.Run(() => { });
                // A fresh executor, not the one in ResourceLocator, so the progress handler below
                // is attached to this test alone.
                var executor = new CommandExecutor();
                var connected = await executor.OnConnectAsyncCommand(device.Address, ConnectionType.BLUETOOTH, None);
                Assert.True(connected.IsSuccess, connected.Error);
                // Count and bytes are taken before reading, because the read empties the device's
                // record list.
                int records = device.Device.Records.Count;
                byte[] bytes = device.Device.Records.SelectMany(record => record).ToArray();
                var page = new ReadRecordsViewModel();
                var seen = new List<string>();
                // as ViewModelLocator passes the executor's progress on
                executor.OnReadRecords += (sender, args) =>
                {
                    page.UpdateStatus(args.ReadRecordsState, args.Value, args.Error);
                    seen.Add(page.State + ":" + page.IsReading);
                };
                // A unique temporary name per run, so runs never share a file. It is deleted in
                // finally.
                string file = Path.Combine(Path.GetTempPath(), "fmb-records-" + Guid.NewGuid().ToString("N") + ".bin");
                try
                {
                    var read = await executor.OnReadRecordsAsyncCommand(new FileInfo(file), None);
                    MessengerThread.Run(() => { }); // the progress sent before this point has reached the executor

                    Assert.True(read.IsSuccess, read.Error);
                    // The first progress seen is Initializing while reading is on. The last is
                    // TransmittionEnd with reading off.
                    Assert.Equal("Initializing:True", seen.First());
                    Assert.Equal("TransmittionEnd:False", seen.Last());
                    Assert.Equal((records, bytes.Length, 0, (string)null), (page.TotalRecords, page.BytesRead, page.CorruptedRecords, page.Error));
                    byte[] imei = Encoding.ASCII.GetBytes(device.Device.Imei);
                    // Expected file layout: two bytes holding the IMEI length (high byte 0), the
                    // IMEI in ASCII, then every record's bytes. A 15-character IMEI gives the
                    // header 0, 15.
                    Assert.Equal(new byte[] { 0, (byte)imei.Length }.Concat(imei).Concat(bytes), File.ReadAllBytes(file));
                    Assert.Empty(device.Device.Records);
                }
                finally
                {
                    // Disconnects before deleting, whether the read passed or failed.
                    await executor.OnDisconnectAsyncCommand(None);
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public async Task TheRebootPageEndsCompletedWhenTheDeviceIsBack()
        {
            using (var device = new StandInDevice())
            {
                // Ten seconds leaves the rebooted device time to accept the page's reconnection.
                var states = await Reboot(device, TimeSpan.FromSeconds(10));

                // Exactly two states: no failure state is raised on the way to Completed.
                Assert.Equal(new[] { DeviceRebootState.Starting, DeviceRebootState.Completed }, states.ToArray());
                Assert.Equal(1, device.Device.RebootCount);
                Assert.Contains("cfg_reboot", device.Device.ReceivedCommands);
                // Reading device info over the shared executor shows that the connection is usable
                // again after the reboot.
                var info = await ResourceLocator.Find<CommandExecutor>(nameof(CommandExecutor)).OnGetDeviceInfo(None);
                Assert.True(info.IsSuccess, info.Error);
                // Leaves the shared executor disconnected for the next test.
                await ResourceLocator.Find<CommandExecutor>(nameof(CommandExecutor)).OnDisconnectAsyncCommand(None);
            }
        }

        [Fact]
        public async Task TheRebootPageTimesOutWhenTheDeviceStaysSilent()
        {
            using (var device = new StandInDevice())
            {
                // The device stops answering once rebooted, so reconnection cannot succeed.
                device.Device.SilentAfterReboot = true;

                // With a one-second timeout and the helper's 100 ms retry interval, the page gets
                // several tries before giving up.
                var states = await Reboot(device, TimeSpan.FromSeconds(1));

                Assert.Equal(new[] { DeviceRebootState.Starting, DeviceRebootState.FailedToConnect }, states.ToArray());
                Assert.Equal(1, device.Device.RebootCount);
                // At least two connections: the helper's first connect plus at least one retry by
                // the page.
                Assert.True(device.Device.ConnectionCount >= 2, "the page tried to reach the device again");
            }
        }

        [Fact]
        public void AnInvalidKeyIsRefusedAndNothingIsAdded()
        {
            var failures = new List<string>();
            MessengerThread.Run(() =>
            {
                // Subscribes under this test's own type, so each message notification lands in
                // failures. It is removed in finally through Unsubscribe(GetType()).
                Messenger.Instance.Subscribe<MessageNotificationEventArgs>(GetType(), n => failures.Add(n.Message));
                try
                {
                    var page = new ExtensionsViewModel();
                    // Grouped like a key, yet still refused by the registration command.
                    page.ExtensionsModel.NewKey = "AAAA-BBBB-CCCC-DDDD";
                    page.RegisterKey.Execute(null);

                    Assert.Empty(page.ExtensionsModel.Keys);
                    // The ExtensionsService shared through ResourceLocator stays empty too, not
                    // just the page's model.
                    Assert.Empty(ResourceLocator.Find<UI.Core.Services.ExtensionsService.ExtensionsService>("ExtensionsService").Keys);
                }
                finally
                {
                    Unsubscribe(GetType());
                }
            });

            // Exactly one notification, carrying the refusal text.
            Assert.Equal(new[] { "Invalid key" }, failures);
        }

        [Fact]
        public void SwitchingTheLanguageChangesTheCultureAndTheSavedLocale()
        {
            string folder = Path.Combine(Path.GetTempPath(), "fmb-localization-" + Guid.NewGuid().ToString("N"));
            // Culture and locale are captured first, so finally can put them back even if an
            // assertion fails.
            CultureInfo culture = LanguageContext.Default.Culture;
            string locale = Locale;
            var lithuanian = CultureInfo.GetCultureInfo("lt-LT");
            try
            {
                // two languages, as App.OnStartup registers those of Localization/: the one in use and another
                foreach (var language in new[] { culture, lithuanian })
                {
                    string languageFolder = Path.Combine(folder, language.Name);
                    Directory.CreateDirectory(languageFolder);
                    // Each dictionary holds a single entry whose text is the language's native
                    // name.
                    File.WriteAllText(Path.Combine(languageFolder, "Strings.xml"), "<Dictionary><Entry Key=\"label.language\">" + language.NativeName + "</Entry></Dictionary>");
                    LanguageDictionary.RegisterDictionary(language, new XmlLanguageDictionary(language.Name, languageFolder));
                }

                // The tuple carries what was observed out of the messenger thread. The assertions
                // run afterwards, on the test thread.
                var shown = MessengerThread.Run(() =>
                {
                    var floating = new FloatingComponentViewModel();
                    try
                    {
                        // Opening the Language panel should make the language view model the
                        // floating window's data context.
                        Messenger.Instance.Send(new FloatingViewChangeEvent(FloatingComponentType.Language));
                        var opened = (floating.Model.CurrentComponentType, floating.Model.FloatingWindowDataContext);

                        var languages = floating.LanguageViewModel.Model;
                        // SelectedCulture is an index into Lanugages. Setting it to Lithuanian's
                        // position switches the culture, saves the locale and closes the panel,
                        // which the later asserts check.
                        languages.SelectedCulture = languages.Lanugages.ToList().FindIndex(l => l.Culture.Equals(lithuanian));
                        var closed = floating.Model.CurrentComponentType;

                        var help = new HelpObject { Header = "Open link timeout", Body = "Time after which the link closes." };
                        // A tooltip message opens the Help panel showing that help object.
                        Messenger.Instance.Send(new ToolTipEventArgs(help));
                        var helped = (floating.Model.CurrentComponentType, floating.HelpViewModel.VisibleHelpObject, floating.Model.CurrentFloatingComponentName);
                        return (opened, closed, helped, floating.LanguageViewModel);
                    }
                    finally
                    {
                        Unsubscribe(typeof(FloatingComponentViewModel));
                    }
                });

                Assert.Equal(FloatingComponentType.Language, shown.opened.CurrentComponentType);
                // Item4 is the LanguageViewModel returned above. Same checks identity, not
                // equality.
                Assert.Same(shown.Item4, shown.opened.FloatingWindowDataContext);
                Assert.Equal(FloatingComponentType.None, shown.closed);
                Assert.Equal(lithuanian, LanguageContext.Default.Culture);
                Assert.Equal("lt-LT", Locale);
                Assert.Equal(FloatingComponentType.Help, shown.helped.CurrentComponentType);
                Assert.Equal("Open link timeout", shown.helped.VisibleHelpObject.Header);
                Assert.Equal("Help", shown.helped.CurrentFloatingComponentName);
            }
            finally
            {
                // The Locale setter also saves, so the stored locale is restored as well as the
                // in-memory one.
                LanguageContext.Default.Culture = culture;
                Locale = locale;
                Directory.Delete(folder, true);
            }
        }

        // The saved Settings.Locale (Settings is internal to the program, and Mono does not take InternalsVisibleTo there:
        // it would load the program's WPF assembly attributes).
        private static string Locale
        {
            // Reads Locale by reflection on the Settings instance.
            get { return (string)Settings.GetType().GetProperty("Locale").GetValue(Settings); }
            set
            {
                Settings.GetType().GetProperty("Locale").SetValue(Settings, value);
                // Save persists the change, which is why the assertion sees "lt-LT" and why
                // restoring it in finally matters.
                Settings.GetType().GetMethod("Save").Invoke(Settings, null);
            }
        }

        private static object Settings
        {
            get
            {
                // Passing true makes GetType throw if the settings type is absent, rather than
                // return null.
                var type = typeof(LanguageModel).Assembly.GetType("FMB.Configurator.Properties.Settings", true);
                // The static Default property, read with a null target.
                return type.GetProperty("Default").GetValue(null);
            }
        }

        // Connects the program's executor to the device and reboots it from the reboot page; the states the page raised.
        private static async Task<List<DeviceRebootState>> Reboot(StandInDevice device, TimeSpan timeout)
        {
            // The same executor the reboot page finds, so the connection made here is the one the
            // page reboots and reconnects.
            var executor = ResourceLocator.Find<CommandExecutor>(nameof(CommandExecutor));
            var connected = await executor.OnConnectAsyncCommand(device.Address, ConnectionType.BLUETOOTH, None);
            Assert.True(connected.IsSuccess, connected.Error);
            // The 100 ms retry interval makes reconnection attempts frequent within either
            // timeout.
            var page = new RebootViewModel { RebootTimeout = timeout, RetryInterval = TimeSpan.FromMilliseconds(100) };
            var states = new List<DeviceRebootState>();
            // States are recorded in the order the page raises them.
            page.OnReboot += (sender, args) => states.Add(args.State);

            // Completes only after the page ends in Completed or FailedToConnect.
            await page.RebootAsyncCommand.ExecuteAsync(null);

            return states;
        }

        // Subscriptions of view models made by a test end with it: nothing of theirs runs on another test's messages.
        private static void Unsubscribe(Type subscriber)
        {
            // Each call drops the subscriber's handlers for one message type. Message types not
            // listed here keep their subscriptions.
            Messenger.Instance.UnSubscribe<MessageNotificationEventArgs>(subscriber);
            Messenger.Instance.UnSubscribe<CallbackNotificationEventArgs>(subscriber);
            Messenger.Instance.UnSubscribe<CommandExecutionNotificationEventArgs>(subscriber);
            Messenger.Instance.UnSubscribe<HideNotificationEventArgs>(subscriber);
            Messenger.Instance.UnSubscribe<CaptureLogEventArgs>(subscriber);
            Messenger.Instance.UnSubscribe<CaptureChunkEventArgs>(subscriber);
            Messenger.Instance.UnSubscribe<DownloadFileEventArgs>(subscriber);
            Messenger.Instance.UnSubscribe<CertificatesUploadingChunkEventArgs>(subscriber);
            Messenger.Instance.UnSubscribe<CertificatesUploadingFileEventArgs>(subscriber);
            Messenger.Instance.UnSubscribe<DeleteFileEventArgs>(subscriber);
            Messenger.Instance.UnSubscribe<FloatingViewChangeEvent>(subscriber);
            Messenger.Instance.UnSubscribe<ToolTipEventArgs>(subscriber);
        }
    }
}
