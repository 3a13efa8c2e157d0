/*
 * Two menu kinds, Generated and Constant, with the values 0 and 1.
 */
namespace FMB.Configurator.Events
{
    public enum MenuType
    {
        Generated,
        Constant
    }
}
