/*
 * Two-value enum saying whether something depends on the configuration or on the device.
 */
using Newtonsoft.Json;
using Jalterex.WPF.Base;

namespace FMB.Configurator.Menu
{
    public enum DependOn
    {
        Configuration,
        Device
    }
}
