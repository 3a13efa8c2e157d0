using System.Reflection;
using System.Windows;

[assembly: AssemblyTitle("FMB.Configurator")]
[assembly: AssemblyProduct("FMB.Configurator")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: log4net.Config.XmlConfigurator(ConfigFile = "log4net.config", Watch = true)]
