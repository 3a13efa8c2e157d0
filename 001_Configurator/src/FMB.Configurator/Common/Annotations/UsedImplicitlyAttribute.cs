using System;

namespace FMB.Configurator.Common.Annotations
{
    /// <summary>
    /// Marks a member that is used without being referenced in code (by bindings, by reflection).
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
    }
}
