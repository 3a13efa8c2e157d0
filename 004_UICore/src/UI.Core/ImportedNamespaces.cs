// Namespaces of the larger program, and of libraries that are not here, that these files import but take nothing from.
// Declared empty so that their using directives stand as written.
namespace Jalterex.Bluetooth { }
namespace Jalterex.Configurator.Core.Extensions { }
namespace Jalterex.FirmwarePortation.Events { }
namespace SerialPortWrapper.Devices { }
namespace SerialPortWrapper.Exceptions { }
namespace SerialPortWrapper.IndividualComponents.Exceptions { }
namespace SerialPortWrapper.Interfaces.CommandFactories { }
namespace SerialPortWrapper.Interfaces.Exceptions { }
namespace System.Linq.Custom { }
namespace UI.Core.Actions { }
namespace UI.Core.Assemblers { }
namespace UI.Core.Commands { }
namespace UI.Core.Communication.AdvancedParserFactories { }
namespace UI.Core.Communication.Builders.AdvancedCommandBuilders { }
namespace UI.Core.Communication.Commands.AmiCodeCommands { }
namespace UI.Core.Communication.Commands.BasicCommands { }
namespace UI.Core.Communication.Commands.DebugDataCommands { }
namespace UI.Core.Communication.Commands.EscapeCommands { }
namespace UI.Core.Communication.Commands.FileManagementCommands { }
namespace UI.Core.Communication.Commands.LegacyCommands { }
namespace UI.Core.Communication.Constructors { }
namespace UI.Core.Communication.DataStructs { }
namespace UI.Core.Communication.Exceptions { }
namespace UI.Core.Communication.Factories { }
namespace UI.Core.Communication.Handlers.Answers { }
namespace UI.Core.Communication.Handlers.SoundingDeviceFile { }
namespace UI.Core.Communication.Interfaces.Commands { }
namespace UI.Core.Communication.Interfaces.Factories { }
namespace UI.Core.Communication.InternalTransmission.Requests.UpdateFirmwareRequest { }
namespace UI.Core.Communication.Links.Base { }
namespace UI.Core.Communication.Logger { }
namespace UI.Core.Communication.Platforms { }
namespace UI.Core.Communication.Protocols { }
namespace UI.Core.Communication.Responses.AmiCodeResponses { }
namespace UI.Core.Communication.Responses.BasicResponses { }
namespace UI.Core.Communication.Responses.DebugDataResponses { }
namespace UI.Core.Communication.Responses.FileManagementResponses { }
namespace UI.Core.Communication.Responses.GenericResponses { }
namespace UI.Core.Communication.Responses.LegacyResponses { }
namespace UI.Core.Communication.Responses.Parsers { }
namespace UI.Core.Communication.Services { }
namespace UI.Core.Communication.SynchroResponse.Commands { }
namespace UI.Core.DAL.Repositories.Interfaces { }
namespace UI.Core.Device_type_DB { }
namespace UI.Core.Device_type_DB.Response { }
namespace UI.Core.Devices { }
namespace UI.Core.Exceptions { }
namespace UI.Core.Extensions { }
namespace UI.Core.Helpers.AvlInfo { }
namespace UI.Core.Helpers.Conventions { }
namespace UI.Core.Helpers.Enums.Events { }
namespace UI.Core.Helpers.Enums.Parser { }
namespace UI.Core.Helpers.Exceptions { }
namespace UI.Core.Helpers.Structures.Device { }
namespace UI.Core.Helpers.Writers { }
namespace UI.Core.Responses { }
namespace UI.Core.Settings { }
namespace UI.Core.Utilities { }
namespace UI.Core.Utilities.Extensions { }
namespace UI.Core.Utils { }
namespace UI.Core.ViewModels { }
namespace UI.Core.ViewModels.DeviceSettingsSections.GeneralConfiguration { }
namespace UI.Core.CustomExceptions { }
namespace UI.Core.Helpers.Enums.Device { }
namespace UI.Core.Communication.Responses.Getters { }
namespace UI.Core.Communication.FtpSerialPortHelpers { }
namespace FMB.Portation.Helpers { }


namespace UI.Core.Tools { }
namespace UI.Core.Validation { }
namespace UI.Core.Workflows { }

// Imported by 001 (DataAcquisitionViewModel, DeleteManager): a namespace reaches another assembly only with a type in it.
namespace UI.Core.Models
{
    /// <summary>
    /// Static and memberless, so nothing can create it or call into it. Namespaces exist in an
    /// assembly's metadata only as the namespace part of type names, so this type is what makes
    /// UI.Core.Models exist in this assembly.
    /// </summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace UI.Core.Controls
{
    /// <summary>
    /// The same kind of placeholder, for UI.Core.Controls. The classes can all be named
    /// NamespacePlaceholder because each one sits in a different namespace. Adding real types to
    /// the namespace makes the placeholder unnecessary for this purpose, though keeping it does no
    /// harm.
    /// </summary>
    internal static class NamespacePlaceholder
    {
    }
}

// Imported by 001 (CommandViewModel).
namespace UI.Core.Data.Events
{
    /// <summary>
    /// The same placeholder for UI.Core.Data.Events. Being internal, it is not meant to be used
    /// from the importing assembly; only the namespace is.
    /// </summary>
    internal static class NamespacePlaceholder
    {
    }
}
