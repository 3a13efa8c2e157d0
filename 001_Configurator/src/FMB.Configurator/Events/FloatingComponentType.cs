/*
 * Names the kinds of floating panel, with None as the zero default.
 */
namespace FMB.Configurator.Events
{
    public enum FloatingComponentType
    {
        None,
        Help,
        Info,
        Settings,
        Language,
    }
}
