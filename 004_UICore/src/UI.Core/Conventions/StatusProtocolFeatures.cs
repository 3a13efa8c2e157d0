/*
 * Feature bits over a ulong; each member is one distinct bit, so values combine with OR.
 */
using System;

namespace UI.Core.Conventions
{
    [Flags]
    public enum StatusProtocolFeatures : ulong
    {
        None = 0,

        StatusProtocol10Commands = 1 << 0,

        BleScanEnabled = 1 << 1,

        Maintenance = 1 << 2,

        Mqtt = 1 << 3,

        DallasTemperatureSensors = 1 << 4,
    }
}
