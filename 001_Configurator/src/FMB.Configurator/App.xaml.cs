/*
 * Starts the WPF application. The constructor hooks process-wide exception logging, aligns the
 * thread culture, logs OS and app versions, and on Windows releases with major version 5 or lower
 * checks for a required .NET Framework 4 patch, shutting down if it is missing. OnStartup then
 * registers an XML language dictionary for each culture-named subfolder of Localization beside the
 * executable. After that it applies the culture saved in user settings to the current thread, to
 * the defaults for new threads (through reflection) and to the localization context. The version
 * logging, folder scan and reflection steps log their own failures instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Windows;
using Microsoft.Deployment.WindowsInstaller;
using Jalterex.Wpf.Localization;
using UI.Core;
using UI.Core.Localization;

namespace FMB.Configurator
{
    public partial class App
    {
        /// <summary>
        /// Logger named after the declaring type, App, and shared by every static helper below.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public App()
        {
            // Every first-chance exception is reported, including ones caught later, so the log
            // also shows errors that are handled elsewhere.
            AppDomain.CurrentDomain.FirstChanceException += FirstChanceException;
            // Hooked in the constructor, before OnStartup, so a crash during localization or
            // culture setup still reaches the log.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            Log.InfoFormat("Current culture: {0}", Thread.CurrentThread.CurrentCulture);
            Log.InfoFormat("Current UI culture: {0}", Thread.CurrentThread.CurrentUICulture);

            const string english = "en";
            // Compares with the neutral "en" culture, so en-US also differs. For example, culture
            // de-DE with UI culture fr-FR becomes fr-FR. InitializeCulture in OnStartup overrides
            // this later.
            if (!Thread.CurrentThread.CurrentCulture.Equals(CultureInfo.GetCultureInfo(english)))
            {
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture;
                Log.InfoFormat("Changing thread culture to: {0}", Thread.CurrentThread.CurrentCulture);
            }

            // Versions are logged before the patch check, so a shutdown for a missing update still
            // records them.
            PrintVersionInfo();
            CheckNetFrameworkUpdateInstalledIfXp();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            UI.Core.EventMessenger.Messenger.Initialize(Dispatcher);
            string localizationFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Localization");
            // A missing Localization folder is not an error: no dictionaries are registered, and
            // the saved culture is still applied.
            if (Directory.Exists(localizationFolder))
            {
                string[] folders = Directory.GetDirectories(localizationFolder);
                foreach (string folder in folders)
                {
                    // The folder name is the culture name, so Localization\de-DE gives de-DE. A
                    // name that isn't a culture throws, and that folder is logged and skipped.
                    string localizationCulture = Path.GetFileName(folder);
                    if (!string.IsNullOrEmpty(localizationCulture))
                    {
                        try
                        {
                            var resourcesCulture = CultureInfo.GetCultureInfo(localizationCulture);
                            LanguageDictionary.RegisterDictionary(resourcesCulture, new XmlLanguageDictionary(localizationCulture, folder));
                            // en-US also gets a second dictionary instance, registered as the
                            // fallback.
                            if (resourcesCulture.Equals(CultureInfo.GetCultureInfo("en-US")))
                            {
                                LanguageDictionary.RegisterFallbackDictionary(new XmlLanguageDictionary(localizationCulture, folder));
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Failed to load localization from " + folder, ex);
                        }
                    }
                }
            }

            // The culture is applied only after every dictionary is registered, and before
            // base.OnStartup raises Startup.
            InitializeCulture(SavedCulture());
            base.OnStartup(e);
        }

        private void FirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            // Only the exact FileNotFoundException type is skipped; every other first-chance
            // exception is logged at Fatal level.
            if (e.Exception.GetType() == typeof(FileNotFoundException)) return;
            Log.Fatal("First chance", e.Exception);
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            PrintVersionInfo();
            // When terminating, it waits up to 1000 ms for appenders to flush and shuts log4net
            // down so buffered entries are written before the process ends. Otherwise it flushes
            // for up to 100 ms and keeps logging.
            if (e.IsTerminating)
            {
                Log.Fatal(e.ExceptionObject);
                log4net.LogManager.Flush(1000);
                log4net.LogManager.Shutdown();
            }
            else
            {
                Log.Error(e.ExceptionObject);
                log4net.LogManager.Flush(100);
            }
        }

        private static void PrintVersionInfo()
        {
            // Wrapped so a logging failure cannot escape from the constructor or from the
            // unhandled-exception handler.
            try
            {
                Log.InfoFormat("OS: {0} ({1})", Environment.OSVersion, Environment.Is64BitOperatingSystem ? "x64" : "x32");
                Log.InfoFormat("App: {0} ({1})", Assembly.GetExecutingAssembly().GetName().Version, Environment.Is64BitProcess ? "x64" : "x32");
            }
            catch (Exception e)
            {
                Log.Error("Error ", e);
            }
        }

        private static void CheckNetFrameworkUpdateInstalledIfXp()
        {
            // Major version above 5 skips the check; only older releases query the installed
            // patches.
            if (Environment.OSVersion.Version.Major > 5 || XpHasRequiredFramework4Update()) return;
            Log.Info("CheckNetFrameworkUpdateInstalledIfXP() -> MS framework update NDP40-KB2468871 not found");
            // The download file name ends in x64 or x86 to match the operating system, not the
            // process.
            var architecture = Environment.Is64BitOperatingSystem ? "x64" : "x86";
            var link = string.Format("http://download.microsoft.com/download/2/B/F/2BF4D7D1-E781-4EE0-9E4F-FDD44A2F8934/NDP40-KB2468871-v2-{0}.exe", architecture);
            Log.InfoFormat("CheckNetFrameworkUpdateInstalledIfXP() -> not found MS framework update NDP40-KB2468871: {0}", link);

            // Both answers end with Shutdown(1); Yes also opens the link in the default browser
            // first.
            if (MessageBoxResult.Yes == MessageBox.Show(string.Format("Required Microsoft Framework 4 update KB2468871 not installed. \r\nClick 'Yes' to try download update using default browser or 'No' to update Windows XP manually. \r\nRequired update download link You can find in application log file \r\n(placed in folder '%appdata%\\Contoso\\FMB.Configurator\\'):\r\n{0}", link), "FATAL ERROR", MessageBoxButton.YesNo, MessageBoxImage.Hand))
            {
                Log.InfoFormat("CheckNetFrameworkUpdateInstalledIfXP() -> User chose not to download update NDP40-KB2468871. Starting process to download file {0}.", link);
                Process.Start(link);
            }
            else
            {
                Log.Info("CheckNetFrameworkUpdateInstalledIfXP() -> User chose not to install update NDP40-KB2468871. Closing application.");
            }
            Current.Shutdown(1);
        }

        private static bool XpHasRequiredFramework4Update()
        {
            // Two product codes are checked for each operating system bitness; finding the patch
            // under either one counts as installed.
            if (Environment.Is64BitOperatingSystem)
            {
                return IsPatchAlreadyInstalled("{F5B09CFD-F0B2-36AF-8DF4-1DF6B63FC7B4}", "KB2468871")
                       || IsPatchAlreadyInstalled("{8E34682C-8118-31F1-BC4C-98CD9675E1C2}", "KB2468871");
            }
            return IsPatchAlreadyInstalled("{3C3901C5-3455-3E0A-A214-0B093A5070A6}", "KB2468871")
                   || IsPatchAlreadyInstalled("{0A0CADCF-78DA-33C4-A350-CD51849B9702}", "KB2468871");
        }

        public static bool IsPatchAlreadyInstalled(string productCode, string patchCode)
        {
            // Lists patches in the applied state for that product in machine context; a null patch
            // code and user SID mean no filter on either.
            var patches = PatchInstallation.GetPatches(null, productCode, null, UserContexts.Machine, PatchStates.Applied);
            // DisplayName must equal patchCode exactly, case included.
            return patches.Any(patch => patch.DisplayName == patchCode);
        }

        // The culture the user chose last (Settings.Locale, saved by the language panel); en-US when it is not a culture.
        private static CultureInfo SavedCulture()
        {
            try
            {
                return CultureInfo.GetCultureInfo(FMB.Configurator.Properties.Settings.Default.Locale);
            }
            catch (Exception e) when (e is CultureNotFoundException || e is ArgumentNullException)
            {
                // Only these two exception types fall back; any other error reading the setting
                // propagates to OnStartup.
                Log.ErrorFormat("Saved locale {0} is not a culture: {1}", FMB.Configurator.Properties.Settings.Default.Locale, e.Message);
                return CultureInfo.GetCultureInfo("en-US");
            }
        }

        private static void InitializeCulture(CultureInfo culture)
        {
            // Sets the running thread first; SetCulture and SetUiCulture then cover threads
            // created later.
            Thread.CurrentThread.CurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
            SetCulture(culture);
            SetUiCulture(culture);
            LanguageContext.Default.Culture = culture;
        }

        private static void SetCulture(CultureInfo culture)
        {
            try
            {
                Type cultureType = typeof(CultureInfo);

                // Uses the public static property where the runtime has it. Otherwise it tries the
                // two private static fields in order, and if none exists nothing changes.
                PropertyInfo pi = cultureType.GetProperty("DefaultThreadCurrentCulture", BindingFlags.Static | BindingFlags.Public);
                if (pi != null)
                {
                    pi.GetSetMethod().Invoke(null, new object[] { culture });
                    return;
                }

                FieldInfo fi1 = cultureType.GetField("s_userDefaultCulture", BindingFlags.NonPublic | BindingFlags.Static);
                if (fi1 != null)
                {
                    fi1.SetValue(null, culture);
                    return;
                }

                FieldInfo fi2 = cultureType.GetField("m_userDefaultCulture", BindingFlags.NonPublic | BindingFlags.Static);
                if (fi2 != null)
                {
                    fi2.SetValue(null, culture);
                }
            }
            catch (Exception e)
            {
                // Reflection errors are logged, not thrown, so the culture already set on the
                // current thread stands.
                Log.ErrorFormat("SetCulture({0}) {1}", culture, e);
            }
        }

        private static void SetUiCulture(CultureInfo culture)
        {
            try
            {
                Type cultureType = typeof(CultureInfo);

                // Same lookup order as SetCulture, applied to the UI culture default.
                PropertyInfo pi = cultureType.GetProperty("DefaultThreadCurrentUICulture", BindingFlags.Static | BindingFlags.Public);
                if (pi != null)
                {
                    pi.GetSetMethod().Invoke(null, new object[] { culture });
                    return;
                }

                FieldInfo fi1 = cultureType.GetField("s_userDefaultUICulture", BindingFlags.NonPublic | BindingFlags.Static);
                if (fi1 != null)
                {
                    fi1.SetValue(null, culture);
                    return;
                }

                FieldInfo fi2 = cultureType.GetField("m_userDefaultUICulture", BindingFlags.NonPublic | BindingFlags.Static);
                if (fi2 != null)
                {
                    fi2.SetValue(null, culture);
                }
            }
            catch (Exception e)
            {
                Log.ErrorFormat("SetCulture({0}) {1}", culture, e);
            }
        }
    }
}
